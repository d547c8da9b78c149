/*
 * Sends an analytics event through the Playground client, with the JSON payload serialized to a
 * string.
 */
using LightJSON;
using Playground;

public class TrackingService
{
    private readonly PlaygroundInitializer _playground;

    public TrackingService(PlaygroundInitializer playground)
    {
        _playground = playground;
    }

    public void SendEvent(string name, JSON json)
    {
        _playground.PlaygroundFacade.GetAnalyticsClient().SendEvent(name, JSON.Stringify(json));
    }
}
