/*
 * Handles the in-level side of purchases and the screens shown when a level ends.
 * showPurchasePopup stores the pending purchase ID in GameData and pauses the timer.
 * OnDLCPurchaseComplete later reads that ID, applies the reward, resumes a failed level when moves
 * or time were bought, and then clears the ID. showVictoryUI and showFailUI fill the Scaleform
 * level windows from the score, the star thresholds and the active objectives, and
 * ShowReasonFailed picks the fail text. FitBoardToScreen sizes and places the three cameras around
 * the board and the HUD, and HandleTouch turns the first touch into per-cell touch events on
 * BlockGrid.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class MatchThreeGame : MonoBehaviour {

  private void OnDLCPurchaseComplete(bool successful) {
    Handheld.StopActivityIndicator();
    // showPurchasePopup set blockTimer to true; it is cleared here for success and failure alike,
    // so a failed purchase still unpauses the level.
    blockTimer = false;
    Debug.Log("OnDLCPurchasecomplete=" + GameData.Instance.PendingPurchaseID);

    // The ID tested here is the one stored by showPurchasePopup, so it must be set before this
    // callback runs. The four booster cases and ExtraLives only redraw the level select window
    // with the stars already earned on the selected level; a failed purchase changes nothing.
    switch(GameData.Instance.PendingPurchaseID) {
    case (int)PurchaseInfo.BoosterType.Papa:
      Debug.Log("Rainbow");
      if(successful) {
        sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
      } else { //failed
      }
      break;

    case (int)PurchaseInfo.BoosterType.Miner:
      Debug.Log("Power");
      if(successful) {
        sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
      } else { //failed
      }
      break;

    case (int)PurchaseInfo.BoosterType.Jokey:
      Debug.Log("Morning Sun");
      if(successful) {
        sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
      } else { //failed
      }
      break;

    case (int)PurchaseInfo.BoosterType.Farmer:
      Debug.Log("Dandelion");
      if(successful) {
        sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
      } else { //failed
      }
      break;

        case (int)PurchaseInfo.BoosterType.ExtraLives:
            Debug.Log("Lives");
            if (successful)
            {
                sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, GameData.Instance.GetLevelInfo().GetLevelNumOfStarsEarned(GameData.Instance.GetLevelInfo().SelectedIndex));
                // Analytics level numbers are 1-based: SelectedIndex 0 is reported as level 1.
                GameAnalytics.GetInstance().RecordInGameBuyLives(GameData.Instance.GetLevelInfo().SelectedIndex + 1);

            }
            else
            { //failed
            }
            break;

        case (int)PurchaseInfo.BoosterType.Greedy:
            if (successful) {
      // Bought moves resume play only if the level was in the Fail state. The state is set to None
      // before the board is checked, so the level can carry on.
      if(moveState == MatchThreeGameState.Fail){
        moveState = MatchThreeGameState.None;
        EnableBoosters( true );
                // No hint means the board has no move. If a reshuffle can help, the stalemate
                // message is shown (unless a popup is already up) and the Stalemate state starts
                // at stage 0; otherwise the level goes straight back to Fail.
                if (!FindHint()) {
                    if (ReshufflePossible()) {
                        if (!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
                            sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.Stalemate);
                            sfUI.ShowPopup(PopUps.Popup.IntroMessage, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);
                        }
                        stalemateStage = 0;
                        moveState = MatchThreeGameState.Stalemate;
                    } else {
                        moveState = MatchThreeGameState.Fail;
                    }
                }
      }

        // handlePurchase gets the Greedy booster type whether or not the level was in Fail.
        handlePurchase ( BoosterInfo.BoosterType.Greedy );

        // A moves purchase on a TimeAttack level is recorded as a time purchase.
        if (activeLevel.setting.levelType == ELevelType.TimeAttack){
          GameAnalytics.GetInstance().RecordInGameBuyTime(GameData.Instance.GetLevelInfo().SelectedIndex+1);
        }else{
          GameAnalytics.GetInstance().RecordInGameBuyMoves(GameData.Instance.GetLevelInfo().SelectedIndex+1);
        }

                
      }
      break;

    case (int)PurchaseInfo.BoosterType.Timber:
      if(successful) {
        // This is the same resume path as the Greedy (moves) case, but a time purchase is always
        // recorded as time.
        if(moveState == MatchThreeGameState.Fail){
          moveState = MatchThreeGameState.None;
          EnableBoosters( true );
                    if (!FindHint()) {
                        if (ReshufflePossible()) {
                            if (!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
                                sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.Stalemate);
                                sfUI.ShowPopup(PopUps.Popup.IntroMessage, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);
                            }
                            stalemateStage = 0;
                            moveState = MatchThreeGameState.Stalemate;
                        } else {
                            moveState = MatchThreeGameState.Fail;
                        }
                    }
        }

        handlePurchase ( BoosterInfo.BoosterType.Greedy );
        GameAnalytics.GetInstance().RecordInGameBuyTime(GameData.Instance.GetLevelInfo().SelectedIndex+1);
      }
      break;

    case (int)PurchaseInfo.BoosterType.Handy:
      if(successful) {
        handlePurchase ( BoosterInfo.BoosterType.Handy );
      }
      break;

    case (int)PurchaseInfo.BoosterType.Hefty:
      if(successful) {
        handlePurchase ( BoosterInfo.BoosterType.Hefty );
      }
      break;

    default:
      // Any other ID, including the -1 left by an earlier callback, moves the board to
      // ClearMatches on success.
      if(successful) {
        moveState = MatchThreeGameState.ClearMatches;
      }
      break;
    } //switch

    // The ID is reset whether or not the purchase succeeded, so the next callback does not see
    // this ID again.
    GameData.Instance.PendingPurchaseID = -1;
  }

  private void EnableBoosters(bool setting){
    // A count of -1 is passed for locked boosters, and for every booster when disabling; otherwise
    // the owned count from GameData is shown.
    if(setting){
      for(int i = 0; i < boosts.Length; ++i){
        UpdateBoosterUI( boosts[i], GameData.Instance.Boosters[(int)boosts[i]].isLocked ? -1 : GameData.Instance.Boosters[(int)boosts[i]].boosterCount );
      }
    }else{ //disable
      for(int i = 0; i < boosts.Length; ++i){
        UpdateBoosterUI( boosts[i], -1 );
      }
    }
  }

  //when no moves left
  private void showPurchasePopup(PurchaseInfo.BoosterType purchaseID, PopUps.PurchaseType pType, LastPurchaseUI lastUI, int quantity = 1, bool isMoves = false /*if not moves then it is time*/) {

        // Records which screen opened the purchase and the booster ID for OnDLCPurchaseComplete,
        // and pauses the timer until that callback clears blockTimer.
        GameData.Instance.lastPurchaseUI = lastUI;
        blockTimer = true;
    GameData.Instance.PendingPurchaseID = (int)purchaseID;

    PurchaseInfo.Data data = PurchaseInfo.getData( (int)purchaseID );

    // ExtraLives uses the caller's quantity. A Greedy offer for time swaps in the time body text.
    // All others take quantity and text from PurchaseInfo. The level number shown is the selected
    // index + 1.
    if(purchaseID == PurchaseInfo.BoosterType.ExtraLives) {
      sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, pType.ToString(), data.boosterName, data.description, data.cost.ToString(), quantity, isMoves);

    }else if(purchaseID == PurchaseInfo.BoosterType.Greedy && !isMoves) {
      sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, pType.ToString(), data.boosterName, Strings.greedyTimeBody, data.cost.ToString(), data.quantity, isMoves);
    } else {
      sfUI.SetPopupDetails(PopUps.Popup.PurchaseWindow, pType.ToString(), data.boosterName, data.description, data.cost.ToString(), data.quantity, isMoves);
    }

    sfUI.ShowPopup(PopUps.Popup.PurchaseWindow, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
  }

  //when you win a level
  private void showVictoryUI() {
        // The win stinger plays at once; the fly-star sound is queued at the end, after the window
        // is shown.
        CreateStinger(gameWinSound);

        //now display it
    LevelInfo levelInfo = GameData.Instance.GetLevelInfo();

    int stars = 0;
    // Thresholds are checked from the highest down, so the first one met wins. With
    // 1000/2000/3000, a score of 2500 gives 2 stars, and anything under score1Star gives 0.
    if(levelInfo.MostRecentScore >= activeLevel.setting.score3Star) {
      stars = 3;
    } else if(levelInfo.MostRecentScore >= activeLevel.setting.score2Star) {
      stars = 2;
    } else if(levelInfo.MostRecentScore >= activeLevel.setting.score1Star) {
      stars = 1;
    }
        // The star count is kept in GameData as well as being passed to the level-complete window.
        GameData.Instance.MostRecentStarsEarned = stars;
    if(sfUI) {


      // Any open popup is hidden before the level-complete window opens.
      if(sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
        sfUI.HideUI(ScaleformUI.UIScreen.PopUps);
      }
      sfUI.SetNumMostRecentCoinsEarned(coinsTotal);

      sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelComplete, stars);

    }

        CreateTimedAudioClip( uiFlyStarSnd, 0.0f );
    GameData.Instance.canTriggerCinematics = true;
    GameData.Instance.JustCompletedLevel = true;
  } //

  private void showFailUI() {
        // Nothing is shown while a new scene loads. PopupResult is reset so an earlier answer is
        // not read as a reply to this screen.
        if (sfUI && !sfUI.LoadingNewScene) {
            sfUI.PopupResult = PopUps.ResultType.None;
      if(sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
        sfUI.HideUI(ScaleformUI.UIScreen.PopUps);
      }

      string title = Strings.outOfMovesTitle;
      bool isTime = false;
      if(activeLevel.setting.limitType == ELimitType.TimeLimit) {
        title = Strings.outOfTimeTitle;
        isTime = true;
      }

      // The popup has four objective slots. Unused slots get None, an empty string and false, and
      // with more than four objectives only the first four appear. Each ActiveObjectives entry is
      // paired with the victoryConditions entry at the same index, so that list must be at least
      // as long.
      if(ActiveObjectives.Count == 0) {
        sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, isTime, title, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false );
      } else if(ActiveObjectives.Count == 1) {
        sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, isTime, title, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
          ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true), GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false );
      } else if(ActiveObjectives.Count == 2) {
        sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, isTime, title, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
          ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true), GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
          ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true), GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
          EUIObjectiveTypes.None, string.Empty, false,
          EUIObjectiveTypes.None, string.Empty, false );
      } else if(ActiveObjectives.Count == 3) {
        sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, isTime, title, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
          ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true), GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
          ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true), GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
          ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true), GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
          EUIObjectiveTypes.None, string.Empty, false );
      } else {
        sfUI.SetPopupDetails(PopUps.Popup.OutOfMoves, isTime, title, pointsTotal, activeLevel.setting.score1Star, 0, coinsTotal,
          ActiveObjectives[0], GetObjectiveString(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue, true), GetObjectiveSuccess(ActiveObjectives[0], activeLevel.victoryConditions[0].numValue),
          ActiveObjectives[1], GetObjectiveString(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue, true), GetObjectiveSuccess(ActiveObjectives[1], activeLevel.victoryConditions[1].numValue),
          ActiveObjectives[2], GetObjectiveString(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue, true), GetObjectiveSuccess(ActiveObjectives[2], activeLevel.victoryConditions[2].numValue),
          ActiveObjectives[3], GetObjectiveString(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue, true), GetObjectiveSuccess(ActiveObjectives[3], activeLevel.victoryConditions[3].numValue) );
      }

      // No valid moves, or targets cleared without enough score, ends the level at once: the score
      // is saved, the reason is shown and a loss is recorded. Otherwise the end-game screen is
      // shown with the lose-progress text hidden.
      if(noValidMoves || eliminatedTargetsButNotEnoughScore) {
        GameData.Instance.GetLevelInfo().MostRecentScore = pointsTotal;
        ShowReasonFailed();
        UpdateLevelCompleted(LevelCompletedType.Lost);
      } else {
        sfUI.ShowLoseProgressText(false);
        sfUI.ShowEndGameUI();
      }
    }
  }

  public bool CanUseTile(int x, int y) {
    // During a tutorial the dialog decides which cells can be used; otherwise cells are blocked
    // while the PopUps screen is active.
    if(tutorialDialog != null && GameData.Instance.IsTutorialShowing) {
      return tutorialDialog.CanUseTile(x, y);
    }
    return !(sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps));
  }

  public void ShowReasonFailed() {
    // Reasons in order of priority: no valid moves; unmet victory conditions, worded by level
    // type, unless the player quit; a quit message; and then the generic fail text.
    if (noValidMoves) {
      sfUI.SetLevelWindowFailDetails(Strings.noValidMoves, "Score" );
    }
    else{
      if (!checkVictoryConditions() && !playerTriggeredQuitScreen) {
        switch (activeLevel.setting.levelType) {
          case ELevelType.ScoreAttack:
          case ELevelType.TimeAttack:
            sfUI.SetLevelWindowFailDetails(Strings.failMessage, "Score");
            break;
          case ELevelType.Mud:
            sfUI.SetLevelWindowFailDetails(Strings.mudFailMessage,activeLevel.setting.levelType.ToString());
            break;
          case ELevelType.GrowCrops:
            sfUI.SetLevelWindowFailDetails(Strings.flowerFailMessage,activeLevel.setting.levelType.ToString());
            break;
          case ELevelType.Feed:
            sfUI.SetLevelWindowFailDetails(Strings.feedFailMessage,activeLevel.setting.levelType.ToString());
            break;
          case ELevelType.Alchemy:
            sfUI.SetLevelWindowFailDetails(Strings.cureFailMessage, activeLevel.setting.levelType.ToString());
            break;
          default:
            sfUI.SetLevelWindowFailDetails(Strings.failMessage, "Score");
            break;
        }
      } else if(playerTriggeredQuitScreen) {
        sfUI.SetLevelWindowFailDetails(Strings.quitLevelFail, "Score");
      } else {
        sfUI.SetLevelWindowFailDetails(Strings.failMessage, "Score");
      }
    }
    CreateTimedAudioClip(gameLostSound, 0.0f);
    // A quit the player chose opens the paused-fail window, and any other loss opens the
    // level-fail window, both with 0 stars.
    sfUI.DisplayLevelMenu(playerTriggeredQuitScreen ? LevelWindows.LevelMenu.FailedQuit : LevelWindows.LevelMenu.FailedObjective, 0);

  }

  private void FitBoardToScreen() {

    //check against scaleform if the UI aspect ratio has changed
    if(sfUI != null) {
      // The method returns early unless the Scaleform target location has changed. Without sfUI it
      // refits on every call.
      Vector2 pos = sfUI.GetTargetLocation(1);
      if(screenPositionFit.Equals(pos)) { //not changed; quit
        return;
      } else {
        screenPositionFit = pos;
      }
    }

    //fit the board vertically within Bounds.
    if(uiHeight <= 0 && sfUI != null) {
      // uiHeight is worked out only once, taking the target location's y as a fraction of the
      // camera's pixel height. On a screen exactly 1136 pixels tall that fraction is doubled
      // first.
      Vector2 uisize = sfUI.GetTargetLocation(1);
      if(orthoCam.camera.pixelHeight == 1136f) { //iPhone 5s, doesn't implement yaml hack
        uisize.y *= 2.0f;
      }
      uiHeight = (int)(orthoCam.camera.pixelHeight * uisize.y);

    }
    Bounds b = new Bounds();
    // Only the horizontal centre of these bounds is used. Children with a renderer count unless
    // they are inactive TextMesh objects.
    foreach(Transform child in puzzleWellParent.transform) {
      if(child.gameObject.renderer != null) {
        if((child.gameObject.activeSelf) || child.gameObject.GetComponent<TextMesh>() == null) {
        b.Encapsulate(child.gameObject.renderer.bounds); 
        }
      }
    }

    int uiX = uiHeight;

    int screenHeight = Screen.height;

    // Example: a 1000 px screen with uiHeight 200 gives hudHeightRatio 0.8, and padding 0.05 gives
    // paddingMag of about 1.053. With aspect 0.5625, toFitW = 9 / (0.8 * 0.5625) * 1.053 ≈ 21.05
    // and toFitH ≈ 9.47. The width wins, so orthographicSize is about 10.53.
    float hudHeightRatio = (float)(screenHeight - uiX) / (float)screenHeight;
    float padding = 0.05f;
    float paddingMag = 1.0f / (1.0f - padding);

    float toFitW = 9.0f / (hudHeightRatio * orthoCam.camera.aspect) * paddingMag;
    float toFitH = 9.0f * paddingMag;

    float biggest = Mathf.Max(toFitH, toFitW);

    // All three cameras share size and position, so the art, board and Scaleform layers stay
    // aligned.
    orthoCam.camera.orthographicSize = biggest * 0.5f;
    artCamFront.camera.orthographicSize = biggest * 0.5f;
    scaleformCam.camera.orthographicSize = biggest * 0.5f;

    //thank goodness square aspect ratios are so cool.
    Vector3 newPos = new Vector3(b.center.x, 3.25f + orthoCam.camera.orthographicSize * orthoCam.camera.aspect - orthoCam.camera.orthographicSize * orthoCam.camera.aspect*hudHeightRatio, orthoCam.transform.position.z);
    // The y value is 3.25 plus orthographicSize * aspect * (1 - hudHeightRatio). With the numbers
    // above that is 10.53 * 0.5625 * 0.2 ≈ 1.18, so y ≈ 4.43.
    orthoCam.transform.localPosition = newPos;
    artCamFront.transform.localPosition = newPos;
    scaleformCam.transform.localPosition = newPos;
  }

  private void HandleTouch() {
    // Only the first touch is read, and none at all while a popup or level window is open.
    if(Input.touchCount > 0 && !sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && !sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows)) {
      Touch touch = Input.GetTouch(0);
      Vector3 localTouchPoint = orthoCam.GetComponent<Camera>().ScreenToWorldPoint(touch.position);
      // Adding 0.5 before flooring rounds to the nearest cell centre: with gridStartPoint.x at 0,
      // world x 2.4 maps to column 2 and 2.6 to column 3.
      int colX = Mathf.FloorToInt(localTouchPoint.x - gridStartPoint.x + 0.5f);
      int colY = Mathf.FloorToInt(localTouchPoint.y - gridStartPoint.y + 0.5f);
      Debug.Log("Board Coordinates: (" + colX + "," + colY + ")");

      // Touches outside the grid still reach the phase switch; each grid access checks the bounds
      // itself.
      if(colX >= 0 && colX < gridX && colY >= 0 && colY < gridY) {
        BlockGrid[colX, colY].OnTouchOver();
      }

      switch(touch.phase) {
      case TouchPhase.Began:

        if(colX >= 0 && colX < gridX && colY >= 0 && colY < gridY) {
          BlockGrid[colX, colY].OnTouchDown();
        }
                break;

      case TouchPhase.Canceled:

        break;

      case TouchPhase.Moved:
        // While dragging, the finger's cell is compared with the first travelBlock cell, and only
        // the direct neighbour on the axis with the larger difference is entered, one cell per
        // call. Example: block (3,4) with the finger at (5,4) gives xDiff -2, so (4,4) is entered.
        // Equal differences take the vertical branch.
        if(dragCount > 0) {
          int ux = (int)travelBlock[0].position.x;
          int uy = (int)travelBlock[0].position.y;

          int xDiff = ux - colX;
          int yDiff = uy - colY;

          if(Mathf.Abs(xDiff) > Mathf.Abs(yDiff)) {
            if(ux > 0 && xDiff > 0) {
              BlockGrid[ux - 1, uy].OnTouchEnter();
            } else if(ux < gridX - 1 && xDiff < 0) {
              BlockGrid[ux + 1, uy].OnTouchEnter();
            }
          } else {
            if(uy > 0 && yDiff > 0) {
              BlockGrid[ux, uy - 1].OnTouchEnter();
            } else if(uy < gridY - 1 && yDiff < 0) {
              BlockGrid[ux, uy + 1].OnTouchEnter();
            }
          }
        }

                break;

      case TouchPhase.Stationary:

        break;

      case TouchPhase.Ended:
        // Ended releases every cell, not just the one under the finger, so no cell stays pressed.
        for(int x = 0; x < gridX; ++x) {
          for(int y = 0; y < gridY; ++y) {
            BlockGrid[x, y].OnTouchUp();
          }
        }
        break;
      }
    }
  }

  /// <summary>
  /// Sets the layer depth-first on the object and all its descendants, active or not.
  /// </summary>
  private void RecursiveSetLayer(GameObject go, int layer) {
    go.layer = layer;
    foreach(Transform t in go.transform) {
      RecursiveSetLayer(t.gameObject, layer);
    }
  }

  /// <summary>
  /// Numeric order differs from declaration order: BackSpriteParticle (-9) is the lowest value and
  /// Fore (2) the highest.
  /// </summary>
  public enum ELayerZ : int {
    ScoreParticle = -8,
    FrontParticle = -7,
    GridProp = -6, //grid props like vines
    Well = -5, //board outline
    BackGrid = -4, //board background
    BackParticle = -3, //particle you want under the board - dust etc
    BackSpriteParticle = -9, //particle you want under the board - dust etc

    FakeMesh =-2, Unmask = -1,
    Block = 0,
    BackOverlay = 1, //TP, star
    Fore = 2, //win spiral
  }
}
