/*
 * Plays four boss levels end to end through GameDriver. StartBossLevel writes a save one level
 * short of a land's boss and launches that level from its map. Each test then taps through the
 * boss intro, and FightBoss aims shots until gameLevel.levelEnd. CloseBossPopupScoreAndVillage
 * then walks the screens that follow a win. Engine, SpriteManager.Report and the save file are
 * static state shared by every step, so the order of taps and waits is what moves the game along.
 * The last test forces tower damage in the middle of the fight to check the path of a lost level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
	/// <summary>
	/// Continues a save one level short of the boss, with the boss hint seen and the given keys,
	/// and starts the boss level from its land map (the land's tenth button, then Go).
	/// </summary>
	static GameDriver StartBossLevel(int level, params (string key, int value)[] save)
	{
		GameDriver game = new GameDriver();
		// The caller's keys are written first and the two fixed keys last, and ContinueSave writes
		// them in that order, so the fixed ones win on a duplicate key. For level 10 this writes
		// 1highestLevel = 9, which makes the boss level the next one open.
		game.ContinueSave(save.Concat(new[] { ("1highestLevel", level - 1), ("1hintboss", 1) }).ToArray());
		// The button's rectangle is read from the sprite report, so the tap lands on the button's
		// centre wherever the map places it.
		Rect button = Where("btnMapLevel10");
		game.Tap(button.x + button.width / 2, button.y + button.height / 2);
		game.Wait(2);
		game.Tap(333, 124);
		game.Wait(4);
		// These checks catch a tap that missed or a level that loaded without boss mode before any
		// test relies on it.
		Assert.Equal(level, game.main.gameLevel.level);
		Assert.True(game.main.gameLevel.bossLevel);
		return game;
	}

	static Rect Where(string spriteName)
	{
		// Padding the name with a space on each side keeps "btnClose" from matching a longer
		// sprite name. First throws if the sprite is not on screen.
		string line = SpriteManager.Report().First(l => l.Contains(" so_trn_" + spriteName + " "));
		// The third token from the end of the report line holds "x,y,w,h". For example, a line
		// ending "10,20,30,40 p q" gives Rect(10, 20, 30, 40).
		float[] r = line.Split(' ').Reverse().Skip(2).First().Split(',').Select(float.Parse).ToArray();
		return new Rect(r[0], r[1], r[2], r[3]);
	}

	/// <summary>
	/// Shoots at the boss while it is on screen, otherwise at the nearest baddie, until the level
	/// ends; each step is shown to the watcher.
	/// </summary>
	static void FightBoss(GameDriver game, System.Action<Baddie> watch)
	{
		// The 400-shot cap, at 24 frames a shot (9600 frames), stops a stuck level from hanging
		// the test and leaves the outcome to the assertions that follow.
		for (int i = 0; i < 400 && !game.main.gameLevel.levelEnd; i++)
		{
			// Only living baddies between x 60 and 470 qualify. The boss sorts ahead of the others
			// and the leftmost comes next, so other baddies are shot only while the boss is
			// outside that band.
			Baddie target = game.main.baddieList.Cast<Baddie>().Where(b => !b.dead && b.soBaddie.trnMain.position.x > 60 && b.soBaddie.trnMain.position.x < 470)
				.OrderBy(b => b.boss ? 0 : 1).ThenBy(b => b.soBaddie.trnMain.position.x).FirstOrDefault();
			// No shot is made while the level is paused. The frames below still run, so the pause
			// can end on its own.
			if (target != null && !game.main.gameLevel.paused)
			{
				// The aim point is 25 pixels short of the target. It maps to a drag of 40 pixels
				// at x 188, plus one pixel for every 3 beyond, with a floor of 14. A target at 313
				// gives x 288 and a drag of about 73.3. A target at 100 gives 2.3, which rises to
				// 14.
				float x = target.soBaddie.trnMain.position.x - 25;
				float drag = Mathf.Max(14f, 40f + (x - 188f) / 3f);
				game.Shoot(drag, 0.1f);
			}
			// After each shot 24 frames run, which is 0.4 seconds at the 60 frames a second that
			// Wait uses. The watcher sees every boss after every frame, so a state that lasts a
			// single frame is not missed.
			for (int f = 0; f < 24; f++)
			{
				Engine.RunFrame();
				// ToList takes a snapshot, so a watcher that changes baddieList, as the losing
				// test's TowerDamage loop can, does not break the enumeration.
				foreach (Baddie b in game.main.baddieList.Cast<Baddie>().Where(b => b.boss).ToList()) watch(b);
			}
		}
	}

	/// <summary>
	/// After the fight: closes the boss popup, declines the rating, leaves the score and taps
	/// through the village dialog.
	/// </summary>
	static void CloseBossPopupScoreAndVillage(GameDriver game, int villageTaps)
	{
		game.Wait(2);
		// Two seconds after the fight ends, the social popup must hold input. Closing it has to
		// return input to the level.
		Assert.Equal(MouseState.socialPopup, game.main.mouseState);
		Rect close = Where("btnClose");
		game.Tap(close.x + close.width / 2, close.y + close.height / 2);
		Assert.False(game.main.bSocialPopupVisible);
		Assert.Equal(MouseState.gameLevel, game.main.mouseState);
		game.Wait(8);
		Assert.Equal(AlertState.rateApp, game.main.alertState);
		// The rate-app alert is answered at 310,105, the same spot ContinueSave taps to refuse its
		// confirmation alert.
		game.Tap(310, 105);
		// Sounds are cleared here, so the firework check below only sees sounds from leaving the
		// score screen onward.
		Engine.Sounds.Clear();
		game.Tap(390, 25);
		game.Wait(3);
		Assert.True(game.Shows("village"));
		Assert.Contains("firework", Engine.Sounds);
		Assert.Contains("musicMenu", Engine.Music());
		// Each tap is followed by three seconds of waiting. The number of taps depends on the
		// land: 2 after the mountain and rock valley bosses, 3 after the lava boss.
		for (int i = 0; i < villageTaps; i++)
		{
			game.Tap(240, 160);
			game.Wait(3);
		}
		Assert.False(game.Shows("firework"));
	}

	[Fact]
	public void MountainBossIntroFightAndDeathEndInTheVillageThenTheDunesMap()
	{
		// Level 10 is the mountain land's boss. The save also sets 1normalLevel to 6 and
		// 1TowerLevelMtn to 3.
		GameDriver game = StartBossLevel(10, ("1normalLevel", 6), ("1TowerLevelMtn", 3));
		Assert.True(game.Shows("bossRider"));
		Assert.Contains("musicBoss", Engine.Music());
		for (int i = 0; i < 3; i++)
		{
			game.Tap(240, 160);
			game.Wait(3);
		}
		Assert.False(game.Shows("bossRider"));
		Baddie boss = game.main.baddieList.Cast<Baddie>().Single(b => b.boss);
		Assert.Equal(BaddieType.mtnRider, boss.baddieType);
		// Apart from the boss, the queue may hold only mtnKnight entries or none.
		Assert.All(game.main.gameLevel.baddieQueue, t => Assert.True(t == BaddieType.mtnKnight || t == BaddieType.none));

		FightBoss(game, b => { });
		Assert.True(boss.dead);
		Assert.False(game.main.gameLevel.died);
		// A win empties both the queue and the baddie list, and it saves the boss level itself,
		// 10, as the highest level.
		Assert.Empty(game.main.gameLevel.baddieQueue);
		Assert.Empty(game.main.baddieList);
		Assert.Equal(10, game.main.PlayerPrefsCrypt_GetInt("1highestLevel", 0));

		CloseBossPopupScoreAndVillage(game, 2);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		// Play continues on a land map rather than the global map, with the dunes background.
		Assert.False(game.main.mapScreen.globalMap);
		Assert.Equal("matMapDunes", game.main.smBackground.material.name);
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Error"));
	}

	[Fact]
	public void RockValleyBossIsHitOnBlankArtAndBurrowsAgainAfterItsBoulder()
	{
		GameDriver game = StartBossLevel(40, ("1normalLevel", 6), ("1TowerLevelRv", 3));
		Assert.True(game.Shows("Rocky"));
		for (int i = 0; i < 2; i++)
		{
			game.Tap(240, 160);
			game.Wait(3);
		}
		Baddie boss = game.main.baddieList.Cast<Baddie>().Single(b => b.boss);
		Assert.Equal(BaddieType.rvRocky, boss.baddieType);
		Assert.All(game.main.gameLevel.baddieQueue, t => Assert.Contains(t, new[] { BaddieType.rvPebbles, BaddieType.rvBatty, BaddieType.none }));
		List<BossState> states = new List<BossState>();
		// A state is recorded only when it differs from the last one, so the list reads as the
		// boss's sequence of distinct states.
		FightBoss(game, b => { if (states.Count == 0 || states[states.Count - 1] != b.bossState) states.Add(b.bossState); });
		int done = states.IndexOf(BossState.done);
		// A done state must come before a later inGround, which means the boss burrowed again. The
		// joined list is the failure message.
		Assert.True(done >= 0 && states.IndexOf(BossState.inGround, done) > done, string.Join(",", states));
		Assert.True(boss.dead);
		Assert.False(game.main.gameLevel.died);
		Assert.Empty(game.main.baddieList);
		CloseBossPopupScoreAndVillage(game, 2);
		Assert.Equal("matMapLava", game.main.smBackground.material.name);
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Error"));
	}

	[Fact]
	public void LavaBossDeathEndsTheGameWithTheVictoryStoryThenTheTitle()
	{
		GameDriver game = StartBossLevel(50, ("1normalLevel", 6), ("1TowerLevelLava", 3));
		Assert.True(game.Shows("LavaPig"));
		for (int i = 0; i < 3; i++)
		{
			game.Tap(240, 160);
			game.Wait(3);
		}
		Baddie boss = game.main.baddieList.Cast<Baddie>().Single(b => b.boss);
		Assert.Equal(BaddieType.lvDevilPig, boss.baddieType);
		FightBoss(game, b => { });
		Assert.True(boss.dead);
		Assert.Equal(50, game.main.PlayerPrefsCrypt_GetInt("1highestLevel", 0));

		CloseBossPopupScoreAndVillage(game, 3);
		Assert.Equal(MouseState.storyScreen, game.main.mouseState);
		Assert.Equal("matStoryVictory", game.main.smBackground.material.name);
		Assert.True(game.Shows("btnDone"));
		game.Tap(64, 298);
		game.Wait(2);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
		Assert.True(game.Shows("btnNewGame"));
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Error"));
	}

	[Fact]
	public void LostBossLevelDropsTheArrowsLeftInLivingBaddiesAndReopensItsLandsMap()
	{
		// No upgrade keys are written here, only the level-40 boss save.
		GameDriver game = StartBossLevel(40);
		for (int i = 0; i < 2; i++)
		{
			game.Tap(240, 160);
			game.Wait(3);
		}
		// The first time any living baddie carries arrows, TowerDamage runs until the level ends,
		// so the loss happens while arrows are still stuck. The held flag keeps this from running
		// a second time.
		bool held = false;
		FightBoss(game, b =>
		{
			if (held || !game.main.baddieList.Cast<Baddie>().Any(x => !x.dead && x.arrowsInMe.Count > 0)) return;
			held = true;
			while (!game.main.gameLevel.levelEnd) game.main.gameLevel.TowerDamage(BaddieType.rvRocky);
		});
		Assert.True(held);
		Assert.True(game.main.gameLevel.died);
		game.Wait(8);
		// Eight seconds after the loss, no baddies remain, together with the arrows they carried.
		Assert.Empty(game.main.baddieList);
		game.Wait(8);
		game.Tap(240, 160);
		game.Wait(2);
		game.Tap(415, 27);
		game.Wait(3);
		// After the taps that leave the loss, the map reopens on this boss's own land.
		Assert.Equal("matMapRockValley", game.main.smBackground.material.name);
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Error"));
	}
}
