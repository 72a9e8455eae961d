/*
 * Drives the match-three level's reaction to its Scaleform UI and resets and scores the board.
 * HandleUI reads flags that the UI object raises (quit, continue, popup results, booster clicks,
 * purchase and social requests), acts on them, and clears each one so it is handled once. It moves
 * the shared moveState between Fail, None, Stalemate and the victory states. ResetLevel returns
 * the grid, counters and tutorial forced blocks to a fresh state and leaves the board in
 * ClearMatches for the match logic. The grid helpers sum per-cell score and coin grids into the
 * running totals and play a star sound when a threshold is crossed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchThreeGame : MonoBehaviour
{
	/// <summary>
	/// Polled repeatedly; its intro timer uses Time.deltaTime, so it expects one call per frame.
	/// Almost every branch resets the flag or PopupResult it reacted to, which keeps a single UI
	/// event from firing on later frames.
	/// </summary>
	private void HandleUI()
	{
		// Nothing in the method can run without the UI object, so the whole pass is skipped.
		if(sfUI == null)
		{
			return;
		}
		
		
		//make sure we can't interact with booster buttons
		if(!tutorialDialog.isFinished())
		{
			//make sure we can't interact with the booster buttons
			sfUI.EnableUIInput(false, ScaleformUI.UIScreen.GameQuickNav);
		}

		//see if hand is showing
		if( sfUI.IsQuickNavShowing() && (BoosterClickType == BoosterInfo.BoosterType.Handy  && moveState == MatchThreeGameState.SelectBlock))
		{
			// While the quick nav is open and the Handy is waiting for a block, the tip is hidden
			// and slot 1 is re-marked as clicked. If no earlier branch of the chain below fires,
			// the booster handling then treats it as a click on that slot this same frame.
			sfUI.HideGameTip(false);
			sfUI.BoosterIndexClicked = 1;	//this is the index for the Handy
		}
		
		//show victoryUI once particles are done playing
		if(partyTime && chainBanner.IsFinished() && moveState == MatchThreeGameState.PlayingWinAnimation)
		{
			// Runs every frame until the banner and particles finish and the state moves on from
			// PlayingWinAnimation.
			PostLevelCelebration();
		}
		else if(partyTime && chainBanner.IsFinished() && moveState == MatchThreeGameState.Victory && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
		{
			// partyTime is cleared right after, so the victory UI opens only once, and only after
			// any popup has closed.
			UnlockBoosters();
			
			partyTime = false;
			//show victory UI
			showVictoryUI();
		}
		
		//deal with initial level tips
		if(sfUI.IsPopupActive(PopUps.Popup.IntroMessage) && sfUI.PopupDisplayed == PopUps.Popup.IntroMessage)
		{
			// The intro message closes after just over 2 seconds. At 60 frames per second that is
			// about 121 calls, after which the timer is zeroed for the next message.
			elapsedTime += Time.deltaTime;
			if( elapsedTime > 2.0f )
			{
				elapsedTime = 0.0f;
				sfUI.HidePopup();
			}	
		}
		
		//deal with frames where pretty much any input will trigger gameendscreen
		if(sfUI.ShouldQuit)	//end game screen shown: time attack or out of moves
		{
			// Both quit flags are cleared before the fail screen is chosen, so the quit-menu block
			// further down cannot also fire this frame. The Fail state blocks further swaps.
			GameData.Instance.GetLevelInfo().MostRecentScore = pointsTotal;	//save off the point total
			moveState = MatchThreeGameState.Fail;	//mark level as failed so that you can't make any more swaps
			
			sfUI.HidePopup();
			sfUI.IsQuitRequested = false;	
			sfUI.ShouldQuit = false;	//consume this input

			
			// The outcome is recorded as Quit only if the player opened the quit screen. An
			// out-of-moves or out-of-time end counts as Lost. Either way one life is taken below.
			ShowReasonFailed();

			if(playerTriggeredQuitScreen)
			{
				UpdateLevelCompleted(LevelCompletedType.Quit);
			}
			else
			{
				UpdateLevelCompleted(LevelCompletedType.Lost);
			}

			GameData.Instance.GetPlayerData().LoseALife(false);
		}
		else if(sfUI.IsQuitRequested && sfUI.ShouldContinue && moveState != MatchThreeGameState.Fail)	//not showing endgamescreen && canceling end game screen with continue
		{
			// Continue pressed on a player-opened quit screen: the flag reset means a later
			// failure counts as Lost. Scene input, disabled when the quit screen opened, is
			// restored.
			sfUI.IsQuitRequested = false;
			sfUI.ShouldContinue = false;	//consume this input
			
			sfUI.HidePopup();	//get rid of popup
			
			playerTriggeredQuitScreen = false;
			
			disableSceneInteraction(false);	//make sure there's not player input blocked
		}
		else if(sfUI.ShouldContinue)	//primary reason for showing end game screen, continue key was pressed
		{
			//disallow more input, until decision has been made
			sfUI.IsQuitRequested = false;	
			// Continue without a quit request is the out-of-limit offer. Move limits ask to use
			// booster slot 7 if its count is above zero, or else offer to buy one. Time limits
			// always offer the purchase. For any other limit type the flags are consumed and
			// nothing is shown.
			sfUI.ShouldContinue = false;	//consume this input
			
			if(activeLevel.setting.limitType == ELimitType.MoveLimit)
			{
				//if greedy is available, show popup
				if(GameData.Instance.Boosters[7].boosterCount > 0 )
				{
					// The player's answer is read by the ConfirmationDialog block further down.
					// That block only acts while moveState is Fail.
					sfUI.SetPopupDetails(PopUps.Popup.ConfirmationDialog, string.Empty, string.Format(Strings.useExtraBoosterOnFail, GameData.Instance.Boosters[7].boosterCount.ToString() ) , false, 0); 
					sfUI.ShowPopup(PopUps.Popup.ConfirmationDialog, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);	//prompt the usage of the greedy bomb
				}
				else
				{
					//if not show iap popup for greedy bomb
					showPurchasePopup(PurchaseInfo.BoosterType.Greedy, PopUps.PurchaseType.Greedy, LastPurchaseUI.Nag, 1, true);
				}
				
			}
			
			else if(activeLevel.setting.limitType == ELimitType.TimeLimit)
			{
				//if not show iap popup for greedy bomb
				showPurchasePopup(PurchaseInfo.BoosterType.Greedy, PopUps.PurchaseType.Greedy, LastPurchaseUI.Nag, 1, false);
			}
		}
		else if(sfUI.IsPopupActive(PopUps.Popup.MessageWindow) && sfUI.PopupResult == PopUps.ResultType.Ok && (sfUI.PopupOwner==this))
		{
			
			// PopupResult is reset so the Ok is not read again. The Fail state then lets the
			// fail-screen block below open once no UI screen is active.
			sfUI.HidePopup();
			
			//do fail screen - will handle doing reason
			moveState = MatchThreeGameState.Fail; 
			
			sfUI.PopupResult = PopUps.ResultType.None;
		}
		else
		{
			//ignore the booster button input if the popup is loaded 
			if(sfUI.BoosterIndexClicked > -1 && sfUI.BoosterIndexClicked < boosts.Length)
			{
				//make sure the previously selected bosst button clicked is this one
				if(BoosterClickType == BoosterInfo.BoosterType._Count || BoosterClickType == boosts[sfUI.BoosterIndexClicked] )
				{
					// A click that arrives while a popup or level window is up, during win or
					// booster animations, or during the tutorial is thrown away rather than
					// queued.
					if(sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) || 
					   sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows) ||
					   moveState == MatchThreeGameState.PlayingWinAnimation||
					   moveState == MatchThreeGameState.Victory||
					   partyTime ||
					   moveState == MatchThreeGameState.BoosterAnim ||
					   !tutorialDialog.isFinished() )
					{
						sfUI.BoosterIndexClicked = -1;
					}
					else
					{	//check for booster lock
						// boosts maps a quick-nav slot to a booster type, and that type indexes
						// GameData.Boosters, so the lock is checked per type, not per slot.
						if(GameData.Instance.Boosters[(int)boosts[sfUI.BoosterIndexClicked]].isLocked)
						{
							GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Error);
							sfUI.SetPopupDetails(PopUps.Popup.UnlockBoosters, Strings.BoosterIsLockedTitle,
												 string.Format(Strings.BoosterIsLocked, BoosterInfo.GetDataForType(boosts[sfUI.BoosterIndexClicked]).boosterName),
												 boosts[sfUI.BoosterIndexClicked].ToString() );
							sfUI.ShowPopup(PopUps.Popup.UnlockBoosters, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
							sfUI.BoosterIndexClicked = -1;
						}
						else if(boosts[sfUI.BoosterIndexClicked] == BoosterInfo.BoosterType.Handy && moveState == MatchThreeGameState.SelectBlock)
						{
							// A second press on the Handy while it waits for a block moves the
							// state out of SelectBlock before HandleBoost is called with true.
							GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
							moveState = MatchThreeGameState.None;
							HandleBoost(boosts[sfUI.BoosterIndexClicked], true);
							sfUI.BoosterIndexClicked = -1;
						}
						else
						{
							// Every accepted click resets the index to -1, so a held button does
							// not repeat.
							GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
							HandleBoost(boosts[sfUI.BoosterIndexClicked]);
							sfUI.BoosterIndexClicked = -1;
						}
					}
				}
				else 
				{
					// The click is for a different slot than the booster already selected, so it
					// is dropped.
					sfUI.BoosterIndexClicked = -1;	//clear the hover if the current hover does not match the selection
				}
			}
			else if(BoosterClickType != BoosterInfo.BoosterType._Count)
			{
				// With a booster selected, an index outside the range 0 up to boosts.Length (for
				// example -1) is reset to -1.
				sfUI.BoosterIndexClicked = -1;	//clear the hover if the current hover does not match the selection
			}
		}
		
		//deal with quit menu input, if user was not in endgamescreen
		if(sfUI.IsQuitRequested && !sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows) && endGameState == EndGameState.None 
			&& moveState != MatchThreeGameState.PlayingWinAnimation && moveState != MatchThreeGameState.Victory)
		{
			// Opening the quit menu drops any pending booster selection and backs out of Handy
			// block selection, so the board is not left waiting for a target.
			BoosterClickType = BoosterInfo.BoosterType._Count;	//clear booster quicknav input 
			
			//cancel the handy if pressed esc
			if(moveState == MatchThreeGameState.SelectBlock)
			{
				moveState = MatchThreeGameState.None;
			}
			
			
			// During a tutorial the request is simply dropped (the final else below), unless the
			// tutorial is the one triggered at level complete.
			if(tutorialDialog.isFinished() || tutorialDialog.getTriggerType() == TutorialData.TriggerType.levelComplete)
			{
				// While a purchase flow is set to reopen, a quit request is cleared without
				// showing anything.
				if(sfUI && !sfUI.ShouldReturnToPurchaseWindow)
				{
					// Already failed: the out-of-moves summary is shown. hasMovesLeft is true only
					// for time-limited levels, where the title becomes the out-of-time text.
					if(moveState == MatchThreeGameState.Fail)
					{
						sfUI.IsQuitRequested = false; 
						string timerMessage = Strings.outOfMovesTitle;
						bool hasMovesLeft = false;
						
						if(activeLevel.setting.limitType == ELimitType.TimeLimit)
						{
							timerMessage = Strings.outOfTimeTitle;
							hasMovesLeft = true;
						}
						
						// Objectives and victoryConditions are read in the same index order, and
						// unused rows are padded with None, empty text and false. With four or
						// more objectives only the first four are shown. Each index used must
						// exist in victoryConditions as well.
						if(ActiveObjectives.Count == 0)
						{
							sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, hasMovesLeft, timerMessage, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
												EUIObjectiveTypes.None, string.Empty, false,
												EUIObjectiveTypes.None, string.Empty, false,
									             EUIObjectiveTypes.None, string.Empty, false,
									             EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 1)
						{
							sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, hasMovesLeft, timerMessage, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false,
								                 EUIObjectiveTypes.None, string.Empty, false,
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 2)
						{
							sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, hasMovesLeft, timerMessage, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false,
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 3)
						{
							sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, hasMovesLeft, timerMessage, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else
						{
							sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, hasMovesLeft, timerMessage, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
								                 ActiveObjectives[3], GetObjectiveString(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue));
						}
						
						// IsQuitRequested was cleared above, so this summary is shown once.
						sfUI.ShowLoseProgressText(false);
						sfUI.ShowEndGameUI();	
					}
					else
					{
						//change flag so lives will be adjusted correct, when user clicks back for botton in end game screen
						playerTriggeredQuitScreen = true;

						// The flag set just above makes the ShouldQuit branch record Quit if this
						// screen ends the level. The rows are built the same way as the
						// out-of-moves summary, but with the end-game title.
						if(ActiveObjectives.Count == 0)
						{
							sfUI.SetPopupDetails(PopUps.Popup.EndGame, false,  Strings.endGameTitle, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
												EUIObjectiveTypes.None, string.Empty, false, 
									             EUIObjectiveTypes.None, string.Empty, false,
									             EUIObjectiveTypes.None, string.Empty, false,
									             EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 1)
						{
							sfUI.SetPopupDetails(PopUps.Popup.EndGame, false,  Strings.endGameTitle, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false, 
								                 EUIObjectiveTypes.None, string.Empty, false,
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 2)
						{
							sfUI.SetPopupDetails(PopUps.Popup.EndGame, false,  Strings.endGameTitle, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false, 
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else if(ActiveObjectives.Count == 3)
						{
							sfUI.SetPopupDetails(PopUps.Popup.EndGame, false,  Strings.endGameTitle, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
								                 EUIObjectiveTypes.None, string.Empty, false);
						}
						else
						{
							sfUI.SetPopupDetails(PopUps.Popup.EndGame, false,  Strings.endGameTitle, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
								                 ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
								                 ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
								                 ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
								                 ActiveObjectives[3], GetObjectiveString(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue, true),
								                 GetObjectiveSuccess(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue));
						}
						
						// IsQuitRequested is left true here. That lets the continue branch near
						// the top recognise a cancel, and keeps the blocks disabled until then.
						sfUI.ShowLoseProgressText(true);
						sfUI.ShowEndGameUI();
						
						disableSceneInteraction(true);	//disable all the blocks
					}
					
				}
				else	//deal with pause quit issue
				{
					// Only the request is cleared; the purchase window that is due to reopen stays
					// pending.
					sfUI.IsQuitRequested = false; 
				}
				
			}
			else
			{
				sfUI.IsQuitRequested = false;
			}

		}
		
		//handle result for purchase window
		if(sfUI.IsPopupActive(PopUps.Popup.PurchaseWindow) && sfUI.PopupResult== PopUps.ResultType.Ok)
		{
			// The result is reset first so the Ok is handled once, and the timer is allowed to run
			// again.
			sfUI.PopupResult = PopUps.ResultType.None;
			blockTimer = false;
			
			// If no data exists for the pending ID, nothing is bought, but the ID is still reset
			// at the end of this block.
			PurchaseInfo.Data purchaseInfo = PurchaseInfo.getData(GameData.Instance.PendingPurchaseID);	//retreieve typical purchase info
			
			if(purchaseInfo != null)
			{
				// Only premium-priced items are bought here, and an exact balance is enough. For
				// example, a cost of 10 with 10 in the balance succeeds.
				if( purchaseInfo.currencyType == PurchaseInfo.CurrencyType.Premium &&
				    purchaseInfo.cost <= (GameData.Instance.GetPlayerData().TotalPremiumCurrency) )
				{
					//move money
					GameData.Instance.GetPlayerData().SpendPremiumCurrency(purchaseInfo.cost , GameData.Instance.PendingPurchaseID, Enum.GetName(typeof(PurchaseInfo.BoosterType), GameData.Instance.PendingPurchaseID), (AnalyticsItemTypeData.Type)purchaseInfo.analyticsType, purchaseInfo.quantity, GameAnalytics.PurchaseLocation.InGame);
					
					// Buying this type while failed revives the level. The state returns to None
					// and boosters are re-enabled. If FindHint finds no move, a reshuffle starts a
					// stalemate, or else the level stays failed.
					if(GameData.Instance.PendingPurchaseID == (int) PurchaseInfo.BoosterType.Greedy)
					{
						if(moveState == MatchThreeGameState.Fail)
						{
							moveState = MatchThreeGameState.None;
							EnableBoosters(true);	//unlock the boosters
							
							//make sure there is at least one move
							if(!FindHint())
							{
								//if no hint is found try a reshuffle
								if(ReshufflePossible())
								{
									if(!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
									{
										sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.Stalemate);
										sfUI.ShowPopup(PopUps.Popup.IntroMessage, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
									}
									stalemateStage = 0;
									moveState = MatchThreeGameState.Stalemate;
								}
								else
								{
									moveState = MatchThreeGameState.Fail;
								}
							}
						}
						
						//game analytics stuff
						if( activeLevel.setting.levelType == ELevelType.TimeAttack )
						{
							// TimeAttack levels log a time purchase and all other level types log
							// a moves purchase, with a 1-based level number.
							GameAnalytics.GetInstance().RecordInGameBuyTime(GameData.Instance.GetLevelInfo().SelectedIndex + 1);
						}
						else
						{
							GameAnalytics.GetInstance().RecordInGameBuyMoves(GameData.Instance.GetLevelInfo().SelectedIndex + 1);
						}
						
						// The bought quantity is added before HandleBoost applies the booster, so
						// the count is in place when the booster is applied.
						GameData.Instance.ChangeBoosterAmount(GameData.Instance.PendingPurchaseID, purchaseInfo.quantity);	//add currency to this player
						HandleBoost(BoosterInfo.BoosterType.Greedy, true);	//auto add greedy
					}
					else if(GameData.Instance.PendingPurchaseID != (int) PurchaseInfo.BoosterType.ExtraLives)
					{
						// Other boosters are added to the stock and the HUD count is refreshed. No
						// booster is applied.
						GameData.Instance.ChangeBoosterAmount(GameData.Instance.PendingPurchaseID, purchaseInfo.quantity);	//add currency to this player
						UpdateBoosterUI((BoosterInfo.BoosterType)GameData.Instance.PendingPurchaseID, purchaseInfo.quantity);
					}
					else
					{
						// Lives are refilled to the maximum rather than raised by the bought
						// quantity, and the UI is told to return to level select.
						GameData.Instance.GetPlayerData().Lives = GameData.Instance.GetPlayerData().GetMaxNumLives();
						sfUI.ReturnToLevelSelectFromPurchase = true;
						GameAnalytics.GetInstance().RecordInGameBuyLives(GameData.Instance.GetLevelInfo().SelectedIndex + 1);
					}
					
					//game analytics stuff
					int appAnalyticsCurrentLevelNum = GameData.Instance.GetLevelInfo().GetSelectedLevelIndex();			
					// If no level list entry exists for the index, the analytics level type falls
					// back to "Map".
					LevelList.Data appAnalyticsLevel = LevelList.getData(appAnalyticsCurrentLevelNum);
					string levelType = "Map";
					if(appAnalyticsLevel != null)
					{
						levelType = appAnalyticsLevel.levelType;
					}
					
					GameAnalytics.GetInstance().BoosterPurchases(GameData.Instance.PendingPurchaseID, purchaseInfo.boosterName, "InGame", purchaseInfo.cost, purchaseInfo.quantity, appAnalyticsCurrentLevelNum + 1, levelType);
					
					sfUI.HidePopup();
				}
				else	//no money :\
				{
					// Reached when the item costs more than the premium balance or is not
					// premium-priced. The currency shop opens, and the pending ID is kept so the
					// purchase window can reopen afterwards.
					sfUI.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Premium);

					sfUI.ShowPopup(PopUps.Popup.CurrencyShop, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);				
					sfUI.ShouldReturnToPurchaseWindow = true;
					GameData.Instance.ReturnToPurchaseID = GameData.Instance.PendingPurchaseID;
					
					if(GameData.Instance.PendingPurchaseID == (int) PurchaseInfo.BoosterType.ExtraLives)
					{
						sfUI.ReturnToLevelSelectFromPurchase = true;
					}	
				}
			}
			// Reset on every path so the same purchase cannot be handled twice.
			GameData.Instance.PendingPurchaseID = -1;
		}
		
		//if the last purchase was the nag window, and it was ok'ed, show the fail screen that under lies it;
		if(!sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows) && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && 
			moveState == MatchThreeGameState.Fail && !sfUI.ShouldReturnToPurchaseWindow && !sfUI.IsUIActive(ScaleformUI.UIScreen.Loading))
		{
			// Checked every frame. Once the level is failed and no window, popup or loading screen
			// is up, the screen that follows depends on the last purchase UI: PreGame goes to
			// level select and anything else to the fail UI.
			if(GameData.Instance.lastPurchaseUI == LastPurchaseUI.PreGame)
			{
				sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
			}
			else
			{
				showFailUI();
			}
		}
		
		//if the last purchase was the nag window, and the no was responded, show the fail screen
		if(sfUI.PopupResult == PopUps.ResultType.Ok && sfUI.IsPopupActive(PopUps.Popup.None) && moveState == MatchThreeGameState.Fail 
			&& GameData.Instance.lastPurchaseUI == LastPurchaseUI.Nag && !sfUI.ShouldReturnToPurchaseWindow)
		{
			// Resetting PopupResult keeps this path from repeating on the next frame.
			sfUI.PopupResult = PopUps.ResultType.None;
			showFailUI();		
		}
		
		//handle result for confirmation dialog window
		if(sfUI.IsPopupActive(PopUps.Popup.ConfirmationDialog))
		{
			// The same confirmation dialog serves the friend-invite prompt and the continue offer.
			// The invite prompt is checked first, so it wins when both could apply.
			if(GameData.Instance.GetSocialManager().isShowingFriendInvitePrompt())
			{
				//if yes was selected open the friend invite dialog
				if(sfUI.PopupResult == PopUps.ResultType.Ok)
				{
					// The result is reset after hiding so the Ok is not read again on the next
					// frame.
					GameData.Instance.GetSocialManager().triggerInviteFriendDialog();
					
					sfUI.HidePopup();
					sfUI.PopupResult = PopUps.ResultType.None;
				}
				//if no was selected close the prompt
				else if(sfUI.PopupResult == PopUps.ResultType.No)
				{
					sfUI.HidePopup();
					
					// The social manager is told the prompt has closed, so later dialog results
					// are not treated as invite answers.
					GameData.Instance.GetSocialManager().setShowingFriendInvitePrompt(false);
					
					sfUI.PopupResult = PopUps.ResultType.None;
				}
			}
			else if(moveState == MatchThreeGameState.Fail)
			{
				//if yes was selected continue with usaging the greedy bomb
				if(sfUI.PopupResult == PopUps.ResultType.Ok)
				{
					// Accepting revives the level in the same way as a purchase, by re-enabling
					// boosters, checking for a move and falling back to a stalemate or Fail. It
					// differs in that no currency is spent and no stock is added here.
					sfUI.HidePopup();
					moveState = MatchThreeGameState.None;
					EnableBoosters(true);	//unlock the boosters
					
					//make sure there is at least one move
					if(!FindHint())
					{
						//if no hint is found try a reshuffle
						if(ReshufflePossible())
						{
							if(!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
							{
								sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.Stalemate);
								sfUI.ShowPopup(PopUps.Popup.IntroMessage, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
							}
							stalemateStage = 0;
							moveState = MatchThreeGameState.Stalemate;
						}
						else
						{
							moveState = MatchThreeGameState.Fail;
						}
					}
					
					HandleBoost(BoosterInfo.BoosterType.Greedy, true);	//auto add greedy
					
					sfUI.PopupResult = PopUps.ResultType.None;
				}
				//if no was selected then show the fail screen
				else if(sfUI.PopupResult == PopUps.ResultType.No && !sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows))
				{
					// A No is ignored while a level window is open. The result then stays set
					// until that window closes.
					sfUI.HidePopup();
					showFailUI();
					
					sfUI.PopupResult = PopUps.ResultType.None;
				}
			}
		}
		
		//handle result for out of lives
		if(sfUI.PopupResult == PopUps.ResultType.Cancel && sfUI.IsPopupActive(PopUps.Popup.OutOfLivesTimer))
		{
			// Cancel on the out-of-lives timer leaves the level for level select, showing the
			// stars already earned.
			sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
							
			sfUI.PopupResult = PopUps.ResultType.None;
		}
		
		//buy lives from the out of lives screen
		if( sfUI.IsPopupActive(PopUps.Popup.OutOfLivesTimer) && sfUI.ShouldBuyIAP )
		{
			// The ShouldBuyIAP flag is consumed first, and the return flag makes the purchase flow
			// go back to level select. The purchase popup is opened with 5 and marked PreGame.
			sfUI.ShouldBuyIAP = false;
			sfUI.ReturnToLevelSelect = true;	//this will be consumed in final purchase attempt
			showPurchasePopup(PurchaseInfo.BoosterType.ExtraLives, PopUps.PurchaseType.ExtraLives, LastPurchaseUI.PreGame, 5, false);
		}
		
		//ask friends for lives
		if(  ( sfUI.IsPopupActive(PopUps.Popup.GetMoreLives) || sfUI.IsPopupActive(PopUps.Popup.OutOfLivesTimer) ) && sfUI.ShouldAskFriends )
		{
			// The flag is cleared before the login check, so an unfinished login is not retried on
			// every frame.
			sfUI.ShouldAskFriends = false;
			
				if( GameData.Instance.GetSocialManager().isLoggedIn() )
				{
					GameData.Instance.GetSocialManager().requestLives(SendFriendRequestLivesCallback, this);
					
					//App Analytics
					GameAnalytics.GetInstance().RecordInGameAskFriend(GameData.Instance.GetLevelInfo().SelectedIndex + 1);		
				}
				else
				{
					GameData.Instance.GetSocialManager().login(SocialServiceType.SocialServiceType_Facebook);
				}
		}
		
		// The timer is only released while a popup screen is active and the UI has asked to
		// resume.
		if( sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && sfUI.ResumeTimer )
		{
			blockTimer = false;	
			sfUI.ResumeTimer = false;
		}

	}
	
	/// <summary>
	/// Brings the level back to a fresh start: the lists and counters are cleared and every block
	/// is moved back into place. Tutorial forced blocks are rebuilt, and the board is left in
	/// ClearMatches for the match logic.
	/// </summary>
	public void ResetLevel()
	{
		newBlocks.Clear();
		fallingBlocks.Clear();
		partyTime = false;	//this is used to deactivate the winner spawner object
		
		numBoostersUsed = 0;
		numLimitsUsed = 0;
		numMovesPurchased = 0;
		
		coinsTotal = 0;
		
		chainNumber = 0; 
		
		// Each block goes back to its grid cell offset by gridStartPoint. For example, cell (2,3)
		// with a start point of (-4,-4,0) is placed at (-2,-1,0), and its logical position becomes
		// (2,3).
		for(int i = 0; i < BlockGrid.GetLength(0); i++)
		{
			for(int j = 0; j < BlockGrid.GetLength(1); j++)
			{
				Vector3 newPos = new Vector3(i+gridStartPoint.x, j+gridStartPoint.y, gridStartPoint.z);
				
				
				Quaternion newRot = new Quaternion(0, 0, 0, 0);
				
				BlockGrid[i,j].transform.position = newPos;
				BlockGrid[i,j].transform.rotation = newRot;
				
				//force reactivation
				BlockGrid[i,j].ClearBlockType();
				
				BlockGrid[i,j].ResetScale();
				BlockGrid[i,j].position = new Vector2(i, j);
			}
		}	 
		
		//do tutorial stuff
		if(!disableTutorial)
		{
			// Tutorial data is loaded only for the Inactive, NotAttempted and Attempted states,
			// which are all marked Attempted. In any other state the existing forcedBlocks list is
			// kept.
			LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
			print(levelInfo.GetLevelState().ToString());
			
			switch(levelInfo.GetLevelState())
			{
			   case LevelInfo.LevelState.Inactive:
				case LevelInfo.LevelState.NotAttempted:
				case LevelInfo.LevelState.Attempted:
					levelInfo.SetLevelState(LevelInfo.LevelState.Attempted);
					int currentLevel = levelInfo.GetSelectedLevelIndex() + 1;
					// Tutorial keys are 1-based. A selected index of 4 loads "Level5".
					tutorialDialog.LoadTutorial("Level" + currentLevel);
					
					//If we need/have tutorial block spawning this'll come in handy
					try
					{
						// If the load throws, forcedBlocks keeps whatever it held before. If an
						// entry fails to parse, the list keeps the entries added so far. Either
						// way a warning is logged.
						TutorialBlocks.load("Level" + currentLevel);
					
						forcedBlocks = new List<PuzzlePiece>();
					
						int blockNumber = 0;
						// Entries are read from 0 upward until the first missing index, so
						// numbering must have no gaps.
						while(TutorialBlocks.getData(blockNumber) != null)
						{
							TutorialBlocks.Data blockData = TutorialBlocks.getData(blockNumber);
							blockNumber++;
						
							//gross enum conversions
							EBlockType localBlockType = (EBlockType) (int) Enum.Parse(typeof(EBlockType), Enum.GetName(typeof(TutorialBlocks.EBlockType), blockData.blockType));
							EColorType localColorType = (EColorType) (int) Enum.Parse(typeof(EColorType), Enum.GetName(typeof(TutorialBlocks.EColorType), blockData.colorType));
							
							forcedBlocks.Add(new PuzzlePiece(localBlockType, blockData.number, localColorType));
						}
					}
					catch(Exception)
					{
						Debug.LogWarning("No tutorial block data for " + this.name);
					}
						
					break;	
			}

			// This runs only when tutorials are enabled. It then empties forcedBlocks for every
			// TimeAttack level, whatever the level state.
			if(activeLevel.setting.levelType == ELevelType.TimeAttack)
			{
				forcedBlocks = new List<PuzzlePiece>();	//don't force blocks in a timeattack level
			}
		}	
		
		// ApplyLoadedLevel runs after forcedBlocks is built. The ClearMatches state then lets the
		// match logic settle the new board.
		ApplyLoadedLevel();	//insert properties into blocks
		ClearHint();	
		
		moveState = MatchThreeGameState.ClearMatches;
		
		disableSceneInteraction(false);	//re-enable scene input for specific blocks, in case they were made unpowered at level end
		
		reshuffledBoard = true;	//this will catch the undesirable initial board
	}

	//recursively updates the render queue for a game object and possibly all its children
	void UpdateRenderQueueReverseZ(GameObject gameObj, bool updateChildren = false)
	{
		//update the current object;
		if(gameObj.renderer != null && gameObj.renderer.materials.Length > 0)
		{
			//update base on a base value plus its z value
			int newQueue = 2900 + (int)gameObj.transform.position.z;
	
			// Every material gets the same queue of 2900 plus the object's z, truncated toward
			// zero. A z of 5 gives 2905, a z of -3 gives 2897, and a z of 2.7 gives 2902.
			for(int j=0; j<gameObj.renderer.materials.Length; j++)
			{
				gameObj.renderer.materials[j].renderQueue = newQueue;
			}
		}
		
		//if we recursively update the children.
		if(updateChildren)
		{
			//then  update the renderQueues of all the children objects
			for(int i=0; i<gameObj.transform.childCount; i++)
			{
				// The flag is passed down, so one call with true updates the whole subtree.
				UpdateRenderQueueReverseZ(gameObj.transform.GetChild(i).gameObject, updateChildren);
			}
		}
	}

	/// <summary>
	/// Zeros every cell of scoreGrid in the range gridX by gridY.
	/// </summary>
	private void ClearScoreGrid()
	{
		for(int x = 0; x < gridX; x++)
		{
			for(int y = 0; y < gridY; y++)
			{
				scoreGrid[x,y] = 0;
			}
		}
	}
	
	/// <summary>
	/// Zeros every cell of coinGrid in the range gridX by gridY.
	/// </summary>
	private void ClearCoinGrid()
	{
		for(int x = 0; x < gridX; x++)
		{
			for(int y = 0; y < gridY; y++)
			{
				coinGrid[x,y] = 0;
			}
		}
	}
	
	/// <summary>
	/// Sums the per-cell scores from this pass. When one pass crosses several thresholds, only the
	/// highest star's sound plays.
	/// </summary>
	private void AddScoreGridToTotalScore()
	{
		int tempTotal = 0;
		for(int x = 0; x < gridX; x++)
		{
			for(int y = 0; y < gridY; y++)
			{
				tempTotal += scoreGrid[x,y];
			}
		}
		
		// Example with thresholds of 1000, 2000 and 3000: a total of 900 plus 1200 reaches 2100.
		// The 3-star check fails and the 2-star check passes, so only the second star's sound
		// plays.
		if(pointsTotal < activeLevel.setting.score3Star && pointsTotal + tempTotal >= activeLevel.setting.score3Star)
		{
			CreateTimedAudioClip(earnedStar3Snd, 0);
		}
		else if(pointsTotal < activeLevel.setting.score2Star && pointsTotal + tempTotal >= activeLevel.setting.score2Star)
		{
			CreateTimedAudioClip(earnedStar2Snd, 0);
		}
		else if(pointsTotal < activeLevel.setting.score1Star && pointsTotal + tempTotal >= activeLevel.setting.score1Star)
		{
			CreateTimedAudioClip(earnedStar1Snd, 0);	
		}

		// The total is always added, and the HUD is updated only when the UI object exists.
		pointsTotal += tempTotal;
		if(sfUI)
		{
			sfUI.UpdateHUDScore(pointsTotal);
		}
	}
	
	/// <summary>
	/// Sums the per-cell coins from this pass in the same way as the score grid.
	/// </summary>
	private void AddCoinGridToTotalCoins()
	{
		int localTotal = 0;
		for(int x = 0; x < gridX; x++)
		{
			for(int y = 0; y < gridY; y++)
			{
				localTotal += coinGrid[x,y];
			}
		}
		
		// The HUD is told about coins only when the sum is positive, and the total is added
		// whether or not the UI exists.
		if(localTotal > 0 && sfUI)
		{
			sfUI.AddCoinsGameHUD(localTotal);
		}

		coinsTotal += localTotal;
	}
}
