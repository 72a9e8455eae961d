/*
 * Builds and resets the board for the active level. CreateGrid makes the scene objects for every
 * cell. ApplyLoadedLevel then resets the counters and HUD and prepares the block generator. It
 * calls CreateLoadedLevel to copy the level's layers into those objects and to pick colours that
 * make no starting line of three. Once the board has a move FindHint can find, it builds the well
 * border, the unmask pieces and the exit effects, sets the level requirement and spends pregame
 * boosters. CreateGrid must run first, because CreateLoadedLevel clears the gTypes lists and fills
 * the block components that CreateGrid creates.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class MatchThreeGame : MonoBehaviour {

	/// <summary>
	/// Gives each cell its own property list and instantiates the background and middle blocks.
	/// Each block gets only its grid position and a back-reference to this game; pieces and colours
	/// come later from CreateLoadedLevel. The property loop uses BlockGrid's bounds to index
	/// propertiesGrid, so the two arrays must have the same dimensions.
	/// </summary>
	private void CreateGrid() {

		for (int x = 0; x < BlockGrid.GetLength(0); x++) {
			for (int y = 0; y < BlockGrid.GetLength(1); y++) {
				// A separate list per cell lets CreateLoadedLevel clear and refill each cell on
				// every attempt without one cell's types leaking into another.
				propertiesGrid[x, y].gTypes = new CList<EGridType>();
			}
		}

		// Parent objects are reused when they already exist, so calling this again adds children
		// under the same root.
		if (backParent == null) {
			backParent = new GameObject("BackBlocks");
		}

		for (int x = 0; x < BackGrid.GetLength(0); x++) {
			for (int y = 0; y < BackGrid.GetLength(1); y++) {
				// A BackBlock is made only for cells whose background piece is not None; the other
				// BackGrid entries are not assigned here.
				if (activeLevel.gridData.background[x, y].blockType != EBlockType.None) {
					// Background blocks sit 4 units lower on z than the grid start, so they lie on
					// their own depth, apart from the middle blocks.
					Vector3 backBlockPosition = new Vector3(x + gridStartPoint.x, y + gridStartPoint.y, gridStartPoint.z - 4f);
					Quaternion rotation = new Quaternion(0,0,0,0);
						
					GameObject backBlockTemp = (GameObject) Instantiate(backBlock, backBlockPosition, rotation);
					backBlockTemp.transform.parent = backParent.transform;
					backBlockTemp.layer = this.gameObject.layer; 
					// The layer is set on the root and then on all of its children, so the whole
					// prefab matches this game's layer.
					RecursivelyChangeLayer(backBlockTemp.transform, this.gameObject.layer);
						
					BackGrid[x, y] = backBlockTemp.GetComponent<BackBlock>();
					BackGrid[x, y].matchGame = this;
					BackGrid[x, y].position = new Vector2(x, y);
				}
			}
		}
			
		if (middleParent == null) {
			middleParent = new GameObject("MiddleBlocks");
		}

		for (int x = 0; x < BlockGrid.GetLength(0); x++) {
			for (int y = 0; y < BlockGrid.GetLength(1); y++) {
				// Each middle block gets a random z offset in [0, 0.05), so neighbouring blocks do
				// not share exactly one depth value.
				Vector3 gridBlockPosition = new Vector3(x + gridStartPoint.x, y + gridStartPoint.y, gridStartPoint.z + Random.Range(0, 0.05f));

				Quaternion rotation2 = new Quaternion(0,0,0,0);
					
				GameObject gridBlockTemp = (GameObject) Instantiate(block, gridBlockPosition, rotation2);
					 
				gridBlockTemp.transform.parent = middleParent.transform;
				gridBlockTemp.layer = this.gameObject.layer; 
					
				// Every cell gets a block, including walls and gaps; CreateLoadedLevel hides the
				// empty ones on those cells.
				BlockGrid[x, y] = gridBlockTemp.GetComponent<MatchThreeBlock>();
				BlockGrid[x, y].matchGame = this;
				BlockGrid[x, y].position = new Vector2(x, y);
			}
		}
		
		// The travel buffer is sized to travelDistance; CreateLoadedLevel allocates it again on
		// every attempt.
		travelBlock = new MatchThreeBlock[travelDistance];
	}

	/// <summary>
	/// The order of steps matters here. The generator must exist before CreateLoadedLevel, because
	/// colour picking reads blockGenerator.colorTypes and preset hammers remove a rate. Block
	/// counts must be refreshed before CreateGridEffects and the levelReq step, because both read
	/// blockTypeCount.
	/// </summary>
	private void ApplyLoadedLevel() {
		impatientTimer = impatientTime;
		
		// Each call credits a life and raises the level's play count, so calling this again for a
		// retry counts again.
		GameData.Instance.GetPlayerData().CreditALife();
		GameData.Instance.lastPurchaseUI = LastPurchaseUI.GameHud;
		GameData.Instance.GetLevelInfo().IncrementLevelNumOfTimesPlayed();
		
		hasHammerCleared = false;

		moveState = MatchThreeGameState.ClearMatches;
		
		remainingLimit = activeLevel.setting.limit;
		// Only time-limit levels reset remainingTimer to 0; other limit types leave it as it was.
		if (activeLevel.setting.limitType == ELimitType.TimeLimit) {
			remainingTimer = 0;
		}
		
		pointsTotal = 0;

		if (sfUI) {
			sfUI.IsQuitRequested = false;
			sfUI.UpdateHUDScore(0);
			sfUI.SetHUDStarThreshold(activeLevel.setting.score1Star, activeLevel.setting.score2Star, activeLevel.setting.score3Star);
			sfUI.SetLimitInfo((int)activeLevel.setting.limitType, activeLevel.setting.limit);
			sfUI.SetLevelNumber(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);

			// The intro popup is set up and shown only when the tutorial dialog has finished or
			// its trigger is level completion.
			if (tutorialDialog.isFinished() || tutorialDialog.getTriggerType() == TutorialData.TriggerType.levelComplete) {

				switch (activeLevel.setting.levelType)
				{
				case ELevelType.Mud:
					sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.mudTarget,
						activeLevel.setting.levelType.ToString(), false, 0);
					break;
				case ELevelType.Feed:
					// The feed target is the sum of the first two victory conditions; for example,
					// 10 and 5 give 15. A third condition is ignored, and at least one condition
					// must exist.
					int feedAmount = activeLevel.victoryConditions[0].numValue;
					if (activeLevel.victoryConditions.Count >= 2) {
						feedAmount += activeLevel.victoryConditions[1].numValue;
					}
					sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, string.Format(Strings.feedTarget, feedAmount),
						activeLevel.setting.levelType.ToString(), false, 0);
					break;
				case ELevelType.TimeAttack:
					// TimeAttack fills in the score-and-time text only when the level has no
					// victory conditions; ShowPopup below runs either way.
					bool hideTimeTarget = activeLevel.victoryConditions.Count > 0;

					if (!hideTimeTarget) {
						sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, string.Format(Strings.timeTarget, activeLevel.setting.score1Star, activeLevel.setting.limit),
							activeLevel.setting.levelType.ToString(), false, 0);	
					}
					break;
				case ELevelType.Alchemy:
					sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.cureTarget,
										 activeLevel.setting.levelType.ToString(), false, 0);
					break;
				case ELevelType.GrowCrops:
					sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.flowerTarget,
						activeLevel.setting.levelType.ToString(), false, 0);
					break;
				default:
					sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, string.Format(Strings.scoreTarget, activeLevel.setting.score1Star),
						activeLevel.setting.levelType.ToString(), false, 0);
					break;
				}
				sfUI.ShowPopup(PopUps.Popup.IntroMessage, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);
			}
		}
		
		// A fresh tally, indexed by block type and then colour type, in the same 25 by 8 shape as
		// the victory table.
		ClearedBlocks = new int[25, 8];

		availableDropPieces = new List<PuzzlePiece>();
		victoryDropPieces = new List<PuzzlePiece>();

		sporeList = new CList<EColorType>();

		// For tile-drop levels, the table records the required count for each block type and
		// colour pair. For example, a condition with numValue 12 stores 12 at that pair. If two
		// conditions share a pair, the later one overwrites the earlier.
		if (activeLevel.setting.victoryType == EVictoryType.TileDrop) {
			blockTypeColorVictory = new int[25, 8];
			for (int i = 0; i < activeLevel.victoryConditions.Count; i++) {
				victoryDropPieces.Add(activeLevel.victoryConditions[i].piece);

				blockTypeColorVictory[(int)activeLevel.victoryConditions[i].piece.blockType,
									  (int)activeLevel.victoryConditions[i].piece.colorType] = (int)activeLevel.victoryConditions[i].numValue;
			}
			// The available drop pieces start as a copy of the victory pieces; targets already met
			// on the start board are removed further down.
			availableDropPieces.AddRange(victoryDropPieces);
		}
		
		if (activeLevel.setting.victoryType == EVictoryType.TileDrop) {
			// Tile-drop generators also receive the victory conditions, while other levels get
			// only the rates.
			blockGenerator = new BlockGenerator(activeLevel.rates, activeLevel.victoryConditions);
		} else {
			blockGenerator = new BlockGenerator(activeLevel.rates);
		}

		// CreateLoadedLevel is tried up to two times in strict mode; each attempt reapplies all
		// level data, so a failed attempt leaves nothing behind. If both fail, the soft call
		// always returns true, so a board is always produced.
		int tryCount = 0;
		bool worked = false;
		while (tryCount < 2 && !worked) {
			worked = CreateLoadedLevel();
			tryCount++;
			if (!worked) { Debug.LogWarning("Failed to Generate Level Without Match Try #" + tryCount); }
		}
		if (!worked) {
			CreateLoadedLevel(true);
		}

		// Reshuffles repeat until FindHint reports a move.
		while (!FindHint()) {
			ReshuffleBoard();
		}

		// Snapshot of the starting block counts, so later counts can be compared with the board
		// the level began with.
		RefreshBlockTypeCount();
		for (int i = 0; i < blockTypeCount.Length; i++) {
			originalBlockTypeCount[i] = blockTypeCount[i];
		}

		// These three read the propertiesGrid that CreateLoadedLevel filled. CreateGridEffects
		// also reads the blockTypeCount refreshed above.
		CreatePuzzleWell();
		CreateUnmask();
		CreateGridEffects();
		
		switch (activeLevel.setting.levelType) {
		case ELevelType.Mud:
			// The first Rubble condition sets levelReq. A numValue of 0 falls back to entry 17 of
			// the freshly counted blockTypeCount. A Mud level with no Rubble condition leaves
			// levelReq unchanged, and every other level type sets it to -1.
			foreach (VictoryCondition vc in activeLevel.victoryConditions) {
				if (vc.piece.blockType == EBlockType.Rubble) {
					if (vc.numValue == 0) {
						levelReq = blockTypeCount[17];
					} else {
						levelReq = vc.numValue;
					}
					break;
				}
			}
			break;
		default:
			levelReq = -1;
			break;
		}

		// A tile-drop target that the start board already meets (count on the board >= required)
		// is removed from the available drop pieces. Its generator rate is handed to a randomly
		// chosen remaining piece. When none remain, the rate is left as it is.
		if (activeLevel.setting.victoryType == EVictoryType.TileDrop) {
			for (int i = 0; i < activeLevel.victoryConditions.Count; i++) {
				if (blockTypeColorCount[(int)activeLevel.victoryConditions[i].piece.blockType,
										(int)activeLevel.victoryConditions[i].piece.colorType] >=
										blockTypeColorVictory[(int)activeLevel.victoryConditions[i].piece.blockType,
										(int)activeLevel.victoryConditions[i].piece.colorType]) {
					availableDropPieces.Remove(activeLevel.victoryConditions[i].piece);
					if (availableDropPieces.Count > 0) {
						blockGenerator.ReplaceRate(activeLevel.victoryConditions[i].piece, availableDropPieces[Random.Range(0, availableDropPieces.Count)]);
					}
				}
			}
		}

		SetupObjectiveUI();
		SetupBoosterUI();

		playerTriggeredQuitScreen = false;
		
		UpdateLevelStarted();
		
		movesUsed = 0;
		endLevelSpeedMultiplier = 1.0f;
		endLevelSpeedDivider = 1.0f;
		celebrationTime = 0.0f;
		endGameState = EndGameState.None;
		endGameMode = EndGameMode.None;
		noValidMoves = false;
		eliminatedTargetsButNotEnoughScore = false;

		// A booster slot is spent only when it is not the _Count sentinel, the player owns at
		// least one, and PregameBoosters reports success. Only then is one removed from the stock
		// and numBoostersUsed increased. numBoostersUsed is not reset in this method.
		for (int i = 0; i < GameData.Instance.pregameBoostersCount; i++) {
			if (GameData.Instance.pregameBoostersToUse[i] != BoosterInfo.BoosterType._Count &&
				GameData.Instance.Boosters[(int)GameData.Instance.pregameBoostersToUse[i]].boosterCount > 0 &&
				PregameBoosters(GameData.Instance.pregameBoostersToUse[i])) {
				Debug.Log("Added Booster: " + GameData.Instance.pregameBoostersToUse[i]);
				GameData.Instance.ChangeBoosterAmount((int)GameData.Instance.pregameBoostersToUse[i], -1);
				numBoostersUsed++;
			} else {
				Debug.Log("Failed to Add Booster: " + GameData.Instance.pregameBoostersToUse[i]);
			}
		}

		GameData.Instance.CleanupPregameBoosters();
	
		animHelper.Trigger(EGalsafenAnimTriggers.Idle);

		// Turn timber off in levels with no targets in tile drop entirely.
		if (!GameData.Instance.Boosters[6].isLocked && !CheckForTimberTargets()) {
			UpdateBoosterUI(BoosterInfo.BoosterType.Timber, -1);
		}
	}

	/// <summary>
	/// Resets all three layers from activeLevel and rebuilds exitList. In strict mode it returns
	/// false as soon as a cell has no colour left that avoids a line of three, which leaves the
	/// board half filled for the caller to retry. With softColorMatch it keeps the last colour it
	/// tried and always returns true.
	/// </summary>
	private bool CreateLoadedLevel(bool softColorMatch = false) {
		exitList = new List<tileCoordinate>();
		
		for (int x = 0; x < BackGrid.GetLength(0); x++) {
			for (int y = 0; y < BackGrid.GetLength(1); y++) {
				// The list is cleared before copying, so repeated attempts do not pile up grid
				// types.
				propertiesGrid[x, y].gTypes.Clear();
				propertiesGrid[x, y].gTypes.AddRange(activeLevel.gridInfo.properties[x, y].gTypes);

				if (activeLevel.gridData.background[x, y].blockType != EBlockType.None) {
					BackGrid[x, y].position = new Vector2(x, y);
					BackGrid[x, y].cleared = false;
					BackGrid[x, y].piece = activeLevel.gridData.background[x, y];
					BackGrid[x, y].MatchMaterialWithNumber();
				}
		
				if (activeLevel.gridInfo.properties[x, y].gTypes.Contains(EGridType.Exit)) {
					exitList.Add(new tileCoordinate(x, y));
				}
			}
		}
		
		for (int x = 0; x < BlockGrid.GetLength(0); x++) {
			for (int y = 0; y < BlockGrid.GetLength(1); y++) {
				BlockGrid[x, y].ClearFlags();
				BlockGrid[x, y].position = new Vector2(x, y);
				BlockGrid[x, y].piece = activeLevel.gridData.middle[x, y];
				// Empty middle cells on walls or gaps are deactivated; empty playable cells are
				// handled in the next loop.
				if (BlockGrid[x, y].piece.blockType == EBlockType.None) {
					if (propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) || propertiesGrid[x, y].gTypes.Contains(EGridType.Gap)) {
						BlockGrid[x, y].gameObject.SetActive(false);
					}
				}
				
				// A hammer preset anywhere on the board removes the hammer rate from the
				// generator, so the generator is told not to produce more.
				if (BlockGrid[x, y].piece.blockType == EBlockType.Hammer) {
					blockGenerator.RemoveRate(EBlockType.Hammer);
				}
			}
		}
			
		for (int x = 0; x < BlockGrid.GetLength(0); x++) {
			for (int y = 0; y < BlockGrid.GetLength(1); y++) {
				EBlockType currentType = activeLevel.gridData.middle[x, y].blockType;

				// Empty playable cells start cleared and faded to zero.
				if (currentType == EBlockType.None &&
					!activeLevel.gridInfo.properties[x, y].gTypes.Contains(EGridType.Wall) &&
					!activeLevel.gridInfo.properties[x, y].gTypes.Contains(EGridType.Gap)) {
					BlockGrid[x, y].SetCleared(0);
					BlockGrid[x, y].FadeTo(0);
				}

				// Only coloured types whose level colour is None get a random colour. The
				// candidates come from the generator's colour list for the block's type, with
				// entry 1 used when that list is null.
				if (coloredTypes.Contains(currentType) && activeLevel.gridData.middle[x, y].colorType == EColorType.None) {
					bool worked = false;
					CList<EColorType> availableColors = new CList<EColorType>();
					if (blockGenerator.colorTypes[(int)BlockGrid[x, y].BlockType] == null) {
						availableColors.AddRange(blockGenerator.colorTypes[1]);	
					} else {
						availableColors.AddRange(blockGenerator.colorTypes[(int)BlockGrid[x, y].BlockType]);
					}
					// Each pass removes the tried colour, so no colour is tried twice. A colour is
					// rejected if, together with two matchable neighbours of the same colour, it
					// completes a row or column of three: both neighbours on one side, or one on
					// each side. The checks also look at cells not yet visited, which hold
					// whatever colour their piece currently has, such as a preset colour.
					while (!worked) {
						EColorType color = RandomCListElement(availableColors);
						availableColors.Remove(color);
						BlockGrid[x, y].ColorType = color;
						worked = true;
						// For example, at x = 5, if cells 3 and 4 in the row are both the chosen
						// colour and can match, the colour is rejected.
						if (x > 1 && !BlockGrid[x - 2, y].CannotUseToMatch() && BlockGrid[x - 2, y].ColorType == color &&
							!BlockGrid[x - 1, y].CannotUseToMatch() && BlockGrid[x - 1, y].ColorType == color) {
							worked = false;
						}
						// At x = 6 this looks at cells 7 and 8; the x < 7 bound keeps the x + 2
						// lookup from going further.
						if (x < 7 && !BlockGrid[x + 2, y].CannotUseToMatch() && BlockGrid[x + 2, y].ColorType == color && 
							!BlockGrid[x + 1, y].CannotUseToMatch() && BlockGrid[x + 1, y].ColorType == color) {
							worked = false;
						}
						if (x > 0 && x < 8 && !BlockGrid[x - 1, y].CannotUseToMatch() && BlockGrid[x - 1, y].ColorType == color && 
							!BlockGrid[x + 1, y].CannotUseToMatch() && BlockGrid[x + 1, y].ColorType == color) {
							worked = false;
						}

						if (y > 1 && !BlockGrid[x, y - 2].CannotUseToMatch() && BlockGrid[x, y - 2].ColorType == color && 
							!BlockGrid[x, y - 1].CannotUseToMatch() && BlockGrid[x, y - 1].ColorType == color) {
							worked = false;
						}
						if (y < 7 && !BlockGrid[x, y + 2].CannotUseToMatch() && BlockGrid[x, y + 2].ColorType == color && 
							!BlockGrid[x, y + 1].CannotUseToMatch() && BlockGrid[x, y + 1].ColorType == color) {
							worked = false;
						}
						if (y > 0 && y < 8 && !BlockGrid[x, y - 1].CannotUseToMatch() && BlockGrid[x, y - 1].ColorType == color && 
							!BlockGrid[x, y + 1].CannotUseToMatch() && BlockGrid[x, y + 1].ColorType == color) {
							worked = false;
						}
						
						// When the candidates run out and the last colour failed, strict mode
						// abandons the board. Soft mode breaks out and keeps that colour even
						// though it completes a line.
						if (availableColors.Count < 1 && !worked) {
							if (softColorMatch) {
								break;
							}
							return false;
						}
					}
					availableColors.Clear();
				}
		
				if (activeLevel.gridData.foreground[x, y].blockType != EBlockType.None) {
					BlockGrid[x, y].ForePiece = activeLevel.gridData.foreground[x, y];
				}
		
				// Special-grid flags are applied after the piece, colour and foreground are set
				// for the cell.
				BlockGrid[x, y].SetFlagsForSpecialGrid(activeLevel.gridInfo.properties[x, y]);
			}
		}
				
		travelBlock = new MatchThreeBlock[travelDistance];
		
		// The start sound is queued on every call that reaches the end, including soft ones.
		CreateTimedAudioClip(gameStartSound, 0.0f);
		
		return true;
	}

	/// <summary>
	/// Rebuilds the well from scratch and scans one cell beyond the grid on every side. Playable
	/// cells get a checkerboard fill. Each non-playable cell gets border pieces that face its
	/// playable neighbours: a long edge for each side that touches one, an inner corner where two
	/// sides meet, a short cap where an edge ends, and an outer corner where only a diagonal
	/// touches.
	/// </summary>
	private void CreatePuzzleWell() {
		if (puzzleWellParent != null) {
			MeshOptimizer optimizer = puzzleWellParent.GetComponent<MeshOptimizer>();
			if (optimizer) {
				optimizer.ClearOptimizedChildren();
			}
			// The optimizer's children are cleared before the old well is destroyed.
			Destroy(puzzleWellParent);
		}
		puzzleWellParent = new GameObject("PuzzleWell");
		Vector3 wellPosition = new Vector3(0f, 0f, gridStartPoint.z - 5f);
		puzzleWellParent.transform.position = wellPosition;
		for (int x = -1; x < gridX + 1; x++) {
			for (int y = -1; y < gridY + 1; y++) {
				float pieceX = gridStartPoint.x + x;
				float pieceY = gridStartPoint.y + y;
				if (isPuzzleWellTile(x, y)) {
					// The fill alternates by parity: (0,0) uses PuzzleWellFill and (1,0) uses
					// PuzzleWellFill2. Fill cells are never outside the grid, so x + y is never
					// negative here.
					if ((x + y) % 2 == 0) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellFill, TextAnchor.MiddleCenter);
					} else {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellFill2, TextAnchor.MiddleCenter);
					}
				} else {
					// For example, cell (-1, 0) next to a playable (0, 0) sees isRightTile and
					// gets a right long edge anchored MiddleRight.
					bool isTopTile = isPuzzleWellTile(x, y + 1);
					bool isBottomTile = isPuzzleWellTile(x, y - 1);
					bool isRightTile = isPuzzleWellTile(x + 1, y);
					bool isLeftTile = isPuzzleWellTile(x - 1, y);
					bool isTopRightTile = isPuzzleWellTile(x + 1, y + 1);
					bool isTopLeftTile = isPuzzleWellTile(x - 1, y + 1);
					bool isBottomRightTile = isPuzzleWellTile(x + 1, y - 1);
					bool isBottomLeftTile = isPuzzleWellTile(x - 1, y - 1);
					if(isTopTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellTopLong, TextAnchor.UpperCenter, true);
					}
					if(isBottomTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellBottomLong, TextAnchor.LowerCenter, true);
					}
					if(isRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellRightLong, TextAnchor.MiddleRight, true);
					}
					if(isLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellLeftLong, TextAnchor.MiddleLeft, true);
					}
					if(isTopTile && isRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellInnerNE, TextAnchor.UpperRight, true);
					}
					if(isTopTile && isLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellInnerNW, TextAnchor.UpperLeft, true);
					}
					if(isBottomTile && isRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellInnerSE, TextAnchor.LowerRight, true);
					}
					if(isBottomTile && isLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellInnerSW, TextAnchor.LowerLeft, true);
					}
					if(isTopTile && !isRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellTopShort, TextAnchor.UpperRight, true);
					}
					if(isTopTile && !isLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellTopShort, TextAnchor.UpperLeft, true);
					}
					if(isRightTile && !isTopTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellRightShort, TextAnchor.UpperRight, true);
					}
					if(isRightTile && !isBottomTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellRightShort, TextAnchor.LowerRight, true);
					}
					if(isBottomTile && !isRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellBottomShort, TextAnchor.LowerRight, true);
					}
					if(isBottomTile && !isLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellBottomShort, TextAnchor.LowerLeft, true);
					}
					if(isLeftTile && !isBottomTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellLeftShort, TextAnchor.LowerLeft, true);
					}
					if(isLeftTile && !isTopTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellLeftShort, TextAnchor.UpperLeft, true);
					}
					if(!isTopTile && !isRightTile && isTopRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellOuterSW, TextAnchor.UpperRight, true);
					}
					if(!isTopTile && !isLeftTile && isTopLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellOuterSE, TextAnchor.UpperLeft, true);
					}
					if(!isBottomTile && !isRightTile && isBottomRightTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellOuterNW, TextAnchor.LowerRight, true);
					}
					if(!isBottomTile && !isLeftTile && isBottomLeftTile) {
						createPuzzleWellPiece(pieceX, pieceY, PuzzleWellOuterNE, TextAnchor.LowerLeft, true);
					}
				}
			}
		}
		// The optimizer is added only after every piece exists, so it covers the whole well.
		puzzleWellParent.AddComponent<MeshOptimizer>();
	}
	
	/// <summary>
	/// Cells outside the grid count as non-well, which makes the ring around the grid draw edges.
	/// </summary>
	private bool isPuzzleWellTile(int x, int y) {
		if(x < 0 || y < 0 || x >= gridX || y >= gridY) {
			return false;
		}
		return !(propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) ||
				 propertiesGrid[x, y].gTypes.Contains(EGridType.Gap));
	}
	
	/// <summary>
	/// Scale is the texture's size relative to PuzzleWellFill, and each anchor shifts the piece so
	/// its edge lines up with the matching cell edge. For example, a texture half as tall as the
	/// fill has a y scale of 0.5, so an Upper anchor adds 0.5 - 0.25 = 0.25 to y and puts the
	/// piece's top on the cell's top edge.
	/// </summary>
	private GameObject createPuzzleWellPiece(float x, float y, Texture texture, TextAnchor anchor, bool isOuter = false) {
		GameObject piece = (GameObject)Instantiate(puzzleWellPiece);
		Vector3 scale = new Vector3((float)texture.width / (float)PuzzleWellFill.width,
									(float)texture.height / (float)PuzzleWellFill.height,
									0f);
		switch (anchor) {
		case TextAnchor.UpperLeft:
		case TextAnchor.UpperCenter:
		case TextAnchor.UpperRight:
			y += 0.5f - 0.5f * scale.y;
			break;
		default:
			break;
		}
		switch (anchor) {
		case TextAnchor.LowerLeft:
		case TextAnchor.LowerCenter:
		case TextAnchor.LowerRight:
			y -= 0.5f - 0.5f * scale.y;
			break;
		default:
			break;
		}
		switch (anchor) {
		case TextAnchor.UpperLeft:
		case TextAnchor.MiddleLeft:
		case TextAnchor.LowerLeft:
			x -= 0.5f - 0.5f * scale.x;
			break;
		default:
			break;
		}
		switch (anchor) {
		case TextAnchor.UpperRight:
		case TextAnchor.MiddleRight:
		case TextAnchor.LowerRight:
			x += 0.5f - 0.5f * scale.x;
			break;
		default:
			break;
		}
		// z comes from the prefab and is set as a local position under the well parent.
		Vector3 statPos = new Vector3(x, 
									  y,
								      puzzleWellPiece.transform.position.z);
		piece.transform.parent = puzzleWellParent.transform;
		piece.transform.localPosition = statPos;
		piece.transform.localScale = scale;
		piece.renderer.material.mainTexture = texture;
		if (isOuter) {
			piece.renderer.material.shader = puzzleWellOuterShader;
		}
		return piece;
	}
	
	/// <summary>
	/// True for a wall cell whose two orthogonal neighbours at one corner (right or left, with up
	/// or down) are both non-wall, and whose cell below is not a Spawner. Because the last clause
	/// needs y - 1 &gt; 0, rows 0 and 1 never qualify, and the left-hand tests need x of at least
	/// 2.
	/// </summary>
	private bool isUnmaskTile(int x, int y) {
		return ((x+1 < gridX && y+1 < gridY && propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x+1, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x, y+1].gTypes.Contains(EGridType.Wall)) ||
				(x-1 > 0 && y+1 < gridY && propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x-1, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x, y+1].gTypes.Contains(EGridType.Wall)) ||
				(x+1 < gridX && y-1 > 0 && propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x+1, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x, y-1].gTypes.Contains(EGridType.Wall)) ||
				(x-1 > 0 && y-1 > 0 && propertiesGrid[x, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x-1, y].gTypes.Contains(EGridType.Wall) && 
				 !propertiesGrid[x, y-1].gTypes.Contains(EGridType.Wall))) && 
			   (y-1 > 0 && !propertiesGrid[x, y-1].gTypes.Contains(EGridType.Spawner));
	}
	
	/// <summary>
	/// Rebuilds the unmask layer one unit lower on z than the grid start. The optimizer is added
	/// only when there is more than one piece.
	/// </summary>
	private void CreateUnmask() {
		if (unmaskParent != null) {
			MeshOptimizer optimizer = unmaskParent.GetComponent<MeshOptimizer>();
			if (optimizer) {
				optimizer.ClearOptimizedChildren();
			}
			Destroy(unmaskParent);
		}
		unmaskParent = new GameObject("Unmask");
		Vector3 wellPosition = new Vector3(0f, 0f, gridStartPoint.z - 1f);
		unmaskParent.transform.position = wellPosition;
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (isUnmaskTile(x, y)) {
					createUnmaskPiece(x, y);
				}
			}
		}
		if (unmaskParent.transform.childCount > 1) {
			unmaskParent.AddComponent<MeshOptimizer>();
		}
	}
	
	private GameObject createUnmaskPiece(float x, float y) {
		GameObject piece = (GameObject)Instantiate(puzzleWellPiece);
		piece.transform.parent = unmaskParent.transform;
		// The position is local to unmaskParent and shifted by -1 on x and y; gridStartPoint is
		// not added.
		piece.transform.localPosition = new Vector3(x - 1, y - 1, 0f);
		piece.renderer.material = UnmaskMaterial;
		return piece;
	}

	/// <summary>
	/// Rebuilds one GridBlock for each exit cell and keeps them in PropEffects, which is emptied
	/// together with the old parent. The exit effect is switched on for tile-drop levels, or when
	/// entry 24 of blockTypeCount is above zero.
	/// </summary>
	private void CreateGridEffects() {
		if (gridPropParent != null) {
			PropEffects.Clear();
			Destroy(gridPropParent);
		}
		gridPropParent = new GameObject("GridProperties");
		Vector3 gridPosition = new Vector3(0f, 0f, gridStartPoint.z - 6f);
		gridPropParent.transform.position = gridPosition;

		for (int x = 0; x < propertiesGrid.GetLength(0); x++) {
			for (int y = 0; y < propertiesGrid.GetLength(1); y++) {
				if (propertiesGrid[x, y].gTypes.Contains(EGridType.Exit)) {
					Vector3 gridBlockPosition = new Vector3(x + gridStartPoint.x, y + gridStartPoint.y, gridPosition.z);
					Quaternion rotation = new Quaternion(0,0,0,0);
					GameObject gridBlockTemp = (GameObject) Instantiate(gridBlock, gridBlockPosition, rotation);
					
					gridBlockTemp.transform.parent = gridPropParent.transform;
					GridBlock gridBlockScript = gridBlockTemp.GetComponent<GridBlock>();
					gridBlockScript.SetGridTypes(propertiesGrid[x, y].gTypes);

					PropEffects.Add(gridBlockScript);
				}
			}
		}

		if (activeLevel.setting.victoryType == EVictoryType.TileDrop || blockTypeCount[24] > 0) {
			SetEnabledGridEffect(EGridType.Exit, true);
		}
	}

	/// <summary>
	/// Applies the setting to every stored effect; cells without that grid type are left for
	/// GridBlock.SetEnabled to handle.
	/// </summary>
	private void SetEnabledGridEffect(EGridType gType, bool setting) {
		for (int i = 0; i < PropEffects.Count; i++) {
			PropEffects[i].SetEnabled(gType, setting);
		}
	}
}
