using UnityEngine;
using System.Collections.Generic;


#if UNITY_IPHONE
#endif

public class FlurryGlobal 
{
	public static void startSession (string apiKey)
	{
		#if UNITY_ANDROID
		FlurryAndroid.onStartSession(apiKey, false, false, false);
		#endif
	}

	public static void logEventWithParameters(string eventName, Dictionary<string,string> parameters, bool isTimed)
	{
		#if UNITY_ANDROID
		FlurryAndroid.logEvent(eventName, parameters, isTimed);	
		#endif
	}

	public static void endTimedEvent(string eventName)
	{
		#if UNITY_ANDROID
		FlurryAndroid.endTimedEvent(eventName);	
		#endif
	}
}
