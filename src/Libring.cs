using System.Collections;
using System.Collections.Generic;
using System;
using System.Net;
using System.Text;
using UnityEngine;

//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Libring. Data Analytics
/// </summary>
public class Libring : MonoBehaviour
{
    //
    // Variables
    //

    private const string m_libringURL = "https://api.libring.com/v1/events/new";
    /// <summary>
    /// These are filled once, on the first successful LogEvent, and then reused for every later
    /// event.
    /// </summary>
    private static string m_deviceUID = null;       // for security purpose, only one udid metadata
    private static string m_deviceModel = null;     // device model
    private static string m_platform = null;        // platform running on

    /// <summary>
    /// When more than this many messages are waiting, the oldest are dropped first.
    /// </summary>
    private const int m_maxBufferedEvents = 10;     // number of requests to buffer before discarding

    //
    // Properties
    //

    private static string m_tokenAPI = null;        // api authentication token
    private static string m_appName = null;         // application name
    private static string m_appVersion = null;      // application version

    private static Libring m_instance = null;       // singleton instance

    /// <summary>
    /// These flags are static, so each one acts once per process, no matter how many Libring
    /// components exist.
    /// </summary>
    private static bool m_getConf = true;           // flag for need to get persistent user-device information          
    private static bool m_logInit = true;           // flag for need to log "app start"                   
    private static bool m_logEnd = true;            // flag for need to log "app end"                         

    /// <summary>
    /// This is kept per instance while the queue is static, so each active instance sends its own
    /// request at a time.
    /// </summary>
    private bool m_sendingRequest = false;          // request status

    /// <summary>
    /// Access is guarded by locking this list.
    /// </summary>
    private static List<string> m_eventsData = new List<string>();	// buffer of events messages (waiting to be sent)

    //
    // Methods
    //

    /// <summary>
    /// Init Libring.
    /// </summary>
    /// <param name="tokenAPI">authentication token</param>
    /// <param name="appName">application name</param>
    /// <param name="appVersion">application version</param>
    public static void Init(string tokenAPI, string appName, string appVersion)
    {
        // LogEvent rejects every event and returns false until all three values are non-empty.
        // Events logged before Init are not queued.
        m_tokenAPI = tokenAPI;
        m_appName = appName;
        m_appVersion = appVersion;
    }

    /// <summary>
    /// Logs the In App Purchase (IAP) event.
    /// </summary>
    /// <param name="productId">product identifier</param>
    /// <param name="amount">product price</param>
    /// <param name="currency">aproduct currency (ISO)</param>
    public static bool LogIAP(string productId, string amount = null, string currency = null)
    {
        string eventId = "inapp purchase";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // A null productId becomes an empty string through cleanForJSON. The other nulls become
        // empty strings so every key is always present.
        parameters.Add("product", productId);
        parameters.Add("amount", ((amount == null) ? (string.Empty) : (amount)));
        parameters.Add("currency", ((currency == null) ? (string.Empty) : (currency)));

        return LogEvent(eventId, parameters);
    }

    /// <summary>
    /// Logs the Level Start event.
    /// </summary>
    /// <param name="gameMode">(optional) game type</param>
    /// <param name="levelNumber">(optional) level number</param>
    /// <param name="playerData">(optional) player information</param>
    public static bool LogLevelStart(string gameMode = null, string levelNumber = null, string playerData = null)
    {
        // Level start and level end share the type "custom" and differ only by "action".
        string eventId = "custom";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("action", "level start");
        parameters.Add("game_mode", ((gameMode == null) ? (string.Empty) : (gameMode)));
        parameters.Add("level_num", ((levelNumber == null) ? (string.Empty) : (levelNumber)));
        parameters.Add("player_data", ((playerData == null) ? (string.Empty) : (playerData)));

        return LogEvent(eventId, parameters);
    }

    /// <summary>
    /// Logs the Level End event.
    /// </summary>
    /// <param name="gameMode">(optional) game type</param>
    /// <param name="levelNumber">(optional) level number</param>
    /// <param name="playerData">(optional) player information</param>
    public static bool LogLevelEnd(string gameMode = null, string levelNumber = null, string playerData = null)
    {
        string eventId = "custom";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("action", "level end");
        parameters.Add("game_mode", ((gameMode == null) ? (string.Empty) : (gameMode)));
        parameters.Add("level_num", ((levelNumber == null) ? (string.Empty) : (levelNumber)));
        parameters.Add("player_data", ((playerData == null) ? (string.Empty) : (playerData)));

        return LogEvent(eventId, parameters);
    }

