/*
 * Tests of level 2 play: the arrow bar and its recharge times, the one-time charged-shot hint, the
 * Pandamania barrage earned by combos, and the bullseye, lucky-hit and hit-streak rewards.
 * StartLevelTwo writes save keys and then continues the save through a restart. ShootNearest,
 * WaitFor and ShootUntil run frames directly and read live baddies, so each shot is aimed at
 * positions as they stand at that moment.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelPlayTests
{
	/// <summary>
	/// A save that has reached level 2 with the given arrow upgrades (1 each) and the Pandamania
	/// hint seen, continued from the title and started from the map.
	/// </summary>
	static GameDriver StartLevelTwo(bool chargedHintSeen, params string[] arrows)
	{
		GameDriver game = new GameDriver();
		// Keys written before ContinueSave last through its restart because the restart reuses the
		// same save file. An arrow name such as "fire" becomes the key "1fireLevel".
		game.main.PlayerPrefsCrypt_SetInt("1highestLevel", 2);
		game.main.PlayerPrefsCrypt_SetInt("1hintcharged", chargedHintSeen ? 1 : 0);
		game.main.PlayerPrefsCrypt_SetInt("1hintpandamania", 1);
		foreach (string arrow in arrows) game.main.PlayerPrefsCrypt_SetInt("1" + arrow + "Level", 1);
		PlayLevelTwo(game);
		return game;
	}

	static void PlayLevelTwo(GameDriver game)
	{
		game.ContinueSave();
		game.Tap(96, 216);
		game.Wait(2);
		game.Tap(333, 124);
		game.Wait(5);
		game.Tap(360, 102);
		Assert.Equal(2, game.main.gameLevel.level);
	}

	/// <summary>
	/// Drags right of the panda as far as the nearest baddie's distance asks, holds, and lets go.
	/// </summary>
	static void ShootNearest(GameDriver game, float hold)
	{
		Baddie nearest = null;
		// Waits up to 8 seconds for the leftmost living baddie to come closer than x 300. The
		// lambda assigns nearest, so the baddie found is kept.
		WaitFor(game, 8, () => (nearest = game.main.baddieList.Cast<Baddie>().Where(b => !b.dead).OrderBy(b => b.soBaddie.trnMain.position.x).FirstOrDefault()) != null && nearest.soBaddie.trnMain.position.x < 300);
		// The target is led by walkSpeed × (0.3 + hold). The drag is 14 + (x − 87) / 2.85, with a
		// floor of 14. A baddie at 250 with walkSpeed 20 and hold 0.1 gives x 242 and a drag of
		// about 68.4.
		float x = nearest.soBaddie.trnMain.position.x - nearest.walkSpeed * (0.3f + hold);
		float drag = Mathf.Max(14f, 14f + (x - 87f) / 2.85f);
		game.Shoot(drag, hold);
	}

	static bool WaitFor(GameDriver game, float seconds, System.Func<bool> done)
	{
		// Runs up to seconds × 60 frames and checks done after each one, returning true on the
		// first frame where it holds.
		for (int i = 0; i < seconds * 60; i++)
		{
			Engine.RunFrame();
			if (done()) return true;
		}
		return false;
	}

	[Fact]
	public void ArrowBarChoosesBoughtArrowsEachRechargingForItsOwnTimeAndLanding()
	{
		GameDriver game = StartLevelTwo(true, "fire", "frost", "lightning", "volley");
		GameLevel level = game.main.gameLevel;
		System.Func<string, bool> overlay = name => game.Shows(name + "OverlayLvl1");
		// Indexed by ArrowType value 0 to 4: any arrow in flight, the fire, frost and lightning
		// overlays, and then at least two volley arrows at once.
		System.Func<bool>[] effects = {
			() => game.main.arrowList.Count > 0,
			() => overlay("fire"),
			() => overlay("frost"),
			() => overlay("lightning"),
			() => game.main.arrowList.Cast<ArrowShot>().Count(a => a.volleyarrow) >= 2 };
		for (int t = 0; t < 5; t++)
		{
			UIButton button = level.arrowBar.btnArrows[t];
			float x = button.soNormal.trnMain.position.x;
			bool landed = false;
			for (int shot = 0; shot < 8 && !landed; shot++)
			{
				// Tapping at y 25 selects the button's arrow type. After the shot the button
				// charges and the type falls back to normal, and tapping it again while it charges
				// does not select it.
				game.Tap(x, 25);
				Assert.Equal((ArrowType)t, level.arrowType);
				ShootNearest(game, 0.1f);
				float shotTime = game.main.time, freed = 0;
				Assert.True(button.charging);
				Assert.Equal(ArrowType.normal, level.arrowType);
				game.Tap(x, 25);
				Assert.Equal(ArrowType.normal, level.arrowType);
				// Waits up to 3 seconds for the arrow's effect and notes the time charging ended.
				// That gap must fall between the type's recharge time minus 0.001 and plus 0.05
				// seconds.
				WaitFor(game, 3, () => {
					landed |= effects[t]();
					if (freed == 0 && !button.charging) freed = game.main.time;
					return landed && freed > 0; });
				Assert.InRange(freed - shotTime, level.GetArrowRechargeTime((ArrowType)t, 1) - 0.001f, level.GetArrowRechargeTime((ArrowType)t, 1) + 0.05f);
			}
			Assert.True(landed);
		}
		Assert.True(level.combo > 0);
		// The meter's width is combo × 76 / combo5x in integer arithmetic. With combo5x 50 and
		// combo 10, that gives 15.
		Assert.Equal(level.combo * 76 / level.combo5x, (int)level.arrowBar.soMeterFG.sprMain.width);
	}

	[Fact]
	public void ChargedShotHintShowsOnceAndAHeldAimShakesAndShootsHarder()
	{
		GameDriver game = StartLevelTwo(false);
		GameLevel level = game.main.gameLevel;
		Assert.True(WaitFor(game, 10, () => game.Shows("hintcharged")));
		game.Wait(1);
		Assert.True(game.Says("Try a charged shot. Hold your aim for 3 seconds, then let'er rip! Holding a charged shot makes aiming more difficult, but is often worth the extra fire power."));
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("1hintcharged", 0));
		Assert.True(level.paused);
		game.Tap(240, 160);
		game.Wait(0.5f);
		Assert.False(level.paused);
		Assert.False(game.Shows("hintcharged"));

		Engine.SetPointer(100, 150, true);
		Engine.RunFrame();
		Engine.SetPointer(140, 150, true);
		Engine.RunFrame();
		Assert.True(level.bAiming);
		// At 0.1 seconds before aimchargetime the aim is not yet charged. Over the next second it
		// charges, and the aim angle takes more than two values, which is the shaking.
		game.Wait(level.aimchargetime - 0.1f);
		Assert.False(level.aimcharged);
		var angles = new System.Collections.Generic.HashSet<float>();
		WaitFor(game, 1, () => { angles.Add(level.aimArrow.fAng); return false; });
		Assert.True(level.aimcharged);
		Assert.True(angles.Count > 2);
		Engine.SetPointer(140, 150, false);
		Engine.RunFrame();
		ArrowShot charged = game.main.arrowList.Cast<ArrowShot>().Last();
		Assert.True(charged.charged);
		// A charged arrow does twice the damage of a normal level-1 arrow, and releasing it clears
		// the charge.
		Assert.Equal(2 * level.GetArrowDamage(ArrowType.normal, 1), charged.arrowDmg);
		Assert.False(level.aimcharged);

		// Replaying level 2 on the same save, with 1hintcharged now set to 1, brings no hint
		// within 10 seconds.
		PlayLevelTwo(game);
		Assert.False(WaitFor(game, 10, () => game.Shows("hintcharged")));
	}


	[Fact]
	public void ComboEarnsPandamaniaWhoseButtonFiresTheBarrage()
	{
		Leaderboard.Unlocked.Clear();
		GameDriver game = StartLevelTwo(true);
		GameLevel level = game.main.gameLevel;
		// Button 1 is the fire arrow, which this save has not bought, so the type stays normal.
		game.Tap(level.arrowBar.btnArrows[1].soNormal.trnMain.position.x, 25);
		Assert.Equal(ArrowType.normal, level.arrowType);
		for (int shot = 0; shot < 8 && level.btnPandamania == null; shot++)
		{
			// The combo is set one short of combo1x before each shot, so a single hit crosses the
			// threshold. The loop stops when the Pandamania button appears.
			level.combo = level.combo1x - 1;
			ShootNearest(game, 0.1f);
			WaitFor(game, 2, () => level.combo != level.combo1x - 1);
		}
		Assert.Equal(1, level.iPandamaniaLevel);
		Assert.Equal(10, level.iPandamaniaArrows);
		Assert.False(level.btnPandamania.enabled);
		Assert.True(WaitFor(game, 3, () => level.btnPandamania.enabled));
		Vector3 at = level.btnPandamania.soNormal.trnMain.position;
		game.Tap(at.x, at.y);
		Assert.True(game.main.pandaMonium);
		Assert.Equal(0, level.combo);
		Assert.True(level.disableUI);
		int barrage = 0;
		// Records the largest number of Pandamania arrows in flight at once, until pandaMonium
		// ends.
		WaitFor(game, 5, () => { barrage = System.Math.Max(barrage, game.main.arrowList.Cast<ArrowShot>().Count(a => a.pandamania)); return !game.main.pandaMonium; });
		Assert.Equal(10, barrage);
		Assert.Contains("PandaMania", Leaderboard.Unlocked);
		Assert.Equal(0, level.iPandamaniaLevel);
		Assert.False(level.disableUI);

		Baddie baddie = (Baddie)game.main.baddieList[0];
		// Each combo value is paired with its expected level. Below combo2x gives 1, and combo2x,
		// combo3x, combo4x and combo5x give 2, 3, 4 and 5. combo1x right after 3 still gives 3, so
		// the level does not fall. Each level grants 10 arrows.
		int[] combos = { level.combo2x - 1, level.combo2x, level.combo3x, level.combo1x, level.combo4x, level.combo5x };
		int[] levels = { 1, 2, 3, 3, 4, 5 };
		for (int i = 0; i < combos.Length; i++)
		{
			level.combo = combos[i];
			level.CheckPandamania(baddie);
			Assert.Equal(levels[i], level.iPandamaniaLevel);
			Assert.Equal(levels[i] * 10, level.iPandamaniaArrows);
		}
	}

	/// <summary>
	/// Paints the level's baddie sheet one colour, as art with that colour under the arrow would be.
	/// </summary>
	static void PaintBaddies(GameDriver game, Color colour)
	{
		// Every pixel of the baddie sheet's main texture is overwritten, so any hit samples this
		// colour.
		Texture2D sheet = (Texture2D)game.main.smBaddies.material.GetTexture("_MainTex");
		for (int x = 0; x < sheet.width; x++)
			for (int y = 0; y < sheet.height; y++) sheet.SetPixel(x, y, colour);
	}

	static void ShootUntil(GameDriver game, System.Func<bool> done)
	{
		// Up to 12 shots, half a second apart, until done holds. Then done must hold.
		for (int shot = 0; shot < 12 && !done(); shot++)
		{
			ShootNearest(game, 0.1f);
			game.Wait(0.5f);
		}
		Assert.True(done());
	}

	[Fact]
	public void PaintedBullseyesAndLuckyHitsAndHitStreaksPayAndUnlockAchievements()
	{
		Leaderboard.Unlocked.Clear();
		GameDriver game = StartLevelTwo(true);
		GameLevel level = game.main.gameLevel;
		// In this test, hits on the first colour count as bullseyes. The first one unlocks
		// Bullseye and sets the combo to 5, and the third unlocks Bullseye3x and brings goldBonus
		// to 30.
		PaintBaddies(game, new Color32(25, 255, 0, 255));
		ShootUntil(game, () => level.totalbullseye >= 1);
		Assert.Contains("Bullseye", Leaderboard.Unlocked);
		Assert.Equal(5, level.combo);
		ShootUntil(game, () => level.bullseyes == 3 || level.totalbullseye >= 6);
		Assert.Equal(3, level.bullseyes);
		Assert.Contains("Bullseye3x", Leaderboard.Unlocked);
		Assert.Equal(30, level.goldBonus);

		// Hits on the second colour unlock LuckyShot and reset the bullseye count to 0.
		PaintBaddies(game, new Color32(255, 0, 255, 255));
		ShootUntil(game, () => Leaderboard.Unlocked.Contains("LuckyShot"));
		Assert.Equal(0, level.bullseyes);

		// Setting hits to 29 means the next hit reaches 30. That unlocks HitCombo30 and raises
		// goldBonus from 30 to 60.
		level.hits = 29;
		ShootUntil(game, () => level.hits >= 30);
		Assert.Contains("HitCombo30", Leaderboard.Unlocked);
		Assert.Equal(60, level.goldBonus);
	}
}
