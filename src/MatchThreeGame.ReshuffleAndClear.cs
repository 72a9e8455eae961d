/*
 * Keeps the board playable and resolves matches using the shared BlockGrid and BackGrid, plus the
 * per-cell scoreGrid, timeGrid and coinGrid arrays. ReshufflePossible looks at the shuffleable and
 * ice-covered tiles to judge whether redealing could form a line of three. ReshuffleBoard then
 * redeals the shuffleable pieces so that no straight line of three appears. CheckIntersections
 * takes a vertical run, clears any horizontal runs that cross it, scores the result and fills
 * relevantBlocks; HandlePowerMove then uses that list to choose the cell that becomes a power
 * tile. ClearBlock is the single path for damaging or removing one cell: BlockGridHitRecord turns
 * repeat calls on a cell into no-ops, and destroyed power tiles are queued in
 * powerTilesPendingRemoval rather than fired there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour
{
	/// <summary>
	/// Redeals the pieces of every unstuck, shuffleable cell among those same cells, so that no
	/// placed piece completes a horizontal or vertical line of three. piece and ForePiece always
	/// move together. When a pass cannot place every piece, the method starts over with a fresh
	/// random order, and it ends only once a whole pass succeeds. With no eligible cells it
	/// finishes at once; in either case reshuffledBoard is set.
	/// </summary>
	void ReshuffleBoard()
	{
		int initialSize = 0;
		// Both lists are filled in the same row-major order, so index k in each refers to the same
		// source cell.
		List<PuzzlePiece> tempReshuffleBlocks = new List<PuzzlePiece>();
		List<PuzzlePiece> tempReshuffleFgBlocks = new List<PuzzlePiece>();
		for (int y = 0; y < gridY; ++y)
		{
			for (int x = 0; x < gridX; ++x)
			{
				if (!BlockGrid[x,y].IsBlockStuck() && BlockGrid[x,y].CanBeShuffled())
				{
					tempReshuffleBlocks.Add(BlockGrid[x,y].piece);
					tempReshuffleFgBlocks.Add(BlockGrid[x,y].ForePiece);
				}
			}
		}
		// initialSize fixes the permutation length; the second scan meets the same eligible cells,
		// so each of them consumes exactly one entry.
		initialSize = tempReshuffleBlocks.Count;
		bool isValidMove = false;
		while (!isValidMove)
		{
			// Each attempt assumes success; any cell that finds no legal piece sets this back to
			// false, which also ends both grid loops below.
			isValidMove = true;
			int[] intArray = new int[tempReshuffleBlocks.Count];
			for (int i = 0; i < tempReshuffleBlocks.Count; ++i)
			{
				intArray[i] = i;
			}
			int[] shuffledValueArray = new int[initialSize];
			// Builds a random permutation by rejection: a random slot is drawn, taken if still
			// unused, then marked -1, and the counter advances only on an accepted draw. For three
			// pieces, draws 2, 2, 0, 1 yield 2, 0, 1, with the repeated 2 skipped.
			for(int i=0; i<shuffledValueArray.GetLength(0); ) {
				int rand = Random.Range(0, intArray.Length);
				if (intArray[rand] != -1)
				{
					shuffledValueArray[i] = intArray.ElementAt(rand);
					intArray[rand] = -1;
					++i;
				}
			}

			// Scans in the same order as the collection, so cells already redealt in this attempt
			// are the ones to the left of and above the current cell.
			for (int y = 0; y < gridY && isValidMove; ++y)
			{
				for (int x = 0; x < gridX && isValidMove; ++x)
				{
					if (!BlockGrid[x, y].IsBlockStuck() && BlockGrid[x,y].CanBeShuffled())
					{
						bool isCorrectMatch = false;
						int tempReshuffleValue = 0;
						// Tries permutation entries in order and keeps the first that is unused
						// and would not complete a line. Because && binds tighter than ||, each
						// pair of lines is its own case: two same-coloured cells just to the left,
						// one to the left plus a stuck one to the right, two stuck ones to the
						// right, and the same three cases vertically. Example: at x = 3 with cells
						// 1 and 2 of the row both blue, a blue candidate is skipped. Cells to the
						// right or below count only when IsBlockStuck is true.
						while (!isCorrectMatch && (tempReshuffleValue < shuffledValueArray.GetLength(0)))
						{
							int value = shuffledValueArray[tempReshuffleValue];
							if (value == -1 || (
								x > 1 && BlockGrid[x-2,y].ColorType == tempReshuffleBlocks[value].colorType &&
							    BlockGrid[x-1,y].ColorType == tempReshuffleBlocks[value].colorType ||
								x > 0 && x < gridX-1 && BlockGrid[x-1,y].ColorType == tempReshuffleBlocks[value].colorType &&
							    BlockGrid[x+1,y].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x+1,y].IsBlockStuck() ||
								x < gridX-2 && BlockGrid[x+1,y].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x+1,y].IsBlockStuck() &&
							    BlockGrid[x+2,y].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x+2,y].IsBlockStuck() ||
								y > 1 && BlockGrid[x,y-2].ColorType == tempReshuffleBlocks[value].colorType &&
							    BlockGrid[x,y-1].ColorType == tempReshuffleBlocks[value].colorType ||
								y > 0 && y < gridY-1 && BlockGrid[x,y-1].ColorType == tempReshuffleBlocks[value].colorType &&
							    BlockGrid[x,y+1].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x,y+1].IsBlockStuck() ||
							    y < gridY-2 && BlockGrid[x,y+1].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x,y+1].IsBlockStuck() &&
							    BlockGrid[x,y+2].ColorType == tempReshuffleBlocks[value].colorType && BlockGrid[x,y+2].IsBlockStuck()))
							{
								isCorrectMatch = false;
								++tempReshuffleValue;
							}
							else
							{
								isCorrectMatch = true;
							}
						}
						// Running off the end means every remaining piece would complete a line
						// here, so the attempt is abandoned. The outer loop then draws a whole new
						// order and overwrites the cells already redealt.
						if (tempReshuffleValue < shuffledValueArray.GetLength(0))  // can place
						{
							int value = shuffledValueArray[tempReshuffleValue];
							BlockGrid[x,y].piece = tempReshuffleBlocks[value];
							BlockGrid[x,y].ForePiece = tempReshuffleFgBlocks[value];
							// Marking the entry -1 stops the same piece from being dealt to a
							// second cell.
							shuffledValueArray[tempReshuffleValue] = -1;
						}
						else // can't place
						{
							isValidMove = false;
						}
					}
				}
			}
		}
		reshuffledBoard = true;
	}

	/// <summary>
	/// Returns true as soon as it finds a local arrangement of movable cells, possibly with
	/// ice-covered tiles, that a redeal could turn into a line of three. It returns false when no
	/// colour has three usable tiles or no such arrangement exists. Rows are scanned first, then
	/// columns, with mirrored rules.
	/// </summary>
	bool ReshufflePossible()
	{
		int totalEligibleTiles = 0;
		// One counter per colour, indexed by casting ColorType, so colour values must fall within
		// 0..7. Only tiles that are usable for matching and not under ice are counted.
		int[] tileCount = new int[8];
		for (int i = 0; i < 8; ++i)
		{
			tileCount[i] = 0;
		}
		for (int i=0; i<gridY; ++i) {
			for (int j=0; j<gridX; ++j) {
				if (BlockGrid[j,i].CannotUseToMatch() == false && BlockGrid[j,i].ForePiece.blockType != EBlockType.Ice)
				{
					++tileCount[(int)BlockGrid[j,i].ColorType];
					++totalEligibleTiles;
				}
			}
		}
		int mostCommon = 0;
		for (int i = 0; i < 8; ++i)
		{
			if (tileCount[i] > mostCommon) mostCommon = tileCount[i];
		}
		// With fewer than three tiles of any one colour, no redeal can give a line of three, so
		// the structural search is skipped.
		if (mostCommon < 3)
		{
			return false;  // not possible to create any combo in the first place
		}
		for (int i = 0; i < gridY; ++i)
		{
			// traveler counts the consecutive shuffleable cells ending at column j; it resets on
			// any other cell, ice included.
			int traveler = 0;
			for (int j = 0; j < gridX; ++j)
			{
				if (BlockGrid[j,i].CanBeShuffled())
				{
					++traveler;
					// Four movable cells in a row are enough on their own. With exactly three, j
					// is at least 2 and the run is j-2..j; one more movable cell directly above or
					// below any of those three columns also qualifies.
					if (traveler >= 4) return true;
					else if (traveler >= 3)
					{
						if (i > 0) // left and right tiles to traveler top
						{
							if (BlockGrid[j-2,i-1].CanBeShuffled()) return true;
							if (BlockGrid[j,i-1].CanBeShuffled()) return true;
							if (BlockGrid[j-1,i-1].CanBeShuffled()) return true;
						}
						if (i < gridY - 1) // left, right, and middle tiles to traveler bottom
						{
							if (BlockGrid[j-2,i+1].CanBeShuffled()) return true;
							if (BlockGrid[j,i+1].CanBeShuffled()) return true;
							if (BlockGrid[j-1,i+1].CanBeShuffled()) return true;
						}
					}
				}
				else if (BlockGrid[j,i].ForePiece.blockType == EBlockType.Ice &&
				         BlockGrid[j,i].CannotUseToMatch() == false)
				{
					// An ice-covered usable tile cannot move but keeps its colour, so it can
					// anchor a line when at least three non-ice usable tiles of that colour exist.
					// Three movable cells just before it suffice; with two, one more movable cell
					// is needed above or below those two columns.
					if (tileCount[(int)BlockGrid[j,i].ColorType] >= 3)
					{
						if (traveler >= 3) return true;
						else if (traveler >= 2)
						{
							if (i > 0) // left and right tiles to traveler top
							{
								if (BlockGrid[j-2,i-1].CanBeShuffled()) return true;
								if (BlockGrid[j-1,i-1].CanBeShuffled()) return true;
							}
							if (i < gridY - 1) // left, right, and middle tiles to traveler bottom
							{
								if (BlockGrid[j-2,i+1].CanBeShuffled()) return true;
								if (BlockGrid[j-1,i+1].CanBeShuffled()) return true;
							}
						}
						else if (traveler >= 1 && j >= 2)
						{
							// if it is two tiles away of this tile
							if (BlockGrid[j-2,i].ForePiece.blockType == EBlockType.Ice &&
							    BlockGrid[j-2,i].ColorType == BlockGrid[j,i].ColorType &&
							    BlockGrid[j-2,i].CannotUseToMatch() == false)
							{
								// Pattern of ice, movable, ice of one colour along the row: the
								// movable middle cell at j-1 needs a movable neighbour above or
								// below.
								if (i > 0 && BlockGrid[j-1,i-1].CanBeShuffled()) return true;
								if (i < gridY - 1 && BlockGrid[j-1,i+1].CanBeShuffled()) return true;
							}
							
						}
						else if (traveler == 0 && j >= 2)
						{
							// if both directions it are eligible ice tiles of the same color
							if (BlockGrid[j-1,i].ForePiece.blockType == EBlockType.Ice &&
							    BlockGrid[j-1,i].ColorType == BlockGrid[j,i].ColorType &&
							    BlockGrid[j-1,i].CannotUseToMatch() == false &&
							    BlockGrid[j-2,i].CanBeShuffled())
							{
								// Pattern of movable, same-coloured ice, ice: the movable cell at
								// j-2 needs a movable neighbour above or below. Example: columns
								// 4, 5, 6 hold movable, red ice, red ice, with a movable cell
								// under column 4, which returns true.
								if (i > 0 && BlockGrid[j-2,i-1].CanBeShuffled()) return true;
								if (i < gridY - 1 && BlockGrid[j-2,i+1].CanBeShuffled()) return true;
							}
						}
					}
					// Ice breaks the run of movable cells, so counting restarts after it.
					traveler = 0;
				}
				else
				{
					traveler = 0;
				}
			}
			traveler = 0;
		}
		// Runs the same search down each column, with i as x and j as y; the checks that looked
		// above and below a row run now look at the columns to the left and right.
		for (int i = 0; i < gridX; ++i)
		{
			int traveler = 0;
			for (int j = 0; j < gridY; ++j)
			{
				if (BlockGrid[i,j].CanBeShuffled())
				{
					++traveler;
					if (traveler >= 4) return true;
					else if (traveler >= 3)
					{
						if (i > 0) // left and right tiles to traveler top
						{
							if (BlockGrid[i-1,j-2].CanBeShuffled()) return true;
							if (BlockGrid[i-1,j].CanBeShuffled()) return true;
							if (BlockGrid[i-1,j-1].CanBeShuffled()) return true;
						}
						if (i < gridX - 1) // left, right, and middle tiles to traveler bottom
						{
							if (BlockGrid[i+1,j-2].CanBeShuffled()) return true;
							if (BlockGrid[i+1,j].CanBeShuffled()) return true;
							if (BlockGrid[i+1,j-1].CanBeShuffled()) return true;
						}
					}
				}
				else if (BlockGrid[i,j].ForePiece.blockType == EBlockType.Ice &&
				         BlockGrid[i,j].CannotUseToMatch() == false)
				{
					if (tileCount[(int)BlockGrid[i,j].ColorType] >= 3)
					{
						if (traveler >= 3) return true;
						else if (traveler >= 2)
						{
							if (i > 0) // left and right tiles to traveler top
							{
								if (BlockGrid[i-1,j-2].CanBeShuffled()) return true;
								if (BlockGrid[i-1,j-1].CanBeShuffled()) return true;
							}
							if (i < gridX - 1) // left, right, and middle tiles to traveler bottom
							{
								if (BlockGrid[i+1,j-2].CanBeShuffled()) return true;
								if (BlockGrid[i+1,j-1].CanBeShuffled()) return true;
							}
						}
						else if (traveler >= 1 && j >= 2)
						{
							// if it is two tiles away of this tile
							if (BlockGrid[i,j-2].ForePiece.blockType == EBlockType.Ice &&
							    BlockGrid[i,j-2].ColorType == BlockGrid[i,j].ColorType &&
							    BlockGrid[i,j-2].CannotUseToMatch() == false)
							{
								if (i > 0 && BlockGrid[i-1,j-1].CanBeShuffled()) return true;
								if (i < gridX - 1 && BlockGrid[i+1,j-1].CanBeShuffled()) return true;
							}
							
						}
						else if (traveler == 0 && j >= 2)
						{
							// if both directions it are eligible ice tiles of the same color
							if (BlockGrid[i,j-1].ForePiece.blockType == EBlockType.Ice &&
							    BlockGrid[i,j-1].ColorType == BlockGrid[i,j].ColorType &&
							    BlockGrid[i,j-1].CannotUseToMatch() == false &&
							    BlockGrid[i,j-2].CanBeShuffled())
							{
								if (i > 0 && BlockGrid[i-1,j-2].CanBeShuffled()) return true;
								if (i < gridX - 1 &&  BlockGrid[i+1,j-2].CanBeShuffled()) return true;
							}
						}
					}
					traveler = 0;
				}
				else
				{
					traveler = 0;
				}
			}
			traveler = 0;
		}
		return false;
	}

	/// <summary>
	/// Takes a vertical run of tileColor in column tileX from tileY1 to tileY2 inclusive. For each
	/// cell of the run, it measures the horizontal run of usable same-coloured tiles through that
	/// cell, and crossing runs of three or more are cleared. It returns the longest horizontal
	/// length found, which is 1 when nothing crosses. It also appends to relevantBlocks the cells a
	/// power-tile placement may choose from.
	/// </summary>
	int CheckIntersections(EColorType tileColor, int tileX, int tileY1, int tileY2, List<tileCoordinate> relevantBlocks)
	{
		int longestMatch = 1;
		// Vertical run length; for example, tileY1 = 2 and tileY2 = 6 give 5.
		int totalLength = tileY2-tileY1+1;
		int intersectionLeft, intersectionRight;
		int numberIntersections = 0;
		List<tileCoordinate> blocksDestroyed = new List<tileCoordinate>();
		for (int y = tileY1; y <= tileY2; ++y)
		{
			blocksDestroyed.Add(new tileCoordinate(tileX,y));
			int length = 1;
			// Walks outward from the column in both directions, stopping at the first unusable or
			// differently coloured tile or at the board edge. Example: tileX = 4 with matches at
			// columns 2, 3 and 5 ends with intersectionLeft = 2, intersectionRight = 5 and length
			// 4.
			int traveler = tileX;
			intersectionLeft = tileX;
			intersectionRight = tileX;
			while (traveler > 0)
			{
				--traveler;
				if (BlockGrid[traveler,y].CannotUseToMatch() == false &&
				    BlockGrid[traveler,y].ColorType == tileColor)
				{
					++length;
					--intersectionLeft;
				}
				else
				{
					break;
				}
			}
			traveler = tileX;
			while (traveler < gridX - 1)
			{
				++traveler;
				if (BlockGrid[traveler,y].CannotUseToMatch() == false &&
				    BlockGrid[traveler,y].ColorType == tileColor)
				{
					++length;
					++intersectionRight;
				}
				else
				{
					break;
				}
			}
			if (length > 2) // horizontal chain length of at least three
			{
				for (int i = intersectionLeft; i <= intersectionRight; ++i)
				{
					// Each cell of the span must pass IsBlockDestroyable; ClearBlock then ignores
					// any cell already marked in BlockGridHitRecord.
					if (IsBlockDestroyable(i,y))
					{
						ClearBlock(i,y,0,EBlockType.RegularTile,EColorType.None,ParticleEffectType.ParticleEffect_Destroyed);
						blocksDestroyed.Add(new tileCoordinate(i,y));
					}
				}
				numberIntersections += length - 1;
			}
			if (longestMatch < length)
			{
				longestMatch = length;
			}
			// relevant blocks on the edges of the match should not trigger the interaction span
			if (totalLength > 4)
			{
				// For a vertical run of five or more, only the column's own cells are offered as
				// candidates.
				relevantBlocks.Add(new tileCoordinate(tileX,y));
			}
			else
			{
				if (length > 2)
				{
					// Shorter runs offer the whole crossing span when one exists, so an
					// intersection can place its power tile on the horizontal part.
					for (int i = intersectionLeft; i <= intersectionRight; ++i)
					{
						relevantBlocks.Add(new tileCoordinate(i,y));
					}
				}
				else
				{
					relevantBlocks.Add(new tileCoordinate(tileX,y));
				}
			}
		}
		// Every listed cell gets numBlocksDestroyed * baseTileValue * chainNumber added to
		// whatever it already held, such as special-tile points from ClearBlock; the values are
		// summed and the cells zeroed. Example: 4 entries, base 10 and chain 2 add 80 per entry.
		int numBlocksDestroyed = blocksDestroyed.Count();
		int scoreSum = 0;
		for (int i=0; i<numBlocksDestroyed; ++i) {
			scoreGrid[blocksDestroyed[i].x,blocksDestroyed[i].y] += numBlocksDestroyed*scoreData_.baseTileValue*chainNumber;
			scoreSum += scoreGrid[blocksDestroyed[i].x,blocksDestroyed[i].y];
			scoreGrid[blocksDestroyed[i].x,blocksDestroyed[i].y] = 0;
		}
		// The whole sum lands on the run's middle cell by integer division: tileY1 = 2 and tileY2
		// = 5 put it at y = 3.
		scoreGrid[tileX,(tileY1+tileY2)/2] = scoreSum;
		return longestMatch;
	}

	/// <summary>
	/// Turns one cell of the match into the power tile that pMove calls for, choosing the cell from
	/// relevantBlocks by a fixed order of preference.
	/// </summary>
	void HandlePowerMove(PowerMove pMove, List<tileCoordinate> relevantBlocks)
	{
		Debug.Log("power move: " + pMove.ToString());
		List<tileCoordinate> sortedByX = new List<tileCoordinate>();
		// When both travelBlock entries exist, a non-power relevant cell at either of their
		// positions is preferred. Positions are truncated to int before comparing.
		if (travelBlock != null && travelBlock.Length > 1)
		{
			if (travelBlock[0] != null && travelBlock[1] != null)
			{
				foreach (tileCoordinate block in relevantBlocks)
				{
					if ((int)travelBlock[0].position.x == block.x && (int)travelBlock[0].position.y == block.y &&
					    !travelBlock[0].isPowerTile())
					{
						sortedByX.Add(block);
					}
					else if ((int)travelBlock[1].position.x == block.x && (int)travelBlock[1].position.y == block.y &&
					         !travelBlock[1].isPowerTile())
					{
						sortedByX.Add(block);
					}
				}
			}
		}
		int newX = 0;
		int newY = 0;
		// Exactly one such cell wins outright. With zero or two, the fallbacks below add to the
		// same list, so any travelBlock cells already found stay among the candidates.
		if (sortedByX.Count == 1)
		{
			newX = sortedByX[0].x;
			newY = sortedByX[0].y;
		}
		else
		{
			// First fallback: relevant cells at the positions of non-power fallingBlocks. Next
			// come any non-power relevant cell, then level-1 power tiles, then level-2 power
			// tiles. Each later tier is tried only while the list is still empty.
			foreach (MatchThreeBlock blk in fallingBlocks)
			{
				if (!blk.isPowerTile())
				{
					newX = (int) blk.position.x;
					newY = (int) blk.position.y;
					foreach (tileCoordinate coord in relevantBlocks)
					{
						if (coord.x == newX && coord.y == newY)
						{
							sortedByX.Add(new tileCoordinate(newX,newY));
						}
					}
				}
			}
			if (sortedByX.Count == 0)
			{
				foreach (tileCoordinate coord in relevantBlocks)
				{
					if (!BlockGrid[coord.x,coord.y].isPowerTile())
					{
						sortedByX.Add(new tileCoordinate(coord.x,coord.y));
					}
				}
				if (sortedByX.Count == 0)
				{
					foreach (tileCoordinate coord in relevantBlocks)
					{
						if (BlockGrid[coord.x,coord.y].getPowerTileLevelValue() == 1)
						{
							sortedByX.Add(new tileCoordinate(coord.x,coord.y));
						}
					}
					if (sortedByX.Count == 0)
					{
						foreach (tileCoordinate coord in relevantBlocks)
						{
							if (BlockGrid[coord.x,coord.y].getPowerTileLevelValue() == 2)
							{
								sortedByX.Add(new tileCoordinate(coord.x,coord.y));
							}
						}
					}
				}
			}
			// OrderBy is stable, so cells sharing an x keep their insertion order. The middle
			// entry is picked: x values 2, 3, 4 give index 1 and x = 3, while four candidates give
			// index 2, the right one of the middle pair.
			sortedByX = sortedByX.OrderBy(o => o.x).ToList();
			// With no candidate at all, nothing is created and no animation plays.
			if (sortedByX.Count == 0) return;
			int middleIndex = sortedByX.Count / 2;
			newX = sortedByX[middleIndex].x;
			newY = sortedByX[middleIndex].y;
		}
		bool shouldPlayPowerMoveAnim = false;
		switch (pMove)
		{
		// Four in a row yields a vertical power tile and four in a column a horizontal one; both
		// keep the chosen cell's colour.
		case PowerMove.FourPerRow:
			BlockGrid[newX,newY].setNextBlockType(EBlockType.PowerTileVertical, BlockGrid[newX,newY].ColorType, EPowerTileEffectType.Normal);
			shouldPlayPowerMoveAnim = true;
			break;
		case PowerMove.FourPerColumn:
			BlockGrid[newX,newY].setNextBlockType(EBlockType.PowerTileHorizontal, BlockGrid[newX,newY].ColorType, EPowerTileEffectType.Normal);
			shouldPlayPowerMoveAnim = true;
			break;
		case PowerMove.Intersection:
			// A gift box is set only when the cell's current power level is below 2, and the
			// colourless spellbook only below 3, so a stronger existing power tile is left
			// unchanged.
			if (BlockGrid[newX,newY].getPowerTileLevelValue() < 2)
			{
				BlockGrid[newX,newY].setNextBlockType(EBlockType.PowerTileGiftbox, BlockGrid[newX,newY].ColorType, EPowerTileEffectType.Normal);
				shouldPlayPowerMoveAnim = true;
			}
			break;
		case PowerMove.FiveOrMorePerRow:
		case PowerMove.FiveOrMorePerColumn:
			if (BlockGrid[newX,newY].getPowerTileLevelValue() < 3)
			{
				BlockGrid[newX,newY].setNextBlockType(EBlockType.PowerTileSpellbook, EColorType.None, EPowerTileEffectType.Normal);
				shouldPlayPowerMoveAnim = true;
			}
			break;
		default:
			break;
		}
		// The animation, transition effect, earned counter and sound choice happen only when a
		// power tile was requested; playPowerMatchSound and powerMatchSoundType are only set here,
		// not played.
		if (shouldPlayPowerMoveAnim)
		{
			animHelper.Trigger(EGalsafenAnimTriggers.EarningPowerTile);
			AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Transition, newX, newY, 0);
			playPowerMatchSound = true;
			++specialBlocksEarned;
			powerMatchSoundType = pMove;
		}
	}

	// delayTime param here is used for delayed destroy of special tiles
	void ClearBlock(int x, int y, float delayTime = 0, EBlockType destroyerType = EBlockType.RegularTile,
	                EColorType affectedColor = EColorType.None,
	                ParticleEffectType effectType = ParticleEffectType.ParticleEffect_Destroyed,
	                bool suppressDefaultSound = false)
	{
		// One-shot guard: a cell already marked in BlockGridHitRecord is ignored, so overlapping
		// matches, neighbour hits and chained power tiles damage each cell at most once while its
		// mark stays set.
		if (BlockGridHitRecord[x,y] == true)
		{
			return;
		}
		BlockGrid[x,y].SetFadeValue(1f);
		BlockGridHitRecord[x,y] = true;
		// Points are booked before damage is applied, so even a hit that does not destroy the tile
		// scores its special points. The back layer's points are added only when the front block
		// does not absorb the hit.
		scoreGrid[x,y] += BlockGrid[x,y].getSpecialTilePoints();
		if (BackGrid[x,y] != null && !BlockGrid[x,y].ShouldAbsorbHit())
		{
			scoreGrid[x,y] += BackGrid[x,y].getSpecialTilePoints();
		}
		// A true result from TakeDamage leads to SetCleared at the end of this branch. A false
		// result means the block survived, and the else branch returns early.
		if (BlockGrid[x,y].TakeDamage(delayTime))
		{
			if (BlockGrid[x,y].BlockType == EBlockType.HourGlass)
			{
				// Hourglass time goes into remainingLimit and timeGrid only while endGameState is
				// None.
				if (endGameState == EndGameState.None)
				{
					remainingLimit += BlockGrid[x,y].piece.number;
					timeGrid[x,y] += BlockGrid[x,y].piece.number;
				}
			}
			else if (BlockGrid[x,y].BlockType == EBlockType.Flood)
			{
				hasARootClearedThisRound = true;
			}
			// A plain tile destroyed with the RegularTile destroyer type also hits its four
			// orthogonal neighbours through AttemptToClearSpecialBlock. This does not happen when
			// the tile is special or another destroyer type is given.
			if (BlockGrid[x,y].IsSpecialTile(BlockGrid[x,y].piece) == false &&
			    destroyerType == EBlockType.RegularTile)
			{
				AttemptToClearSpecialBlock(x-1,y,delayTime);
				AttemptToClearSpecialBlock(x+1,y,delayTime);
				AttemptToClearSpecialBlock(x,y-1,delayTime);
				AttemptToClearSpecialBlock(x,y+1,delayTime);
			}
			// A non-negative index marks the cell as counting toward a level goal. Its effect
			// flies from the cell toward VictoryConditionPosition instead of playing in place.
			int victoryConditionIndex = VictoryConditionNum(x, y);
			if (victoryConditionIndex >= 0)
			{
				// this block is a victory condition block
				Vector3 position = VictoryConditionPosition(victoryConditionIndex);
				if (BlockGrid[x,y].BlockType == EBlockType.RegularTile)
				{
					// Only the five listed colours have a flying effect; other colours get none
					// but are still transformed below.
					switch (BlockGrid[x,y].ColorType)
					{
					case EColorType.Blue:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingBlue,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					case EColorType.Green:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingGreen,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					case EColorType.Orange:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingOrange,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					case EColorType.Pink:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingPink,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					case EColorType.White:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingWhite,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					default:
						break;
					}
					// A regular tile triggers the collecting animation only when
					// FinalVictoryConditionBlock holds, while a PuzzleItem always triggers it.
					if (FinalVictoryConditionBlock(x, y))
					{
						animHelper.Trigger(EGalsafenAnimTriggers.CollectingItem);
					}
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.PuzzleItem)
				{
					switch (BlockGrid[x,y].ColorType)
					{
					case EColorType.Blue:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingLogs,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					case EColorType.Green:
						AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingRope,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
						break;
					default:
						break;
					}
					animHelper.Trigger(EGalsafenAnimTriggers.CollectingItem);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.Hammer)
				{
					AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingHammer,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
					if (FinalVictoryConditionBlock(x, y))
					{
						animHelper.Trigger(EGalsafenAnimTriggers.CollectingItem);
					}
				}
				// Goal blocks are turned into EBlockType.None with the same delay, keeping their
				// colour.
				BlockGrid[x,y].SetTransformBlock(delayTime, EBlockType.None, BlockGrid[x,y].ColorType);
			}
			else if (effectType != ParticleEffectType.ParticleEffect_Destroyed &&
			         BlockGrid[x,y].BlockType != EBlockType.PowerTileGiftbox &&
			         BlockGrid[x,y].BlockType != EBlockType.PowerTileGiftboxDelay)  // gift box comes with their own effect
			{
				// Non-goal blocks show the requested effect at the cell, except for the default
				// destroyed effect and gift boxes.
				AddPowerMoveEffect(effectType,x, y, delayTime);
			}
			// Only plain tiles, power tiles and TNT pass their hit through to the back layer. A
			// back piece that breaks is cleared and plays clearRubbleSound2; one that only takes
			// damage plays clearRubbleSound.
			if (BlockGrid[x,y].BlockType == EBlockType.RegularTile ||
			    BlockGrid[x,y].BlockType == EBlockType.PowerTileHorizontal ||
			    BlockGrid[x,y].BlockType == EBlockType.PowerTileVertical ||
			    BlockGrid[x,y].BlockType == EBlockType.PowerTileGiftbox ||
			    BlockGrid[x,y].BlockType == EBlockType.PowerTileSpellbook ||
			    BlockGrid[x,y].BlockType == EBlockType.TNT)
			{
				if (BackGrid[x,y] != null)
				{
					if (BackGrid[x,y].piece.blockType != EBlockType.None)
					{
						if (BackGrid[x,y].TakeDamage(delayTime))
						{
							BackGrid[x,y].SetCleared();
							BackGrid[x,y].ClearType();
							if (suppressDefaultSound == false)
							{
								CreateTimedAudioClip(clearRubbleSound2, delayTime);
							}
						}
						else
						{
							if (suppressDefaultSound == false)
							{
								CreateTimedAudioClip(clearRubbleSound, delayTime);
							}
						}
					}
				}
			}
			
			if (BlockGrid[x,y].BlockType == EBlockType.Hammer)
			{
				hasHammerCleared = true;
				// Clearing the hammer sets hasHammerCleared, and on levels other than TileDrop it
				// also switches off the Exit grid effect.
				if (activeLevel.setting.victoryType != EVictoryType.TileDrop)
				{
					SetEnabledGridEffect(EGridType.Exit, false);
				}
			}
			// Type-specific clear sounds; passing suppressDefaultSound silences them for a caller
			// that plays its own.
			if (!suppressDefaultSound)
			{
				if (BlockGrid[x,y].BlockType == EBlockType.Firework)
				{
					CreateTimedAudioClip(bloomGrow, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.Flood)
				{
					CreateTimedAudioClip(clearFloodSound, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.Ants)
				{
					CreateTimedAudioClip(clearAntsSound, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.Basket)
				{
					CreateTimedAudioClip(clearFlowerSound, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.Flytrap)
				{
					CreateTimedAudioClip(flytrapClosed, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.PuzzleItem)
				{
					CreateTimedAudioClip(collectItem, delayTime);
				}
				else if (BlockGrid[x,y].BlockType == EBlockType.HourGlass)
				{
					CreateTimedAudioClip(clearHourglass, delayTime);
				}
			}
			if (BlockGrid[x,y].BlockType == EBlockType.RegularTile &&
			    BlockGrid[x,y].ColorType == EColorType.Yellow)
			{
				// Each plain yellow tile destroyed adds one to that cell's coinGrid count.
				++coinGrid[x,y];
			}
			// SetCleared runs last, after every check above has read the block's type and colour.
			BlockGrid[x,y].SetCleared(delayTime);
		}
		else
		{
			// Surviving blocks: ice plays its sound and effect, crops react according to their
			// GetPieceNumber stage, and a flytrap plays its closing sound; other surviving blocks
			// get nothing here.
			if (BlockGrid[x,y].ForePiece.blockType == EBlockType.Ice)
			{
				if (suppressDefaultSound == false)
				{
					CreateTimedAudioClip(clearIceSound, delayTime);
				}
				if (effectType != ParticleEffectType.ParticleEffect_Destroyed)
				{
					AddPowerMoveEffect(effectType, x, y, delayTime);
				}
			}
			else if (BlockGrid[x,y].BlockType == EBlockType.CropBlueberry ||
			         BlockGrid[x,y].BlockType == EBlockType.CropStrawberry ||
			         BlockGrid[x,y].BlockType == EBlockType.CropCarrot ||
			         BlockGrid[x,y].BlockType == EBlockType.CropPotato)
			{
				// Stage 1 is the harvest, which can fly toward a goal and is counted through
				// CountCleared; stages 2 to 4 only play their sound and effect.
				switch (BlockGrid[x,y].GetPieceNumber())
				{
				case 1:
					if (suppressDefaultSound == false)
					{
						CreateTimedAudioClip(gardenHarvest, delayTime);
					}
					int victoryConditionIndex = VictoryConditionNum(x, y);
					if (victoryConditionIndex >= 0)
					{
						// this block is a victory condition block
						Vector3 position = VictoryConditionPosition(victoryConditionIndex);
						switch (BlockGrid[x,y].BlockType)
						{
						case EBlockType.CropBlueberry:
							AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingBlueberry,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
							break;
						case EBlockType.CropStrawberry:
							AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingStrawberry,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
							break;
						case EBlockType.CropCarrot:
							AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingCarrot,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
							break;
						case EBlockType.CropPotato:
							AddPowerMoveEffect(ParticleEffectType.ParticleEffect_FlyingPotato,(int)position.x, (int)position.y, delayTime, 1, x, y, 1f, position.x, position.y);
							break;
						default:
							break;
						}
					}
					else if (effectType != ParticleEffectType.ParticleEffect_Destroyed)
					{
						AddPowerMoveEffect(effectType, x, y, delayTime);
					}
					CountCleared(BlockGrid[x,y].piece);
					break;
				case 2:
					if (suppressDefaultSound == false)
					{
						CreateTimedAudioClip(gardenSeed, delayTime);
					}
					if (effectType != ParticleEffectType.ParticleEffect_Destroyed)
					{
						AddPowerMoveEffect(effectType, x, y, delayTime);
					}
					break;
				case 3:
					if (suppressDefaultSound == false)
					{
						CreateTimedAudioClip(gardenHalfGrown, delayTime);
					}
					if (effectType != ParticleEffectType.ParticleEffect_Destroyed)
					{
						AddPowerMoveEffect(effectType, x, y, delayTime);
					}
					break;
				case 4:
					if (suppressDefaultSound == false)
					{
						CreateTimedAudioClip(gardenFullGrown, delayTime);
					}
					if (effectType != ParticleEffectType.ParticleEffect_Destroyed)
					{
						AddPowerMoveEffect(effectType, x, y, delayTime);
					}
					break;
				default:
					break;
				}
			}
			else if (BlockGrid[x,y].BlockType == EBlockType.Flytrap)
			{
				if (suppressDefaultSound == false)
				{
					CreateTimedAudioClip(flytrapClosing, delayTime);
				}
				AddPowerMoveEffect(effectType, x, y, delayTime);
			}
			// This early return skips the pending-power-tile step, so only destroyed power tiles
			// are queued.
			return;
		}
		// power tile in power tile
		if (BlockGrid[x,y].isPowerTile())
		{
			// A destroyed power tile is queued in powerTilesPendingRemoval with its delay instead
			// of firing here, and a coordinate already queued is not added a second time.
			bool sameTilePowerMove = false;
			foreach (pendingPowerTile pend in powerTilesPendingRemoval)
			{
				if (pend.coords.x == x && pend.coords.y == y)
				{
					sameTilePowerMove = true;
					break;
				}
			}
			if (!sameTilePowerMove)
			{
				if (BlockGrid[x,y].BlockType == EBlockType.PowerTileSpellbook)
				{
					// A spellbook takes affectedColor as its target before being queued; other
					// power tiles keep their existing targetType.
					BlockGrid[x,y].targetType = affectedColor;
				}
				powerTilesPendingRemoval.Add(new pendingPowerTile(new tileCoordinate(x,y), BlockGrid[x,y].targetType,delayTime));
			}
		}
	}
}
