/*
 * Unit tests for small helpers: the live-object counter, analytics forwarding, bitmap-font line
 * wrapping and the JSON decoding of a purchase reply. Each test starts from Engine.Reset, which
 * the constructor calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HelperTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts on reset engine state.
	/// </summary>
	public HelperTests()
	{
		Engine.Reset();
	}

	[Fact]
	public void DetectLeaksCountsLiveObjectsAtMostOnceASecond()
	{
		GameObject go = new GameObject("debug");
		go.AddComponent(typeof(DetectLeaks));
		// The first count appears within 70 frames, which is more than one second at 60 frames:
		// one GameObject and two Components, in GUI labels 5 and 6.
		for (int i = 0; i < 70; i++) Engine.RunFrame();
		Assert.Contains("GameObjects 1", Engine.GuiLabels[5]);
		Assert.Contains("Components 2", Engine.GuiLabels[6]);

		// A second object is not counted one frame later. It is counted only after 60 more frames,
		// so the count refreshes at most once a second.
		new GameObject("second");
		Engine.RunFrame();
		Assert.Contains("GameObjects 1", Engine.GuiLabels[5]);
		for (int i = 0; i < 60; i++) Engine.RunFrame();
		Assert.Contains("GameObjects 2", Engine.GuiLabels[5]);
	}

	[Fact]
	public void AnalyticsLogReachesFlurryWithItsParameters()
	{
		FlurryAndroid.Events.Clear();
		// The caller passes its own DeviceLanguage value, but the logged value is
		// Application.systemLanguage, so Log replaces it.
		Analytics.Log(LogEvents.Level_Start, LogKeys.Level, "3", LogKeys.DeviceLanguage, "caller's value");

		KeyValuePair<string, Dictionary<string, string>> logged = FlurryAndroid.Events[FlurryAndroid.Events.Count - 1];
		Assert.Equal("Level_Start", logged.Key);
		Assert.Equal("3", logged.Value["Level"]);
		Assert.Equal(Application.systemLanguage.ToString(), logged.Value["DeviceLanguage"]);
	}

	[Fact]
	public void AWordWiderThanTheBoundsIsTypedOnALineOfItsOwn()
	{
		GameDriver game = new GameDriver();
		BitmapFont bf = new BitmapFont();
		bf.Init(game.main);
		bf.CreateAlphaFont(1, 180, 18, 14);
		bf.SetBounds(100, 54);
		bf.DisplayString("a watermelonsaplings grow", 100, 100, Color.white, true);
		game.Wait(3);

		Assert.False(bf.rendering);
		// "a watermelonsaplings grow" has 23 letters without its two spaces, so spaces make no
		// letter sprites. The three y values are 14 apart, one per line, because the 18-letter
		// word is wider than the bounds of 100.
		Assert.Equal(23, bf.letters.Count);
		Assert.Equal(new[] { 213f, 199f, 185f }, bf.letters.Select(so => so.trnMain.position.y).Distinct());
	}

	[Fact]
	public void PurchaseReplyDecodesPastAJunkFirstByte()
	{
		// A character before the JSON object must not stop the decoding.
		byte[] reply = Encoding.UTF8.GetBytes("\u00ef{\"status\":0,\"productId\":\"bbucks_1500\"}");
		Hashtable ht = (Hashtable)QuameFen.JsonDecodeUTF8(reply);

		Assert.Equal(0, QuameFen.GetField<int>(ht, "status"));
		Assert.Equal("bbucks_1500", QuameFen.GetField<string>(ht, "productId"));
		// Asking for a missing field returns null rather than throwing.
		Assert.Null(QuameFen.GetField<string>(ht, "orderId"));
	}
}
