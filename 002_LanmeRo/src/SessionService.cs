/*
 * Keeps the player's login state and turns a Playground login into credentials for authorized web
 * requests. Login and Refresh both wait on _playgroundLoginDeferred, which the flow callbacks
 * create when a flow opens and settle when it closes. Refresh then builds the credentials from the
 * session info and posts once to the account service for a token. The results live in the shared
 * _credentials struct, which Logout and the editor flows clear; a null SessionTicket in it marks
 * the logged-out state. Overlapping Refresh calls share one pending promise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanmeRo;
using LightJSON;
using Playground;
using UnityEngine;
using UnityEngine.UI;
using uPromise;

public class SessionService : EventHandlerInterface
{
    /// <summary>
    /// Value type: it is copied when passed to Resolve, so callers get a snapshot, and default
    /// leaves every field null.
    /// </summary>
    public struct PlayerCredentials
    {
        public string SessionTicket;
        public string AuthorizationHeader;
        public string ProfileId;
        /// <summary>
        /// Filled from the otherPids array of the account response, not from the session info.
        /// </summary>
        public string[] OtherProfileIds;
        /// <summary>
        /// Null until the account request succeeds, and reset to null whenever the session ticket
        /// changes, which forces a new request.
        /// </summary>
        public string JmcsToken;
        public string Name;
    }

    private readonly IHttpEngine _httpEngine;
    private readonly ServiceLocator _serviceLocator;
    private readonly PlaygroundInitializer _playground;

    private PlayerCredentials _credentials = default(PlayerCredentials);
    private Deferred _loginDeferred;
    private Deferred<PlayerCredentials> _refreshDeferred;
    /// <summary>
    /// Starts as a pending deferred, so WaitForPlaygroundLogin waits instead of reading the session
    /// info until the first flow closes; null means no flow is pending.
    /// </summary>
    private Deferred<SessionInfo> _playgroundLoginDeferred = new Deferred<SessionInfo>();

    public SessionService(IHttpEngine httpEngine, ServiceLocator serviceLocator,
        PlaygroundInitializer playground)
    {
        _httpEngine = httpEngine;
        _serviceLocator = serviceLocator;
        _playground = playground;

        // Registers for flow callbacks, which create and settle _playgroundLoginDeferred.
        _playground.PlaygroundFacade.GetEventsClient().RegisterEventCallback(this);
    }

    public Promise Login()
    {
        // Each call replaces any pending _loginDeferred; the editor login buttons also settle this
        // same field.
        _loginDeferred = new Deferred();

        _playground.LaunchAuthentication();

        ((Promise)WaitForPlaygroundLogin())
            .Then(() =>
            {
                // Clearing the field after settling lets a later Login start fresh.
                _loginDeferred.Resolve();
                _loginDeferred = null;
            })
            .Fail(() =>
            {
                _loginDeferred.Reject();
                _loginDeferred = null;
            });

        return _loginDeferred.Promise;
    }

    public Promise Logout()
    {
        // A null ticket means no session, so there is nothing to log out of and the promise
        // resolves at once.
        if (_credentials.SessionTicket == null)
        {
            return PromiseFactory.StartNewDeferred<SessionInfo>((dfd) =>
            {
                dfd.Resolve();
            });
        }

        var deferred = new Deferred();

        var logoutFuture = _playground.PlaygroundFacade.GetAuthenticationClient().Logout(false);

        // StartCoroutine needs a MonoBehaviour, so the polling runs on the GlobalMonoBehaviour
        // singleton.
        Singleton<GlobalMonoBehaviour>.Instance.StartCoroutine(WaitForPlaygroundLogout(logoutFuture, deferred));

        return deferred.Promise;
    }

    private IEnumerator WaitForPlaygroundLogout(FutureVoid logoutFuture, Deferred deferred)
    {
        // StartCoroutine runs the body up to the first yield at once; yielding first means the
        // deferred settles a frame later at the earliest, after Logout has returned its promise.
        yield return null;

        // Checks once per frame until the future finishes.
        while (logoutFuture.IsProcessing())
        {
            yield return null;
        }

        // On failure the credentials are kept, so the player still counts as logged in.
        if (logoutFuture.HasFailed())
        {
            deferred.Reject();
            yield break;
        }

        // Resetting to default nulls SessionTicket, so a later Logout resolves at once and the
        // next RefreshJmcsSession rebuilds every field.
        _credentials = default(PlayerCredentials);

        deferred.Resolve();
    }

    public override void OnFlowOpened(Flows flow)
    {
        // Recreates the deferred only if none is pending, so callers already waiting on the
        // current one keep it.
        if (_playgroundLoginDeferred == null)
            _playgroundLoginDeferred = new Deferred<SessionInfo>();
    }

    public override void OnFlowClosed(Flows flow, bool flowClosedOnHardwareBack)
    {
        // Whatever flow closed, its outcome is read from the authentication client: a session
        // resolves the pending login with its info, anything else rejects it.
        var isAuthenticated = _playground.PlaygroundFacade.GetAuthenticationClient().IsAuthenticated();

        if (isAuthenticated)
        {
            var sessionInfo = _playground.PlaygroundFacade.GetAuthenticationClient().GetSessionInfo();
            if (_playgroundLoginDeferred != null)
            {
                _playgroundLoginDeferred.Resolve(sessionInfo);
            }
        }
        else
        {
            if (_playgroundLoginDeferred != null)
                _playgroundLoginDeferred.Reject();
        }

        // Nulling it makes later WaitForPlaygroundLogin calls read the session info directly until
        // another flow opens.
        _playgroundLoginDeferred = null;
    }

    public Promise<PlayerCredentials> Refresh()
    {
        // Overlapping calls share one pending refresh, so only one account request is in flight.
        if (_refreshDeferred != null)
            return _refreshDeferred.Promise;

        _refreshDeferred = new Deferred<PlayerCredentials>();
        // Read now: the chain's Finally clears the field, at once if every step settles at once.
        var promise = _refreshDeferred.Promise;

        // Waits for a Playground session, turns it into credentials with a token, then settles the
        // shared deferred; Finally clears the field so the next call starts a new refresh,
        // whatever the outcome.
        WaitForPlaygroundLogin()
            .Then(sessionInfo => RefreshJmcsSession(sessionInfo))
            .Then((credentials) =>
            {
                _refreshDeferred.Resolve(credentials);
            })
            .Fail(() =>
            {
                _refreshDeferred.Reject();
            }).Finally(() =>
            {
                _refreshDeferred = null;
            });

        return promise;
    }

    private Promise<SessionInfo> WaitForPlaygroundLogin()
    {
        // A pending flow takes precedence: callers wait for it to close.
        if (_playgroundLoginDeferred != null)
        {
            return _playgroundLoginDeferred.Promise;
        }
        else
        {
            // With no flow pending, an existing session resolves at once and a missing one rejects
            // at once.
            var sessionInfo = _playground.PlaygroundFacade.GetAuthenticationClient().GetSessionInfo();
            if (sessionInfo != null)
            {
                return PromiseFactory.StartNewDeferred<SessionInfo>((dfd) => dfd.Resolve(sessionInfo));
            }

            return PromiseFactory.StartNewDeferred<SessionInfo>((dfd) => dfd.Reject());
        }

    }

    private Promise<PlayerCredentials> RefreshJmcsSession(SessionInfo sessionInfo)
    {
        var deferred = new Deferred<PlayerCredentials>();

        // A new ticket replaces every session field and clears JmcsToken; the same ticket keeps
        // the cached token.
        if (_credentials.SessionTicket != sessionInfo.GetTicket())
        {
            _credentials.SessionTicket = sessionInfo.GetTicket();
            // The header is a fixed prefix plus the ticket and is reused for every authorized
            // request.
            _credentials.AuthorizationHeader = "Vallara_v1 " + _credentials.SessionTicket;
            _credentials.ProfileId = sessionInfo.GetProfileId().GetString();
            _credentials.JmcsToken = null;
            _credentials.Name = sessionInfo.GetNameOnPlatform();

            UnityEngine.Debug.Log("ProfileID: " + _credentials.ProfileId);
        }

        // A cached token resolves at once with a copy of _credentials, without any network call.
        if (_credentials.JmcsToken != null)
        {
            return PromiseFactory.StartNewDeferred<PlayerCredentials>((dfd) => dfd.Resolve(_credentials));
        }

        // The account request is authorized with the session header and returns the token.
        _serviceLocator.BuildJmcsRequest("account", 1, "/accounts")
            .Then(request =>
            {
                request.Method = HttpMethod.Post;
                request.Headers["Authorization"] = _credentials.AuthorizationHeader;

                return _httpEngine.Execute(request);
            })
            .Then((response) =>
            {
                // A missing token field is stored as an empty string, which is non-null and so
                // counts as cached on later calls with the same ticket.
                _credentials.JmcsToken = response.Body.GetFieldAsString("token", string.Empty);
                _credentials.OtherProfileIds = response.Body.GetFieldAsArray("otherPids").Select(pid => pid.AsString()).ToArray();

                UnityEngine.Debug.Log("JMCS Token received: " + !string.IsNullOrEmpty(_credentials.JmcsToken));
                UnityEngine.Debug.Log("Other PIDs: " + string.Join(", ", _credentials.OtherProfileIds));

                // Resolves with a copy of the struct.
                deferred.Resolve(_credentials);
            })
            .Fail(() =>
            {
                deferred.Reject();
            });

        return deferred.Promise;
    }

    #region Editor

    /// <summary>
    /// Shows a username and password form prefilled from PlayerPrefs; its buttons settle
    /// _loginDeferred, so the field must already be set, as Login does, before either button is
    /// pressed.
    /// </summary>
    private void EditorDisplayLoginFlow()
    {
        var login = UIBuilderScript.Instance.BuildUPlayLogin();

        var username = login.transform.Find("InputField_Username").GetComponent<InputField>();
        var password = login.transform.Find("InputField_Passwd").GetComponent<InputField>();

        username.text = PlayerPrefs.GetString("uplay-login");
        password.text = PlayerPrefs.GetString("uplay-password");

        login.transform.Find("btn_LogIn").GetComponent<Button>().onClick.AddListener(() =>
        {
            Debug.Log("Login with " + username.text);

            PlayerPrefs.SetString("uplay-login", username.text);
            PlayerPrefs.SetString("uplay-password", password.text);

            UIManagerScript.Instance.DisplayAppPopupScreen(null);

            _serviceLocator.BuildUbiservicesRequest(2, "/profiles/sessions")
                .Then(request =>
                {
                    // Basic auth value: the UTF-8 bytes of username:password in Base64, e.g. user
                    // a and password b give a:b and then YTpi.
                    var credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username.text + ":" + password.text));

                    request.Method = HttpMethod.Post;
                    request.Headers["Authorization"] = "Basic " + credentials;
                    // The request body is an empty JSON object.
                    request.PostData = new JSON(JSON.ValueType.OBJECT);

                    return _httpEngine.Execute(request);
                })
                .Then((response) =>
                {
                    // Fields missing from the response become empty strings; JmcsToken keeps its
                    // previous value.
                    _credentials.SessionTicket = response.Body.GetFieldAsString("ticket", string.Empty);
                    _credentials.AuthorizationHeader = "Vallara_v1 " + _credentials.SessionTicket;
                    _credentials.ProfileId = response.Body.GetFieldAsString("profileId", string.Empty);
                    _credentials.Name = response.Body.GetFieldAsString("nameOnPlatform", string.Empty);

                    var errorPopup = UIBuilderScript.Instance.BuildErrorPopup("Login successful");

                    UIManagerScript.Instance.DisplayAppPopupScreen(errorPopup, 3);

                    _loginDeferred.Resolve();
                    _loginDeferred = null;
                })
                .Fail(() =>
                {
                    var errorPopup = UIBuilderScript.Instance.BuildErrorPopup("Login failed");

                    UIManagerScript.Instance.DisplayAppPopupScreen(errorPopup, 3);

                    _loginDeferred.Reject();
                    _loginDeferred = null;
                });

        });

        login.transform.Find("Top Menu/Back").GetComponent<Button>().onClick.AddListener(() =>
        {
            UIManagerScript.Instance.DisplayAppPopupScreen(null);

            // Backing out rejects the pending login.
            _loginDeferred.Reject();
            _loginDeferred = null;
        });

        UIManagerScript.Instance.DisplayAppPopupScreen(login);
    }

    private Promise EditorDisplayLogoutFlow()
    {
        // Only the local credentials are cleared; no request is sent.
        _credentials = default(PlayerCredentials);

        return PromiseFactory.StartNewDeferred<PlayerCredentials>((dfd) =>
        {
            dfd.Resolve();
        });
    }

    private Promise<PlayerCredentials> EditorRefresh()
    {
        // Without a ticket from the editor login there is nothing to exchange, so it rejects.
        if (_credentials.SessionTicket == null)
        {
            return PromiseFactory.StartNewDeferred<PlayerCredentials>((dfd) => dfd.Reject());
        }

        if (_credentials.JmcsToken != null)
        {
            return PromiseFactory.StartNewDeferred<PlayerCredentials>((dfd) => dfd.Resolve(_credentials));
        }

        var deferred = new Deferred<PlayerCredentials>();

        // Same account request as RefreshJmcsSession, but no ticket is compared, so a cached token
        // stays until logout clears it.
        _serviceLocator.BuildJmcsRequest("account", 1, "/accounts")
            .Then(request =>
            {
                request.Method = HttpMethod.Post;
                request.Headers["Authorization"] = _credentials.AuthorizationHeader;

                return _httpEngine.Execute(request);
            })
            .Then((response) =>
            {
                _credentials.JmcsToken = response.Body.GetFieldAsString("token", string.Empty);
                _credentials.OtherProfileIds = response.Body.GetFieldAsArray("otherPids").Select(pid => pid.AsString()).ToArray();

                UnityEngine.Debug.Log("JMCS Token received: " + !string.IsNullOrEmpty(_credentials.JmcsToken));
                UnityEngine.Debug.Log("Other PIDs: " + string.Join(", ", _credentials.OtherProfileIds));

                deferred.Resolve(_credentials);
            })
            .Fail(() =>
            {
                deferred.Reject();
            });

        return deferred.Promise;
    }

    #endregion
}
