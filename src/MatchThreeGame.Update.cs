/*
 * Runs one frame of a match-three level: it sets whether the back button is ignored, fits the
 * board to the screen, handles UI and touch, and updates the bonus and celebration timers. It then
 * does the work for the current moveState. In the None state it also drives the end-of-level bonus
 * machine through endGameState and endGameMode. The Stalemate state reshuffles the board in timed
 * stages. Other states hand off to step methods that share moveState, prevState and BlockGrid. The
 * frame ends by reopening a pending purchase popup or returning to level select once no popup is
 * showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour
{
	void Update()
	{
		// Because && binds tighter than ||, the last test means fading blocks just after a booster
		// animation, not FadeBlocks on its own.
		if(moveState == MatchThreeGameState.BoosterAnim || !tutorialDialog.isFinished() || moveState == MatchThreeGameState.FadeBlocks && prevState == MatchThreeGameState.BoosterAnim)
		{
			GameData.Instance.ignoreBACK = true;
		}
		else
		{
			GameData.Instance.ignoreBACK = false;
		}

		FitBoardToScreen ();

		HandleUI ();

		HandleTouch();

		// A positive boostLimit is paid into remainingLimit one unit every boostDelay seconds;
		// with boostDelay 0.5 and boostLimit 3, about 1.5 seconds adds 3. Subtracting boostDelay
		// keeps the leftover time, so ticks don't drift.
		if(boostLimit > 0)
		{
			boostTimer += Time.deltaTime;
			if(boostTimer > boostDelay)
			{
				boostTimer -= boostDelay;
				remainingLimit++;
				boostLimit--;
			}
		}
		else if(boostLimit == 0)
		{
			// Setting -1 makes this branch run only once per run of ticks, so the limit-boost
			// display is switched off a single time.
			boostLimit = -1;
			boostTimer = -0.5f;
			if(sfUI) sfUI.SetLimitBoost(false);
		}

		// A celebrationTime above one second marks a celebration in progress. Lerp clamps its
		// factor, so the multiplier climbs from 1 to CelebrationSpeedUpAmount and is capped at 2.
		// With amount 3 and 4 seconds, after 2 seconds the lerp gives 2, the multiplier is 2 and
		// the divider 0.5.
		if(celebrationTime > 1f)
		{
			float timer = Time.time-celebrationTime;
			endLevelSpeedMultiplier = Mathf.Min (2f, Mathf.Lerp (1f, CelebrationSpeedUpAmount, timer/CelebrationSpeedUpSeconds));
			endLevelSpeedDivider = 1f / endLevelSpeedMultiplier;
		}

		if(endGameMode == EndGameMode.None)
		{
			TickVictoryTimer();
		}

		switch (moveState)
		{
		case MatchThreeGameState.None:

			// After the first trigger the countdown restarts at twice the total, so later idle
			// prompts come half as often.
			inactivityTimer -= Time.deltaTime;
			if(inactivityTimer <= 0f)
			{
				animHelper.Trigger(EGalsafenAnimTriggers.Inactivity);
				inactivityTimer = inactivityTimerTotal*2f;
			}

			// Boosters stay off for the whole bonus sequence, and hints tick only when no sequence
			// is running.
			if (endGameState != EndGameState.None)
			{
				EnableBoosters(false);

				switch (endGameState)
				{
				case EndGameState.PowerBlockClear:
					// Remaining power blocks are sent through CheckMatches so they resolve like
					// normal matches. This case is entered again once that work brings moveState
					// back to None.
					if(PowerBlocksRemaining ())
					{
						prevState = moveState;
						moveState = MatchThreeGameState.CheckMatches;
						moveCount = 0;
					}
					else
					{
						switch (endGameMode)
						{
						// Clearing mode is the last step: score alone decides Victory or Fail, and
						// both end-game fields are reset so this machine stops.
						case EndGameMode.PowerBlockClearMode:
							lastCheckAfterFirework = false;
							if(checkVictoryScore())
							{
								moveState = MatchThreeGameState.Victory;
							}
							else
							{

								eliminatedTargetsButNotEnoughScore = true;

								moveState = MatchThreeGameState.Fail;
							}

							endGameMode = EndGameMode.None;
							endGameState = EndGameState.None;
							break;
						case EndGameMode.PowerBlockGenerationMode:
							if(remainingLimit > 0)
							{
								endGameState = EndGameState.PowerBlockGeneration;
							}
							else
							{
								endGameMode = EndGameMode.PowerBlockClearMode;
							}
							break;
						case EndGameMode.FireworkNumBlocksMode:
							endGameState = EndGameState.FireworkNumBlocks;
							break;
						case EndGameMode.FireworkAllBlocksMode:
							endGameState = EndGameState.FireworkAllBlocks;
							break;
						} 
					}
					break;
				// One power block is made each endLevelGenerationTickCount seconds, and each one
				// spends one unit of remainingLimit. The first comes at once if the countdown is
				// already at zero. Generation stops early when PowerBlockGeneration returns false.
				case EndGameState.PowerBlockGeneration:
					if(remainingLimit <= 0)
					{
						endGameState = EndGameState.PowerBlockClear;
					}
					else if(generationCountDown <= 0f)
					{
						if(PowerBlockGeneration(remainingLimit))
						{
							remainingLimit--;
						}
						else
						{
							endGameState = EndGameState.PowerBlockClear;
						}
						generationCountDown = endLevelGenerationTickCount;
					}
					else
					{
						generationCountDown -= Time.deltaTime;
					}
					break;
				// Fireworks that go off fade their blocks and add the score and coin grids. In
				// FireworkNumBlocksMode, one extra FadeBlocks pass is run, flagged by
				// lastCheckAfterFirework, before moving on. The flag is cleared again when
				// clearing mode ends.
				case EndGameState.FireworkExplode:
					if(TriggerFireworkBlocks())
					{
						prevState = moveState;
						moveState = MatchThreeGameState.FadeBlocks;
						moveCount = 0;
						AddScoreGridToTotalScore ();
						AddCoinGridToTotalCoins ();
						addParticleEffects();
					}
					else if(!lastCheckAfterFirework && endGameMode == EndGameMode.FireworkNumBlocksMode)
					{
						lastCheckAfterFirework = true;
						prevState = moveState;
						moveState = MatchThreeGameState.FadeBlocks;
						moveCount = 0; 
					}
					else
					{
						switch (endGameMode)
						{
						case EndGameMode.PowerBlockClearMode:
							endGameState = EndGameState.PowerBlockClear;
							break;
						case EndGameMode.FireworkNumBlocksMode:
							if(remainingLimit > 0)
							{
								endGameState = EndGameState.FireworkNumBlocks;
							}
							else
							{
								// Only the mode changes here. On a later frame with nothing to
								// explode, this case sees PowerBlockClearMode and moves the state
								// to PowerBlockClear.
								endGameMode = EndGameMode.PowerBlockClearMode;
							}
							break;
						case EndGameMode.FireworkAllBlocksMode:
							endGameMode = EndGameMode.PowerBlockClearMode;
							break;
						}
					}
					break;
				case EndGameState.FireworkNumBlocks:
					if(remainingLimit <= 0)
					{
						endGameState = EndGameState.FireworkExplode;
					}
					else if(generationCountDown <= 0f)
					{
						if(FireworkNumBlocks(remainingLimit))
						{
							remainingLimit--;
						}
						else
						{
							endGameState = EndGameState.FireworkExplode;
						}
						generationCountDown = endLevelGenerationTickCount;
					}
					else
					{
						generationCountDown -= Time.deltaTime;
					}
					break;
				case EndGameState.FireworkAllBlocks:
					// FireworkAllBlocks is called every frame until it returns false.
					if(!FireworkAllBlocks())
					{
						endGameState = EndGameState.FireworkExplode;
					}
					break;
				}
			}
			else
			{
				TickHintTimer ();
			}

			break;

		case MatchThreeGameState.SelectBlock:
			break;
		case MatchThreeGameState.Stalemate:
		{
			// Stage 0 sets the pace of the fade-out. With 60 shuffleable blocks and
			// shuffleTotalTime 30, two blocks start fading each frame. When shuffleTotalTime is
			// larger than the count, the integer cast gives 0 and the Max raises it to 1.
			if(stalemateStage == 0)
			{
				List<MatchThreeBlock> shuffleList = new List<MatchThreeBlock> ();

				for (int i = 0; i < gridY; i++)
				{
					for (int j = 0; j < gridX; j++)
					{
						if(!BlockGrid[j, i].IsBlockStuck() && BlockGrid[j, i].CanBeShuffled() && !BlockGrid[j, i].IsFadeOut())
						{
							shuffleList.Add(BlockGrid[j, i]);
						}
					}
				}

				totalBlockToShuffle = shuffleList.Count;

				shuffleCount = (int)((float)totalBlockToShuffle/shuffleTotalTime);
				shuffleCount = Mathf.Max (shuffleCount, 1);

				stalemateStage = 1;
			}
			else if(stalemateStage == 1)
			{
				bool shuffled = false;

				// The list is rebuilt every frame and leaves out blocks already fading, so no
				// block is picked twice. Stage 2 begins on the first frame nothing is left to
				// pick.
				List<MatchThreeBlock> shuffleList = new List<MatchThreeBlock> ();
				for (int i = 0; i < gridY; i++)
				{
					for (int j = 0; j < gridX; j++)
					{
						if(!BlockGrid[j, i].IsBlockStuck() && BlockGrid[j, i].CanBeShuffled() && !BlockGrid[j, i].IsFadeOut())
						{
							shuffleList.Add(BlockGrid[j, i]);
						}
					}
				}

				for (int j = 0; j < shuffleCount; j++)
				{
					if(shuffleList.Count > 0)
					{
						int rand = UnityEngine.Random.Range (0, shuffleList.Count);
						MatchThreeBlock selectedBlock = shuffleList.ElementAt (rand);

						int x = (int)selectedBlock.position.x;
						int y = (int)selectedBlock.position.y;

						BlockGrid[x, y].FadeTo(0f);

						shuffled = true;

						shuffleList.RemoveAt(rand);
					}
				}

				shuffleList.Clear();

				if(!shuffled)
				{
					stalemateStage = 2;
				}
			}
			else if(stalemateStage == 2)
			{
				// ReshuffleBoard repeats until FindHint finds a move. Then every shuffleable block
				// gets a fade target of 0, whether or not it was already fading.
				while(!FindHint())
				{
					ReshuffleBoard();
				}

				for (int i = 0; i < gridY; i++)
				{
					for (int j = 0; j < gridX; j++)
					{
						if(!BlockGrid[j, i].IsBlockStuck() && BlockGrid[j, i].CanBeShuffled())
						{
							BlockGrid[j, i].FadeTo(0f);
						}
					}
				}

				stalemateStage = 3;
			}
			else if(stalemateStage == 3)
			{
				bool faded = false;

				List<MatchThreeBlock> fadeList = new List<MatchThreeBlock> ();
				for (int i = 0; i < gridY; i++)
				{
					for (int j = 0; j < gridX; j++)
					{
						// Each frame, one random block that is nearly invisible is snapped back to
						// full opacity, so the board reappears one block per frame.
						if(!BlockGrid[j, i].IsBlockStuck() && BlockGrid[j, i].CanBeShuffled() && BlockGrid[j, i].GetFadeValue() <= 0.01f)
						{
							fadeList.Add(BlockGrid[j, i]);
						}
					}
				}

				if(fadeList.Count > 0)
				{
					MatchThreeBlock selectedBlock = fadeList.ElementAt (UnityEngine.Random.Range (0, fadeList.Count));

					int x = (int)selectedBlock.position.x;
					int y = (int)selectedBlock.position.y;

					BlockGrid[x, y].SetFadeValue(1f);

					faded = true;
				}

				fadeList.Clear();

				if(!faded)
				{
					stalemateStage = 4;
				}
			}
			else if(stalemateStage == 4)
			{
				if(sfUI && sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
				{
					sfUI.HidePopup();
				}

				// Falling lets the new layout settle. Stage 5 matches none of the branches above,
				// so this case then does nothing.
				moveState = MatchThreeGameState.Falling;
				stalemateStage = 5;
			}
		}
			break;
		case MatchThreeGameState.ResolveMoves:
			ResolveMoves ();
			break;
		case MatchThreeGameState.RevertMoves:
			RevertMoves ();
			break;
		case MatchThreeGameState.CheckMatches:
			CheckMatches ();
			break;
		case MatchThreeGameState.BoosterAnim:
			BoosterAnim ();
			break;
		case MatchThreeGameState.ClearMatches:
			ClearMatches ();
			break;
		case MatchThreeGameState.FadeBlocks:
			FadeBlocks ();
			break;
		case MatchThreeGameState.Falling:
			FallingBlocks ();
			break;
		case MatchThreeGameState.Victory:
			break;
		case MatchThreeGameState.Fail:
			break;
		case MatchThreeGameState.WaitingForTutorial:
			if(tutorialDialog.isFinished())
			{
				moveState = MatchThreeGameState.Victory;
			}
			break;
		}

		// This runs only when a return is flagged, the stored ID is valid and no popup is open, so
		// the purchase window never stacks on another popup.
		if(sfUI.ShouldReturnToPurchaseWindow && GameData.Instance.ReturnToPurchaseID >= 0 && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
		{
			GameData.Instance.PendingPurchaseID = GameData.Instance.ReturnToPurchaseID;
			PurchaseInfo.Data purchaseInfo = PurchaseInfo.getData(GameData.Instance.ReturnToPurchaseID);
			
			// Most items offer a maximum of one. Extra lives offer the gap to the cap: with a
			// maximum of 5 and 2 lives, the gap is 3.
			int maxnum = 1;
			string type = string.Empty;
			switch (purchaseInfo.type)
			{
				case PurchaseInfo.BoosterType.Greedy: 
					type = "Greedy";
					break;
				case PurchaseInfo.BoosterType.UnlockBlocker: 
					type = "Hammer";
					break;
				case PurchaseInfo.BoosterType.ExtraLives: 
					maxnum = GameData.Instance.GetPlayerData().GetMaxNumLives() - GameData.Instance.GetPlayerData().Lives;
					type = purchaseInfo.type.ToString();
					break;
				default: 
					type = purchaseInfo.type.ToString();
					break;
			}
			// On levels that aren't move-limited, Greedy shows Strings.greedyTimeBody in place of
			// its usual description.
			if(purchaseInfo.type == PurchaseInfo.BoosterType.Greedy && activeLevel.setting.limitType != ELimitType.MoveLimit)
			{
				sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, type, purchaseInfo.boosterName, Strings.greedyTimeBody, purchaseInfo.cost.ToString(), maxnum, activeLevel.setting.limitType == ELimitType.MoveLimit);
			}
			else
			{
				sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, type, purchaseInfo.boosterName, purchaseInfo.description, purchaseInfo.cost.ToString(), maxnum, activeLevel.setting.limitType == ELimitType.MoveLimit);
			}
			sfUI.ShowPopup(PopUps.Popup.PurchaseWindow, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
			// Both flags are cleared so the window opens only once for each return.
			sfUI.ShouldReturnToPurchaseWindow = false;
			GameData.Instance.ReturnToPurchaseID = -1;
		}
		else if(sfUI != null && sfUI.ReturnToLevelSelectFromPurchase && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
		{
			sfUI.ReturnToLevelSelectFromPurchase = false;
			blockTimer = false;
			sfUI.DisplayLevelMenu (LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
		}
	}
}
