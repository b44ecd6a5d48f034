/*
 * Sends HTTP requests through BestHTTP to a PHP gateway and a Node gateway, and wraps each server
 * endpoint in a method that passes the reply to UserManager, ServerManager, GridManager,
 * ProfileManager or the caller. Relative paths get a gateway prefix, then DoRequest builds the
 * request, adds app and auth headers, sends form fields, and turns the outcome into one (success,
 * data) callback. A 401 or 403 reply clears the stored user, logs in again and replays the
 * request. Profile values given to UpdateUser before login are queued and sent by Login. Several
 * calls answer (true, null) from a cache without touching the network.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using BestHTTP;
using System.Collections.Specialized;
using System.Collections.Generic;
using Newtonsoft.Json;
using Calvovo.Managers;

/// <summary>
/// Singleton manager providing API Rest call (implemented using native http plugin)
/// </summary>
public class ApiManager : MonoBehaviour
{
    /// <summary>
    /// Base URLs for the two backends; Setup copies the two production values into phpGateway and
    /// nodeGateway.
    /// </summary>
    public string phpGatewayProd = "https://www.app-api.example";
    public string nodeGatewayProd = "https://node.app-api.example";
    public string phpGatewayDev = "https://dev.app-api.example";
    public string nodeGatewayDev = "http://nodejs.dev.app-api.example:8080";

    /// <summary>
    /// Backing field of the singleton, set by Awake or by the Instance getter.
    /// </summary>
    private static ApiManager instance;

    /// <summary>
    /// Gateways in use; the GET and POST helpers prepend them to any URL that does not start with
    /// "http".
    /// </summary>
    public string phpGateway;
    public string nodeGateway;

    /// <summary>
    /// Automatic re-logins left for 401 and 403 replies; it is only decremented, so after three
    /// re-logins in the instance's life the auth failure reaches the caller.
    /// </summary>
    private int authRetryLeft = 3;

    /// <summary>
    /// Key/value pairs for /user/update that were given while not logged in; null when nothing is
    /// queued.
    /// </summary>
    private Dictionary<string, string> UserValues;

    /// <summary>
    /// data is the response body, an error message, "TIMEOUT", or null when a cached result is
    /// reported.
    /// </summary>
    public delegate void HTTPCallbackDelegate(bool success, string jsonData);

    public bool DebugMode {
        get {
            return false;
        }
        set {
            PlayerPrefs.SetString ("DEBUG_MODE", value ? "Y" : "N");
        }
    }

    // singleton instance
    public static ApiManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<ApiManager> ();
                if (instance == null) {
                    // AddComponent runs Awake at once, which stores the new component in instance
                    // and calls Setup before this assignment stores the same reference;
                    // HideAndDontSave keeps the object out of the hierarchy and out of saved
                    // scenes.
                    instance = new GameObject() { hideFlags = HideFlags.HideAndDontSave }.AddComponent<ApiManager> ();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Writes through the static instance rather than this, so when Awake destroys a duplicate, the
    /// call reconfigures the surviving instance. MaxConnectionPerServer 1 makes requests to the
    /// same host go one at a time.
    /// </summary>
    public void Setup() {
        // configure BestHTTP timeout
        HTTPManager.MaxConnectionPerServer = 1;
        HTTPManager.ConnectTimeout = TimeSpan.FromSeconds (6);
        HTTPManager.RequestTimeout = TimeSpan.FromSeconds (12);

        // The setter rewrites the same 6 s and 12 s timeouts set just above.
        instance.SimulateNoNetwork = false;

        instance.phpGateway = instance.phpGatewayProd;
        instance.nodeGateway = instance.nodeGatewayProd;

    }

    public void GotoAppStore ()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.app");
    }

    /// <summary>
    /// The first component keeps itself as the singleton and survives scene loads; any later one
    /// destroys its own GameObject, but Setup still runs.
    /// </summary>
    public virtual void Awake ()
    {
        // Make the game object persistent
        DontDestroyOnLoad(gameObject);

        if (ApiManager.instance == null) {
            ApiManager.instance = this;
        }
        else {
            Destroy(gameObject);
        }

        Setup();
    }



    public void PhpGET (string url, HTTPCallbackDelegate callback = null)
    {
        // Both "http" and "https" URLs match and are used as given.
        if (!url.StartsWith ("http")) {
            url = this.phpGateway + url;
        }
        GET(url, callback);
    }

    /// <summary>
    /// Prefixes the Node gateway before calling GET, which would otherwise prepend the PHP gateway
    /// to a relative path.
    /// </summary>
    public void NodeGET (string url, HTTPCallbackDelegate callback = null)
    {
        if (!url.StartsWith ("http")) {
            url = this.nodeGateway + url;
        }
        GET(url, callback);
    }

    /// <summary>
    /// Sends no form fields; relative paths go to the PHP gateway.
    /// </summary>
    public void GET (string url, HTTPCallbackDelegate callback = null)
    {
        if (!url.StartsWith ("http")) {
            url = this.phpGateway + url;
        }
        Debug.Log ("ApiManager GET " + url);
        DoRequest (url, null, callback, HTTPMethods.Get);
    }

    public void PhpPOST (string url, NameValueCollection postData, HTTPCallbackDelegate callback = null)
    {
        if (!url.StartsWith ("http")) {
            url = this.phpGateway + url;
        }
        DoRequest (url, postData, callback, HTTPMethods.Post);
    }

    public void NodePOST (string url, NameValueCollection postData, HTTPCallbackDelegate callback = null)
    {
        if (!url.StartsWith ("http")) {
            url = this.nodeGateway + url;
        }
        DoRequest (url, postData, callback, HTTPMethods.Post);
    }

    /// <summary>
    /// The lambda runs when BestHTTP ends the request. success is true only for the Finished state
    /// with a 2xx status and a body whose success field is not false. Headers and fields are added
    /// after the request is built but before Send. addHeaders false leaves out the app and Authkey
    /// headers.
    /// </summary>
    public void DoRequest (string url, NameValueCollection postData, HTTPCallbackDelegate callback = null, HTTPMethods method = HTTPMethods.Post, bool addHeaders = true)
    {
        Debug.Log ("ApiManager - POST() url=" + url);
        HTTPRequest request = new HTTPRequest (new Uri (url), method, (HTTPRequest req, HTTPResponse resp) => {
            Debug.Log ("ApiManager - POST() request state=" + req.State);
            bool isCallback = false;
            bool success = false;
            string data = string.Empty;

            // Any state other than Finished, Error or the two timeouts goes to default and never
            // invokes the callback.
            switch (req.State) {
                case HTTPRequestStates.Finished : {
                    isCallback = true;
                    data = resp.DataAsText;

                    Debug.Log ("ApiManager - POST() response=" + data + " status=" + resp.StatusCode);

                    // The request is replayed with the same arguments once Login succeeds.
                    // AddGenericHeaders runs again on the replay, so it carries the new token.
                    // When no retries are left, the reply falls through to the parsing below and
                    // ends as success=false through the status check.
                    if (resp.StatusCode == 401 || resp.StatusCode == 403) {
                        if (authRetryLeft > 0) {
                            authRetryLeft --;
                            // Clearing UserID makes Login skip its cached branch and post to
                            // /user/login; clearing the token removes Authkey from that login
                            // request.
                            UserManager.Instance.UserID = 0;
                            UserManager.Instance.AuthToken = null;
                            Login (delegate(bool loginSuccess, string loginJsonData) {
                                if (loginSuccess) {
                                    // The replay gets the original callback, so the caller still
                                    // receives one answer for the request.
                                    DoRequest (url, postData, callback, method, addHeaders);
                                }
                                else if (callback != null) {
                                    callback.Invoke (false, "{\"error\":\"Auth failed\"}");
                                }
                            });
                            // Skips the callback for this 401/403 response; the replay or the
                            // failed login answers instead.
                            return;
                        }
                    }

                    // The body is read as { success, error }. A missing "success" keeps its
                    // default of true, and a non-false success passes the raw body through. A
                    // non-empty error replaces data only when success is false. A status outside
                    // 2xx is a failure whatever the body says.
                    try {
                        var definition = new { success = (bool?) true, error = string.Empty };
                        var json = JsonConvert.DeserializeAnonymousType (data, definition);
                        success = json.success ?? true;
                        // Example: {"success":false} with no error field keeps the raw body as
                        // data, while {"success":false,"error":"bad"} gives data "bad".
                        if (! success && json.error != string.Empty && json.error != null) {
                            data = json.error;
                        }
                    }
                    catch {
                        // A body that is not JSON counts as success, so plain-text replies with a
                        // 2xx status reach the callback as success=true.
                        success = true;
                    }
                    // Example: status 500 with body {"success":true} gives success=false with the
                    // raw body as data.
                    if (resp.StatusCode < 200 || resp.StatusCode >= 300) {
                        success = false;
                    }
                    break;
                }
                case HTTPRequestStates.Error : {
                    isCallback = true;
                    success = false;
                    // Falls back to the text "Error" when BestHTTP gives no exception.
                    data = (req.Exception != null ? req.Exception.Message : "Error");
                    Debug.LogError ("ApiManager - POST() error=" + data);
                    break;
                }
                case HTTPRequestStates.ConnectionTimedOut :
                case HTTPRequestStates.TimedOut : {
                    isCallback = true;
                    success = false;
                    // Both timeout states pass the literal "TIMEOUT" as data.
                    data = "TIMEOUT";
                    break;
                }
                default : {
                    break;
                }
            }
            
            if (isCallback && callback != null) {
                // An exception thrown by the callback is logged here and does not propagate out of
                // the request handler.
                try {
                    callback.Invoke (success, data);
                }
                catch (Exception ex) {
                    Debug.LogException (ex);
                }
            }
        });
        if (addHeaders) {
            AddGenericHeaders (request);
        }
        // The fields are sent as form data, and a null value is sent as the text "null".
        if (postData != null && postData.Count > 0) {
            foreach (string key in postData.AllKeys) {
                request.AddField (key, postData[key] == null ? "null" : postData[key]);
            }
        }
        request.Send ();
    }



    /// <summary>
    /// Reads the token when the request is built, so a request replayed after re-login carries the
    /// new token; Authkey is left out when the token is null or empty.
    /// </summary>
    private void AddGenericHeaders (HTTPRequest request)
    {
        request.AddHeader ("Appid", "1");
        request.AddHeader ("Deviceplatform", Application.platform.ToString ());
        request.AddHeader ("Clientversion", "1.3.13");
        if (UserManager.Instance.AuthToken != null && UserManager.Instance.AuthToken != string.Empty) {
            request.AddHeader ("Authkey", UserManager.Instance.AuthToken);
        }
    }

    public bool IsLoggedIn ()
    {
        // The auth retry in DoRequest sets UserID to 0, so this returns false until HandleLogin
        // stores an id again.
        return (UserManager.Instance.UserID != 0);
    }

    /// <summary>
    /// Computed once per instance and reused by status, login and push registration.
    /// </summary>
    private string _deviceId = null;
    public string GetDeviceId ()
    {
        if (_deviceId == null) {
            _deviceId = DeviceUtil.GenerateDeviceUniqueIdentifier(false);
            Debug.Log ("ApiManager - GetDeviceId() " + _deviceId);
        }
        return _deviceId;
    }

    //------------------------------------------------
    // Wrapped API Rest calls
    //------------------------------------------------

    public void GetStatus (HTTPCallbackDelegate callback = null)
    {
        // Posts the device id. On a JSON reply, the callback gets just the status string, for
        // example "STATUS_MAINTENANCE", in place of the raw body.
        string deviceId = GetDeviceId ();
        Debug.Log ("Get App Status...");

        var data = new NameValueCollection ();
        data.Add ("id", deviceId);
        PhpPOST ("/status", data, (bool success, string jsonData) => {
            // Fields missing from the reply keep these defaults: cacheVersion 0 and forceBoot
            // "N". A reply that is not JSON counts as a failure.
            var definition = new { status = String.Empty, cacheVersion = 0 , forceBoot = "N"};
            // Starts from the defaults, so json is never null when parsing is skipped.
            var json = definition;
            if (success) {
                try {
                    json = JsonConvert.DeserializeAnonymousType(jsonData, definition);
                }
                catch (JsonException) {
                    // Only JsonException is caught here; DoRequest has already marked non-JSON 2xx
                    // bodies as success.
                    success = false;
                }
            }
            if (success) {
                switch (json.status) {
                    case "STATUS_OK" :
                        break;
                    case "STATUS_MAINTENANCE" :
                        break;
                    case "STATUS_VERSION_OUTDATED" :
                        break;
                }
                jsonData = json.status;

                // Example: stored CacheVersion 3 and reply cacheVersion 4 clears game data; an
                // equal version clears it only when forceBoot is "Y".
                if (PlayerPrefs.GetInt ("CacheVersion", 0) != json.cacheVersion || json.forceBoot == "Y") {
                    ServerManager.Instance.ClearGameData ();
                }
                // Stored on every successful status, so the next call compares against this reply.
                PlayerPrefs.SetInt ("CacheVersion", json.cacheVersion);
            }
            Debug.Log("GetStatus : success=" + success + " jsonData=" + jsonData);

            if(callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void Login (HTTPCallbackDelegate callback = null)
    {
        Debug.Log ("Login device platform = " + Application.platform + " UserId=" + UserManager.Instance.UserID);
        // A non-zero UserID answers (true, null) at once with no request.
        if (UserManager.Instance.UserID != 0) {
            Debug.Log ("Login fetched from cache - UserId=" + UserManager.Instance.UserID);
            if (callback != null) {
                callback.Invoke (true, null);
            }

            // Profile values queued before login in UpdateUser are flushed after either path, and
            // the queue is emptied once they are sent.
            this.UpdateUser(this.UserValues);
            return;
        }

        string deviceId = GetDeviceId ();
        Debug.Log ("Login device #" + deviceId);

        var data = new NameValueCollection ();
        data.Add ("id", deviceId);

        String gaid = DeviceUtil.GetAdvertisingIdentifier();

        // The advertising id is sent only when it is non-empty.
        if (!string.IsNullOrEmpty(gaid))
        {
            data.Add("gaid", gaid);
        }

        // Every login from this method uses guest mode keyed on the device id.
        data.Add ("mode", "guest");
        PhpPOST ("/user/login", data, (bool success, string jsonData) => {
            if (success) {
                // HandleLogin receives the reply body and is called only on success.
                UserManager.Instance.HandleLogin (jsonData);
            }
            Debug.Log("Login : success=" + success + " userId=" + UserManager.Instance.UserID);

            if (callback != null) {
                callback.Invoke (success, jsonData);
            }

            // Runs after the callback and also after a failed login; UpdateUser keeps the queue
            // when still not logged in.
            this.UpdateUser(this.UserValues);
        });
    }

    public void SendToken (string token, HTTPCallbackDelegate callback = null)
    {
        var data = new NameValueCollection ();
        data.Add ("token", token);
        data.Add ("hardDeviceId", GetDeviceId ());
        // Both branches forward the same result, so the callback sees every outcome.
        PhpPOST ("/push/register", data, (bool success, string jsonData) => {
            Debug.Log ("SendToken success= " + success + ", data=" + jsonData);
            if (success) {
                if(callback != null) {
                    callback.Invoke (success, jsonData);
                }
            }
            else {
                if(callback != null) {
                    callback.Invoke (success, jsonData);
                }

            }
        });
    }

    public void ResetGrids (HTTPCallbackDelegate callback = null)
    {
        // userId and drawId travel in the query string and there are no form fields. On success
        // GameData is set to null before GetGameData runs, and its result reaches the callback.
        PhpPOST ("/grid/delUserGrid?userId=" + UserManager.Instance.UserID + "&drawId=" + ServerManager.Instance.DrawId, null, (bool success, string jsonData) => {
            Debug.Log ("ResetGrids : data=" + jsonData);
            if (success) {
                ServerManager.Instance.GameData = null;
                GetGameData (callback);
            }
            else if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void GetGameData (HTTPCallbackDelegate callback = null)
    {
        // Cache path: replays the stored game data with fromCache true, then loads grids; the
        // callback gets (true, null) whatever the grid load returns.
        if (ServerManager.Instance.IsGameDataValid ()) {
            Debug.Log ("GameData fetched from cache");
            ServerManager.Instance.HandleGameData (ServerManager.Instance.GameData, /* fromCache */ true);
            GetCurrentGrids(delegate(bool success2, string jsonData2) {
                if (callback != null) {
                    callback.Invoke (true, null);
                }
            });
            return;
        }

        PhpPOST ("/boot", null, (bool success, string jsonData) => {
            Debug.Log ("GetGameData : data=" + jsonData);
            if (success) {
                ServerManager.Instance.HandleGameData (jsonData);
                // The raw boot reply is kept in PlayerPrefs under "GameData".
                PlayerPrefs.SetString ("GameData", jsonData);
            }
            // Grids are loaded even when /boot failed, and the callback gets the boot result
            // rather than the grid result.
            GetCurrentGrids(delegate(bool success2, string jsonData2) {
                if (callback != null) {
                    callback.Invoke (success, jsonData);
                }
            });
        });
    }

    public void GetCurrentGrids (HTTPCallbackDelegate callback = null)
    {

        // The cache is loaded first; a request is made only if GridsLoaded is still false
        // afterwards.
        GridManager.Instance.LoadFromCache();

        if (GridManager.Instance.GridsLoaded)
        {
            if(callback != null) {
                callback.Invoke (true, null);
            }
            return;
        }

        var data = new NameValueCollection ();
        data.Add ("drawId", ServerManager.Instance.DrawId.ToString ());
        data.Add ("userId", UserManager.Instance.UserID.ToString ());
        PhpPOST ("/grid/getUserGrid", data, (bool success, string jsonData) => {
            Debug.Log ("GetCurrentGrids : data=" + jsonData);

            if (success) {
                GridManager.Instance.LoadFromJson(jsonData);
            }

            if(callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void GetHistory (HTTPCallbackDelegate callback = null, int offset = 0, int limit = 0)
    {

        // Once HistoryCompleted is set, no more pages are requested and the callback gets (true,
        // null).
        if (GridManager.Instance.HistoryCompleted)
        {
            if(callback != null) {
                callback.Invoke (true, null);
            }
            return;
        }

        var data = new NameValueCollection ();
        data.Add ("userId", UserManager.Instance.UserID.ToString ());
        data.Add ("offset", offset.ToString());
        // The default limit of 0 is sent as "0"; offset and limit also go to HandleHistory with
        // the reply.
        data.Add ("limit", limit.ToString());
        data.Add ("excludeCurrentDraw", "Y");
        PhpPOST ("/grid/getLastUserGrid", data, (bool success, string jsonData) => {
            Debug.Log ("GetHistory : data=" + jsonData);

            if (success) {
                GridManager.Instance.HandleHistory(jsonData, offset, limit);
            }

            if(callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void GetNextDraw(HTTPCallbackDelegate callback = null)
    {
        // Relative path through GET, so it goes to the PHP gateway.
        GET("/draw/getCurrent", (bool success, string jsonData) => {
            Debug.Log("GetNextDraw : data=" + jsonData);
            if (callback != null)
            {
                callback.Invoke(success, jsonData);
            }
        });
    }

    public void PostGrid (Calvovo.Managers.Grid g, bool noAdGrid = false, HTTPCallbackDelegate callback = null)
    {
        // SphereIds needs at least 7 entries, or GetRange throws. Example: [3,14,22,35,41,2,9]
        // sends balls "[3,14,22,35,41]" and zodiacs "[2,9]" as JSON text fields.
        List<int> balls = g.SphereIds.GetRange(0, 5);
        List<int> zodiacs = g.SphereIds.GetRange(5, 2);

        var data = new NameValueCollection ();
        data.Add ("drawId", ServerManager.Instance.DrawId.ToString ());
        data.Add ("balls", JsonConvert.SerializeObject(balls));
        data.Add ("zodiacs", JsonConvert.SerializeObject(zodiacs)); 
        data.Add ("noAdGridFlg", noAdGrid ? "Y" : "N");
        PhpPOST ("/grid/addUserGrid", data, (bool success, string jsonData) => {
            Debug.Log ("PostGrid : success=" + success);
            if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void SaveProfile (HTTPCallbackDelegate callback = null)
    {
        var data = new NameValueCollection ();
        // Only null fields are left out; an empty string is still sent and can overwrite a stored
        // value.
        if (ProfileManager.Instance.LastName != null) {
            data.Add ("lastName", ProfileManager.Instance.LastName);
        }
        if (ProfileManager.Instance.FirstName != null) {
            data.Add ("firstName", ProfileManager.Instance.FirstName);
        }
        if (ProfileManager.Instance.Sex != null) {
            data.Add ("sex", ProfileManager.Instance.Sex);
        }
        if (ProfileManager.Instance.Email != null) {
            data.Add ("email", ProfileManager.Instance.Email);
        }
        if (ProfileManager.Instance.BirthDate != null) {
            data.Add ("birthDate", ProfileManager.Instance.BirthDate);
        }
        if (ProfileManager.Instance.Address != null) {
            data.Add ("address", ProfileManager.Instance.Address);
        }
        if (ProfileManager.Instance.Country != null) {
            data.Add ("country", ProfileManager.Instance.Country);
        }
        if (ProfileManager.Instance.City != null) {
            data.Add ("city", ProfileManager.Instance.City);
        }
        if (ProfileManager.Instance.ZipCode != null) {
            data.Add ("zipCode", ProfileManager.Instance.ZipCode);
        }
        if (ProfileManager.Instance.Phone != null) {
            data.Add ("phone", ProfileManager.Instance.Phone);
        }

        // With every field null, no request is made and the callback gets (false, "no data").
        if (data.Count == 0) {
            if(callback != null) {
                callback.Invoke (false, "no data");
            }
            return;
        }

        PhpPOST ("/user/setProfile", data, (bool success, string jsonData) => {
            Debug.Log ("SaveProfile : success=" + success);
            if (success) {
                // The local cache is saved only after the server accepts the profile.
                ProfileManager.Instance.SaveInCache();
            }

            if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void UpdateUser (Dictionary<String, String> values)
    {
        // Null or empty input does nothing, including a null queue passed by Login.
        if (values == null || values.Count == 0) {
            return;
        }

        // Before login, values are queued in UserValues to send later; a key queued again keeps
        // its latest value. Flushing the queue before login leaves it as it is.
        if (!IsLoggedIn()) {
            if (this.UserValues == null)
            {
                this.UserValues = new Dictionary<string, string>();
            }
            // When Login flushes the queue while still not logged in, the queue is left as it is
            // rather than merged into itself.
            if (values == this.UserValues)
            {
                return;
            }
            foreach (KeyValuePair<string, string> v in values)
            {
                this.UserValues[v.Key] = v.Value.ToString();
            }

            return;
        }
        if (values == this.UserValues)
        {
            // Once the queue itself is sent, the field is cleared so the same values are not sent
            // again by a later login; the caller's dictionary goes out unchanged.
            this.UserValues = null;
        }

        var data = new NameValueCollection ();
        foreach (KeyValuePair<string, string> v in values)
        {
            data.Add(v.Key, v.Value.ToString());

        }

        if (data.Count == 0) {
            return;
        }

        // The result is only logged; UpdateUser takes no callback.
        PhpPOST ("/user/update", data, (bool success, string jsonData) => {
            Debug.Log ("UpdateUser : success=" + success);
        });
    }

    public void GetPrizeCode (Prize prize, HTTPCallbackDelegate callback = null)
    {
        var data = new NameValueCollection ();
        // The prize's RefId is sent as gainId, and the reply updates the prize through HandleData
        // on success.
        data.Add ("gainId", prize.RefId.ToString ());
        data.Add ("drawId", prize.DrawId.ToString ());

        Debug.Log("GetPrizeCode : gainId=" + prize.RefId.ToString());

        PhpPOST ("/user/claimGain", data, (bool success, string jsonData) => {
            Debug.Log("GetPrizeCode : success=" + success);
            if (success) {
                prize.HandleData(jsonData);
            }
            if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void SendLogs (string reason = "undefined")
    {
        // Drops calls within 60 s of the last send. Example: a send at t=0 s blocks a call at t=45
        // s, and a call at t=61 s goes through.
        if (dtLastLogsSent > DateTime.Now.AddSeconds(-60))
        {
            return;
        }

        var data = new NameValueCollection ();
        // The timestamp is set before the request, so a failed send still blocks the next 60 s.
        dtLastLogsSent = DateTime.Now;
        data.Add ("reason", reason);
        // Every queued log line is joined with newlines into one field.
        data.Add ("logs", String.Join("\n", ServerManager.Instance.logQueue.ToArray()));
        PhpPOST ("/sendLogs", data, (bool success, string jsonData) => {
            Debug.Log("SendLogs : data=" + jsonData);
        });
    }

    public void GetWinners (HTTPCallbackDelegate callback = null)
    {
        // A non-null AllWinners counts as cached and the callback gets (true, null).
        if (ServerManager.Instance.AllWinners != null) {
            if (callback != null) {
                callback.Invoke (true, null);
            }
            return;
        }

        var data = new NameValueCollection ();
        data.Add ("userId", UserManager.Instance.UserID.ToString ());
        PhpPOST ("/gain", data, (bool success, string jsonData) => {
            Debug.Log ("GetWinners : data=" + jsonData);
            if (success) {
                ServerManager.Instance.HandleWinners (jsonData);
            }
            if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    /// <summary>
    /// Starts 60 s in the past, so the first SendLogs call is not throttled.
    /// </summary>
    private DateTime dtLastLogsSent = DateTime.Now.AddSeconds(-60);



    public void LiveDrawUpdate (HTTPCallbackDelegate callback = null)
    {
        Debug.Log ("LiveDrawUpdate...");
        // The token is sent in the query string as well as in the Authkey header; a null token
        // gives an empty "token=" parameter.
        NodeGET ("/draw/live?token=" + UserManager.Instance.AuthToken, (bool success, string jsonData) => {
            Debug.Log ("LiveDrawUpdate : success=" + success);
            if (callback != null) {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void RequestNativeAd (Dictionary<String, String> userData, HTTPCallbackDelegate callback = null)
    {
        Debug.Log("RequestNativeAd...");
        var data = new NameValueCollection ();

        // Each caller entry becomes one form field sent to the Node gateway.
        foreach (KeyValuePair<String, String> v in userData) 
        {
            data.Add (v.Key, v.Value);
        }
        

        NodePOST ("/getnativeads", data, (bool success, string jsonData) => {
            Debug.Log ("RequestNativeAd : success=" + success);
            if (callback != null)
            {
                callback.Invoke (success, jsonData);
            }
        });
    }

    public void TestTimeout ()
    {
        // The result is only logged.
        PhpPOST ("/testTimeout", null, (bool success, string jsonData) => {
            Debug.Log ("TestTimeout : data=" + jsonData);
        });
    }

    /// <summary>
    /// These timeouts are global to HTTPManager, so they apply to every request, including requests
    /// already queued.
    /// </summary>
    private bool simulateNoNetwork;
    public bool SimulateNoNetwork {
        get {
            return simulateNoNetwork;
        }

        set {
            simulateNoNetwork = value;
            if (simulateNoNetwork) {
                // With 1 ms and 2 ms timeouts, requests end in a timeout state and callbacks get
                // (false, "TIMEOUT").
                HTTPManager.ConnectTimeout = TimeSpan.FromMilliseconds (1);
                HTTPManager.RequestTimeout = TimeSpan.FromMilliseconds (2);
            }
            else {
                // Restores the same 6 s and 12 s values that Setup sets.
                HTTPManager.ConnectTimeout = TimeSpan.FromSeconds (6);
                HTTPManager.RequestTimeout = TimeSpan.FromSeconds (12);
            }
        }
    }
}
