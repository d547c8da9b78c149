/*
 * Changes a user-generated item's state for the current player. Each public method maps to one
 * HTTP method and sub-path and goes through ModifyUgcProperty, which refreshes credentials before
 * the request.
 */
using uPromise;

public class UgcService
{
    private readonly IHttpEngine _httpEngine;
    private readonly ServiceLocator _serviceLocator;

    public UgcService(IHttpEngine httpEngine, ServiceLocator serviceLocator)
    {
        _httpEngine = httpEngine;
        _serviceLocator = serviceLocator;
    }

    public Promise Like(string ugcId)
    {
        // Like and Unlike share the like path and differ only in PUT versus DELETE.
        return ModifyUgcProperty(ugcId, HttpMethod.Put, "like");
    }

    public Promise Unlike(string ugcId)
    {
        return ModifyUgcProperty(ugcId, HttpMethod.Delete, "like");
    }

    public Promise Report(string ugcId)
    {
        return ModifyUgcProperty(ugcId, HttpMethod.Post, "reports");
    }

    public Promise View(string ugcId)
    {
        return ModifyUgcProperty(ugcId, HttpMethod.Post, "views");
    }

    /// <summary>
    /// Builds /ugcs/{ugcId}/{property}, e.g. id 42 and like give /ugcs/42/like, and resolves
    /// without the response once the request succeeds; any failed step rejects.
    /// </summary>
    private Promise ModifyUgcProperty(string ugcId, HttpMethod method, string property)
    {
        var deferred = new Deferred();

        OnlineEngine.Session.Refresh()
            .Then(credentials =>
            {
                ((Promise)_serviceLocator.BuildJmcsRequest("ugc", 2, "/ugcs/" + ugcId + "/" + property)
                    .Then((request) =>
                    {
                        request.Method = method;
                        request.Headers["Authorization"] = credentials.AuthorizationHeader;

                        return _httpEngine.Execute(request);
                    }))
                    .Then(() =>
                    {
                        deferred.Resolve();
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
