// Stand-in for the uPromise library (uPromise.Promise, Promise<T>): promise chains whose callbacks run on the main thread inside the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace uPromise
{
    // A promise settles once; later Resolve or Reject calls are ignored. No callback runs inside Resolve, Reject,
    // Then, Fail or Finally: each is queued with PlayerLoop.Post and runs on the main thread when the player loop
    // next runs its posted actions, also when the promise settled on another thread. Callbacks attached to one
    // promise run in the order they were attached, also those attached after it settled.
    public class Promise
    {
        private readonly object _lock = new object();
        private List<Action> _pending = new List<Action>();

        internal bool Resolved;
        internal object Result;

        internal Promise() { }

        // The returned promise settles as this one, after the callback ran; a callback that throws rejects it.
        public Promise Then(Action callback) { return Chain(new Promise(), true, false, callback); }

        public Promise Fail(Action callback) { return Chain(new Promise(), false, true, callback); }

        public Promise Finally(Action callback) { return Chain(new Promise(), true, true, callback); }

        // Runs each step once the previous one resolved; rejects at the first step that rejects.
        public static Promise AllSequentially(params Func<Promise>[] steps)
        {
            var all = new Promise();
            RunSteps(steps, 0, all);
            return all;
        }

        private static void RunSteps(Func<Promise>[] steps, int index, Promise all)
        {
            if (index == steps.Length)
            {
                all.Settle(true, null);
                return;
            }
            bool started = Run(() =>
            {
                Promise step = steps[index]();
                step.OnSettled(() =>
                {
                    if (step.Resolved)
                        RunSteps(steps, index + 1, all);
                    else
                        all.Settle(false, null);
                });
            });
            if (!started)
                all.Settle(false, null);
        }

        internal Promise Chain(Promise next, bool onResolved, bool onRejected, Action callback)
        {
            OnSettled(() =>
            {
                bool resolved = Resolved;
                if ((resolved ? onResolved : onRejected) && !Run(callback))
                    resolved = false;
                next.Settle(resolved, Result);
            });
            return next;
        }

        // Settles the target as this promise settles.
        internal void Forward(Promise target) { OnSettled(() => target.Settle(Resolved, Result)); }

        internal void Settle(bool resolved, object result)
        {
            List<Action> callbacks;
            lock (_lock)
            {
                if (_pending == null)
                    return;
                Resolved = resolved;
                Result = result;
                callbacks = _pending;
                _pending = null;
            }
            foreach (var callback in callbacks)
                PlayerLoop.Post(callback);
        }

        internal void OnSettled(Action callback)
        {
            lock (_lock)
            {
                if (_pending != null)
                {
                    _pending.Add(callback);
                    return;
                }
            }
            PlayerLoop.Post(callback);
        }

        // An exception thrown by a callback is logged (Fail callbacks are not told of it) and reported as false.
        internal static bool Run(Action callback)
        {
            try
            {
                callback();
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }
    }

    public class Promise<T> : Promise
    {
        internal Promise() { }

        private T Value { get { return Result is T value ? value : default(T); } }

        public Promise<T> Then(Action<T> callback) { return (Promise<T>)Chain(new Promise<T>(), true, false, () => callback(Value)); }

        // The returned promise settles as the promise that the callback returns.
        public Promise<TResult> Then<TResult>(Func<T, Promise<TResult>> callback)
        {
            var next = new Promise<TResult>();
            OnSettled(() =>
            {
                if (!Resolved || !Run(() => callback(Value).Forward(next)))
                    next.Settle(false, null);
            });
            return next;
        }
    }
}
