// Stand-in for the Playground sign-in SDK's component (PlaygroundInitializer): starts the SDK's facades and launches its flows; plain stand-in with a local sign-in.
using System;
using UnityEngine;
using Playground;

public class PlaygroundInitializer : MonoBehaviour
{
    public static event Action<PlaygroundInitializer> OnPrePlaygroundStart;
    public static event Action<PlaygroundInitializer> OnPostPlaygroundStart;
    public static event Action<PlaygroundInitializer> OnPrePlaygroundDestroy;

    public string buildId;

    public Facade PlaygroundFacade { get; private set; }

    public UbiServices.Facade UbiservicesFacade { get; private set; }

    // The handlers of OnPrePlaygroundStart may set buildId; those of OnPostPlaygroundStart find the facades.
    private void Start()
    {
        if (OnPrePlaygroundStart != null)
            OnPrePlaygroundStart(this);
        Debug.Log("[Playground] Starting for build " + buildId);
        UbiservicesFacade = new UbiServices.Facade();
        PlaygroundFacade = new Facade(UbiservicesFacade);
        if (OnPostPlaygroundStart != null)
            OnPostPlaygroundStart(this);
        // The first flow looks for a session remembered from an earlier run; the stand-in keeps none, so the flow
        // closes signed out.
        PlaygroundFacade.RunFlow(Flows.Flows_Authentication, false);
    }

    private void OnDestroy()
    {
        if (OnPrePlaygroundDestroy != null)
            OnPrePlaygroundDestroy(this);
    }

    // Opens the sign-in flow, which signs the user in and closes.
    public void LaunchAuthentication() { PlaygroundFacade.RunFlow(Flows.Flows_Authentication, true); }

    // Opens the friends flow, which has no friends to show and closes.
    public void LaunchFriends() { PlaygroundFacade.RunFlow(Flows.Flows_Friends, false); }
}
