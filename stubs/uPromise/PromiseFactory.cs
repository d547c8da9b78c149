// Stand-in for the uPromise library (PromiseFactory, in the global namespace as DancerProfileManager names it bare): starts deferreds from the player loop.
using System;
using UnityEngine;
using uPromise;

public static class PromiseFactory
{
    public static Promise StartNewDeferred(Action<Deferred> action, float delay = 0f, Func<bool> cancel = null)
    {
        var deferred = new Deferred();
        Start(deferred, () => action(deferred), delay, cancel);
        return deferred.Promise;
    }

    public static Promise<T> StartNewDeferred<T>(Action<Deferred<T>> action, float delay = 0f, Func<bool> cancel = null)
    {
        var deferred = new Deferred<T>();
        Start(deferred, () => action(deferred), delay, cancel);
        return deferred.Promise;
    }

    // The action runs from the player loop's timers once delay seconds of game time have passed, so with no
    // delay after the current frame's updates. It is skipped and the deferred rejected if cancel then holds;
    // an action that throws rejects it too.
    private static void Start(Deferred deferred, Action action, float delay, Func<bool> cancel)
    {
        PlayerLoop.Schedule(Time.time + delay, () =>
        {
            if ((cancel != null && cancel()) || !Promise.Run(action))
                deferred.Reject();
        });
    }
}
