// Stand-in for the UbiServices SDK (UbiServices.ubiservices, Facade, String, GameConfig, async results): plain stand-in whose calls complete at once.
using System;
using UnityEngine;

namespace UbiServices
{
    public static class ubiservices
    {
        private static bool _initialized;

        public static void initializeSdk() { _initialized = true; }

        public static ConfigureResult configureSDK(GameConfig config)
        {
            if (!_initialized)
                return ConfigureResult.SDK_NOT_INITIALIZED;
            Debug.Log("[UbiServices] Configured for application " + config.ApplicationId + ", build " + config.BuildId);
            return ConfigureResult.SUCCESS;
        }
    }

    public enum ConfigureResult { SUCCESS, SDK_NOT_INITIALIZED }

    public class String : IDisposable
    {
        private readonly string _value;

        public String(string value) { _value = value; }

        public string getUtf8() { return _value; }

        public void Dispose() { }
    }

    public class ApplicationId : IDisposable
    {
        internal readonly string Value;

        public ApplicationId(String id) { Value = id.getUtf8(); }

        public void Dispose() { }
    }

    public class GameConfig : IDisposable
    {
        internal readonly string ApplicationId;
        internal readonly string BuildId;

        public GameConfig(ApplicationId applicationId, String buildId)
        {
            ApplicationId = applicationId.Value;
            BuildId = buildId.getUtf8();
        }

        public void Dispose() { }
    }

    public class PlayerCredentials : IDisposable
    {
        internal readonly string UserId;

        // The stand-in checks no password.
        public PlayerCredentials(String userId, String password) { UserId = userId.getUtf8(); }

        public void Dispose() { }
    }

    // The session lives here; the Playground facade built on this one signs in and out through it.
    public class Facade : IDisposable
    {
        internal Playground.SessionInfo Session;

        public sdk_AsyncResult_Empty createSession(PlayerCredentials credentials)
        {
            Session = new Playground.SessionInfo("ticket-" + Guid.NewGuid().ToString("N"), new Playground.Guid(Guid.NewGuid().ToString()), credentials.UserId);
            return new sdk_AsyncResult_Empty(null);
        }

        public sdk_AsyncResult_Empty deleteSession()
        {
            if (Session == null)
                return new sdk_AsyncResult_Empty("No session to delete");
            Session = null;
            return new sdk_AsyncResult_Empty(null);
        }

        public AuthenticationClient getAuthenticationClient() { return new AuthenticationClient(this); }

        public ApplicationClient getApplicationClient() { return new ApplicationClient(this); }

        public void Dispose() { }

        // Nested, so that it does not clash with Playground.AuthenticationClient where both namespaces are used.
        public class AuthenticationClient
        {
            private readonly Facade _facade;

            internal AuthenticationClient(Facade facade) { _facade = facade; }

            public Playground.SessionInfo getSessionInfo() { return _facade.Session; }
        }
    }

    public class ApplicationClient
    {
        private readonly Facade _facade;

        internal ApplicationClient(Facade facade) { _facade = facade; }

        // The stand-in knows no applications: with a session the answer is an empty list.
        public sdk_AsyncResult_Vector_ApplicationInfo getMetadata(ApplicationsFilter filter)
        {
            return new sdk_AsyncResult_Vector_ApplicationInfo(_facade.Session == null ? "No session" : null);
        }

        public class ApplicationsFilter { }
    }

    public class ErrorDetails
    {
        public readonly String m_description;

        internal ErrorDetails(string description) { m_description = new String(description); }
    }

    // A result of the stand-in is complete when it is made: it failed if it has an error.
    public class AsyncResult : IDisposable
    {
        private readonly ErrorDetails _error;

        internal AsyncResult(string error) { _error = error == null ? null : new ErrorDetails(error); }

        // Waits until complete and says whether it completed.
        public bool wait() { return true; }
        public bool isProcessing() { return false; }
        public bool hasSucceeded() { return _error == null; }
        public bool hasFailed() { return _error != null; }
        public ErrorDetails getError() { return _error; }
        public void Dispose() { }
    }

    public class sdk_AsyncResult_Empty : AsyncResult
    {
        internal sdk_AsyncResult_Empty(string error) : base(error) { }
    }

    public class sdk_AsyncResult_Vector_ApplicationInfo : AsyncResult
    {
        internal sdk_AsyncResult_Vector_ApplicationInfo(string error) : base(error) { }
    }
}
