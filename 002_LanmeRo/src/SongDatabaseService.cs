/*
 * Fetches the song database as JSON. It first gets current credentials from the session service,
 * then sends an authorized request to /songs of the songdb service and resolves with the response
 * body.
 */
using LightJSON;
using uPromise;

public class SongDatabaseService
{
    private readonly IHttpEngine _httpEngine;
    private readonly ServiceLocator _serviceLocator;

    public SongDatabaseService(IHttpEngine httpEngine, ServiceLocator serviceLocator)
    {
        _httpEngine = httpEngine;
        _serviceLocator = serviceLocator;
    }

    public Promise<JSON> QuerySongDatabase()
    {
        var deferred = new Deferred<JSON>();

        // A failed refresh or a failed request rejects the returned promise; neither is retried.
        OnlineEngine.Session.Refresh()
            .Then(credentials =>
            {
                _serviceLocator.BuildJmcsRequest("songdb", 1, "/songs")
                    .Then((request) =>
                    {
                        request.Headers["Authorization"] = credentials.AuthorizationHeader;

                        return _httpEngine.Execute(request);
                    })
                    .Then((response) =>
                    {
                        deferred.Resolve(response.Body);
                    })
                    .Fail(() =>
                    {
                        deferred.Reject();
                    });
            }).Fail(() =>
            {
                deferred.Reject();
            });

        return deferred.Promise;
    }
}
