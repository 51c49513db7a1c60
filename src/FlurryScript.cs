/*
 * Static wrapper that turns game events and their typed keys into string parameters and sends them
 * through FlurryGlobal, whose calls only act in Android builds. The convenience overloads each
 * build a LogKeys dictionary and forward to the dictionary overload, which does the conversion.
 */
using UnityEngine;
using System.Collections.Generic;

public class Analytics
{
    static bool VerboseLog = false;

    public static void AwakeInit()
    {
        EnableSession(true);
    }

    public static void EnableSession(bool enable)
    {
        // Ending a session calls FlurryAndroid directly rather than going through FlurryGlobal.
        if (enable == false)
        {
            FlurryAndroid.onEndSession();
            return;
        }

        FlurryGlobal.startSession("YOUR_FLURRY_API_KEY");
    }

    public static void Log(LogEvents feEvent, bool isTimed = false)
    {
        Log(feEvent, new Dictionary<LogKeys, string>(), isTimed);
    }

    public static void Log(LogEvents feEvent, LogKeys key1, string value, bool isTimed = false)
    {
        Dictionary<LogKeys, string> dictKeys = new Dictionary<LogKeys, string>();
        dictKeys.Add(key1, value);
        Log(feEvent, dictKeys, isTimed);
    }

    public static void Log(LogEvents feEvent, LogKeys key1, string val1, LogKeys key2, string val2, bool isTimed = false)
    {
        Dictionary<LogKeys, string> dictKeys = new Dictionary<LogKeys, string>();
        // Dictionary.Add throws ArgumentException if the same key is passed twice to the two- or
        // three-key overloads.
        dictKeys.Add(key1, val1);
        dictKeys.Add(key2, val2);
        Log(feEvent, dictKeys, isTimed);
    }

    public static void Log(LogEvents feEvent, LogKeys key1, string val1, LogKeys key2, string val2, LogKeys key3, string val3, bool isTimed = false)
    {
        Dictionary<LogKeys, string> dictKeys = new Dictionary<LogKeys, string>();
        dictKeys.Add(key1, val1);
        dictKeys.Add(key2, val2);
        dictKeys.Add(key3, val3);
        Log(feEvent, dictKeys, isTimed);
    }

    static public void Log(LogEvents feEvent, Dictionary<LogKeys, string> dictKeys, bool isTimed = false)
    {
        Dictionary<string, string> dictParams = new Dictionary<string, string>();
        foreach (KeyValuePair<LogKeys, string> pair in dictKeys)
        {
            string aName = pair.Key.ToString();
            string aValue = pair.Value;

            // For DeviceLanguage the caller's value is ignored and replaced with the system
            // language name.
            switch (pair.Key)
            {
                case LogKeys.DeviceLanguage: aValue = Application.systemLanguage.ToString(); break;
            }

            dictParams.Add(aName, aValue);
        }
        
        // More than ten parameters only logs a warning; the event is still sent with all of them.
        if (dictKeys.Count > 10)
        {
            Debug.LogWarning(string.Format("Flurry::{0} Too Many Parameters {1}", feEvent.ToString(), dictParams.ToPrettyString()));
        }

        // VerboseLog can only be changed inside this class; when set, every event is echoed to the
        // console.
        if (VerboseLog)
        {
            Debug.Log(string.Format("Flurry::{0} {1}", feEvent.ToString(), dictParams.ToPrettyString()));
        }

        FlurryGlobal.logEventWithParameters(feEvent.ToString(), dictParams, isTimed);
    }

    public static void EndTimedEvent(LogEvents feEvent)
    {
        if (VerboseLog)
        {
            Debug.Log(string.Format("Flurry::{0} EndTimedEvent", feEvent.ToString()));
        }

        FlurryGlobal.endTimedEvent(feEvent.ToString());
    }

    /// <summary>
    /// Sends a raw string key and value without the LogKeys conversion, verbose echo or timing.
    /// </summary>
    static public void LogFlurryDebugError(LogEvents feEvent, string key, string value)
    {
        Dictionary<string, string> eventParameters = new Dictionary<string, string>();
        eventParameters.Add(key, value);

        FlurryGlobal.logEventWithParameters(feEvent.ToString(), eventParameters, false);
    }
}
