/*
 * Plain data holders passed between board code: a grid cell, a power tile waiting to appear after
 * a delay, a hint with its score and blocks, a power-move effect's target, source and motion, and
 * a leeched block with its match count, direction and target colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class tileCoordinate
{
	public int x;
	public int y;
	
	public tileCoordinate ()
	{
		x = 0;
		y = 0;
	}
	
	public tileCoordinate( int _x, int _y )
	{
		x = _x;
		y = _y;
	}

}

public class pendingPowerTile
{
	public tileCoordinate coords;
	public EColorType colorType;
	public float delayTime;
		
	/// <summary>
	/// Defaults to cell 0,0, no colour and no delay, so coords is never null for a default-built
	/// entry.
	/// </summary>
	public pendingPowerTile ()
	{
		coords = new tileCoordinate ();
		colorType = EColorType.None;
		delayTime = 0.0f;
	}
		
	public pendingPowerTile( tileCoordinate c, EColorType t, float dt )
	{
		coords = c;
		colorType = t;
		delayTime = dt;
	}
}

public class HintData
{
	
	public int lowestRow;
	public int hintScore;
	public bool powerTileSwap;
	public bool mushroomCollect;
	public List<MatchThreeBlock> blocks;
}

public class PowerMoveEffect
{
	public int x;
	public int y;
	public int sourceX;
	public int sourceY;
	public int range;
	public float delayTime;
	public ParticleEffectType type;
	public float travel;
	public float fx;
	public float fy;
}

public class LeechedBlockInfo
{
	public MatchThreeBlock leechedBlock;
	public int matchBlockCount;
	public Directions matchDirection;
	public EColorType turnIntoColor;
}
