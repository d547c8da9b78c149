/*
 * Base for clients that talk to a console. Subclasses implement connecting, closing, sending a
 * PhoneMessage and a repeated Update, and report back through the protected Trigger methods. Each
 * Trigger method raises its event only when a handler is attached, with this client as sender.
 */
using System;

namespace LanmeRo.Network.JD2015
{
    public abstract class Client : IDisposable
    {
        protected Client()
        {
        }

        public event EventHandler OnOpen;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<GameStateDataMessageEventArgs> OnGameStateMessage;
        public event EventHandler<ScoringDataMessageEventArgs> OnScoringMessage;
        public event EventHandler<ErrorEventArgs> OnError;

        public abstract void ConnectAsync();

        public abstract void CloseAsync(ushort code, string reason);

        public abstract void SendAsync(PhoneMessage message);

        /// <summary>
        /// ClientBinary raises every one of its events from inside Update, so handlers run on the
        /// thread that calls it.
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// The default releases nothing; ClientBinary overrides it to dispose its connection.
        /// </summary>
        public virtual void Dispose()
        {
        }

        // Event triggers

        protected virtual void TriggerOnOpen(EventArgs args)
        {
            if (OnOpen != null)
            {
                OnOpen(this, args);
            }
        }

        protected virtual void TriggerOnClose(CloseEventArgs args)
        {
            if (OnClose != null)
            {
                OnClose(this, args);
            }
        }

        protected virtual void TriggerOnGameStateMessage(GameStateDataMessageEventArgs args)
        {
            if (OnGameStateMessage != null)
            {
                OnGameStateMessage(this, args);
            }
        }

        protected virtual void TriggerOnScoringMessage(ScoringDataMessageEventArgs args)
        {
            if (OnScoringMessage != null)
            {
                OnScoringMessage(this, args);
            }
        }

        protected virtual void TriggerOnError(ErrorEventArgs args)
        {
            if (OnError != null)
            {
                OnError(this, args);
            }
        }
    }
}