    /// <summary>
    /// Logs the event.
    /// </summary>
    /// <param name="eventId">Event identifier</param>
    /// <param name="metadata">Event metadata (data)</param>
    private static bool LogEvent(string eventId, Dictionary<string, string> metadata = null)
    {
        // Libring inited?
        if (!string.IsNullOrEmpty(m_tokenAPI) && !string.IsNullOrEmpty(m_appName) && !string.IsNullOrEmpty(m_appVersion))
        {
            // need both device uid and device model?
            if (m_getConf == true)
            {
                // The flag is cleared before the device info is read, so the read is never
                // attempted twice.
                m_getConf = false;
                    
                // get device info
                m_deviceUID = g_Misc.MyGetDeviceUniqueIdentifier();
                m_deviceModel = SystemInfo.deviceModel;

                // platform running on
                m_platform = "Android";
            }

            /*
             * local date/time followed by the UTC time offset, so localization can be applied later
             * based on following pattern: YYYY-MM-DD hh:mm:ss hhmm (offset hours and minutes)
             */
            DateTime currentDate = System.DateTime.Now;
            // For example, an offset of one hour thirty gives the suffix "0130".
            TimeSpan currentOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(currentDate);
            string timeEvent = 
                (currentDate.Year.ToString("D4")) + "-" + 
                (currentDate.Month.ToString("D2")) + "-" +
                (currentDate.Day.ToString("D2")) + " " +
                (currentDate.Hour.ToString("D2")) + ":" +
                (currentDate.Minute.ToString("D2")) + ":" +
                (currentDate.Second.ToString("D2")) + " " +
                (currentOffset.Hours.ToString("D2")) + (currentOffset.Minutes.ToString("D2"));

            // Each pair is appended as ,"key":"value" after "device", so "device" always comes
            // first, e.g. {"device":"M","product":"p"}. The device UID is also the key of the
            // object holding the app fields.
            string metadataAdicional = string.Empty;
            if (metadata != null)
            {
                // all parameters in one data
                foreach(KeyValuePair<string,string> param in metadata)
                {
                    string tmp = metadataAdicional;
                    metadataAdicional = tmp + ",\"" + cleanForJSON(param.Key) + "\":\"" + cleanForJSON(param.Value) + "\"";
                }
            }

            // create event REST object
            string requestData =
                "{\"libring\":" +
                "{\"" + (cleanForJSON(m_deviceUID)) + "\":" +
                "{\"app_name\":\"" + cleanForJSON(m_appName) + "\"," +
                "\"app_version\":\"" + cleanForJSON(m_appVersion) + "\"," +
                "\"device_uid\":\"" + cleanForJSON(m_deviceUID) + "\"," +
                "\"events\":" + "{\"" + timeEvent + "\":" + "[" +
                "{\"type\":\"" + cleanForJSON(eventId) + "\"," +
                "\"platform\":\"" + m_platform + "\"," +
                "\"metadata\":" +
                "{\"device\":\"" + cleanForJSON(m_deviceModel) + "\"" + metadataAdicional +
                "}}]" +
                "}}}}";

            // Trimming happens before the append, so the new event is always kept.
            lock (m_eventsData)
            {
                // does not fit?
                while (m_eventsData.Count > m_maxBufferedEvents)
                {
                    m_eventsData.RemoveAt(0);
                }

                m_eventsData.Add(requestData);
            }

            // True means the event was queued, not that it was delivered.
            return true;
        }
        else
        {
            Debug.LogError("Libring not initialized!");
            return false;
        }
    }

    /// <summary>
    /// MonoBehavior Start() for cache the initial session time.
    /// </summary>
    private void Start()
    {
        if (m_logInit == true)
        {
            // The flag is cleared only if the event was queued, so a later Start retries when Init
            // had not yet run.
            m_logInit = !LogEvent("init session");
        }
    }

    /// <summary>
    /// MonoBehavior OnApplicationQuit() for cache the final session time.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (m_logEnd == true)
        {
            // This event is only queued here. It reaches the server only if Update still runs and
            // sends it.
            m_logEnd = !LogEvent("end session");
        }
    }

    /// <summary>
    /// MonoBehavior Update()
    /// </summary>
    private void Update()
    {
        // time to log?
        if (this.m_sendingRequest == false)
        {
            lock(m_eventsData)
            {
                if (m_eventsData.Count > 0)
                {
                    // The message leaves the queue as soon as its request starts. A failed request
                    // is logged and not queued again.
                    StartCoroutine(this.DoRequest(m_eventsData[0]));
                    m_eventsData.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Requests REST Coroutine
    /// </summary>
    /// <param name="data">JSON encoded</param>
    /// <returns></returns>
    private IEnumerator DoRequest(string data)
    {
        this.m_sendingRequest = true;

        // encode data
        byte[] outData = System.Text.Encoding.ASCII.GetBytes(data.ToCharArray());

        // send data
        WWWForm form = new WWWForm();
        Dictionary<string, string> headers = form.headers;
        // The token goes in the header, never in the JSON body.
        headers["Authorization"] = "Token " + m_tokenAPI;
        headers["Content-Type"] = "application/json";

        WWW request = new WWW(m_libringURL, outData, headers);

        // Update keeps skipping new sends until this request finishes, because m_sendingRequest
        // stays true.
        yield return request;

        if (string.IsNullOrEmpty(request.error) == false)
        {
            Debug.LogError("Libring Error: " + request.error);
        }

        this.m_sendingRequest = false;

        yield break;
    }

    /// <summary>
    /// Clean the string for be acceptable for JSON format
    /// </summary>
    /// <param name="s">String</param>
    /// <returns>String cleaned</returns>
    private static string cleanForJSON(string s)
    {
        // Null and empty both produce an empty string, so callers can pass unset fields directly.
        if (s == null || s.Length == 0)
        {
            return string.Empty;
        }

        int length = s.Length;
        // This is only a starting capacity. The builder grows when escapes add more characters.
        StringBuilder sb = new StringBuilder(length + 4);

        for (int i = 0; i < length; i++)
        {
            char c = s[i];
            switch (c)
            {
                // Escaping '/' is optional in JSON but still valid.
                case '\"':
                case '\\':
                case '/':
                    sb.Append('\\');
                    sb.Append(c);
                    break;
                case '\b':
                    sb.Append("\\b");
                    break;
                case '\t':
                    sb.Append("\\t");
                    break;
                case '\n':
                    sb.Append("\\n");
                    break;
                case '\f':
                    sb.Append("\\f");
                    break;
                case '\r':
                    sb.Append("\\r");
                    break;
                default:
                    if (c < ' ')
                    {
                        string t = "000" + String.Format("{0:X}", (int)c);
                        sb.Append("\\u" + t.Substring(t.Length - 4));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }
}
