/*
 * Declares shared game enums for build variant and mode, the five lands and a boss's movement
 * states, plus a static class of fixed integer IDs. The IDs' names pair each value with an arrow
 * kind, a land's tower, a shot feat, a hit-combo count or beating a land. It holds no logic, and
 * other code reads these values directly.
 */
using UnityEngine;

// what version of game is this building
public enum BuildVersion { Full, Lite }

// build or release mode
public enum BuildMode { Release, Debug }

/// <summary>
/// Ordinals follow declaration order, so mountains is 0 and lava is 4; reordering changes any
/// integer a land is stored or compared as.
/// </summary>
public enum GameLand { mountains, dunes, ice, rockvalley, lava }
public enum BossState{done, emergingGround, walking, inGround, rolling, teleporting}

/// <summary>
/// Members are const, so each value is compiled into the code that reads it, and changing one needs
/// a rebuild of every place that uses it.
/// </summary>
internal static class OFConstants {
	public const int of_STANDARD_ARROWS = 1330562;
	public const int of_FIRE_ARROWS = 1330582;
	public const int of_ICE_ARROWS = 1330602;
	public const int of_LIGHTNING_ARROWS = 1330622;
	public const int of_VOLLEY_ARROWS = 1330642;
	public const int of_USE_A_HEART = 1330702;
	public const int of_MOUNTAINS_TOWER_MAX = 1330662;
	public const int of_DUNES_TOWER_MAX = 1330672;
	public const int of_ICE_PEAKS_TOWER_MAX = 1330682;
	public const int of_ROCK_VALLEY_TOWER_MAX = 1330712;
	public const int of_LAVA_TOWER_MAX = 1330692;
	public const int of_STANDARD_ARROWS_ULTIMATE = 1330572;
	public const int of_FIRE_ARROWS_ULTIMATE = 1330592;
	public const int of_ICE_ARROWS_ULTIMATE = 1330612;
	public const int of_LIGHTNING_ARROWS_MAX = 1330632;
	public const int of_VOLLEY_ARROWS_MAX = 1330652;
	public const int of_BULLSEYE = 1330422;
	public const int of_3X_BULLSEYE = 1330432;
	public const int of_5X_BULLSEYE = 1330442;
	public const int of_RUNNING = 1330552;
	public const int of_SHOT_DOWN = 1330542;
	public const int of_LUCKY_SHOT = 1330532;
	public const int of_AIRTIME = 1330522;
	public const int of_PANDAMANIA = 1330502;
	public const int of_5X_PANDAMANIA = 1330512;
	public const int of_30_HIT_COMBO = 1330452;
	public const int of_50_HIT_COMBO = 1330462;
	public const int of_80_HIT_COMBO = 1330472;
	public const int of_100_HIT_COMBO = 1330482;
	public const int of_150_HIT_COMBO = 1330492;
	public const int of_BEAT_MOUNT_KUNG_FUJI = 1327912;
	public const int of_BEAT_THE_DUNES_OF_DOOM = 1327922;
	public const int of_BEAT_THE_PEAKS_OF_ETERNAL_ICE = 1327932;
	public const int of_BEAT_THE_ROCK_VALLEY_OF_RUIN = 1327942;
	public const int of_BEAT_THE_LAVA_MOUNTAIN_OF_NO_RETURN = 1327952;
}
