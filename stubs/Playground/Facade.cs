// Stand-in for the Playground sign-in SDK (Playground.Facade and its clients): plain stand-in, one local user per run, futures complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Playground
{
    public abstract class EventHandlerInterface : IDisposable
    {
        public virtual void OnAuthenticationSucceeded(Credentials credentials) { }
        public virtual void OnFirstPartyConnected(AccountType accountType, string firstPartyId) { }
        public virtual void OnLogoutSucceeded() { }
        public virtual void OnFlowOpened(Flows flow) { }
        public virtual void OnFlowClosed(Flows flow, bool flowClosedOnHardwareBack) { }
        public virtual void Dispose() { }
    }

    public class Facade
    {
        private readonly EventsClient _events = new EventsClient();
        private readonly AuthenticationClient _authentication;
        private readonly ProfileClient _profile;
        private readonly ApplicationClient _application;
        private readonly AnalyticsClient _analytics = new AnalyticsClient();

        internal Facade(UbiServices.Facade ubiservices)
        {
            _authentication = new AuthenticationClient(_events, ubiservices);
            _profile = new ProfileClient(_authentication);
            _application = new ApplicationClient(_authentication);
        }

        public EventsClient GetEventsClient() { return _events; }
        public AuthenticationClient GetAuthenticationClient() { return _authentication; }
        public ProfileClient GetProfileClient() { return _profile; }
        public ApplicationClient GetApplicationClient() { return _application; }
        public AnalyticsClient GetAnalyticsClient() { return _analytics; }

        // A flow is the SDK's screen: it opens, signs the user in if asked (the sign-in succeeds at once), and closes.
        internal void RunFlow(Flows flow, bool signIn)
        {
            _events.Raise(handler => handler.OnFlowOpened(flow));
            if (signIn)
                _authentication.SignIn();
            _events.Raise(handler => handler.OnFlowClosed(flow, false));
        }
    }

    public class EventsClient
    {
        private readonly List<EventHandlerInterface> _handlers = new List<EventHandlerInterface>();

        public void RegisterEventCallback(EventHandlerInterface handler) { _handlers.Add(handler); }

        public void UnregisterEventCallback(EventHandlerInterface handler) { _handlers.Remove(handler); }

        internal void Raise(Action<EventHandlerInterface> handlerEvent)
        {
            foreach (var handler in _handlers.ToList())
                handlerEvent(handler);
        }
    }

    // The session is the one of the services SDK's facade, so both facades report the same.
    public class AuthenticationClient
    {
        // One user per run: every sign-in gives the same ticket and profile id.
        private static readonly SessionInfo RunSession = new SessionInfo("ticket-" + System.Guid.NewGuid().ToString("N"), new Guid(System.Guid.NewGuid().ToString()), "Dancer");

        private readonly EventsClient _events;
        private readonly UbiServices.Facade _ubiservices;

        internal AuthenticationClient(EventsClient events, UbiServices.Facade ubiservices)
        {
            _events = events;
            _ubiservices = ubiservices;
        }

        public bool IsAuthenticated() { return _ubiservices.Session != null; }

        // A session never expires in the stand-in; without one there is nothing live.
        public bool IsSessionExpired() { return _ubiservices.Session == null; }

        public SessionInfo GetSessionInfo() { return _ubiservices.Session; }

        // The stand-in remembers no account between runs, so the flag changes nothing.
        public FutureVoid Logout(bool option = false)
        {
            if (_ubiservices.Session == null)
                return new FutureVoid("No session to log out of");
            _ubiservices.Session = null;
            _events.Raise(handler => handler.OnLogoutSucceeded());
            return new FutureVoid(null);
        }

        internal void SignIn()
        {
            _ubiservices.Session = RunSession;
            _events.Raise(handler => handler.OnAuthenticationSucceeded(new Credentials(AccountType.AccountType_Uplay)));
        }
    }

    public class ProfileClient
    {
        private readonly AuthenticationClient _authentication;

        internal ProfileClient(AuthenticationClient authentication) { _authentication = authentication; }

        // An empty id asks for the signed-in user, the only profile the stand-in knows. The second argument changes nothing.
        public FutureUplayProfile GetUserProfile(Guid profileId, uint option)
        {
            SessionInfo session = _authentication.GetSessionInfo();
            if (session == null)
                return new FutureUplayProfile(null, "Not signed in");
            if (profileId.GetString() != new Guid().GetString() && profileId.GetString() != session.GetProfileId().GetString())
                return new FutureUplayProfile(null, "Unknown profile " + profileId.GetString());
            return new FutureUplayProfile(new UplayProfile(new Profile(session.GetNameOnPlatform(), session.GetProfileId())), null);
        }
    }

    public class ApplicationClient
    {
        private readonly AuthenticationClient _authentication;

        internal ApplicationClient(AuthenticationClient authentication) { _authentication = authentication; }

        public FutureApplicationUsedVector GetApplicationUsed()
        {
            return new FutureApplicationUsedVector(_authentication.IsAuthenticated() ? null : "Not signed in");
        }
    }

    public class AnalyticsClient
    {
        public void SendEvent(string name, string json) { Debug.Log("[Analytics] " + name + " " + json); }
    }
}
