// Stand-in for the uPromise library (uPromise.Deferred, Deferred<T>): the side of a promise that settles it.

namespace uPromise
{
    public class Deferred
    {
        public Deferred() : this(new Promise()) { }

        internal Deferred(Promise promise) { Promise = promise; }

        public Promise Promise { get; private set; }

        public void Resolve() { Promise.Settle(true, null); }

        public void Reject() { Promise.Settle(false, null); }
    }

    public class Deferred<T> : Deferred
    {
        public Deferred() : base(new Promise<T>()) { }

        public new Promise<T> Promise { get { return (Promise<T>)base.Promise; } }

        public void Resolve(T value) { base.Promise.Settle(true, value); }
    }
}
