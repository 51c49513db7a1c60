/*
 * Social and offer tests: score submission, the earn panel's one-time payouts, the newsletter,
 * upgrade shares and the featured-app screen. Leaderboard, FlurryAndroid.Events and
 * Engine.OpenedUrls are static lists that the tests read.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SocialTests
{
	[Fact]
	public void ALevelEndSubmitsItsScoreThenTheEarnPanelPaysALikeOnce()
	{
		// The static lists are cleared first, so only this test's entries are checked.
		Leaderboard.Scores.Clear();
		FlurryAndroid.Events.Clear();
		GameDriver game = new GameDriver();
		game.ContinueSave(("1highestLevel", 1), ("bullseyeBucks", 100));
		game.Tap(81, 120);
		game.Wait(2);
		game.Tap(333, 124);
		game.Wait(3);
		game.PlayToScoreScreen();
		game.Wait(8);
		// The level-1 score that was saved must be the value submitted to the Mountains1 slot, and
		// a LevelComplete event with type 1 must be logged.
		Assert.Equal(game.main.PlayerPrefsCrypt_GetInt("11score", -1), Leaderboard.Scores[(int)Main.Leaderboards.Mountains1].Value);
		Assert.Contains(FlurryAndroid.Events, e => e.Key == "LevelComplete" && e.Value["type"] == "1");

		// With highestLevel raised to 5, leaving the score opens the earn panel.
		game.main.gameLevel.highestLevel = 5;
		game.Tap(390, 25);
		game.Wait(1);
		Assert.Equal(MouseState.socialEarn, game.main.mouseState);
		game.Tap(240, 105);
		game.Wait(3);
		game.Tap(82, 156);
		Assert.Equal(AlertState.socialEarnFB, game.main.alertState);
		game.Tap(240, 105);
		// Accepting the like offer opens its page. Closing the panel returns to the level, and the
		// 100 bucks arrive within five seconds.
		Assert.Contains("http://www.quamefen.example/social/likeNew.html", Engine.OpenedUrls);
		game.Tap(433, 241);
		Assert.Equal(MouseState.gameLevel, game.main.mouseState);
		int bucks = game.main.bullseyeBucks;
		game.Wait(5);
		Assert.Equal(bucks + 100, game.main.bullseyeBucks);
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("EarnFB", 0));
	}

	[Fact]
	public void EachEarnOfferPaysOnceAndThePanelStaysShutWhenBothAreDone()
	{
		GameDriver game = new GameDriver();
		game.main.ShowSocialEarnPopup();
		game.Wait(1);
		game.Tap(82, 156);
		game.Tap(240, 105);
		game.Tap(82, 78);
		game.Tap(240, 105);
		game.Wait(5);
		// After both offers, 200 bucks are held in memory and saved.
		Assert.Equal(200, game.main.bullseyeBucks);
		Assert.Equal(200, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));
		game.Tap(240, 105);
		Assert.True(game.Says("You earned 100 Bullseye Bucks!"));
		game.Tap(240, 105);
		Assert.True(game.Says("Completed!"));
		// Tapping a completed offer again says it is already done, and the bucks stay at 200.
		game.Tap(82, 78);
		Assert.True(game.Says("You have already completed this."));
		game.Tap(240, 105);
		game.Wait(5);
		Assert.Equal(200, game.main.bullseyeBucks);
		game.Tap(433, 241);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);

		// Once both offers are done, the panel is not created and the title keeps input.
		game.main.ShowSocialEarnPopup();
		Assert.Null(game.main.socialEarn);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
	}

	[Fact]
	public void TheNewsletterPaysOnceForATypedAddressAndNothingForAnEmptyOne()
	{
		GameDriver game = new GameDriver();
		game.main.ShowSocialEarnPopup();
		game.Wait(1);
		// The empty entry pays nothing. The typed address then pays iEarnEM exactly once, marks
		// EarnEM in the save and turns the offer off.
		foreach (string typed in new[] { "", "player@example.com" })
		{
			game.main.AlertShow("Instructions", "Enter your e-mail address.", AlertType.ok, AlertState.socialEarnEM);
			game.Tap(240, 105);
			game.Wait(1);
			Assert.Equal(0, game.main.bullseyeBucks);
			Engine.TypeOnKeyboard(typed);
			game.Wait(0.1f);
		}
		Assert.Equal(game.main.iEarnEM, game.main.bullseyeBucks);
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("EarnEM", 0));
		Assert.False(game.main.socialEarn.bEarnEM);
	}

	[Fact]
	public void AnUpgradeShareOnEachNetworkPaysOnceAndCloseGivesTheStoreBack()
	{
		GameDriver game = new GameDriver();
		game.ContinueSave(("1highestLevel", 2), ("bullseyeBucks", 50));
		game.Tap(417, 290);
		game.Wait(2);
		game.Tap(32, 54);
		game.Wait(1);
		game.Tap(336, 107);
		game.Tap(170, 105);
		game.Wait(2);
		Assert.Equal(MouseState.socialPopup, game.main.mouseState);
		// The first network is tapped twice and the second once, yet the pay is two shares, so a
		// repeat on the same network pays nothing.
		for (int i = 0; i < 2; i++)
		{
			game.Tap(372, 51);
			game.Tap(240, 105);
		}
		game.Tap(433, 51);
		game.Tap(240, 105);
		Assert.Equal(2 * game.main.iEarnShareAchievement, game.main.bullseyeBucks);
		Assert.Contains(FlurryAndroid.Events, e => e.Key == "SocialPopup" && e.Value["value"] == "twitterClick");
		// Closing the share popup destroys it and gives input back to the level.
		game.Tap(462, 142);
		game.Wait(1);
		Assert.Null(game.main.socialPopup);
		Assert.Equal(MouseState.gameLevel, game.main.mouseState);
	}

	[Fact]
	public void TheOfferWallShowsTheFeaturedAppWhichClosesOrOpensItsPage()
	{
		GameDriver game = new GameDriver();
		game.Tap(365, 26);
		game.Wait(2);
		Assert.Equal(MouseState.featuredApp, game.main.mouseState);
		Assert.True(game.Says("Sample Puzzle"));
		Assert.True(game.Says("Price: Free"));
		// Closing the featured app returns to the title. Tapping its centre instead opens the
		// app's page and also closes the screen.
		game.Tap(115, 18);
		Assert.Null(game.main.featuredAppScreen);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);

		game.Tap(365, 26);
		game.Wait(2);
		game.Tap(240, 160);
		Assert.Equal("http://127.0.0.1:9/featured-app", Engine.OpenedUrls.Last());
		Assert.Null(game.main.featuredAppScreen);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
	}
}
