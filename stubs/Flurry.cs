// Stand-in for the Flurry Analytics plug-in for Android (FlurryAndroid). This is a stand-in: nothing
// is sent anywhere. Each logged event is recorded with its parameters in Events and printed.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryAndroid {
	// Every logged event, oldest first: name and a copy of its parameters.
	public static List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void onStartSession(string apiKey, bool enableLogging, bool enableCrashReporting, bool enableTestAds) {
		Debug.Log("Flurry: session started");
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) {
		Dictionary<string, string> copy = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, copy));
		Debug.Log("Flurry: " + eventName + " {" + string.Join(" ", copy.Select(p => p.Key + "=" + p.Value)) + "}" + (isTimed ? " (timed)" : ""));
	}

	public static void endTimedEvent(string eventName) {
		Debug.Log("Flurry: " + eventName + " ended");
	}

	public static void onEndSession() {
		Debug.Log("Flurry: session ended");
	}
}
