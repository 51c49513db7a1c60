/*
 * Declares an integer x,y pair named as a bitmap font offset, and the enemy type enum, whose none
 * is pinned to 0 so a default value names no enemy.
 */
using UnityEngine;

public struct BitmapFontOffset
{
	public int x;
	public int y;
}

public enum BaddieType {
	none = 0,
	mtnKnight,
	mtnHunchy,
	mtnKnightBig,
	mtnSnake,
	mtnBatty,
	mtnRider,
	dnSandChick,
	dnMummy,
	dnBigRed,
	dnVulture,
	dnDusty,
	icePenguin,
	iceSnowman,
	iceSnowmanBig,
	iceFox,
	iceAbominable,
	rvPebbles,
	rvCyclops,
	rvCyclopsBig,
	rvBatty,
	rvRocky,
	lvDevil,
	lvLich,
	lvLichBig,
	lvDevilBat,
	lvDevilPig,
	lvSpikeShield
};
