/*
 * Drives the game through GameDriver taps at screen coordinates to test the store: buying upgrades
 * and hearts, one-time gifts, the Done button's route back to the map, and in-app purchases. Each
 * test starts from OpenStore, so its taps assume the store screen. Results are read from Main's
 * fields, its encrypted prefs and Engine.Log, and Wait calls let screen transitions finish.
 */
using UnityEngine;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Continues a save on its map and opens the store from the map's Store button.
	/// </summary>
	static GameDriver OpenStore(int highestLevel, int bucks)
	{
		GameDriver game = new GameDriver();
		// Each tuple seeds an encrypted pref before the save is continued, so a test chooses its
		// unlocked level and starting bucks.
		game.ContinueSave(("1highestLevel", highestLevel), ("bullseyeBucks", bucks));
		game.Tap(417, 290);
		game.Wait(2);
		// Fails early if the tap missed the map's Store button, since every later tap assumes the
		// store layout.
		Assert.True(game.Shows("btnStoreDone"));
		return game;
	}

	[Fact]
	public void UpgradesAndHeartsCostTheirPriceAndNeedTheBucks()
	{
		GameDriver game = OpenStore(2, 2150);
		game.Tap(32, 54);
		game.Wait(1);
		Assert.True(game.Says("50"));
		game.Tap(336, 107);
		Assert.True(game.Says("Buy Standard Arrow upgrade for 50 BB?"));
		game.Tap(170, 105);
		game.Wait(2);
		Assert.Equal(2, game.main.gameLevel.normalLevel);
		Assert.Equal(2, game.main.PlayerPrefsCrypt_GetInt("1normalLevel", 0));
		// Worked cost: 2150 starting bucks minus the 50 BB upgrade leaves 2100, which is saved to
		// prefs straight away.
		Assert.Equal(2100, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));
		game.Tap(462, 142);
		game.Wait(1);
		Assert.True(game.Says("150"));

		game.Tap(84, 253);
		game.Wait(1);
		game.Tap(300, 200);
		Assert.True(game.Says("Buy 5 heart(s) for 2000 BB?"));
		game.Tap(170, 105);
		Assert.Equal(5, game.main.PlayerPrefsCrypt_GetInt("1hearts", 0));
		// 2100 minus 2000 for five hearts leaves 100, which the later purchases cannot cover.
		Assert.Equal(100, game.main.bullseyeBucks);

		game.Tap(185, 200);
		game.Wait(0.1f);
		Assert.True(game.Says("Not Enough Bullseye Bucks"));
		Assert.Equal(AlertState.none, game.main.alertState);
		game.Tap(32, 54);
		game.Tap(336, 107);
		game.Wait(0.1f);
		Assert.True(game.Says("Not Enough Bullseye Bucks"));
		// The refused 150 BB upgrade leaves bucks, level and hearts as they were.
		Assert.Equal(100, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));
		Assert.Equal(2, game.main.gameLevel.normalLevel);
		Assert.Equal(5, game.main.hearts);
	}

	[Fact]
	public void DoneFromALandsLastTileOpensThatLandsMapAgain()
	{
		GameDriver game = OpenStore(9, 0);
		game.Tap(415, 27);
		game.Wait(3);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		// With highest level 9, Done reopens the mountains map and shows the level 10 button.
		Assert.Equal("matMapMountains", game.main.smBackground.material.name);
		Assert.True(game.Shows("btnMapLevel10"));
		game.Tap(66, 290);
		game.Wait(2);
		Assert.True(game.main.mapScreen.globalMap);
	}

	[Fact]
	public void EachGiftComesOnce()
	{
		GameDriver game = OpenStore(1, 0);
		Assert.True(game.Says("Here's 25 Bucks, buy your first tower upgrade!"));
		game.Tap(240, 105);
		game.Wait(2);
		game.Tap(415, 27);
		game.Wait(4);
		game.Tap(417, 290);
		game.Wait(2);
		Assert.True(game.Shows("btnStoreDone"));
		Assert.Equal(AlertState.none, game.main.alertState);
		// Reopening the store offers no second gift, so bucks stay at 25.
		Assert.Equal(25, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));

		// Raising highest level to 4 makes the 50 Bucks gift due, and the loop checks that it
		// appears only on the first of two visits.
		game.main.PlayerPrefsCrypt_SetInt("1highestLevel", 4);
		for (int i = 0; i < 2; i++)
		{
			game.ContinueSave();
			game.Tap(417, 290);
			game.Wait(2);
			Assert.True(game.Shows("btnStoreDone"));
			Assert.Equal(i == 0, game.Says("Here's 50 Bucks, buy Standard Arrow upgrade!"));
			game.Tap(240, 105);
			game.Wait(3);
		}
		// 25 from the first gift plus 50 from the second gives 75.
		Assert.Equal(75, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));
	}

	[Fact]
	public void UnpaidPurchaseShowsItsErrorAndGrantsNothing()
	{
		GameDriver game = OpenStore(2, 100);
		Assert.True(game.main.GetComponent(typeof(Main_StoreKit)) is Main_StoreKit kit && kit.bProductListReceived);
		game.Tap(150, 122);
		game.Wait(1);
		Assert.True(game.Says("Purchase Error"));
		Assert.True(game.Says("Purchase unavailable: no billing service on this device"));
		game.Tap(240, 105);
		game.Tap(423, 203);
		game.Wait(1);
		game.Tap(167, 202);
		Assert.Contains("StoreKit::purchaseConsumableProduct: bbucks_1500", Engine.Log);
		// Exactly two matching error alerts are logged across both purchase attempts.
		Assert.Equal(2, Engine.Log.FindAll(line => line == "Alert: Purchase Error - Purchase unavailable: no billing service on this device").Count);
		game.Tap(240, 105);
		Assert.Equal(100, game.main.PlayerPrefsCrypt_GetInt("bullseyeBucks", 0));
		Assert.False(game.main.Owns_EveryUpgrade);
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("adsEnabled", 1));
		Assert.Equal(0, game.main.PlayerPrefsCrypt_GetInt("ownsEveryUpgrade", 0));
	}

	[Fact]
	public void TestAcceptedPurchaseIsSentForValidationAndGrantsNothingWithoutIt()
	{
		GameDriver game = OpenStore(2, 100);
		IAP.TestAcceptNextPurchase("order-7", game.main.bundleIdentifier);
		game.Tap(268, 122);
		// The accepted purchase's product and order id are stored before validation, so they exist
		// even when validation fails.
		Assert.Equal("unlimited_hearts", game.main.PlayerPrefsCrypt_GetString("p_productId", string.Empty));
		Assert.Equal("order-7", game.main.PlayerPrefsCrypt_GetString("p_transId", string.Empty));
		// The validation request is real HTTP, so its failure arrives in real time.
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!Engine.Log.Exists(line => line.StartsWith("StoreKit::crValidateReceipt WWW Error")) && clock.Elapsed.TotalSeconds < 30) game.Wait(0.5f);
		Assert.Contains(Engine.Log, line => line.StartsWith("StoreKit::crValidateReceipt WWW Error"));
		// Without a validated receipt nothing is granted and ads stay enabled.
		Assert.False(game.main.Owns_UnlimitedHearts);
		Assert.Equal(0, game.main.PlayerPrefsCrypt_GetInt("ownsUnlimitedHearts", 0));
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("adsEnabled", 1));
	}

	[Fact]
	public void EachProductGrantsWhatItsNameSaysAndKeepsIt()
	{
		GameDriver game = OpenStore(3, 0);
		foreach (string sku in new string[] { "bbucks_1500", "bbucks_3500b", "bbucks_9000", "bbucks_20000", "bbucks_50000", "unlimited_hearts", "every_upgrade" })
		{
			// Fires the success event directly, which skips billing and receipt validation.
			game.main.IAP_purchaseSucceededEvent(sku);
		}
		game.Restart();
		// Restart shows the grants persist: from a start of 0, the five bucks packs give
		// 1500+3500+9000+20000+50000 = 84000.
		Assert.Equal(84000, game.main.bullseyeBucks);
		Assert.True(game.main.Owns_UnlimitedHearts);
		Assert.True(game.main.Owns_EveryUpgrade);
		Assert.False(game.main.bAdsEnabled);
		game.ContinueSave();
		// The every_upgrade grant shows up as volley level 6 and lava tower level 3.
		Assert.Equal(6, game.main.gameLevel.volleyLevel);
		Assert.Equal(3, game.main.gameLevel.towerLevelLava);
		game.Tap(417, 290);
		game.Wait(2);
		game.Tap(32, 54);
		Assert.True(game.Says("Standard Arrow Max"));
		Assert.False(game.Shows("btnUpgradeConfirmBuy"));
		game.Tap(84, 253);
		game.Wait(0.1f);
		Assert.True(game.Says("You own unlimited hearts!"));
		game.Tap(415, 27);
		game.Wait(4);

		game.GoToLevelFour();
		int hearts = game.main.hearts;
		Assert.True(hearts > 0);
		game.main.gameLevel.HeartUse();
		game.Wait(2);
		// With unlimited hearts, using one leaves the count unchanged but still logs the Flurry
		// event, and no error lines appear.
		Assert.Equal(hearts, game.main.hearts);
		Assert.Contains(Engine.Log, line => line.StartsWith("Flurry: HeartsUse"));
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Error"));
	}
}
