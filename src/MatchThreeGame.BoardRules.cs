/*
 * Runs board-wide mechanics and end-of-level rules for the match-three grid held in BlockGrid,
 * BackGrid and propertiesGrid. RootsSpread picks random hazard cells and grows the hazard into one
 * free neighbour per call, then retries once with spawner cells allowed if a spawner was the only
 * thing in the way. RefreshBlockTypeCount rebuilds blockTypeCount, blockTypeColorCount and
 * sporeList from the board. On tile-drop levels it also recomputes dropCount and calls
 * blockGenerator.ReplaceRate for drop pieces that are finished, and checkVictoryConditions calls
 * it before comparing ClearedBlocks with the level's targets. TickVictoryTimer adds Time.deltaTime
 * across calls, counts down whole seconds on timed levels, and once time is up and the board is
 * idle marks the level won or failed. addParticleEffects turns each queued powerMoveEffect into
 * sprite particles tinted from the tile each one concerns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public partial class MatchThreeGame : MonoBehaviour
{
	#region Mechanics	
	
	/// <summary>
	/// True only for an in-bounds, uncleared cell whose BlockType equals blockType. The bounds
	/// tests come first, so out-of-range coordinates return false before BlockGrid is indexed,
	/// which lets callers probe the neighbours of edge cells freely.
	/// </summary>
	public bool DoesBlockMatchesGivenType(int x, int y, EBlockType blockType)
	{
		return (x >= 0 && x < gridX &&				
				y >= 0 && y < gridY &&
				BlockGrid[x,y].cleared == false &&
				BlockGrid[x,y].BlockType == blockType);
	}
	
	/// <summary>
	/// Counts the four orthogonal neighbours of (x, y) that hold an uncleared block of blockType,
	/// giving 0 to 4. Off-grid neighbours count as non-matching, so a corner cell whose two on-grid
	/// neighbours both match returns 2.
	/// </summary>
	public int AdjacentWithBlockTypeCount(int x, int y, EBlockType blockType)
	{
		int countAdjacent = 0;
		if (DoesBlockMatchesGivenType(x - 1, y, blockType))
		{
			countAdjacent ++;
		}
		if (DoesBlockMatchesGivenType(x + 1, y, blockType))
		{
			countAdjacent ++;
		}
		if (DoesBlockMatchesGivenType(x, y - 1, blockType))
		{
			countAdjacent ++;
		}
		if (DoesBlockMatchesGivenType(x, y + 1, blockType))
		{
			countAdjacent ++;
		}		
		return countAdjacent;
	}
	
	/// <summary>
	/// Grows the hazard of rootBlockType by at most one cell per call. The sources are every
	/// uncleared cell of that type not covered by Ice and, when spreading Flood only, every
	/// uncleared Whirlpool cell as well.
	/// </summary>
	public void RootsSpread(EBlockType rootBlockType, bool ignoreSpawners = true)
	{
		List<Vector2> blockPositions = new List<Vector2>();
		
		for (int i = 0; i < gridX; ++i)
		{
			for (int j = 0; j < gridY; ++j)
			{
				if ((BlockGrid[i, j].BlockType == rootBlockType) && !BlockGrid[i,j].cleared)
				{
					if(BlockGrid[i, j].ForePiece.blockType != EBlockType.Ice)
					{
						blockPositions.Add(new Vector2(i, j));
					}
				}
				else if( rootBlockType == EBlockType.Flood && ( BlockGrid[i, j].BlockType == EBlockType.Whirlpool ) && !BlockGrid[i,j].cleared) 
				{
					blockPositions.Add(new Vector2(i, j));
				}
			}
		}
		
		// Per-source direction flags, reset for each source drawn, so each direction of a source
		// is tried at most once before the next source is drawn.
		bool[] expansionTried = new bool[4] {false, false, false, false};  //left, right, up, down
		// Set when a target was valid but refused only because it is a spawner; this drives the
		// second pass at the end.
		bool noAvailbleExpansionAndHaveSpawners = false;
		bool didExpand = false;
		
		while (blockPositions.Count > 0)
		{
			// Sources are drawn at random without replacement, so each one is tried once and the
			// spread can start anywhere in the hazard.
			int randomIndex = UnityEngine.Random.Range(0, blockPositions.Count);
			Vector2 spot = blockPositions.ElementAt(randomIndex);
			blockPositions.RemoveAt(randomIndex);
		
			// A count above 3 means all four neighbours already hold this type, so there is no
			// room to grow and the source is skipped without trying any direction.
			if (AdjacentWithBlockTypeCount((int)spot.x,(int)spot.y,rootBlockType) > 3)
			{
				continue;
			}
			
			for (int w = 0; w < 4; ++w)
			{
				expansionTried[w] = false;
			}
			
			// Keeps drawing random directions until one succeeds or all four are marked tried. A
			// repeat draw of a tried direction just loops again, so there are at most four
			// distinct attempts per source.
			while(true)
			{
				bool allFourDirectionsTried = true;
				int tryX = -1;
				int tryY = -1;
				
				for (int w = 0; w < 4; ++w)
				{
					if(!expansionTried[w])
					{
						allFourDirectionsTried = false;
						break;
					}
				}
				if (allFourDirectionsTried)
				{
					break;
				}
				
				//pick a random direction;
				int direction = UnityEngine.Random.Range(0, 4);
				if (expansionTried[direction])
				{
					continue;
				}
				expansionTried[direction] = true;
				
				switch(direction)
				{
				case 0:
					tryX = (int)spot.x - 1;
					tryY = (int)spot.y;
					break;
				case 1:
					tryX = (int)spot.x + 1;
					tryY = (int)spot.y;
					break;
				case 2:
					tryX = (int)spot.x;
					tryY = (int)spot.y - 1;
					break;
				case 3:
					tryX = (int)spot.x;
					tryY = (int)spot.y + 1;
					break;
				default:
					break;
				}
				
				// The target must lie on the grid and report RootExpandable(). If either test
				// fails, the direction stays marked as tried and another direction is drawn.
				if (tryX >= 0 && tryX < gridX && tryY >= 0 && tryY < gridY && BlockGrid[tryX, tryY].RootExpandable() )
				{
					// On the first pass a spawner cell is refused but remembered, so the hazard
					// takes a spawner only when no other cell could grow.
					if(propertiesGrid[tryX, tryY].gTypes.Contains(EGridType.Spawner) && ignoreSpawners)
					{
						noAvailbleExpansionAndHaveSpawners = true;
						continue;
					}
						
					// The target gets a fresh piece of the hazard type with colour None and is
					// marked uncleared, so it counts as a source on the next call.
					BlockGrid[tryX, tryY].piece = new PuzzlePiece(rootBlockType, 1, EColorType.None);
					BlockGrid[tryX, tryY].cleared = false;
					
					didExpand = true;		
					break;
				}
			}
			
			// Only one cell spreads per call. After a success the matching Flood or Ants sound
			// plays and the outer loop stops, leaving the other sources untried.
			if(didExpand)
			{
				if(rootBlockType == EBlockType.Flood)
				{
					CreateTimedAudioClip(floodSpread, 0.0f);
				}
				else if(rootBlockType == EBlockType.Ants)
				{
					CreateTimedAudioClip(antsSpread, 0.0f);
				}
				break;
			}
			
		}
		
		blockPositions.Clear();
		
		// The second pass, which allows spawners, runs only when nothing grew and at least one
		// spawner was refused. The recursive call passes false, so it cannot recurse again.
		// Example: a lone Flood cell whose only free neighbour is a spawner gains nothing on the
		// first pass, then floods the spawner on the second.
		if (noAvailbleExpansionAndHaveSpawners && ignoreSpawners && !didExpand) //repeat without spawners.
		{
			RootsSpread(rootBlockType, false);
		}
	}	
	
	/// <summary>
	/// Clears every Flowers block of the given colour anywhere on the grid, with no delay and the
	/// Destroyed particle effect. Blocks of other types with that colour are left alone.
	/// </summary>
	void RemoveAllMushrooms(EColorType colorType)
	{
		for (int i = 0; i < gridX; ++i)
		{
			for (int j = 0; j < gridY; ++j)
			{
				if(BlockGrid[i , j].BlockType == EBlockType.Flowers)
				{
					if(BlockGrid[i , j].ColorType == colorType)
					{
						ClearBlock(i , j, 0.0f, BlockGrid[i , j].BlockType, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
					}
				}
			}
		}
	}
	
		
	/// <summary>
	/// Hides the game HUD when the Scaleform UI exists, then starts the coroutine that loads the
	/// WorldMap scene.
	/// </summary>
	void EndLevel()
	{
		if(sfUI)
		{
			sfUI.HideUI(ScaleformUI.UIScreen.GameHUD);
		}
		StartCoroutine(load.loadScene("WorldMap"));
	}
	
	/// <summary>
	/// Returns the recolour of the block's material, used to tint particles. There is no bounds
	/// check, so x and y must be on the grid.
	/// </summary>
	public Color getBlockColor(int x, int y)
	{
		return BlockGrid[x, y].GetMaterialRecolor();
	}
	
	/// <summary>
	/// Walks powerMoveEffect in order and spawns particles for each entry by its type. The list is
	/// only read here, not cleared. Effects that fly start at sourceX/sourceY and pass travel
	/// together with a destination cell.
	/// </summary>
	void addParticleEffects()
	{
		for (int i = 0; i < powerMoveEffect.Count; i++)
		{
			PowerMoveEffect effect = powerMoveEffect[i];
			Color tileColor;
			switch(effect.type)
			{
			// A horizontal potion is one cloud plus two liquid sprites at 90 and 270 degrees, all
			// tinted by the tile. The Vertical cases use 0 and 180 instead, and the Big variants
			// use the larger sprites.
			case ParticleEffectType.ParticleEffect_Horizontal:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionCloud, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquid, effect.x, effect.y, 90.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquid, effect.x, effect.y, 270.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_HorizontalBig:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionCloudBig, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquidBig, effect.x, effect.y, 90.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquidBig, effect.x, effect.y, 270.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Vertical:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionCloud, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquid, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquid, effect.x, effect.y, 180.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_VerticalBig:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionCloudBig, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquidBig, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.PotionLiquidBig, effect.x, effect.y, 180.0f, effect.delayTime, tileColor, false, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_GiftBox:
				CreateSpriteEffectParticle(ESpriteEffectType.GiftboxCloud, effect.x, effect.y, 0.0f, effect.delayTime, getBlockColor(effect.x, effect.y), true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_GiftBoxBig:
				CreateSpriteEffectParticle(ESpriteEffectType.GiftboxCloudBig, effect.x, effect.y, 0.0f, effect.delayTime, getBlockColor(effect.x, effect.y), true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Spellbook:
				tileColor = getBlockColor(effect.x, effect.y);
				// The orb starts at the source cell and travels to (x, y), but its tint is read
				// from the destination tile.
				CreateSpriteEffectParticle(ESpriteEffectType.AttackOrb, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, effect.travel, effect.x, effect.y, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Destroyed:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Transition:
				CreateSpriteEffectParticle(ESpriteEffectType.Transition, effect.x, effect.y, 0.0f, effect.delayTime, Color.white, true, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Sparkle:
				// Sparkle is the only effect delayed by one second beyond its queued delayTime.
				CreateSpriteEffectParticle(ESpriteEffectType.Sparkle, effect.x, effect.y, 0.0f, effect.delayTime + 1.0f, Color.white, true, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_TNT:
				// TNT takes its tint from the source cell, while the orb, flying gift box and
				// flying pots take theirs from the target cell.
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.TNT, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, effect.travel, effect.x, effect.y, false, false);
				break;
			case ParticleEffectType.ParticleEffect_FlyingGiftbox:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingGiftbox, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, effect.travel, effect.x, effect.y, false, false);
				break;
			case ParticleEffectType.ParticleEffect_FlyingPotHorizontal:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingPotHorizontal, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, effect.travel, effect.x, effect.y, false, false);
				break;
			case ParticleEffectType.ParticleEffect_FlyingPotVertical:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingPotVertical, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, effect.travel, effect.x, effect.y, false, false);
				break;
			case ParticleEffectType.ParticleEffect_Impact:
				tileColor = getBlockColor(effect.x, effect.y);
				CreateSpriteEffectParticle(ESpriteEffectType.Impact, effect.x, effect.y, 0.0f, effect.delayTime, tileColor, true, false, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			case ParticleEffectType.ParticleEffect_FlyingBlue:
				// The FlyingBlue to FlyingPotato cases share one pattern: a DestroyTile burst
				// tinted by the source tile, then a white flying sprite from the source toward
				// (fx, fy) rather than (x, y).
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingBlue, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingGreen:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingGreen, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingOrange:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingOrange, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingPink:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingPink, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingWhite:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingWhite, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingBlueberry:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingBlueberry, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingStrawberry:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingStrawberry, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingCarrot:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingCarrot, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingPotato:
				tileColor = getBlockColor(effect.sourceX, effect.sourceY);
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, tileColor, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingPotato, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingLogs:
				// Logs, Rope and Hammer use the same two-sprite pattern, but the burst is white
				// instead of being read from a tile.
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingLogs, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingRope:
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingRope, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_FlyingHammer:
				CreateSpriteEffectParticle(ESpriteEffectType.DestroyTile, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, false, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				CreateSpriteEffectParticle(ESpriteEffectType.FlyingHammer, effect.sourceX, effect.sourceY, 0.0f, effect.delayTime, Color.white, true, false, 1.0f, 1.0f, effect.travel, effect.fx, effect.fy, true, true);
				break;
			case ParticleEffectType.ParticleEffect_Butterflies:
				CreateSpriteEffectParticle(ESpriteEffectType.Butterflies, effect.x, effect.y, 0.0f, effect.delayTime, Color.white, true, true, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, false, false);
				break;
			default:
				break;
			}
		}
	}
	
	void StartRevert()
	{
	}

	#endregion
	
	//Victory and Failure Conditions		
	bool checkVictoryScore()
	{
		// A score victory needs at least the one-star threshold. For example, with score1Star at
		// 5000, pointsTotal 5000 passes and 4999 fails.
		if (pointsTotal >= activeLevel.setting.score1Star)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns whether the level's target is met. A Score victory on a ScoreAttack or TimeAttack level
	/// counts only after remainingLimit has reached zero. For any other level type, a Score victory
	/// leaves the switch and returns true.
	/// </summary>
	bool checkVictoryConditions()
	{
		switch(activeLevel.setting.victoryType)
		{
			case EVictoryType.Score:
				if(activeLevel.setting.levelType == ELevelType.ScoreAttack 
					|| activeLevel.setting.levelType == ELevelType.TimeAttack) //Some levels can have Clear/Score ready tasks.
				{
					if (remainingLimit > 0)
					{
						return false;
					}
					else if (checkVictoryScore())
					{
						return true;
					}
					return false;
				}
				break;
			case EVictoryType.TileClear:
			case EVictoryType.TileDrop:
				// The counts are refreshed first, so the zero-target check below sees the board as
				// it is now.
				RefreshBlockTypeCount();
				for (int i=0; i<activeLevel.victoryConditions.Count; i++)
				{
					// A positive numValue is a quota of cleared pieces of that exact type and
					// colour. A numValue of 0 instead requires that no block of that type remains,
					// whatever its colour, counted over BackGrid and BlockGrid. Example: targets
					// {some type, 0} and {Flowers red, 10} pass only when none of that type is
					// left and at least 10 red flowers have been cleared.
					if(activeLevel.victoryConditions[i].numValue > 0)
					{
						if(ClearedBlocks[ (int)(activeLevel.victoryConditions[i].piece.blockType), (int)(activeLevel.victoryConditions[i].piece.colorType) ] < activeLevel.victoryConditions[i].numValue)
						{
							return false;
						}
					}
					if(activeLevel.victoryConditions[i].numValue == 0)
					{
						if(blockTypeCount[(int)(activeLevel.victoryConditions[i].piece.blockType)] > 0)
						{
							return false;
						}
					}
				}
				break;
		}
		return true;
	}
	
	/// <summary>
	/// True when clearing the block at (x, y) would complete a quota. The block must match a
	/// positive target's type and colour, and ClearedBlocks must be exactly one short, for example
	/// 9 cleared against a target of 10.
	/// </summary>
	bool FinalVictoryConditionBlock(int x, int y)
	{
		for (int i=0; i<activeLevel.victoryConditions.Count; i++)
		{
			if(activeLevel.victoryConditions[i].numValue > 0)
			{
				if(BlockGrid[x,y].BlockType == activeLevel.victoryConditions[i].piece.blockType)
				{
					if(BlockGrid[x,y].ColorType == activeLevel.victoryConditions[i].piece.colorType)
					{
						if(ClearedBlocks[(int)(activeLevel.victoryConditions[i].piece.blockType), (int)(activeLevel.victoryConditions[i].piece.colorType) ] == activeLevel.victoryConditions[i].numValue - 1)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the index of the first positive target that the block at (x, y) matches and that is
	/// still below its quota, or -1 if there is none. The index is what VictoryConditionPosition
	/// expects.
	/// </summary>
	int VictoryConditionNum(int x, int y)
	{
		for (int i=0; i<activeLevel.victoryConditions.Count; i++)
		{
			if(activeLevel.victoryConditions[i].numValue > 0)
			{
				if(BlockGrid[x,y].BlockType == activeLevel.victoryConditions[i].piece.blockType)
				{
					if(BlockGrid[x,y].ColorType == activeLevel.victoryConditions[i].piece.colorType)
					{
						if(ClearedBlocks[(int)(activeLevel.victoryConditions[i].piece.blockType), (int)(activeLevel.victoryConditions[i].piece.colorType) ] < activeLevel.victoryConditions[i].numValue)
						{
							return i;
						}
					}
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Converts target slot num into a world point for the orthographic camera. Only slots 0 to 3
	/// are accepted, and the UI is asked for location num + 1. Any other value, or a missing UI,
	/// logs an error and returns the origin.
	/// </summary>
	Vector3 VictoryConditionPosition(int num)
	{
		if( (sfUI != null) && num >= 0 && num < 4)
		{
			Vector2 loc = sfUI.GetTargetLocation(num + 1);
			if(orthoCam.camera.pixelHeight == 1136)
			{
				loc.y *= 2.0f;
			}
			// loc holds screen fractions with y measured from the top, so y is flipped against
			// pixelHeight before ScreenToWorldPoint. For example, loc (0.5, 0.1) on a 640x960
			// screen becomes pixel (320, 864).
			Vector3 vpos = orthoCam.camera.ScreenToWorldPoint(new Vector3(orthoCam.camera.pixelWidth * loc.x, orthoCam.camera.pixelHeight - ( orthoCam.camera.pixelHeight * loc.y ), 0));
			return vpos;
		}
		Debug.LogError("Victory Condition Position Error: " + num);
		return new Vector3(0,0,0);
		
	}
	
	/// <summary>
	/// Fails only on move-limited or time-limited levels once remainingLimit is zero or less. Other
	/// limit types never fail here.
	/// </summary>
	bool checkFail()
	{
		switch(activeLevel.setting.limitType)
		{
		case ELimitType.MoveLimit:
		case ELimitType.TimeLimit:
			if (remainingLimit <= 0)
				return true;
			break;
		}
		return false;
	}
	
	/// <summary>
	/// Rebuilds every count from scratch on each call. blockTypeCount counts types over BackGrid
	/// and BlockGrid; blockTypeColorCount counts type and colour over BlockGrid pieces only. Rows
	/// are scanned from gridY - 1 down to 0.
	/// </summary>
	void RefreshBlockTypeCount()
	{
		// The arrays hold 25 types by 8 colours. A type index outside that range is logged and not
		// counted, rather than overrunning the array.
		blockTypeCount = new int[25];
		blockTypeColorCount = new int[25, 8];
		sporeList.Clear();
		bool sporeFoundAbove = false;
		
		for (int j = gridY - 1; j >= 0; j--)
		{
			for (int i = 0; i < gridX; i++)
			{
				if(BackGrid[i , j] != null)
					blockTypeCount[(int)BackGrid[i, j].piece.blockType]++;
				if((int)BlockGrid[i , j].BlockType < blockTypeCount.Length)
					blockTypeCount[(int)BlockGrid[i , j].BlockType]++;
				else
					Debug.LogError("Error Bad Block Type: " + i + "," + j + " " + BlockGrid[i , j].BlockType);
				if((int)BlockGrid[i , j].piece.blockType < blockTypeColorCount.GetLength(0) )
					blockTypeColorCount[(int)BlockGrid[i , j].piece.blockType, (int)BlockGrid[i , j].piece.colorType]++;
				else
					Debug.LogError("Error Bad Block Type 2: " + BlockGrid[i , j].piece.blockType);
				
				// sporeList collects the distinct Flowers colours of the first scanned row that
				// has any flowers; once that row adds a colour, later rows add none. Example: if
				// the first such row holds only red and lower rows hold blue, sporeList holds just
				// red.
				if(sporeFoundAbove == false && BlockGrid[i , j].BlockType == EBlockType.Flowers && sporeList.Contains(BlockGrid[i , j].ColorType) == false)
				{
					sporeList.Add(BlockGrid[i , j].ColorType);
				}
				
			}
			if(sporeList.Count > 0)
			{
				sporeFoundAbove = true;
			}
			
		}
		// Colours that blockTypeColorCount still counts among Flowers pieces are then removed from
		// sporeList.
		for (int i=0; i<sporeList.Count; i++)
		{
			if(blockTypeColorCount[(int)EBlockType.Flowers , (int)sporeList[i]] > 0)
			{
				sporeList.Remove(sporeList[i]);
			}
		}
		
		// On tile-drop levels, dropCount becomes the number of board pieces whose type appears
		// among the targets, with each type counted once through dropList, plus the Hammers.
		if(activeLevel.setting.victoryType == EVictoryType.TileDrop)
		{
			dropCount = 0;
			CList<EBlockType> dropList = new CList<EBlockType>();
			for (int i=0; i<activeLevel.victoryConditions.Count; i++)
			{
				if(dropList.Contains(activeLevel.victoryConditions[i].piece.blockType) == false)
				{
					dropCount += blockTypeCount[(int)activeLevel.victoryConditions[i].piece.blockType];
					dropList.Add(activeLevel.victoryConditions[i].piece.blockType);
					// When a target piece's board count plus cleared count reaches its
					// blockTypeColorVictory entry, the piece is removed from availableDropPieces.
					// ReplaceRate is then called with it and a random remaining drop piece; if
					// none remain, no replacement is made.
					if((blockTypeColorCount[(int)activeLevel.victoryConditions[i].piece.blockType , (int)activeLevel.victoryConditions[i].piece.colorType] + 
					ClearedBlocks[(int)activeLevel.victoryConditions[i].piece.blockType , (int)activeLevel.victoryConditions[i].piece.colorType]) >= 
						blockTypeColorVictory[(int)activeLevel.victoryConditions[i].piece.blockType , (int)activeLevel.victoryConditions[i].piece.colorType])
					{				
						availableDropPieces.Remove(activeLevel.victoryConditions[i].piece);
						if(availableDropPieces.Count > 0)
						{
							blockGenerator.ReplaceRate((activeLevel.victoryConditions[i].piece), availableDropPieces[UnityEngine.Random.Range(0 , availableDropPieces.Count)]);
						}
					}
				}
			}
			
			if(dropList.Contains(EBlockType.Hammer) == false)
			{
				dropCount += blockTypeCount[(int)EBlockType.Hammer];
				dropList.Add(EBlockType.Hammer);
				// Hammers use a fixed limit of one. Once a Hammer is on the board or has been
				// cleared, a Hammer piece with colour None goes through the same removal.
				if((blockTypeColorCount[(int)EBlockType.Hammer , (int)EColorType.None] + 
					ClearedBlocks[(int)EBlockType.Hammer , (int)EColorType.None]) >= 1)
				{				
					PuzzlePiece hammerDrop = new PuzzlePiece(EBlockType.Hammer, 0, EColorType.None);
					availableDropPieces.Remove(hammerDrop);
					if(availableDropPieces.Count > 0)
					{
						blockGenerator.ReplaceRate(hammerDrop, availableDropPieces[UnityEngine.Random.Range(0 , availableDropPieces.Count)]);
					}
				}
			}
		}
		
		perMove = 0;
	}
	
	/// <summary>
	/// Both helpers pick a uniformly random element. Integer Random.Range excludes its upper bound,
	/// so every index from 0 to Count - 1 can be drawn; on an empty List the indexer throws.
	/// </summary>
	T RandomListElement<T>(List<T> list)
	{
		return list[ UnityEngine.Random.Range(0, list.Count ) ];
	}
	
	T RandomCListElement<T>(CList<T> list)
	{
		return list[ UnityEngine.Random.Range(0, list.Count ) ];
	}
	
	private void TickVictoryTimer()
	{
		// The countdown runs only on TimeLimit levels, while blockTimer is false and no boost time
		// remains.
		if (blockTimer == false && activeLevel.setting.limitType == ELimitType.TimeLimit && boostLimit <= 0)//timer is frozen if boost timer is set
		{
			if (remainingLimit > 0)
			{
				// Time does not pass while a tutorial is showing, during the Stalemate,
				// BoosterAnim, Victory or Fail states, or while pop-up or level windows are open.
				bool extraPause = false;
				if (GameData.Instance.IsTutorialShowing)
				{
					extraPause = true;
				}
				if(moveState == MatchThreeGameState.Stalemate|| moveState == MatchThreeGameState.BoosterAnim || moveState == MatchThreeGameState.Victory || moveState == MatchThreeGameState.Fail)
				{
					extraPause = true;
				}
				if(extraPause == false)
				{
					if(sfUI != null)
					{
						if (sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) || sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows) || sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) )
						{
							extraPause = true;
						}
					}
				}
				
				if (extraPause == false)
				{
					// Frame time adds up in remainingTimer, and one whole second comes off
					// remainingLimit each time the total reaches 1.0, keeping the remainder. For
					// example, 0.9 + 0.25 = 1.15 takes one second off and leaves 0.15; at most one
					// second is removed per call.
					remainingTimer += Time.deltaTime;
					if(remainingTimer >= 1.0f )
					{
						remainingLimit -= 1;
						remainingTimer -= 1.0f;
					}
					// Under 15 seconds left, the Anxious trigger fires on every unpaused call.
					if (remainingLimit < 15)
					{
						animHelper.Trigger(EGalsafenAnimTriggers.Anxious);
					}
				}
			}
			else if (moveState == MatchThreeGameState.None)
			{
				// Once time is out, the result is decided only when the state is None and no
				// boost time remains, so any moves still under way finish first.
				if (boostLimit <= 0)
				{
					if (checkVictoryConditions())
					{
						// On a win, boosters are disabled, the win animation state starts, and
						// partyTime records the remaining limit. The banner and stinger play only
						// if PowerBlocksRemaining() is true or moves remain on a move-limited
						// level.
						EnableBoosters(false);
						moveState = MatchThreeGameState.PlayingWinAnimation;
						partyTime = true;
						partyTimeRemainingLimit = remainingLimit;
						if ((activeLevel.setting.limitType == ELimitType.MoveLimit
							&& (remainingLimit > 0)) || PowerBlocksRemaining())
						{
							chainBanner.PlayPhrase(EBannerPhrases.Phrase5);
							CreateStinger(partyTimeSound);
						}
					}
					else
					{
						// If the targets are not met when time runs out, the level fails at once.
						moveState = MatchThreeGameState.Fail;
					}
				}
			}
		}
	}
}
