/*
 * Refills the board after matches and animates the fall. ClearMatches scans for cleared cells and
 * tries LookUpForBlock first, then LookLeftAndRightForBlock, until a pass fills nothing; it then
 * spawns tiles, sets fall timing and switches the state to Falling. After that, FallingBlocks runs
 * each frame: it calls ExamBlockFallingPriorities to freeze tiles that would overlap others, moves
 * tiles toward targetPos through their queued targetBlockPositions, and switches to CheckMatches
 * once all have landed. BoosterAnim steps boosterHelper through its ready, trigger and finished
 * stages, and TickHintTimer times hints. The remaining methods rank hints and return tile
 * coordinates for swaps, lines and merged lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour
{
	/// <summary>
	/// Looks in the rows above the cleared cell (x, y) for a tile in column x-1 or x+1 and returns
	/// true once one is taken. Each row checks j = x-1 and then x+1. If the left column is a wall
	/// or gap, a moves to x+1, and the left column is skipped in this row and every later row. A
	/// wall or gap in the right column ends the search with false. Columns outside the grid are
	/// skipped, so edge cells search one side only.
	/// </summary>
	bool LookLeftAndRightForBlock(int x, int y)
	{
		int a = x - 1;
		int b = x + 1;
		for(int i = y+1; i < gridY; ++i)
		{
			for(int j = a; j <= b; j += 2)
			{
				if(!isInGrid(j, i))
				{
					continue;
				} // out of bounds.
				if(BlockGrid[j, i].wall || BlockGrid[j, i].gap)
				{
					if(a <= x - 1 && j <= a)
					{
						a = x + 1;
						continue;
					}
					return false;
				} // wall or hole.
				// A cleared cell is passed over unless it is a spawner, where a new tile is made
				// on the spot and then taken like any other.
				if(BlockGrid[j, i].cleared)
				{
					if(propertiesGrid[j, i].gTypes.Contains(EGridType.Spawner))
					{
						GenerateDummyBlock(j, i);
					}
					else
					{
						continue;
					}
				} // cleared.
				SwitchBlocks(j, i, x, y);
				// The waypoints are added to BlockGrid[x, y] after SwitchBlocks. They run down
				// column j from row i to row y+1 and then into the cell itself. For example, x=3,
				// y=0 with a tile found at j=4, i=2 gives (4,2), (4,1), (3,0), each offset by
				// gridStartPoint, so the tile drops straight and steps sideways last.
				for(int k = i ; k > y ; --k)
				{
					BlockGrid[x, y].targetBlockPositions.Add(new Vector2(j + gridStartPoint.x, k + gridStartPoint.y));
				}
				BlockGrid[x, y].targetBlockPositions.Add(new Vector2(x + gridStartPoint.x, y + gridStartPoint.y));
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Makes cell (i, k) a random-colour regular tile and starts it numBlocksGenerated[i] units
	/// above its cell, so each spawn in the same column starts one unit higher. The count is
	/// incremented first, so the first spawn starts 1 unit up and the third starts 3 units up.
	/// </summary>
	void GenerateDummyBlock(int i, int k)
	{
		numBlocksGenerated[i]++;
		BlockGrid[i, k].ClearBlockType();
		
		BlockGrid[i, k].BlockType = EBlockType.RegularTile;
		BlockGrid[i, k].ColorType = blockGenerator.RandomColor(EBlockType.RegularTile);
		BlockGrid[i, k].ResetScale();
		BlockGrid[i, k].cleared = false;
		BlockGrid[i, k].falling = true;

		var position = new Vector3(i + gridStartPoint.x, k + gridStartPoint.y + numBlocksGenerated[i], gridStartPoint.z);
		BlockGrid[i, k].transform.position = position;
		position.y = k + gridStartPoint.y;
		BlockGrid[i, k].targetPos = position;
		BlockGrid[i, k].justGenerated = true;
		BlockGrid[i, k].spawnerY = k + gridStartPoint.y + 1;
	}

	void ClearMatches()
	{
		// Per-column spawn counts restart at zero each time, so spawn heights are measured from
		// this refill only.
		for(int i = 0; i < gridX; ++i)
		{
			numBlocksGenerated[i] = 0;
		}
		// Waypoints and justGenerated flags left from the previous fall would steer or mislabel
		// tiles, so both are cleared before any refill.
		for(int k = 0; k < gridY; ++k)
		{
			for(int i = 0; i < gridX; ++i)
			{
				BlockGrid[i, k].justGenerated = false;
				(BlockGrid[i, k].targetBlockPositions).Clear();
			}
		}

		// Scans rows from the bottom up and repeats until a whole pass fills no cleared cell. The
		// vertical search is tried before the diagonal one. Cells that neither search can fill
		// stay cleared, and the loop still ends.
		bool looking = true;
		while(looking)
		{
			bool found;
			looking = false;
			for(int k = 0; k < gridY; ++k)
			{
				for(int i = 0; i < gridX; ++i)
				{
					if(BlockGrid[i, k].cleared)
					{
						found = LookUpForBlock(i, k);
						if(found)
						{
							looking = true;
						}
						else
						{
							found = LookLeftAndRightForBlock(i, k);
							if(found)
							{
								looking = true;
							}
						}
					} // BlockGrid[i, k].cleared is true
				}
			}
		} // grab blocks.

		// The fall acceleration is the frame rate, at least 20, times endLevelSpeedMultiplier. At
		// 60 fps it is 60, and at 10 fps it is raised to 20. With a multiplier of 2, 60 becomes
		// 120.
		float acceleration = 1.0f / Time.deltaTime;
		acceleration = Mathf.Max(acceleration, 20) * endLevelSpeedMultiplier;
		for(int i = 0 ; i < gridX ; ++i)
		{
			int numFalls = 0;
			int numJustFalls = 0;
			for(int k = 0 ; k < gridY ; ++k)
			{
				if(BlockGrid[i, k].falling)
				{
					numFalls++;
				}
			}
			for(int k = 0 ; k < gridY ; ++k)
			{
				if(BlockGrid[i, k].falling)
				{
					BlockGrid[i, k].acceleration = acceleration;
					BlockGrid[i, k].xDiff = BlockGrid[i, k].targetPos.x - BlockGrid[i, k].transform.position.x;
					numFalls--;
					// At normal speed the falling tiles in a column start one after another,
					// counting from the bottom. Three tiles wait 0, waitToFallTime and
					// 2·waitToFallTime. When the multiplier is above 1.01 no delay is set here.
					if(endLevelSpeedMultiplier <= 1.01f)
					{
						BlockGrid[i, k].waitToFallTime = waitToFallTime * numJustFalls++;
					}
				}
			}
		}

		for(int i = 0 ; i < gridX ; ++i)
		{
			for(int k = 0 ; k < gridY ; ++k)
			{
				// Row 0 tiles are never added to fallingBlocks, but spawned tiles in any row go to
				// newBlocks.
				if(k > 0 && BlockGrid[i, k].falling)
				{
					fallingBlocks.Add(BlockGrid[i, k]);
				}
				if(BlockGrid[i, k].justGenerated)
				{
					newBlocks.Add(BlockGrid[i, k]);
				}
			}
		}
		// Each pending hourglass is queued once as a forced piece, forcedShuffleCount grows by the
		// same amount, and the counter is cleared so the pieces are not queued again on the next
		// refill.
		if(generateHourGlassCount > 0)
		{
			if(forcedBlocks == null)
			{
				forcedBlocks = new List<PuzzlePiece>();
			}
			for(int i = 0 ; i < generateHourGlassCount ; i++)
			{
				forcedBlocks.Add(new PuzzlePiece(EBlockType.HourGlass, 5, blockGenerator.RandomColor(EBlockType.RegularTile)));
			}
			forcedShuffleCount += generateHourGlassCount;
			generateHourGlassCount = 0;
		}
		SortBlockColumns();
		GenerateBlocks();
		ChangeLeechedBlocks();
		prevState = moveState;
		moveState = MatchThreeGameState.Falling;
		// The negative acceleration makes FallingBlocks move fakeFallParent downward.
		if(fakeFallParent != null)
		{
			fakeFallAcc = -acceleration;
		}
	}

	/// <summary>
	/// Returns true for gaps and walls, and for a tile whose position is within 0.01 of its cell in
	/// both axes. It returns false for cells outside the grid and for falling or cleared tiles. For
	/// example, cell (2,3) with gridStartPoint (0,0) and the tile at (2.005, 3.0) gives true.
	/// </summary>
	bool IsBoardFillByFinalBlock(int i, int j)
	{
		if(isInGrid(i, j))
		{
			if(BlockGrid[i, j].gap)
			{
				return true;
			}
			if(BlockGrid[i, j].wall)
			{
				return true;
			}
			if(BlockGrid[i, j].falling)
			{
				return false;
			}
			if(BlockGrid[i, j].cleared)
			{
				return false;
			}
			if(Mathf.Abs(BlockGrid[i, j].transform.position.x - i - gridStartPoint.x) < 0.01f)
			{
				if(Mathf.Abs(BlockGrid[i, j].transform.position.y - j - gridStartPoint.y) < 0.01f)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first falling block, other than originalBlock, within 0.7 units of (x, y) that
	/// is lower than originalBlock. At equal height it returns a block only if that block has more
	/// sideways travel left (a larger absolute xDiff) than originalBlock. The scan runs from the
	/// bottom row up, so lower rows are found first. Returns null when no block qualifies.
	/// </summary>
	MatchThreeBlock LocateFallingBlockAtGivenLocation(MatchThreeBlock originalBlock, float x, float y)
	{
		Vector2 diff;
		for(int k = 0 ; k < gridY ; ++k)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				if(BlockGrid[i, k].falling && originalBlock != BlockGrid[i, k])
				{
					diff.x = BlockGrid[i, k].transform.position.x - x;
					diff.y = BlockGrid[i, k].transform.position.y - y;

					if(diff.magnitude < 0.7f)
					{
						if(originalBlock.transform.position.y > BlockGrid[i, k].transform.position.y)
						{
							return BlockGrid[i, k];
						}
						else if(originalBlock.transform.position.y == BlockGrid[i, k].transform.position.y && Mathf.Abs(originalBlock.xDiff) < Mathf.Abs(BlockGrid[i, k].xDiff))
						{
							return BlockGrid[i, k];
						}
					}
				}
			}
		}
		return null;
	}

	void ExamBlockFallingPriorities()
	{
		// Freeze state is rebuilt from scratch every frame. stuckTime is not reset here, so it
		// keeps adding up while a block stays frozen.
		for(int k = 0 ; k < gridY ; ++k)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				BlockGrid[i, k].shouldFreeze = false;
				BlockGrid[i, k].stuckByBlockX = -1;
				BlockGrid[i, k].stuckByBlockY = -1;
			}
		}
		for(int k = 0 ; k < gridY ; ++k)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				// First pass: a falling block that has finished waiting is frozen behind the first
				// falling block below it in the same column whose top it overlaps, meaning it is
				// less than 0.95 units above that block. An older tile never waits for a newly
				// spawned one. Two tiles are frozen only if they are vertically aligned or both
				// are older tiles.
				if(BlockGrid[i, k].falling)
				{
					for(int j = 0 ; j < k ; ++j)
					{
						if(BlockGrid[i, j].falling && BlockGrid[i, k].waitToFallTime <= 0f)
						{
							if(BlockGrid[i, k].transform.position.y < BlockGrid[i, j].transform.position.y + 0.95f)
							{
								if(!BlockGrid[i, k].justGenerated && BlockGrid[i, j].justGenerated)
								{
									continue;
								}
								if(Mathf.Abs(BlockGrid[i, k].transform.position.x - BlockGrid[i, j].transform.position.x) < 0.01f || 
								   (!BlockGrid[i, k].justGenerated && !BlockGrid[i, j].justGenerated))
								{
									BlockGrid[i, k].shouldFreeze = true;
									BlockGrid[i, k].stuckByBlockX = i;
									BlockGrid[i, k].stuckByBlockY = j;
									BlockGrid[i, k].stuckTime += Time.deltaTime;
									break;
								} // if they're on top of each other.
							} // if the falling block is above and close to another
						} // if the specified block is falling
					}
				} // if the block is falling block
			}
		} // block priorities.
		for(int k = 0 ; k < gridY ; ++k)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				// Second pass: predicts where this frame's step would take the block. The step is
				// velocity·deltaTime, capped at 0.4, applied downward and also sideways toward the
				// current waypoint. The block is then checked for a collision with another falling
				// block.
				if(BlockGrid[i, k].falling && BlockGrid[i, k].waitToFallTime <= 0f)
				{
					float totalVel = Mathf.Min(BlockGrid[i, k].velocity * Time.deltaTime, 0.4f);
					float xMove = 0f;
					Vector3 pos = BlockGrid[i, k].transform.position;
					Vector2 targetPos;
					if(BlockGrid[i, k].targetBlockPositions.Count > 0)
					{
						targetPos = BlockGrid[i, k].targetBlockPositions.ElementAt(0);
					}
					else
					{
						targetPos = BlockGrid[i, k].targetPos;
					}
					// Waypoints the block has already dropped below are discarded. After the last
					// one is gone the final targetPos is used.
					while(pos.y < targetPos.y)
					{
						if(BlockGrid[i, k].targetBlockPositions.Count > 1)
						{
							BlockGrid[i, k].targetBlockPositions.RemoveAt(0);
							targetPos = BlockGrid[i, k].targetBlockPositions.ElementAt(0);
						}
						else
						{
							if(BlockGrid[i, k].targetBlockPositions.Count > 0)
							{
								BlockGrid[i, k].targetBlockPositions.RemoveAt(0);
							}
							targetPos = BlockGrid[i, k].targetPos;
						}
					}
					float diff = targetPos.x - pos.x;
					if(diff > 0.05f)
					{
						xMove += totalVel;
					}
					else if(diff < -0.05f)
					{
						xMove -= totalVel;
					}
					// A block is frozen against the block it would hit, unless that block is
					// already frozen by this same cell; this stops two blocks from freezing each
					// other. An older tile never freezes behind a newly spawned one.
					MatchThreeBlock blockAtNewPos = LocateFallingBlockAtGivenLocation(BlockGrid[i, k], pos.x + xMove, pos.y - totalVel);
					if(blockAtNewPos != null)
					{
						if(!BlockGrid[i, k].shouldFreeze)
						{
							if(!blockAtNewPos.shouldFreeze || blockAtNewPos.stuckByBlockX < 0 || 
							   blockAtNewPos.stuckByBlockY < 0 || 
							   blockAtNewPos.stuckByBlockX != i || blockAtNewPos.stuckByBlockY != k)
							{
								if(BlockGrid[i, k].justGenerated || !blockAtNewPos.justGenerated)
								{
									BlockGrid[i, k].shouldFreeze = true;
									BlockGrid[i, k].stuckByBlockX = Mathf.RoundToInt(blockAtNewPos.position.x);
									BlockGrid[i, k].stuckByBlockY = Mathf.RoundToInt(blockAtNewPos.position.y);
									BlockGrid[i, k].stuckTime += Time.deltaTime;
								}
							} // unless the other block is stuck by this one.
						}
						else
						{
							BlockGrid[i, k].stuckByBlockX = Mathf.RoundToInt(blockAtNewPos.position.x);
							BlockGrid[i, k].stuckByBlockY = Mathf.RoundToInt(blockAtNewPos.position.y);
						}
						// A frozen block directly above this one is released and its stuck time
						// reset, so that blocks lower down keep priority.
						if(Mathf.Abs(blockAtNewPos.position.x - BlockGrid[i, k].position.x) < 0.01f && blockAtNewPos.position.y > BlockGrid[i, k].position.y && blockAtNewPos.shouldFreeze)
						{
							blockAtNewPos.shouldFreeze = false;
							blockAtNewPos.stuckTime = 0f;
						} // if the blockAtNewPos is directly above the current block and frozen, unfreeze it and reset the stuck time.
					} // if there is a falling block at the current block's next position.
				} // if the block is falling, and not waiting to fall
			} // for i < gridX.
		}
		
		// Third pass: any block frozen for more than one second in total is released, so a freeze
		// can never last forever.
		for(int k = 0; k < gridY; k++)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				if(BlockGrid[i, k].falling && BlockGrid[i, k].shouldFreeze && BlockGrid[i, k].stuckTime > 1f)
				{
					BlockGrid[i, k].shouldFreeze = false;
				}
			}
		}
	}

	/// <summary>
	/// Disables UI input once while no popup is shown. It then runs one booster stage per call:
	/// play the pending impact and end the booster; or, when the helper is ready, pick the target
	/// and start the animation; or, when the helper has finished, choose the next state.
	/// </summary>
	void BoosterAnim()
	{
		if(sfUI != null && !sfUI.IsPopupActive() && uiInputEnabled)
		{
			sfUI.EnableUIInput(false);
			uiInputEnabled = false;
		}
		if(boosterHelper.triggerEffect)
		{
			boosterHelper.triggerEffect = false;
			switch(ActiveBoosterType)
			{
			case BoosterInfo.BoosterType.Timber:
				int x = (int)boosterTargetBlockPosition.x;
				int y = (int)boosterTargetBlockPosition.y;
				AddPowerMoveEffect(ParticleEffectType.ParticleEffect_Impact, x, y, 0, 1, 0, 0);
				EndTimberBooster(x, y);
				break;
			case BoosterInfo.BoosterType.Handy:
				x = (int)boosterTargetBlockPosition.x;
				y = (int)boosterTargetBlockPosition.y;
				AddPowerMoveEffect(ParticleEffectType.ParticleEffect_Impact, x, y, 0, 1, 0, 0);
				EndHandyBooster(x, y);
				break;
			}
		}
		else if(boosterHelper.IsReady())
		{
			// 5.5 and 3 are the position used for booster types other than Handy and Timber.
			float posX = 5.5f;
			float posY = 3f;
			float offset = 0;
			switch(ActiveBoosterType)
			{
			case BoosterInfo.BoosterType.Handy:
				posX = boosterTargetBlockPosition.x;
				posY = boosterTargetBlockPosition.y;
				BlockGrid[(int)posX, (int)posY].SetAsHandyTarget();
				break;
			case BoosterInfo.BoosterType.Timber:
				boosterTargetBlockPosition = PickTimberTarget();
				posX = boosterTargetBlockPosition.x;
				posY = boosterTargetBlockPosition.y;
				offset = 0.25f;
				timberBoosterCount--;
				break;
			}
			// The animation is placed to the right of targets in columns below 3 and to the left
			// otherwise. For a Timber target at (2,4) it goes to (2.75, 2.75), flipped. At (6,4)
			// it goes to (3.25, 2.75).
			bool needRightOffset = posX < 3;
			if(needRightOffset)
			{
				boosterHelper.TriggerBooster(ActiveBoosterType, new Vector3(posX + 0.5f + offset, posY - 1.25f), true);
			}
			else
			{
				boosterHelper.TriggerBooster(ActiveBoosterType, new Vector3(posX - 2.5f - offset, posY - 1.25f), false);
			}
		}
		else if(boosterHelper.IsFinished())
		{
			switch(ActiveBoosterType)
			{
			case BoosterInfo.BoosterType.Handy:
			case BoosterInfo.BoosterType.Timber:
				// While Timber charges remain the state is left unchanged, and SetReady below lets
				// the next charge start on a later call.
				if(timberBoosterCount == 0)
				{
					prevState = moveState;
					moveState = MatchThreeGameState.ClearMatches;
				}
				break;
			default:
				prevState = moveState;
				moveState = MatchThreeGameState.None;
				break;
			}
			boosterHelper.SetReady();
		}
	}

	/// <summary>
	/// Runs once per frame while tiles fall, moving each falling tile and landing it on its
	/// targetPos. The state becomes CheckMatches only after a frame in which no tile is still above
	/// its target, frozen or waiting.
	/// </summary>
	void FallingBlocks()
	{
		bool done = true;
		bool blockNeedToGoLandingSound = false;
		ExamBlockFallingPriorities();
		
		for(int k = 0 ; k < gridY ; ++k)
		{
			for(int i = 0 ; i < gridX ; ++i)
			{
				if(BlockGrid[i, k].falling)
				{
					Vector3 newPos = BlockGrid[i, k].transform.position;
					if(newPos.y > BlockGrid[i, k].targetPos.y)
					{
						if(BlockGrid[i, k].shouldFreeze)
						{
							done = false;
							continue;
						}
						if(BlockGrid[i, k].waitToFallTime <= 0)
						{
							BlockGrid[i, k].velocity += BlockGrid[i, k].acceleration * Time.deltaTime;
							// The step is capped at one unit per frame. The same step moves the
							// tile sideways toward its waypoint, clamped so it never passes the
							// target x.
							float diff = Mathf.Min(BlockGrid[i, k].velocity * Time.deltaTime, 1f);
							newPos.y -= diff;
							if(newPos.y > BlockGrid[i, k].targetPos.y)
							{
								done = false;
							}

							Vector2 target;
							if(BlockGrid[i, k].targetBlockPositions.Count > 0)
							{
								target = BlockGrid[i, k].targetBlockPositions.ElementAt(0);
							}
							else
							{
								target = BlockGrid[i, k].targetPos;
							}
							float xDiff = target.x - newPos.x;

							if(xDiff > 0.05f)
							{
								newPos.x += diff;
								if(newPos.x >= target.x)
								{
									newPos.x = target.x;
								}
							}
							else if(xDiff < -0.05f)
							{
								newPos.x -= diff;
								if(newPos.x <= target.x)
								{
									newPos.x = target.x;
								}
							}
						}
						else
						{
							BlockGrid[i, k].waitToFallTime -= Time.deltaTime;
							done = false;
						}
					}
					// Landing snaps the tile exactly onto targetPos and zeroes its motion. This
					// also applies to a falling tile that started at or below its target.
					if(newPos.y <= BlockGrid[i, k].targetPos.y)
					{
						BlockGrid[i, k].falling = false;
						BlockGrid[i, k].velocity = 0f;
						BlockGrid[i, k].acceleration = 0f;
						
						newPos = BlockGrid[i, k].targetPos;

						blockNeedToGoLandingSound = true;

						// gives the block its shaking anim when landing.
						BlockGrid[i, k].StartShake(shakeTime * 100 * Time.deltaTime, shakeHooke, shakeDamper);
					}
					BlockGrid[i, k].transform.position = newPos;
					// This runs for every falling tile each frame, not only for tiles that have
					// landed. A falling tile clears whichever travelBlock slot refers to it.
					if(travelBlock != null && travelBlock.Length > 1)
					{
						if(travelBlock[0] != null && travelBlock[0] == BlockGrid[i, k])
						{
							travelBlock[0] = null;
						}
						else if(travelBlock[1] != null && travelBlock[1] == BlockGrid[i, k])
						{
							travelBlock[1] = null;
						}
					} // free from travel lock if below.
				}
			}
		}
		// Only one landing sound plays per frame, however many tiles landed.
		if(blockNeedToGoLandingSound)
		{
			CreateTimedAudioClip(blockLandingSound, 0f);
		}

		if(fakeFallParent != null)
		{
			// Once the fake fall has stopped, meaning the acceleration was reset to zero, its
			// parent object is destroyed.
			if(fakeFallAcc == 0f)
			{
				Destroy(fakeFallParent);
			}
			
			fakeFallVel += fakeFallAcc * Time.deltaTime;
			float diff = fakeFallVel * Time.deltaTime;
			// The last step is trimmed so the total distance comes to exactly -1, and then the
			// motion is reset. With fakeFallDist at -0.9 and a step of -0.3, the step becomes
			// -0.1.
			if(fakeFallDist + diff < -1f)
			{
				diff -= 1f + fakeFallDist + diff;
				fakeFallAcc = fakeFallVel = fakeFallDist = 0f;
			}
			else
			{
				fakeFallDist += diff;
			}
			
			fakeFallParent.transform.Translate(new Vector3(0, diff, 0));
		}
		if(done)
		{
			prevState = moveState;
			moveState = MatchThreeGameState.CheckMatches;
			moveCount = 0;
		}
	}

	/// <summary>
	/// Starts resolving a move by resetting the round flags and counters and playing the swipe
	/// sound. It also clears the hover state on the first dragCount travelBlock entries; Unity's
	/// object test skips empty slots.
	/// </summary>
	public void StartResolveMoves()
	{
		hasARootClearedThisRound = false;
		roundSucceeded = true;
		prevState = moveState;
		moveState = MatchThreeGameState.ResolveMoves;
		moveTimeElapsed = 0;
		moveCount = 0;
		chainNumber = 0;
		for(int i = 0; i < dragCount; i++)
		{
			if(travelBlock[i])
			{
				travelBlock[i].mouseOver = false;
			}
		}
		CreateTimedAudioClip(swipeGood, 0f);
	}

	/// <summary>
	/// Ticks only while sfUI exists, no popup screen is up and the game has not failed. The first
	/// hint runs FindHint after hintTimerDuration. Repeats replay the same hint every
	/// hintRepeatTimerDuration without searching again.
	/// </summary>
	public void TickHintTimer()
	{
		if(sfUI && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && moveState != MatchThreeGameState.Fail)
		{
			hintTimer += Time.deltaTime;
			if(!hintShown && hintTimer > hintTimerDuration)
			{
				hintTimer = 0.0f;
				hintFound = FindHint();
				ShowHint();
			}
			else if(hintShown && hintTimer > hintRepeatTimerDuration)
			{
				hintTimer = 0;
				ShowHint();
			}
		}
	}
	
	/// <summary>
	/// Returns the lower-valued hint. A null loses to a non-null hint, and two nulls give null. A
	/// mushroom-collect hint always beats a hint without one, and a power-tile swap beats a plain
	/// match. Otherwise value = (gridY - lowestRow)² + (hintScore - 3)·hintMatchValueMultiplier +
	/// each power tile's level times hintPowerTileMultiplier. With gridY 9, hint1 at lowestRow 2
	/// with score 3 is worth 49. Hint2 at row 5 with score 4 and multiplier 10 is worth 26, so
	/// hint2 is returned. Ties return hint1.
	/// </summary>
	public HintData chooseWorstHint(HintData hint1, HintData hint2)
	{
		if (hint1 == null && hint2 != null){
			return hint2;
		}
		
		if (hint2 == null && hint1 != null){
			return hint1;
		}
		if (hint1 == null && hint2 == null){
			return null;
		}
		
		// always prioritise hints with mushroom collections over all others.
		if (hint1.mushroomCollect && !hint2.mushroomCollect){
			return hint2;
		}
		
		if (!hint1.mushroomCollect && hint2.mushroomCollect){
			return hint1;
		}
		
		// always prioritise hints with power tile swaps over normal matches.
		if (hint1.powerTileSwap && !hint2.powerTileSwap){
			return hint2;
		}
			
		if (!hint1.powerTileSwap && hint2.powerTileSwap){
			return hint1;
		}
		
		// work out which hint is more beneficial otherwise....
		
		int rowValue1 = (gridY - hint1.lowestRow)*(gridY - hint1.lowestRow);
		int matchValue1 = (hint1.hintScore - 3)*hintMatchValueMultiplier;
		int powerTileValue1 = 0;
		for (int i=0;i<hint1.blocks.Count();i++){
			if (hint1.blocks.ElementAt(i).isPowerTile()){
				powerTileValue1 += (hint1.blocks.ElementAt(i).getPowerTileLevelValue()*hintPowerTileMultiplier);
			}
		}
		int value1 = rowValue1 + matchValue1 + powerTileValue1;
		
		
		int rowValue2 = (gridY - hint2.lowestRow)*(gridY - hint2.lowestRow);
		int matchValue2 = (hint2.hintScore - 3)*hintMatchValueMultiplier;
		int powerTileValue2 = 0;
		for (int i=0;i<hint2.blocks.Count();i++){
			if (hint2.blocks.ElementAt(i).isPowerTile()){
				powerTileValue2 += (hint2.blocks.ElementAt(i).getPowerTileLevelValue()*hintPowerTileMultiplier);
			}
		}
		int value2 = rowValue2 + matchValue2 + powerTileValue2;
		
		
		if (value2 < value1){
			return hint2;
		}
		
		return hint1;
	}
	
	/// <summary>
	/// Returns both tiles when neither is stuck and either both have a power level of at least 1,
	/// or one is a spellbook and the other can be matched. Otherwise it returns an empty list,
	/// never null.
	/// </summary>
	public List<tileCoordinate> getPowerTileMatches(tileCoordinate tile1, tileCoordinate tile2)
	{
		List<tileCoordinate> powerTileMatches = new List<tileCoordinate>();
		if (!BlockGrid[tile1.x, tile1.y].IsBlockStuck() && BlockGrid[tile1.x, tile1.y].getPowerTileLevelValue() >= 1 && 
			!BlockGrid[tile2.x, tile2.y].IsBlockStuck() && BlockGrid[tile2.x, tile2.y].getPowerTileLevelValue() >= 1)
		{
			powerTileMatches.Add(tile1);
			powerTileMatches.Add(tile2);
		}
		else if (!BlockGrid[tile1.x, tile1.y].IsBlockStuck() && !BlockGrid[tile2.x, tile2.y].IsBlockStuck() && (
			BlockGrid[tile1.x, tile1.y].BlockType == EBlockType.PowerTileSpellbook && !BlockGrid[tile2.x, tile2.y].CannotUseToMatch() ||
			BlockGrid[tile2.x, tile2.y].BlockType == EBlockType.PowerTileSpellbook && !BlockGrid[tile1.x, tile1.y].CannotUseToMatch()))
		{
			powerTileMatches.Add(tile1);
			powerTileMatches.Add(tile2);
		}
		return powerTileMatches;
	}
	
	/// <summary>
	/// For each side that is an unstuck basket, checks the four neighbours of the other tile, where
	/// the basket would land after the swap, for flowers of the basket's colour. Every hit is
	/// added, followed by the basket itself. Bounds checks skip neighbours off the grid edge. Both
	/// sides can add entries, and the list is empty when nothing matches.
	/// </summary>
	public List<tileCoordinate> getMushroomMatches(tileCoordinate tile1, tileCoordinate tile2)
	{
		List<tileCoordinate> mushroomMatches = new List<tileCoordinate>();
		if (!BlockGrid[tile1.x, tile1.y].IsBlockStuck() && BlockGrid[tile1.x, tile1.y].BlockType == EBlockType.Basket){
			bool foundSomething = false;
			if (tile2.x < (gridX - 1) && BlockGrid[tile2.x + 1, tile2.y].BlockType == EBlockType.Flowers && BlockGrid[tile2.x + 1, tile2.y].ColorType == BlockGrid[tile1.x, tile1.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile2.x+1, tile2.y));
			}
			if (tile2.x > 0 && BlockGrid[tile2.x - 1, tile2.y].BlockType == EBlockType.Flowers && BlockGrid[tile2.x - 1, tile2.y].ColorType == BlockGrid[tile1.x, tile1.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile2.x-1, tile2.y));
			}
			if (tile2.y < (gridY - 1) && BlockGrid[tile2.x, tile2.y + 1].BlockType == EBlockType.Flowers && BlockGrid[tile2.x, tile2.y + 1].ColorType == BlockGrid[tile1.x, tile1.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile2.x, tile2.y+1));
			}
			if (tile2.y > 0 && BlockGrid[tile2.x, tile2.y - 1].BlockType == EBlockType.Flowers && BlockGrid[tile2.x, tile2.y - 1].ColorType == BlockGrid[tile1.x, tile1.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile2.x, tile2.y-1));
			}
			if (foundSomething){
				mushroomMatches.Add(tile1);
			}
		}
		
		if (!BlockGrid[tile2.x, tile2.y].IsBlockStuck() && BlockGrid[tile2.x, tile2.y].BlockType == EBlockType.Basket){
			bool foundSomething = false;
			if (tile1.x < gridX - 1 && BlockGrid[tile1.x + 1, tile1.y].BlockType == EBlockType.Flowers && BlockGrid[tile1.x + 1, tile1.y].ColorType == BlockGrid[tile2.x, tile2.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile1.x+1, tile1.y));
			}
			
			if (tile1.x > 0 && BlockGrid[tile1.x - 1, tile1.y].BlockType == EBlockType.Flowers && BlockGrid[tile1.x - 1, tile1.y].ColorType == BlockGrid[tile2.x, tile2.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile1.x-1, tile1.y));
			}
			
			if (tile1.y < gridY - 1 && BlockGrid[tile1.x, tile1.y + 1].BlockType == EBlockType.Flowers && BlockGrid[tile1.x, tile1.y + 1].ColorType == BlockGrid[tile2.x, tile2.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile1.x, tile1.y+1));
			}
			
			if (tile1.y > 0 && BlockGrid[tile1.x, tile1.y - 1].BlockType == EBlockType.Flowers && BlockGrid[tile1.x, tile1.y - 1].ColorType == BlockGrid[tile2.x, tile2.y].ColorType){
				foundSomething = true;
				mushroomMatches.Add(new tileCoordinate(tile1.x, tile1.y-1));
			}
			
			if (foundSomething){
				mushroomMatches.Add(tile2);
			}
		}
		return mushroomMatches;
	}
	
	/// <summary>
	/// Finds runs of three or more usable tiles of the same colour, not None, along the given line.
	/// Each run is added from its last tile back to its first. An unusable tile resets the count,
	/// so the next tile starts a new run. For R R R B the result is tiles 2, 1, 0.
	/// </summary>
	public List<tileCoordinate> getLineMatches(List<tileCoordinate> line)
	{
		List<tileCoordinate> lineMatches = new List<tileCoordinate>();
		int numMatches = 0;
		EColorType colorMatch = EColorType.None;
		
		for (int a=0;a<line.Count();a++){
			tileCoordinate currentTile = line.ElementAt(a);
			if(numMatches == 0)
			{
				colorMatch = BlockGrid[currentTile.x, currentTile.y].ColorType;
			}
			if(!BlockGrid[currentTile.x, currentTile.y].CannotUseToMatch() && BlockGrid[currentTile.x, currentTile.y].ColorType != EColorType.None && 
			   BlockGrid[currentTile.x, currentTile.y].ColorType == colorMatch)
			{
				numMatches++;
			}
			else
			{
				if(numMatches >= 3)
				{
					for(int i = 0 ; i < numMatches ; ++i)
					{
						lineMatches.Add(line.ElementAt(a-i-1));
					}
				}
				colorMatch = BlockGrid[currentTile.x, currentTile.y].ColorType;
				numMatches = 0;
				if(!BlockGrid[currentTile.x, currentTile.y].CannotUseToMatch() && BlockGrid[currentTile.x, currentTile.y].ColorType != EColorType.None)
				{
					numMatches = 1;
				}
			}
		}
		// A run that reaches the end of the line is never closed inside the loop, so it is added
		// here.
		if(numMatches >= 3)
		{
			for(int i = 0 ; i < numMatches ; ++i)
			{
				lineMatches.Add(line.ElementAt(line.Count()-i-1));
			}
		}
		return lineMatches;
	}
	

	/// <summary>
	/// Copies list1 and then appends each entry of list2 whose x and y are not already in list1;
	/// needAdd is true when a match is found, so that entry is skipped. Duplicates within list2
	/// itself are all kept.
	/// </summary>
	public List<tileCoordinate> mergeTileCoords(List<tileCoordinate> list1, List<tileCoordinate> list2)
	{
		List<tileCoordinate> mergedList = new List<tileCoordinate>();

		for(int i = 0 ; i < list1.Count() ; ++i)
		{
			mergedList.Add(list1.ElementAt(i));
		}
		
		for(int j = 0 ; j < list2.Count() ; ++j)
		{
			bool needAdd = false;
			for(int i = 0 ; i < list1.Count() ; ++i)
			{
				if(list2.ElementAt(j).x == list1.ElementAt(i).x && list2.ElementAt(j).y == list1.ElementAt(i).y)
				{
					needAdd = true;
					break;
				}
			}
			if(!needAdd)
			{
				mergedList.Add(list2.ElementAt(j));
			}
		}
		return mergedList;
	}
}
