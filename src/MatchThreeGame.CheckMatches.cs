/*
 * Resolves one step of a match-three board and provides a debug overlay for it. CheckMatches runs
 * once per settle or move. It collects every clear from delayed clears, swapped special tiles,
 * column and row runs, pending power tiles and flower–basket pairs into one boolean. That boolean
 * then decides whether the board settles, the swap reverts, or the round moves to FadeBlocks with
 * score committed and sounds played. Score builds up per cell in scoreGrid during the pass and is
 * only added to the total at the end, and travelBlock marks a player swap until that point. OnGUI
 * draws a state readout and cheat buttons that directly edit boosters, remaining moves, points and
 * the game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MatchThreeGame : MonoBehaviour {

	/// <summary>
	/// Runs one match pass over the whole grid. Every source of clearing sets found. The end of the
	/// method then uses found, prevState and revertBadMoves to choose the next moveState.
	/// </summary>
	private void CheckMatches ()
	{
		// Resets every cell's stuck and freeze bookkeeping before anything else, so it is cleared
		// even when the early return below skips the rest of the pass.
		for (int gridY = 0; gridY < this.gridY; gridY++)
		{
			for (int gridX = 0; gridX < this.gridX; gridX++)
			{
				BlockGrid[gridX, gridY].stuckTime = 0.0f;
				BlockGrid[gridX, gridY].shouldFreeze = false;
				BlockGrid[gridX, gridY].stuckByBlockX = -1;
				BlockGrid[gridX, gridY].stuckByBlockY = -1;
			}
		}

		// While a pop-up or level window is open, the pass stops here, unless a tutorial dialog
		// exists and the tutorial is showing. In that case matching continues under the tutorial.
		if (sfUI != null) {
			if (sfUI.IsUIActive( ScaleformUI.UIScreen.PopUps ) ||
			    sfUI.IsUIActive( ScaleformUI.UIScreen.LevelWindows ))
            {
				if (tutorialDialog == null || !GameData.Instance.IsTutorialShowing)
				{
					return;
				}
			}
		}

		bool found = false;
		
		// Counts passes in the current cascade. It multiplies row scores, picks the break sound
		// and drives the chain animations. A reverted swap takes it back down.
		chainNumber++;
		
		playPowerMatchSound = false;

		// Both per-cell grids start empty each pass. Clears below add into them, and they are only
		// added to the totals when something was found.
		ClearScoreGrid();
                ClearCoinGrid();
		//End-game PowerBlocks cannot start a chain because they should ALWAYS 'activate' (anticipate) at the start
		//of each check for matches (in the first chain) rather than waiting for them to "land" in the falling blocks sections below.
		if (endGameState == EndGameState.PowerBlockClear)
		{
			// Its result is overwritten unless no later clear sets found, which is why
			// PowerBlockClear runs first and every later step only ever sets found to true.
			found = PowerBlockClear();
		}
		
		//delayed clears from concurrent powery tiles and large matching powery tiles
		for (int gridX = 0; gridX < this.gridX; gridX++)
		{
			for (int gridY = 0; gridY < this.gridY; gridY++)
			{
				// The hit record is reset cell by cell during the same sweep that fires delayed
				// clears.
				BlockGridHitRecord[gridX, gridY] = false;
				if (BlockGrid [gridX, gridY].delayedClear)
				{
					found = true;
					BlockGrid[gridX, gridY].delayedClear = false;
					if(BlockGrid[gridX, gridY].BlockType == EBlockType.RegularTile) {
						PuzzlePiece fore = BlockGrid[gridX,gridY].ForePiece;
						if(fore.blockType != EBlockType.Ice) {
							// A delayed regular tile is worth one baseTileValue unless its fore
							// piece is Ice. The value is stored on its cell, so a row match
							// through that cell later in the pass collects it into the row's chain
							// score.
							scoreGrid [gridX, gridY] += scoreData_.baseTileValue; //give some extra points for destroyed blocks
						}
					}
					ClearBlock (gridX, gridY, 0.0f, BlockGrid[gridX, gridY].destroyerType, EColorType.None, ParticleEffectType.ParticleEffect_None);
				}
			}
		}
		
		//check powery tiles that were switched with a regular tile
		if (this.travelBlock != null && this.travelBlock.Length > 1) 
		{
			if (this.travelBlock [0] != null && this.travelBlock [1] != null) 
			{
				// A spellbook swapped with a usable tile takes that tile's colour as targetType.
				// Depending on the partner's type, the combo effect is stored on one side and the
				// other side's effect is set to None. The hefty booster skips all swap combos.
				if (this.travelBlock [0].BlockType == EBlockType.PowerTileSpellbook && !travelBlock[1].CannotUseToMatch()
				    && !heftyBoosterActive)
				{
					switch (this.travelBlock [1].BlockType)
					{
					case EBlockType.RegularTile:
					case EBlockType.HourGlass:
						this.travelBlock [0].targetType = this.travelBlock [1].ColorType;
						break;
					case EBlockType.PowerTileHorizontal:
					case EBlockType.PowerTileVertical:
						this.travelBlock [0].targetType = this.travelBlock [1].ColorType;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.PotBookCombo;
						break;
					case EBlockType.PowerTileGiftbox:
						this.travelBlock [0].targetType = this.travelBlock [1].ColorType;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.BoxBookCombo;
						break;
					case EBlockType.TNT:
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.BookTNTCombo;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.None;
						break;
					case EBlockType.PowerTileSpellbook:
						this.travelBlock [0].targetType = this.travelBlock [1].ColorType;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BookBookCombo;
						break;
					}
					
					found = true;
					if (IsBlockDestroyableByPowerTile((int)travelBlock [0].position.x, (int)travelBlock [0].position.y))
					{
						// Each side is cleared with the other side's block type as its destroyer.
						// A side that is a spellbook or carries BoxBookCombo passes its targetType
						// as the colour. Any other side passes its own colour.
						if (travelBlock[0]._powerTileEffect != EPowerTileEffectType.BoxBookCombo && travelBlock[0].BlockType != EBlockType.PowerTileSpellbook)
						{
							ClearBlock ((int)travelBlock [0].position.x, (int)travelBlock [0].position.y, 0.0f, this.travelBlock [1].BlockType, travelBlock [0].ColorType);
						}
						
						else
						{
							ClearBlock((int)travelBlock[0].position.x, (int)travelBlock[0].position.y, 0.0f, this.travelBlock [1].BlockType, travelBlock[0].targetType);
						}
					}
					if (IsBlockDestroyableByPowerTile((int)travelBlock [1].position.x, (int)travelBlock [1].position.y))
					{
						if (travelBlock[1]._powerTileEffect != EPowerTileEffectType.BoxBookCombo && travelBlock[1].BlockType != EBlockType.PowerTileSpellbook)
						{
							ClearBlock ((int)travelBlock [1].position.x, (int)travelBlock [1].position.y, 0.0f, this.travelBlock [0].BlockType, travelBlock [1].ColorType);
						}
						
						else
						{
							ClearBlock((int)travelBlock[1].position.x, (int)travelBlock[1].position.y, 0.0f, this.travelBlock [0].BlockType, travelBlock [1].targetType);
						}
					}
				}
				else if (this.travelBlock [1].BlockType == EBlockType.PowerTileSpellbook && !travelBlock[0].CannotUseToMatch()
				         && !heftyBoosterActive)
				{
					switch (this.travelBlock [0].BlockType)
					{
					case EBlockType.RegularTile:
					case EBlockType.HourGlass:
						this.travelBlock [1].targetType = this.travelBlock [0].ColorType;
						break;
					case EBlockType.PowerTileHorizontal:
					case EBlockType.PowerTileVertical:
						this.travelBlock [1].targetType = this.travelBlock [0].ColorType;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotBookCombo;
						break;
					case EBlockType.PowerTileGiftbox:
						this.travelBlock [1].targetType = this.travelBlock [0].ColorType;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BoxBookCombo;
						break;
					case EBlockType.TNT:
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BookTNTCombo;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
						break;
					case EBlockType.PowerTileSpellbook:
						this.travelBlock [1].targetType = this.travelBlock [0].ColorType;
						this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
						this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BookBookCombo;
						break;
					}
					
					found = true;
					if (IsBlockDestroyableByPowerTile((int)this.travelBlock [0].position.x, (int)this.travelBlock [0].position.y))
					{
						if (travelBlock[0]._powerTileEffect != EPowerTileEffectType.BoxBookCombo && travelBlock[0].BlockType != EBlockType.PowerTileSpellbook)
						{
							ClearBlock ((int)this.travelBlock [0].position.x, (int)this.travelBlock [0].position.y, 0.0f, this.travelBlock [1].BlockType, this.travelBlock [0].ColorType);
						}
						
						else
						{
							ClearBlock((int)this.travelBlock [0].position.x, (int)this.travelBlock [0].position.y, 0.0f, this.travelBlock [1].BlockType, travelBlock[0].targetType);
						}
					}
					if (IsBlockDestroyableByPowerTile((int)this.travelBlock [1].position.x, (int)this.travelBlock [1].position.y))
					{
						if (travelBlock[1]._powerTileEffect != EPowerTileEffectType.BoxBookCombo && travelBlock[1].BlockType != EBlockType.PowerTileSpellbook)
						{
							ClearBlock ((int)this.travelBlock [1].position.x, (int)this.travelBlock [1].position.y, 0.0f, this.travelBlock [0].BlockType, this.travelBlock [1].ColorType);
						}
						
						else
						{
							ClearBlock((int)this.travelBlock [1].position.x, (int)this.travelBlock [1].position.y, 0.0f, this.travelBlock [0].BlockType, this.travelBlock [1].targetType);
						}
					}
				}
				//check powery tiles that were switched with another powery tile
				else if (this.travelBlock [0].isPowerTile () && this.travelBlock [1].isPowerTile () && !heftyBoosterActive)
				{
					// Two swapped power tiles always count as one earned special combo and a found
					// clear, even if the type pairing below matches no case.
					specialCombosEarned++;
					found = true;
					// The pairing is symmetric, and the combo effect lands on travelBlock[1] with
					// [0] set to None. The one exception is two giftboxes, where both sides get
					// BoxBoxCombo. Pairings with no case, such as spellbook with a non-spellbook,
					// leave both effects unchanged.
					switch (this.travelBlock [0].BlockType)
					{
					case EBlockType.PowerTileHorizontal:
					case EBlockType.PowerTileVertical:
						switch (this.travelBlock [1].BlockType)
						{
						case EBlockType.PowerTileHorizontal:
						case EBlockType.PowerTileVertical:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotPotCombo;
							break;
						case EBlockType.PowerTileGiftbox:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotBoxCombo;
							break;
						case EBlockType.TNT:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotTNTCombo;
							break;
						}
						break;
					case EBlockType.PowerTileGiftbox:
						switch (this.travelBlock [1].BlockType)
						{
						case EBlockType.PowerTileHorizontal:
						case EBlockType.PowerTileVertical:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotBoxCombo;
							break;
						case EBlockType.PowerTileGiftbox:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.BoxBoxCombo;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BoxBoxCombo;
							break;
						case EBlockType.TNT:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BoxTNTCombo;
							break;
						}
						break;
					case EBlockType.TNT:
						switch (this.travelBlock [1].BlockType)
						{
						case EBlockType.PowerTileHorizontal:
						case EBlockType.PowerTileVertical:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.PotTNTCombo;
							break;
						case EBlockType.PowerTileGiftbox:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BoxTNTCombo;
							break;
						}
						break;
					case EBlockType.PowerTileSpellbook:
						switch (this.travelBlock [1].BlockType)
						{
						case EBlockType.PowerTileSpellbook:
							this.travelBlock [0]._powerTileEffect = EPowerTileEffectType.None;
							this.travelBlock [1]._powerTileEffect = EPowerTileEffectType.BookBookCombo;
							break;
						}
						break;
					}
					Debug.Log ("[0]: " + this.travelBlock [0].BlockType.ToString() + " [1]: " + this.travelBlock [1].BlockType.ToString());
					// Both sides are cleared with the partner's type as destroyer, and only where
					// IsBlockDestroyableByPowerTile allows.
					if (IsBlockDestroyableByPowerTile((int)this.travelBlock [0].position.x, (int)this.travelBlock [0].position.y))
						ClearBlock ((int)this.travelBlock [0].position.x, (int)this.travelBlock [0].position.y, 0.0f, this.travelBlock [1].BlockType, this.travelBlock [0].ColorType);
					if (IsBlockDestroyableByPowerTile((int)this.travelBlock [1].position.x, (int)this.travelBlock [1].position.y))
						ClearBlock ((int)this.travelBlock [1].position.x, (int)this.travelBlock [1].position.y, 0.0f, this.travelBlock [0].BlockType, this.travelBlock [1].ColorType);
				}
			}
		}
		
		// Scans each column bottom-up in index order. numMatchingBlocks counts the current run of
		// equal ColorType. A run can only start when both the previous and the current cell are
		// usable. After that, only each new cell must be usable.
		for (int gridX = 0; gridX < this.gridX; gridX++)
		{
			int numMatchingBlocks = 1;
			EColorType gemColor = BlockGrid [gridX, 0].ColorType;
			for (int gridY = 1; gridY < this.gridY; gridY++)
			{
				if (numMatchingBlocks == 1 && BlockGrid [gridX, gridY].ColorType == gemColor && !BlockGrid [gridX, gridY].CannotUseToMatch() && !BlockGrid[gridX, gridY - 1].CannotUseToMatch())
					numMatchingBlocks++;
				else if (numMatchingBlocks > 1 && BlockGrid [gridX, gridY].ColorType == gemColor && !BlockGrid [gridX, gridY].CannotUseToMatch())
					numMatchingBlocks++;
				else
				{
					// A run ends at gridY - 1 when the current cell breaks it. The run's cells are
					// gridY - 1 down to gridY - numMatchingBlocks. For example, a run of 3 ended
					// at gridY = 5 covers rows 4, 3 and 2.
					if (numMatchingBlocks >= 3)
					{
						found = true;
						for (int index = 1; index < numMatchingBlocks + 1; index++)
						{
							if (IsBlockDestroyable (gridX, gridY - index))
							{
								ClearBlock (gridX, gridY - index, 0.0f, EBlockType.RegularTile, EColorType.None);
								AttemptToChangeLeechedTiles(gridX, gridY - index, numMatchingBlocks, gemColor);
							}
						}
						List<tileCoordinate> tempList = new List<tileCoordinate>();
						// CheckIntersections receives the run's colour and row span and fills
						// tempList. Its return value feeds the power-move choice below.
						int intersections = CheckIntersections (gemColor, gridX, gridY - numMatchingBlocks, gridY - 1,tempList);
						// The priority is a run longer than 4, then an intersection count above 4,
						// then a count of 3 or 4, then a plain run of 4. A run of 3 with a count
						// under 3 creates no power move. Column matches add no chain score of
						// their own.
						if(numMatchingBlocks > 4)
						{
							HandlePowerMove(PowerMove.FiveOrMorePerColumn, tempList);
						}
						else if(intersections > 4)
						{
							HandlePowerMove(PowerMove.FiveOrMorePerRow, tempList);
						}
						else if(intersections == 3 || intersections == 4)
						{
							HandlePowerMove(PowerMove.Intersection, tempList);
						}
						else if (intersections < 3 && numMatchingBlocks == 4)
						{
							HandlePowerMove(PowerMove.FourPerColumn, tempList);
						}
					}
					// The cell that broke the run starts the next one with its own colour, even if
					// it cannot be used to match.
					gemColor = BlockGrid [gridX, gridY].ColorType;
					numMatchingBlocks = 1;
				}
			}
			// This handles a run still open when the column ends. Outside the inner loop, gridY
			// names the field, so the run occupies the top numMatchingBlocks rows of the column.
			if (numMatchingBlocks >= 3 && !BlockGrid[gridX, gridY - 1].CannotUseToMatch())
			{
				found = true;
				for (int index = 1; index < numMatchingBlocks + 1; index++)
				{
					if (IsBlockDestroyable (gridX, this.gridY - index))
					{
						ClearBlock (gridX, this.gridY - index, 0.0f, EBlockType.RegularTile, EColorType.None);
						AttemptToChangeLeechedTiles(gridX, gridY - index, numMatchingBlocks, gemColor);
					}
				}
				List<tileCoordinate> tempList = new List<tileCoordinate>();
				int intersections = CheckIntersections (gemColor, gridX, gridY - numMatchingBlocks, gridY - 1,tempList);
				if(numMatchingBlocks > 4)
				{
					HandlePowerMove(PowerMove.FiveOrMorePerColumn, tempList);
				}
				else if(intersections > 4)
				{
					HandlePowerMove(PowerMove.FiveOrMorePerRow, tempList);
				}
				else if (intersections == 3 || intersections == 4)
				{
					HandlePowerMove(PowerMove.Intersection, tempList);
				}
				else if (intersections < 3 && numMatchingBlocks == 4)
				{
					HandlePowerMove(PowerMove.FourPerColumn, tempList);
				}
			}
		}
		
		// Look through each row for matches
		for (int gridY = 0; gridY < this.gridY; gridY++)
		{
			int numMatchingBlocks = 1;
			EColorType gemType = BlockGrid [0, gridY].ColorType; //start with the first one
			for (int gridX = 1; gridX < this.gridX; gridX++)
			{
				if (numMatchingBlocks == 1 && BlockGrid [gridX, gridY].ColorType == gemType && !BlockGrid [gridX, gridY].CannotUseToMatch() && !BlockGrid[gridX - 1, gridY].CannotUseToMatch())
					numMatchingBlocks++;
				else if (numMatchingBlocks > 1 && BlockGrid [gridX, gridY].ColorType == gemType && !BlockGrid [gridX, gridY].CannotUseToMatch())
					numMatchingBlocks++;
				else
				{
					if (numMatchingBlocks >= 3)
					{
						found = true;
						int chainScore = 0;
						for (int index = 1; index < numMatchingBlocks + 1; index++)
						{
							if (IsBlockDestroyable (gridX - index, gridY))
							{
								chainScore += numMatchingBlocks * scoreData_.baseTileValue * this.chainNumber;
								ClearBlock (gridX - index, gridY, 0.0f, EBlockType.RegularTile, EColorType.None);
								chainScore += scoreGrid[gridX - index, gridY];
								scoreGrid[gridX - index, gridY] = 0;
								AttemptToChangeLeechedTiles(gridX - index, gridY, numMatchingBlocks, gemType);
							}
						}
						// The whole chain score is put on one cell near the middle of the run. For
						// a run of 3 ending at gridX - 1, (3 + 1) / 2 = 2 selects gridX - 2, the
						// centre. For a run of 4, the same index selects the second cell from the
						// right.
						scoreGrid[gridX - ((numMatchingBlocks + 1) / 2), gridY] += chainScore;
						if (numMatchingBlocks >= 4)
						{
							// Row power moves depend only on run length. Runs of 5 or more become
							// FiveOrMorePerRow, and runs of 4 become FourPerRow. The list holds
							// every cell of the run.
							List<tileCoordinate> tempList = new List<tileCoordinate>();
							for (int index = 1; index < numMatchingBlocks + 1; index++)
							{
								tempList.Add(new tileCoordinate(gridX - index, gridY));
							}
							if(numMatchingBlocks > 4)
							{
								HandlePowerMove(PowerMove.FiveOrMorePerRow, tempList);
							}
							else if(numMatchingBlocks == 4)
							{
								HandlePowerMove(PowerMove.FourPerRow, tempList);
							}
						}
					}
					gemType = BlockGrid [gridX, gridY].ColorType;
					numMatchingBlocks = 1;
				}
			}
			// This handles a row run still open at the right edge, using this.gridX to index back
			// from the last column.
			if (numMatchingBlocks >= 3 && !BlockGrid [this.gridX - 1, gridY].CannotUseToMatch())
			{
				found = true;
				int chainScore = 0;
				for (int index = 1; index < numMatchingBlocks + 1; index++)
				{
					if (IsBlockDestroyable (this.gridX - index, gridY))
					{
						chainScore += numMatchingBlocks * scoreData_.baseTileValue * this.chainNumber;
						ClearBlock (this.gridX - index, gridY, 0.0f, EBlockType.RegularTile, EColorType.None);
						chainScore += scoreGrid[this.gridX - index, gridY];
						scoreGrid[this.gridX - index, gridY] = 0;
						AttemptToChangeLeechedTiles(this.gridX - index, gridY, numMatchingBlocks, gemType);
					}
				}
				scoreGrid[this.gridX - ((numMatchingBlocks + 1) / 2), gridY] += chainScore;
				if (numMatchingBlocks >= 4)
				{
					List<tileCoordinate> tempList = new List<tileCoordinate>();
					for (int index = 1; index < numMatchingBlocks + 1; index++)
					{
						tempList.Add(new tileCoordinate(this.gridX - index, gridY));
					}
					if(numMatchingBlocks > 4)
					{
						HandlePowerMove(PowerMove.FiveOrMorePerRow, tempList);
					}
					else if(numMatchingBlocks == 4)
					{
						HandlePowerMove(PowerMove.FourPerRow, tempList);
					}
				}
			}
		}
		
		//Else if move caused PowerTile to be summoned by concurrent matches
		
		for (int gridX = 0; gridX < this.gridX; gridX++)
		{
			for (int gridY = 0; gridY < this.gridY; gridY++)
			{
				// Delay variants of giftbox and spellbook are cleared as soon as they are seen.
				// Their presence alone counts as a found clear.
				if (BlockGrid [gridX, gridY].BlockType == EBlockType.PowerTileGiftboxDelay ||
				    BlockGrid [gridX, gridY].BlockType == EBlockType.PowerTileSpellbookDelay)
				{
					found = true;
					ClearBlock (gridX, gridY, 0.0f, EBlockType.RegularTile, EColorType.None);
				}
			}
		}
		
		// Pending power tiles fire only after all matches of this pass are cleared. The list is
		// emptied so that each one triggers exactly once.
		for (int i = 0; i < powerTilesPendingRemoval.Count; i++) {
			TriggerSpecialTile(powerTilesPendingRemoval[i].coords.x, powerTilesPendingRemoval[i].coords.y, powerTilesPendingRemoval[i].colorType, powerTilesPendingRemoval[i].delayTime);
		}
		powerTilesPendingRemoval.Clear();

		//Now handle Special Tiles
		for (int gridX = 0; gridX < this.gridX; gridX++)
		{
			for (int gridY = 0; gridY < this.gridY; gridY++)
			{
				// A flower resting directly on a same-coloured basket in the next row clears the
				// basket. It also removes every mushroom of that colour. The reverse stacking is
				// checked just below.
				if(BlockGrid[gridX, gridY].BlockType == EBlockType.Flowers && gridY+1 < this.gridY
				   && BlockGrid[gridX, gridY + 1].BlockType == EBlockType.Basket
				   && BlockGrid[gridX, gridY].ColorType == BlockGrid[gridX, gridY + 1].ColorType)
				{
					found = true;
					ClearBlock (gridX, gridY + 1, 0.0f, (EBlockType)BlockGrid[gridX, gridY + 1].BlockType, EColorType.None);
					RemoveAllMushrooms(BlockGrid[gridX, gridY].ColorType);
				}
				
				if(BlockGrid[gridX, gridY].BlockType == EBlockType.Basket && gridY+1 < this.gridY
				   && BlockGrid[gridX, gridY + 1].BlockType == EBlockType.Flowers
				   && BlockGrid[gridX, gridY].ColorType == BlockGrid[gridX, gridY + 1].ColorType)
				{
					found = true;
					ClearBlock (gridX, gridY, 0.0f, (EBlockType)BlockGrid[gridX, gridY + 1].BlockType, EColorType.None);
					RemoveAllMushrooms(BlockGrid[gridX, gridY].ColorType);
				}
			}
		}

		// This is the horizontal form of the same flower–basket pairing, checking each cell
		// against its right-hand neighbour.
		for (int gridY = 0; gridY < this.gridY; gridY++)
		{
			for (int gridX = 0; gridX < this.gridX; gridX++)
			{
				if(BlockGrid[gridX, gridY].BlockType == EBlockType.Flowers && gridX+1 < this.gridX
				   && BlockGrid[gridX + 1, gridY].BlockType == EBlockType.Basket
				   && BlockGrid[gridX, gridY].ColorType == BlockGrid[gridX + 1, gridY].ColorType)
				{
					found = true;
					ClearBlock (gridX + 1, gridY, 0.0f, (EBlockType)BlockGrid[gridX + 1, gridY].BlockType, EColorType.None);
					RemoveAllMushrooms(BlockGrid[gridX, gridY].ColorType);
				}
				
				if(BlockGrid[gridX, gridY].BlockType == EBlockType.Basket && gridX+1 < this.gridX
				   && BlockGrid[gridX + 1, gridY].BlockType == EBlockType.Flowers
				   && BlockGrid[gridX, gridY].ColorType == BlockGrid[gridX + 1, gridY].ColorType)
				{
					found = true;
					ClearBlock (gridX, gridY, 0.0f, (EBlockType)BlockGrid[gridX + 1, gridY].BlockType, EColorType.None);
					RemoveAllMushrooms(BlockGrid [gridX, gridY].ColorType);
				}
			}
		}
		
		// Exit cells are only checked after a clear or right after falling, so tiles that have
		// reached an exit are removed once the board has moved.
		if (found || this.prevState == MatchThreeGameState.Falling)
		{
			if (fakeFallParent != null)
			{
				// The fake fall's motion values are reset before its parent object is destroyed.
				fakeFallAcc = 0.0f;
				fakeFallVel = 0.0f;
				fakeFallDist = 0.0f;
				Destroy(fakeFallParent);
			}
			
			for(int i = 0; i < exitList.Count; i++)
			{
				// An exit cell is cleared only if the block type on it is listed in exitTypes. Any
				// such clear also counts as found.
				if(exitTypes.Contains((EBlockType)BlockGrid[exitList[i].x, exitList[i].y].BlockType))
				{
					found = true;
					Debug.Log("!!!!!!!!!   BlockType: " + BlockGrid[exitList[i].x, exitList[i].y].BlockType);
					ClearBlock(exitList[i].x, exitList[i].y, 0.0f, (EBlockType)BlockGrid[exitList[i].x, exitList[i].y].BlockType, EColorType.None);
				}
					
			}
			
			if(fakeFallParent != null)
			{
				// If a fake fall parent exists at this point, it is placed 2 units below
				// gridStartPoint.z, and its render queue is refreshed in reverse z order.
				fakeFallParent.transform.position = new Vector3(0.0f, 0.0f, this.gridStartPoint.z - 2.0f);
				UpdateRenderQueueReverseZ(fakeFallParent, true);
			}
		}
		
		// An active hefty booster forces the pass to count as a match and is used up. This way its
		// move resolves instead of reverting.
		if (heftyBoosterActive == true)
		{
			found = true;
			heftyBoosterActive = false;
		}
		
		if (!found)
		{
			// Swapping blocks back if the last swap didnt make a match
			if (revertBadMoves) {
				// Only a pass that directly follows a player swap reverts. The chain counter is
				// stepped back, the bad-swipe sound plays and the round is marked as failed.
				if (prevState == MatchThreeGameState.ResolveMoves)
				{
					this.moveTimeElapsed = 0.0f;
					prevState = moveState;
					StartRevert();
					moveState = MatchThreeGameState.RevertMoves;

					this.chainNumber--;			
					CreateTimedAudioClip (swipeBad, 0.0f);

					roundSucceeded = false;
				}
				else
				{
					// Any other pass that finds nothing means the cascade has settled. Input state
					// resets and the tutorial hears boardSettle.
					this.prevState = this.moveState;
					this.moveState = MatchThreeGameState.None;
					
					this.dragCount = 0;

					tutorialDialog.ProcessTrigger(TutorialData.TriggerType.boardSettle);

					// chainNumber counts the final empty pass too, so a value of 7 means six
					// clearing passes. In time-attack levels, long chains also add one hourglass
					// to generate.
					if (chainNumber > 6)
					{
						animHelper.Trigger(EGalsafenAnimTriggers.SixChain);

						//+1 extra except on initialization chain
						if (activeLevel.setting.levelType == ELevelType.TimeAttack)
						{
							generateHourGlassCount++;
						}
					}
					else if (chainNumber > 3)
					{
						animHelper.Trigger(EGalsafenAnimTriggers.ThreeChain);
						
						//+1 extra except on initialization chain
						if (activeLevel.setting.levelType == ELevelType.TimeAttack)
						{
							generateHourGlassCount++;
						}
					}

					// A settled board ends the round when it succeeded or a block-clear booster
					// was used. It does not end the round during the power-block clear or on the
					// last check after a firework.
					if (roundSucceeded || usedBlockClearBooster)
					{
						if (endGameState != EndGameState.PowerBlockClear && !lastCheckAfterFirework)
						{
							EndRound ();
						}
					}
				}		
			}
			else {
				// Without reverting, a swap with no match simply settles. No chain animations or
				// round end happen on this path.
				this.prevState = this.moveState;
				this.moveState = MatchThreeGameState.None;
				
				this.dragCount = 0;

				tutorialDialog.ProcessTrigger(TutorialData.TriggerType.boardSettle);
			}
		}
		else
		{
			tutorialDialog.ProcessDismiss(TutorialData.DismissType.match);

			// Any power move recorded during this pass picks its own sound. Otherwise the break
			// sound rises with the chain and is capped at the last clip. For example, chain 10
			// with five clips plays clip 4. During party time, clip 0 always plays.
			if (playPowerMatchSound)
			{
				switch (powerMatchSoundType)
				{
				case PowerMove.FourPerRow:
				case PowerMove.FourPerColumn:
					CreateTimedAudioClip(matchFourSound, 0f);
					break;
				case PowerMove.FiveOrMorePerRow:
				case PowerMove.FiveOrMorePerColumn:
					CreateTimedAudioClip(matchFiveSound, 0f);
					break;
				case PowerMove.Intersection:
					CreateTimedAudioClip(matchIntersectionSound, 0f);
					break;
				}
			}
			
			else if (!partyTime) {
				int clipIndex = Mathf.Min(chainNumber - 1, blockBreakSounds.GetLength(0) - 1);
				CreateTimedAudioClip (blockBreakSounds[clipIndex], 0f);
			}
			else
			{
				CreateTimedAudioClip(blockBreakSounds[0], 0f);
			}
			
			switch (activeLevel.setting.limitType)
			{
			case ELimitType.MoveLimit:
				// A move is only charged when both swap tiles are still set, which only holds on
				// the pass that resolves the player's swap.
				if (this.travelBlock [0] != null && this.travelBlock [1] != null)
				{
					remainingLimit--;
				}
				break;
			}
			
			if (this.travelBlock != null && this.travelBlock.Length > 1)
			{
				if (this.travelBlock [0] != null && this.travelBlock [1] != null)
				//incriment this if they are normals, or powerblocks have been used and not in hefty
					movesUsed++;

				// Nulling the swap here keeps later cascade passes from charging moves again or
				// re-running the swap combos.
				this.travelBlock [0] = null;
				this.travelBlock [1] = null;
			}
			
			this.moveTimeElapsed = 0.0f;
			this.prevState = this.moveState;
			// The next state is FadeBlocks. The score and coin grids gathered in this pass are
			// added to the totals now, and every selection is cleared.
			this.moveState = MatchThreeGameState.FadeBlocks;
			this.ClearHint ();
			AddScoreGridToTotalScore();
			AddCoinGridToTotalCoins();
			this.dragCount = 0;
			addParticleEffects ();

			for (int gridX = 0; gridX < this.gridX; gridX++)
			{
				for (int gridY = 0; gridY < this.gridY; gridY++)
				{
					BlockGrid [gridX, gridY].selected = false;
				}
			}
		}

		// The falling-block list is emptied on every pass that gets past the UI check, whatever
		// was found.
		fallingBlocks.Clear();
	}
	
	/// <summary>
	/// Turns the MeshCollider on WellBlocker on when shouldDisable is true and off otherwise.
	/// </summary>
	void disableSceneInteraction(bool shouldDisable)
	{
		if (shouldDisable)
		{
			((MeshCollider)WellBlocker.GetComponent<MeshCollider>()).enabled = true;
		}
		else
		{
			((MeshCollider)WellBlocker.GetComponent<MeshCollider>()).enabled = false;
		}
	}
	
	void OnGUI()
	{
		// If it is distribution mode then all the buttons are disabled.
		// Prevents player from cheating their way to the top of the leaderboard.
		if (GameData.Instance.IsDistribution)
		{
			// In distribution builds, only a button placed far above the screen is drawn and
			// nothing else runs.
			if (GUI.Button (new Rect (200, -1000, 125, 25), "DO NOTHING"))
			{
				// Do nothing
			}
			return;
		}
		
		string scaleformStateInfo;

		if (sfUI.IsUIActive( ScaleformUI.UIScreen.PopUps ))
		{
			scaleformStateInfo = " PU=" + sfUI.GetActivePopup();
		} 
		else 
		{
			scaleformStateInfo = String.Empty;
		}

		// Shows the current and previous Scaleform state, plus the active pop-up when one is open.
		string UIState = "UI=" + sfUI.getScaleformState() + "Prev" + sfUI.getLastScaleformState() + scaleformStateInfo;
		GUI.Button (new Rect(500, 0, 350, 50), UIState);
		
		if (showCheats)
		{
			if (GUI.Button(new Rect(200, 0, 125, 25), "Hide Cheats"))
			{
				showCheats = false;
			}
			if (GUI.Button(new Rect(200, 25, 125, 25), "(Un)Lock Boosters"))
			{
				// The lock state of Papa decides the direction. If it is locked, all eight
				// boosters are unlocked. If not, all eight are zeroed and locked, and then
				// UnlockBoosters runs before the booster UI is rebuilt.
				if (GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Papa].isLocked)
				{
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Papa].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Miner].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Jokey].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Farmer].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Handy].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Hefty].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Timber].isLocked = false; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Greedy].isLocked = false; 
					SetupBoosterUI();
				}
				else
				{
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Papa].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Miner].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Jokey].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Farmer].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Handy].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Hefty].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Timber].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Greedy].boosterCount = 0;
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Papa].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Miner].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Jokey].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Farmer].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Handy].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Hefty].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Timber].isLocked = true; 
					GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Greedy].isLocked = true;
					UnlockBoosters();
					SetupBoosterUI();
				}
			}
			if (GUI.Button(new Rect(200, 50, 125, 25), "Remove Moves"))
			{
				// Removes two moves but never goes below one. For example, 5 becomes 3, and 2
				// becomes 1.
				if (remainingLimit >= 3)
				{
					remainingLimit = (remainingLimit - 2);
				}
				else
				{
					remainingLimit = 1;
				}
			}
			if (GUI.Button(new Rect(200, 75, 50, 25), "50"))
			{
				pointsTotal += 50;
				if (sfUI)
				{
					sfUI.UpdateHUDScore( pointsTotal );
				}
			}
			if (GUI.Button(new Rect(250, 75, 75, 25), "1000 Points"))
			{
				pointsTotal += 1000;
				if (sfUI)
				{
					sfUI.UpdateHUDScore( pointsTotal );
				}
			}
			if (GUI.Button (new Rect (200, 100, 125, 25), "Win"))
			{
				// The score is raised just past the one-star threshold if it is short of it. The
				// state then jumps straight to the win animation.
				if(pointsTotal < activeLevel.setting.score1Star)
				{
					pointsTotal = activeLevel.setting.score1Star + 1;
					if (sfUI)
					{
						sfUI.UpdateHUDScore( pointsTotal );
					}
				}
				moveState = MatchThreeGameState.PlayingWinAnimation;
				partyTime = true;

				// The banner and stinger only play when moves remain in a move-limited level or
				// power blocks are still on the board.
				if (((activeLevel.setting.limitType == ELimitType.MoveLimit && remainingLimit > 0)
				     || PowerBlocksRemaining()))
				{
					chainBanner.PlayPhrase(EBannerPhrases.Phrase5);
					CreateStinger(partyTimeSound);
				}
			}
		}
		else
		{
			if (GUI.Button(new Rect(200, 0, 125, 25), "Show Cheats"))
			{
				showCheats = true;
			}
		}

		// This is set after every button here has been drawn, so it only tints GUI drawn
		// afterwards.
		GUI.backgroundColor = Color.magenta;
    }
}
