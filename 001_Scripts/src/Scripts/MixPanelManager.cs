/*
 * Sends analytics events to the MixPanel track endpoint from one persistent singleton component.
 * Each event becomes JSON holding the token, a distinct user id, Unix time, the super properties
 * and the event's own properties. It is then either sent at once as a base64 URL or appended to a
 * binary cache file. Events are cached when caching is on, when offline, or before the country is
 * known. Flushing merges the failed-send file with cached events batched ten per JSON array and
 * patches in a known country. It then sends each URL by coroutine or by a blocking loop capped at
 * five seconds. CreateInstance must come first, and Start fills the device super properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MixPanelManager : MonoBehaviour
{
    /// <summary>
    /// Keys of the super properties that Start fills from device information and from the stored or
    /// looked-up country.
    /// </summary>
    public const string SUPER_PROPERTY_COUNTRY = "Country";
    public const string SUPER_PROPERTY_DEVICE_TYPE = "DeviceType";
    public const string SUPER_PROPERTY_OPERATING_SYSTEM = "OperatingSystem";
    public const string SUPER_PROPERTY_LANGUAGE = "Language";

    /// <summary>
    /// Placeholder country and PlayerPrefs default; cached events holding it are rewritten once a
    /// real country is known.
    /// </summary>
    public const string UNKNOWN_COUNTRY = "UNKNOWN";

    /// <summary>
    /// The base64 payload goes into the data query parameter; FormatEventToURL adds a test flag in
    /// debug builds.
    /// </summary>
    private const string API_URL_FORMAT = "http://api.mixpanel.com/track/?data={0}";
    /// <summary>
    /// Holds full URLs skipped by the time cap of the blocking send; they are sent first on the
    /// next flush.
    /// </summary>
    private const string MIXPANEL_FAILED_SEND_URL_CACHE_FILENAME = "MixPanelFailedSendURLCache.txt";
    /// <summary>
    /// Holds raw event JSON strings, not URLs; they are paginated and formatted only when flushed.
    /// </summary>
    private const string MIXPANEL_CACHED_EVENTS_FILENAME = "MixPanelEventsCache.txt";
    private const int MAX_EVENTS_TO_SEND = 10;
    /// <summary>
    /// Time cap in seconds for the blocking send loop used on pause, quit or Flush(false).
    /// </summary>
    private const int MAX_SECONDS_TO_SEND_ALL_URLS = 5;

    /// <summary>
    /// When set, these receive the formatted messages instead of the Unity console, whatever
    /// LoggingEnabled is.
    /// </summary>
    public static Action<string> OnLogDebug;
    public static Action<string> OnLogWarning;
    public static Action<string> OnLogError;
    private string _token;
    private string _distinctUserId;

    /// <summary>
    /// False until a country is read from PlayerPrefs or the lookup succeeds; while false, every
    /// logged event is cached.
    /// </summary>
    private bool _hasSourcedCountry;
    /// <summary>
    /// Counts lookup attempts; FindCountryCoroutine stops querying from the third attempt on.
    /// </summary>
    private int _countryRetryCount;
    /// <summary>
    /// Set in Start so pause callbacks that arrive earlier do not flush.
    /// </summary>
    private bool _hasStarted;
    private bool _autoFlushCache;
    private bool _cacheEvents;
    private bool _loggingEnabled;
    /// <summary>
    /// Merged into every event; event properties with the same key override these.
    /// </summary>
    private Dictionary<string, object> _superProperties = new Dictionary<string, object>();


    #region Singleton

    public static MixPanelManager Instance { get; private set; }

    public static void CreateInstance(string token)
    {
        // Defaults: no forced caching, auto flush on, and logging only in debug builds.
        CreateInstance(token, false, true, Debug.isDebugBuild);
    }

    public static void CreateInstance(string token, bool cacheEvents, bool autoFlushCache, bool loggingEnabled)
    {
        // A second call keeps the existing instance and its token; the new arguments are ignored.
        if (Instance != null)
        {
            Instance.LogError("Attempting to create a new singleton instance when one already exists!");
            return;
        }

        var gameObject = new GameObject(typeof(MixPanelManager).Name);
        Instance = gameObject.AddComponent<MixPanelManager>();
        // Keeps the singleton and its running coroutines alive across scene loads.
        DontDestroyOnLoad(gameObject);

        // Runs right after AddComponent and before Unity calls Start, so the token and flags are
        // already set at the first flush.
        Instance.Initialize(token, cacheEvents, autoFlushCache, loggingEnabled);
    }

    public static void DestroyInstance()
    {
        if (Instance != null)
        {
            // DestroyImmediate removes the object at once, so CreateInstance can run again in the
            // same frame.
            DestroyImmediate(Instance.gameObject);
            Instance = null;
        }
    }

    #endregion

    public string DistinctUserId
    {
        get { return _distinctUserId; }
        private set { _distinctUserId = value; }
    }

    public bool AutoFlushCache
    {
        get { return _autoFlushCache; }
        set { _autoFlushCache = value; }
    }

    public bool CacheEvents
    {
        get { return _cacheEvents; }
        set { _cacheEvents = value; }
    }

    public bool LoggingEnabled
    {
        get { return _loggingEnabled; }
        set { _loggingEnabled = value; }
    }

    private void Initialize(string token, bool cacheEvents, bool autoFlushCache, bool loggingEnabled)
    {
        _token = token;
        CacheEvents = cacheEvents;
        AutoFlushCache = autoFlushCache;
        LoggingEnabled = loggingEnabled;
    }

    private void Start()
    {
        _hasStarted = true;

        SetSuperProperty(SUPER_PROPERTY_DEVICE_TYPE, SystemInfo.deviceModel);
        SetSuperProperty(SUPER_PROPERTY_OPERATING_SYSTEM, SystemInfo.operatingSystem);
        SetSuperProperty(SUPER_PROPERTY_LANGUAGE, Application.systemLanguage.ToString());
        // A country saved by an earlier lookup is reused, so the network query runs only while
        // none is stored.
        string country = PlayerPrefs.GetString("USER_COUNTRY", UNKNOWN_COUNTRY);
        SetSuperProperty(SUPER_PROPERTY_COUNTRY, country);

        if (country == UNKNOWN_COUNTRY)
        {
            _hasSourcedCountry = false;

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(FindCountryCoroutine());
            }
        }
        else
        {
            _hasSourcedCountry = true;
        }

        if (AutoFlushCache)
        {
            // Start flushes with coroutines, so the sends do not block the first frame.
            SendAllCachedEventsToMixPanel(true);
        }
    }

    private void OnApplicationPause(bool didPause)
    {
        if (!AutoFlushCache || !_hasStarted)
        {
            return;
        }

        // On pause the blocking loop sends before the app goes to the background; on resume
        // coroutines are used.
        if (didPause)
        {
            SendAllCachedEventsToMixPanel(false);
        }
        else
        {
            SendAllCachedEventsToMixPanel(true);
        }
    }

    private void OnApplicationQuit()
    {
        if (AutoFlushCache)
        {
            SendAllCachedEventsToMixPanel(false);
        }
    }

    public void LogEvent(string eventName)
    {
        LogEvent(eventName, null);
    }

    public void LogEvent(string eventName, IDictionary<string, object> properties)
    {
        // Each call made while the country is unknown and the device is online starts a lookup,
        // but the retry counter limits the instance to two real queries.
        if (!_hasSourcedCountry && Application.internetReachability != NetworkReachability.NotReachable)
        {
            StartCoroutine(FindCountryCoroutine());
        }

        string eventData = PrepareEvent(eventName, properties);
        if (string.IsNullOrEmpty(eventData))
        {
            LogError("Empty Event was prepared. EventName: {0};", eventName);
            return;
        }

        // Events logged before the country is known are cached, so a later flush can put the real
        // country in place of UNKNOWN.
        bool cacheEvent = CacheEvents || Application.internetReachability == NetworkReachability.NotReachable || !_hasSourcedCountry;
        if (cacheEvent)
        {
            CacheEvent(eventData);
        }
        else
        {
            // A direct send carries a single JSON object rather than an array batch.
            StartCoroutine(SendURLToMixPanelCoroutine(FormatEventToURL(eventData)));
        }
    }

    private string PrepareEvent(string eventName, IDictionary<string, object> properties)
    {
        if (string.IsNullOrEmpty(_token))
        {
            LogError("Attempted to send an event without setting the MixPanel token variable.");
            return string.Empty;
        }

        // The id is loaded on the first event and stored in PlayerPrefs, so later sessions reuse
        // the stored value.
        if (string.IsNullOrEmpty(DistinctUserId))
        {
            if (!PlayerPrefs.HasKey("MIXPANEL_DISTINCT_USER_ID"))
            {
                PlayerPrefs.SetString("MIXPANEL_DISTINCT_USER_ID", SystemInfo.deviceUniqueIdentifier);
            }

            DistinctUserId = PlayerPrefs.GetString("MIXPANEL_DISTINCT_USER_ID", SystemInfo.deviceUniqueIdentifier);
        }

        // Unix time in seconds; the int cast drops the fraction.
        var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1));
        int secondsSinceEpoch = (int) timeSpan.TotalSeconds;

        var mixpanelProperties = new Dictionary<string, object>();
        mixpanelProperties.Add("distinct_id", DistinctUserId);
        mixpanelProperties.Add("token", _token);
        mixpanelProperties.Add("time", secondsSinceEpoch);

        //add the super properties
        foreach (KeyValuePair<string, object> item in _superProperties)
        {
            // Floats are widened to double and DateTimes become UTC strings before serialization;
            // other values pass through unchanged.
            if (item.Value is float)
            {
                float floatValue = (float) item.Value;
                double doubleValue = floatValue;
                mixpanelProperties.Add(item.Key, doubleValue);
            }
            else if (item.Value is DateTime)
            {
                mixpanelProperties.Add(item.Key, GetUTCDateTimeString((DateTime) item.Value));
            }
            else
            {
                mixpanelProperties.Add(item.Key, item.Value);
            }
        }

        //add the event properties

        if (properties != null)
        {
            foreach (var item in properties)
            {
                if (item.Value is float)
                {
                    float floatValue = (float) item.Value;
                    double doubleValue = floatValue;
                    // The indexer, unlike Add, lets event properties overwrite super properties or
                    // the token, distinct_id and time keys without throwing on duplicates.
                    mixpanelProperties[item.Key] = doubleValue;
                }
                else if (item.Value is DateTime)
                {
                    mixpanelProperties[item.Key] = GetUTCDateTimeString((DateTime) item.Value);
                }
                else
                {
                    mixpanelProperties[item.Key] = item.Value;
                }
            }
        }

        var mixpanelData = new Dictionary<string, object>();
        mixpanelData.Add("event", eventName);
        mixpanelData.Add("properties", mixpanelProperties);

        // Result shape: {"event":name,"properties":{...}}.
        string json = JsonMapper.ToJson(mixpanelData);
        return json;
    }

    #region Send Events

    /// <summary>
    /// True sends by coroutine; false blocks for up to MAX_SECONDS_TO_SEND_ALL_URLS.
    /// </summary>
    public void Flush(bool flushInBackground)
    {
        SendAllCachedEventsToMixPanel(flushInBackground);
    }

    private void SendAllCachedEventsToMixPanel(bool useCoroutines)
    {
        // Offline flushes leave both cache files untouched, since they are read and deleted only
        // past this check.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        var cachedEvents = new List<string>();

        // Both cache files are deleted as they are read; only URLs skipped by the time cap below
        // are written back.
        var failedEventSendsCache = GetAndFlushFailedSendEvents();
        if (failedEventSendsCache != null)
        {
            cachedEvents.AddRange(failedEventSendsCache);
        }

        //this will format each event as well as paginate
        var eventCache = GetPaginateAndFlushCachedEventsURLs();
        if (eventCache != null)
        {
            cachedEvents.AddRange(eventCache);
        }

        if (cachedEvents.Count == 0)
        {
            return;
        }

        //send all cached events
        if (useCoroutines)
        {
            // Every request starts at once, one coroutine per URL.
            foreach (var cachedEvent in cachedEvents)
            {
                StartCoroutine(SendURLToMixPanelCoroutine(cachedEvent));
            }
        }
        else
        {
            //we're sending these synchronously so that they are sure to get sent when the app is shutting down
            //let's limit the amount of time we try to send for
            var startTime = Time.realtimeSinceStartup;


            foreach (var cachedEvent in cachedEvents)
            {
                //first make sure we haven't exceeded our send threshold
                if ((Time.realtimeSinceStartup - startTime) > MAX_SECONDS_TO_SEND_ALL_URLS)
                {
                    LogError("Max send time limit of {0} has been exceeded, caching all unsent data", MAX_SECONDS_TO_SEND_ALL_URLS);
                    AddFailedSendEventToCache(cachedEvent);
                    continue;
                }

                var www = new WWW(cachedEvent);

                var hasFinished = false;
                // Polls isDone in a tight loop without yielding, so the send stays inside the
                // current callback.
                while (!hasFinished)
                {
                    if (www.isDone)
                    {
                        hasFinished = true;

                        if (www.error != null)
                        {
                            LogWarning("Error sending MixPanel event: {0}", www.error);
                        }
                        else if (www.text.Trim() == "0")
                        {
                            LogWarning("Error processing MixPanel event: {0}", www.text);
                        }
                        else
                        {
                            LogDebug("MixPanel processed event: {0}", www.text);
                        }
                    }

                    // Ends the wait on this request without writing its URL back; every later URL
                    // then hits the cap check above and is cached.
                    if ((Time.realtimeSinceStartup - startTime) > MAX_SECONDS_TO_SEND_ALL_URLS)
                    {
                        hasFinished = true; //end the while loop
                        LogError("Timed out waiting for a response while sending specific event batch, not recaching");
                    }
                }
            }
        }
    }

    private IEnumerator SendURLToMixPanelCoroutine(string url)
    {
        var www = new WWW(url);
        // Yielding the WWW resumes the coroutine when the request completes.
        yield return www;

        if (www.error != null)
        {
            LogWarning("Error sending MixPanel event: {0}", www.error);
        }
        else if (www.text.Trim() == "0")
        {
            LogWarning("Error processing MixPanel event: {0}", www.text);
        }
        else
        {
            LogDebug("MixPanel processed event: {0}", www.text);
        }
    }

    private IEnumerator FindCountryCoroutine()
    {
        // Pre-increment means only the first two calls query; later calls end at once.
        if (++_countryRetryCount < 3)
        {
        LogDebug("Querying http://freegeoip.net/json/ to get the country code");
            var www = new WWW("http://freegeoip.net/json/");
        LogDebug("Waiting for a resonse");
        yield return www;

        LogDebug("Received a response");
            if (string.IsNullOrEmpty(www.error))
            {
                try
                {
                    var jsonData = JsonMapper.ToObject(www.text);
                    // A missing key or an unparsable body throws and is caught below, leaving the
                    // country unsourced.
                    string country = jsonData["country_name"].ToString();
                    // Saved so later sessions and UpdateEventCountry get the country without
                    // another lookup.
                    PlayerPrefs.SetString("USER_COUNTRY", country);
                    SetSuperProperty(SUPER_PROPERTY_COUNTRY, country);

                    _hasSourcedCountry = true;

                    LogDebug("Sourced country {0}", country);
                }
                catch (Exception e)
                {
                    LogError("Unable to find 'country_name' when parsing json data {0}\n{1}", www.text, e);
                }
        }
        else
        {
            LogError("Error trying to determine the users country: {0}", www.error);
            }
        }
    }

    #endregion

    #region Cached url methods

    private List<string> GetPaginateAndFlushCachedEventsURLs()
    {
        var cachedEventStrings = GetAndFlushCache();
        if (cachedEventStrings == null)
        {
            return null;
        }

        var cache = PaginateEvents(cachedEventStrings);

        if (_hasSourcedCountry)
        {
            //search and replace events with Country == UNKNOWN_COUNTRY to the current country setting

            var findString = string.Format("\"{0}\":\"{1}\"", SUPER_PROPERTY_COUNTRY, UNKNOWN_COUNTRY);
            // Rewrites the exact JSON pair "Country":"UNKNOWN"; this runs after UpdateEventCountry
            // has already replaced UNKNOWN using the PlayerPrefs country.
            var replaceString = string.Format("\"{0}\":\"{1}\"", SUPER_PROPERTY_COUNTRY, GetSuperProperty(SUPER_PROPERTY_COUNTRY));

            for (int i = 0; i < cache.Count; i++)
            {
                // Each page is a JSON array string, so one URL carries up to ten events.
                cache[i] = FormatEventToURL(cache[i].Replace(findString, replaceString));
            }
        }
        else
        {
            for (int i = 0; i < cache.Count; i++)
            {
                cache[i] = FormatEventToURL(cache[i]);
            }
        }

        return cache;
    }

    private string FormatEventToURL(string eventData)
    {
        string base64String = EncodeToBase64(eventData);

        var urlString = string.Format(API_URL_FORMAT, base64String);
        // Debug builds add test=1 to every URL, both direct and batched.
        if (Debug.isDebugBuild)
        {
            urlString = urlString + "&test=1";
        }

        return urlString;
    }

    private bool HasFailedSendEvents()
    {
        var filepath = GetFailedSendEventsCacheFilePath();
        return File.Exists(filepath);
    }

    private string GetFailedSendEventsCacheFilePath()
    {
        return Application.persistentDataPath + "/" + MIXPANEL_FAILED_SEND_URL_CACHE_FILENAME;
    }

    private void AddFailedSendEventToCache(string url)
    {
        var urlList = new List<string>();
        byte[] serializedData = null;
        var cacheFilePath = GetFailedSendEventsCacheFilePath();

        if (HasFailedSendEvents())
        {
            // Existing URLs are read and the whole list is rewritten, so the file always holds one
            // count-prefixed list.
            urlList.AddRange(Deserialize(File.ReadAllBytes(cacheFilePath)));
        }

        urlList.Add(url);

        serializedData = SerializeData(urlList);

        File.WriteAllBytes(cacheFilePath, serializedData);
    }

    private List<string> GetAndFlushFailedSendEvents()
    {
        var cacheFilePath = GetFailedSendEventsCacheFilePath();

        if (File.Exists(cacheFilePath))
        {
            var urlList = Deserialize(File.ReadAllBytes(cacheFilePath));
            // Deleted straight after reading, so a URL is kept again only if
            // AddFailedSendEventToCache writes it back.
            File.Delete(cacheFilePath);

            return urlList;
        }

        return null;
    }

    #endregion

    #region Cached event methods

    private void CacheEvent(string jsonString)
    {
        byte[] serializedData = null;
        var eventList = new List<string>();
        var cacheFilePath = GetCachedEventsFilePath();

        // Each cached event rewrites the whole file: read all, append one, write all.
        if (File.Exists(cacheFilePath))
        {
            eventList.AddRange(Deserialize(File.ReadAllBytes(cacheFilePath)));
        }

        eventList.Add(jsonString);
        serializedData = SerializeData(eventList);

        File.WriteAllBytes(cacheFilePath, serializedData);
    }

    private string GetCachedEventsFilePath()
    {
        return Application.persistentDataPath + "/" + MIXPANEL_CACHED_EVENTS_FILENAME;
    }

    private string FormatCacheStringAsJSONArray(string cacheString)
    {
        // Wraps comma-joined objects as a JSON array: a,b becomes [a,b].
        return "[" + cacheString + "]";
    }

    private List<string> GetAndFlushCache()
    {
        var eventPath = GetCachedEventsFilePath();

        if (File.Exists(eventPath))
        {
            var eventList = Deserialize(File.ReadAllBytes(eventPath));
            //clear the cache file
            File.Delete(eventPath);

            // The country patch runs on the raw event strings, before pagination.
            return UpdateEventCountry(eventList);
        }

        return null;
    }

    private List<string> UpdateEventCountry(List<string> events)
    {
        var updatedEvents = new List<string>();
        var country = PlayerPrefs.GetString("USER_COUNTRY", UNKNOWN_COUNTRY);
        if (country == UNKNOWN_COUNTRY)
        {
            //no need to search and replace any events
            return events;
        }

        foreach (var eventData in events)
        {
            // The search ignores case, but Replace is case-sensitive and changes every exact
            // UNKNOWN in the string; with France stored, "Country":"UNKNOWN" becomes
            // "Country":"France".
            if (eventData.IndexOf(UNKNOWN_COUNTRY, StringComparison.OrdinalIgnoreCase) == -1)
            {
                updatedEvents.Add(eventData);
            }
            else
            {
                updatedEvents.Add(eventData.Replace(UNKNOWN_COUNTRY, country));
            }
        }

        return updatedEvents;
    }
    #endregion

    #region Logging

    private void LogDebug(string message, params object[] args)
    {
        // A registered handler takes precedence; Unity logging is used only when there is none and
        // LoggingEnabled is true.
        if (OnLogDebug != null)
        {
            OnLogDebug(string.Format(message, args));
        }
        else if (LoggingEnabled)
        {
            Debug.Log(string.Format(message, args));
        }
    }

    private void LogWarning(string message, params object[] args)
    {
        if (OnLogWarning != null)
        {
            OnLogWarning(string.Format(message, args));
        }
        else if (LoggingEnabled)
        {
            Debug.LogWarning(string.Format(message, args));
        }
    }

    private void LogError(string message, params object[] args)
    {
        if (OnLogError != null)
        {
            OnLogError(string.Format(message, args));
        }
        else if (LoggingEnabled)
        {
            Debug.LogError(string.Format(message, args));
        }
    }

    #endregion

    public void SetSuperProperty(string key, object value)
    {
        // Sets or replaces a value; only events prepared afterwards see it, since cached events
        // already hold their JSON.
        _superProperties[key] = value;
    }

    public void RemoveSuperProperty(string key)
    {
        _superProperties.Remove(key);
    }
    public object GetSuperProperty(string key)
    {
        object result = null;
        // Returns null for a missing key.
        _superProperties.TryGetValue(key, out result);
        return result;
    }

    #region Utility methods
    private List<string> PaginateEvents(List<string> cachedEvents)
    {
        var pages = new List<string>();

        var count = 0;
        var combinedEvents = new StringBuilder();

        string page = null;
        string eventString = null;

        for (var i = 0; i < cachedEvents.Count; i++)
        {
            eventString = cachedEvents[i];

            if (count > 0)
            {
                combinedEvents.Append(",");
            }

            combinedEvents.Append(eventString);

            //paginate the events
            if ((++count >= MAX_EVENTS_TO_SEND) || (i + 1) == cachedEvents.Count)
            {
                page = FormatCacheStringAsJSONArray(combinedEvents.ToString());
                pages.Add(page);
                combinedEvents = new StringBuilder();
                count = 0;
            }
        }

        return pages;
    }

    private string EncodeToBase64(string toEncode)
    {
        // ASCII encoding turns each non-ASCII character into a question mark before base64.
        var byteArray = Encoding.ASCII.GetBytes(toEncode);
        string returnValue = Convert.ToBase64String(byteArray);

        return returnValue;
    }

    /// <summary>
    /// Reads the format SerializeData writes: an Int32 count, then that many length-prefixed
    /// strings.
    /// </summary>
    private List<string> Deserialize(byte[] data)
    {
        MemoryStream memStream = null;
        BinaryReader reader = null;
        try
        {
            memStream = new MemoryStream(data);
            reader = new BinaryReader(memStream);

            int lineLength = reader.ReadInt32();
            var events = new List<string>();
            while (lineLength-- > 0)
            {
                var line = reader.ReadString();
                events.Add(line);
            }

            return events;
        }
        catch (Exception e)
        {
            LogError("Unable to deserialize events cache data: {0}", e);
            // Corrupt or truncated data is logged and yields an empty list.
            return new List<string>();
        }
        finally
        {
            DisposeSafely(memStream);
            DisposeSafely(reader);
        }
    }

    private byte[] SerializeData(List<string> events)
    {
        MemoryStream memStream = null;
        BinaryWriter writer = null;
        try
        {
            memStream = new MemoryStream();
            writer = new BinaryWriter(memStream);

            writer.Write(events.Count);

            foreach (var url in events)
            {
                writer.Write(url);
            }

            // Closing flushes the writer into the stream before ToArray, which still works on a
            // closed MemoryStream.
            writer.Close();

            return memStream.ToArray();
        }
        catch (Exception e)
        {
            LogError("Unable to serialize events cache data: {0}", e);
            return null;
        }
        finally
        {
            DisposeSafely(memStream);
            DisposeSafely(writer);
        }
    }

    /// <summary>
    /// Swallows exceptions from Dispose so cleanup in finally blocks never throws.
    /// </summary>
    private void DisposeSafely(IDisposable disposable)
    {
        try
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        catch
        {
        }
    }
    #endregion

    private string GetUTCDateTimeString(DateTime dateTime)
    {
        // Converts to UTC, then formats year-month-day, T, and 24-hour hour:minute:second with no
        // zone suffix.
        return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
    }
}
