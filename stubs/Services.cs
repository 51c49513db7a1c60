// Stand-ins for the outside services that Main's wrappers reach: ads (interstitials, RevMob,
// banner, more games), the offer wall (TapJoy) and its featured app, leaderboards and achievements
// (OpenFeint), social posting (Facebook, Twitter) and the newsletter. None is rebuilt: each prints
// what it would show. The offer wall earns nothing; leaderboards keep what was submitted.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class AdService
{
	static HashSet<string> cached = new HashSet<string>();

	public static bool Cache(string network, string location)
	{
		cached.Add(network + ":" + location);
		Debug.Log("[ads stand-in] cached " + network + " ad for \"" + location + "\"");
		return true;
	}

	public static void Show(string network, string location)
	{
		cached.Remove(network + ":" + location);
		Debug.Log("[ads stand-in] shows " + network + " ad for \"" + location + "\"");
	}

	public static void Banner(bool show)
	{
		Debug.Log("[ads stand-in] banner " + (show ? "shown" : "hidden"));
	}

	public static void MoreGames()
	{
		Debug.Log("[ads stand-in] shows the more-games page");
	}
}

public static class OfferWall
{
	public static void ShowOffers(string placement)
	{
		Debug.Log("[offer wall stand-in] shows offers for \"" + placement + "\"; nothing is earned here");
	}

	/// <summary>
	/// The featured app, read from featuredapp.json beside this file (copied next to the build).
	/// </summary>
	public static Hashtable FeaturedApp()
	{
		string path = Path.Combine(System.AppContext.BaseDirectory, "featuredapp.json");
		if (!File.Exists(path)) return null;
		return JSONParse.JsonDecode(File.ReadAllText(path)) as Hashtable;
	}
}

public static class Leaderboard
{
	// Each board's best, under the board's id, with the board's name.
	public static SortedDictionary<int, KeyValuePair<string, long>> Scores = new SortedDictionary<int, KeyValuePair<string, long>>();
	public static List<string> Unlocked = new List<string>();

	public static void SubmitScore(int id, string name, long score)
	{
		KeyValuePair<string, long> best;
		if (!Scores.TryGetValue(id, out best) || score > best.Value) Scores[id] = new KeyValuePair<string, long>(name, score);
		Debug.Log("[leaderboards stand-in] score " + score + " to " + name + " (" + id + ")");
	}

	public static void UnlockAchievement(int id, string name, float percent)
	{
		if (percent >= 100f && !Unlocked.Contains(name)) Unlocked.Add(name);
		Debug.Log("[leaderboards stand-in] achievement " + name + " (" + id + ") " + percent + "%");
	}

	public static void OpenDashboard()
	{
		Debug.Log("[leaderboards stand-in] dashboard");
		foreach (int id in Scores.Keys) OpenLeaderboard(id);
		OpenAchievements();
	}

	public static void OpenLeaderboard(int id)
	{
		KeyValuePair<string, long> best;
		Debug.Log("[leaderboards stand-in] leaderboard " + id + (Scores.TryGetValue(id, out best) ? ": " + best.Key + " " + best.Value : ": no score yet"));
	}

	public static void OpenAchievements()
	{
		Debug.Log("[leaderboards stand-in] achievements: " + string.Join(", ", Unlocked));
	}
}

/// <summary>
/// Posts stand in as made by a signed-in player.
/// </summary>
public static class SocialService
{
	public static bool FacebookPost(string title, string message, string imageUrl)
	{
		Debug.Log("[social stand-in] Facebook post: " + title + " - " + message);
		return true;
	}

	public static bool TwitterPost(string message)
	{
		Debug.Log("[social stand-in] tweet: " + message);
		return true;
	}
}

public static class Newsletter
{
	public static bool Subscribe(string email)
	{
		Debug.Log("[newsletter stand-in] subscribes " + email);
		return email.Contains("@");
	}
}
