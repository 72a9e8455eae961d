/*
 * Runs the end of each turn and the end of a level for the match-three board, and applies
 * boosters. EndRound decides win, fail or continue. On continue it spreads ants and flood, queues
 * forced tiles, checks for stalemate and refreshes the Timber booster. PostLevelCelebration
 * records an end-game state and mode by level type; the clear, generation and firework methods
 * change random cells and return false when nothing qualifies. BlockGrid, propertiesGrid,
 * BackGrid, scoreGrid and moveState are shared by all of them. EndHandyBooster and
 * EndTimberBooster set usedBlockClearBooster, which makes the next EndRound skip hazard spread and
 * is then reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour {
	
	/// <summary>
	/// Reports whether any tile in the enum range PowerTileHorizontal..PowerTileSpellbook, or any
	/// TNT, can still be destroyed. It uses the same filter as PowerBlockClear, so true here means
	/// PowerBlockClear will find a target.
	/// </summary>
	public bool PowerBlocksRemaining() {
		
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (BlockGrid[x, y].BlockType >= EBlockType.PowerTileHorizontal && BlockGrid[x, y].BlockType <= EBlockType.PowerTileSpellbook
				    || BlockGrid[x, y].BlockType == EBlockType.TNT) {
					
					if (IsBlockDestroyable(x, y)) {
						
						// A walled cell whose fore piece is ice with a number above 0 is passed
						// over; the same cell with number 0 still counts.
						if (BlockGrid[x, y].wall) {
							if (BlockGrid[x, y].ForePiece.blockType == EBlockType.Ice) {
								if (BlockGrid[x ,y].ForePiece.number > 0) {
									continue;
								}
							}
						}
						
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Picks one qualifying power tile or TNT at random and clears it at once with zero delay,
	/// passing the tile's own block type to ClearBlock. Each call removes a single special tile and
	/// returns false when none qualify.
	/// </summary>
	public bool PowerBlockClear() {
		
		List<MatchThreeBlock> powerBlockList = new List<MatchThreeBlock>();
		//find all power tiles
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (BlockGrid[x, y].BlockType >= EBlockType.PowerTileHorizontal && BlockGrid[x, y].BlockType <= EBlockType.PowerTileSpellbook
				    || BlockGrid[x, y].BlockType == EBlockType.TNT) {
					
					if (IsBlockDestroyable(x, y)) {
						
						if (BlockGrid[x, y].wall) {
							if (BlockGrid[x, y].ForePiece.blockType == EBlockType.Ice) {
								if(BlockGrid[x,y].ForePiece.number > 0) {
									continue;
								}
							}
						}
						powerBlockList.Add(BlockGrid[x, y]);
					}
				}
			}
		}
		
		if (powerBlockList.Count > 0) {
			// Random.Range with int arguments excludes the maximum, so the index is always in
			// 0..Count-1.
			MatchThreeBlock targetBlock = powerBlockList.ElementAt(Random.Range(0, powerBlockList.Count));
			// position holds grid coordinates as floats; the casts truncate them back to array
			// indices.
			int targetX = (int)targetBlock.position.x;
			int targetY = (int)targetBlock.position.y;

			ClearBlock(targetX, targetY, 0f, targetBlock.BlockType, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
			return true;
		}
		
		
		powerBlockList.Clear();
		return false;
	}
	
	/// <summary>
	/// Makes up to eight random probes for a destroyable regular tile. The first hit becomes a
	/// horizontal or vertical line tile of the same color, with a 50/50 choice, and that cell's
	/// score gains PowerTileGen. If all eight probes miss, it returns false, even when a regular
	/// tile exists elsewhere.
	/// </summary>
	public bool PowerBlockGeneration(int num) {
		for (int i = 0; i < 8; i++) {
			int x = UnityEngine.Random.Range(0, gridX);
			int y = UnityEngine.Random.Range(0, gridY);
			if (BlockGrid[x, y].BlockType == EBlockType.RegularTile && IsBlockDestroyable(x, y)) {
				// Range(0, 2) yields only 0 or 1.
				int colorType = UnityEngine.Random.Range(0, 2);
				if (colorType == 0) {
					BlockGrid[x, y].SetTransformBlock(0.6f, EBlockType.PowerTileHorizontal, BlockGrid[x, y].ColorType);

				} else {
					BlockGrid[x, y].SetTransformBlock(0.6f, EBlockType.PowerTileVertical, BlockGrid[x, y].ColorType);
				}
				scoreGrid[x, y] += scoreData_.PowerTileGen;
				CreateSpriteEffectParticle(ESpriteEffectType.Transition, x, y, 0.0f, 0.5f, Color.white, true, true, 1f, 1f, 0f, 0f, 0f, false, false);
				CreateTimedAudioClip(tileConvertSound, 0.5f);
				return true;
			}
		}
		
		return false;
	}
	
	public MatchThreeBlock GetBlock(int x, int y) {
		return BlockGrid[x, y];
	}
	
	public BackBlock GetBackBlock(int x, int y) {
		return BackGrid[x, y];
	}
	
	/// <summary>
	/// Collects every destroyable firework, then clears all of them in random order with staggered
	/// delays. The n-th pick waits 0.15*n + 0.6 seconds, so three fireworks go off at 0.75, 0.9 and
	/// 1.05 s. Returns whether any firework was found.
	/// </summary>
	public bool TriggerFireworkBlocks() {
		
		bool foundOne = false;
		//find all fireworks
		List<MatchThreeBlock> targetList = new List<MatchThreeBlock>();
		
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (BlockGrid[x, y].BlockType == EBlockType.Firework && IsBlockDestroyable(x, y)) {
					targetList.Add(BlockGrid[x, y]);
				}
			}
		}
		
		int counter = 0;
		while (targetList.Count > 0) {
			
			counter++;
			
			MatchThreeBlock targetBlock = targetList.ElementAt(Random.Range(0, targetList.Count));
			int targetX = (int)targetBlock.position.x;
			int targetY = (int)targetBlock.position.y;
			
			ClearBlock(targetX, targetY, 0.15f * counter + 0.6f, targetBlock.BlockType, EColorType.None, ParticleEffectType.ParticleEffect_Sparkle, false);
			targetList.Remove (targetBlock);
			foundOne = true;
		}
		
		targetList.Clear();
		
		return foundOne;
	}
	
	/// <summary>
	/// Probes random cells until it finds a destroyable regular tile without an ice fore piece,
	/// then turns it into a same-colored firework and returns true. A successful probe returns
	/// before count grows. With num = 2 it gives up on the 17th miss, when count becomes 17 &gt;
	/// 16.
	/// </summary>
	public bool FireworkNumBlocks(int num) {
		
		int count = 0;
		for (;;) {
			
			int x = UnityEngine.Random.Range(0, gridX);
			int y = UnityEngine.Random.Range(0, gridY);
			
			if (BlockGrid[x, y].BlockType == EBlockType.RegularTile && IsBlockDestroyable(x, y)) {
				
				if (BlockGrid[x ,y].ForePiece.blockType != EBlockType.Ice){
					BlockGrid[x, y].SetTransformBlock(0.6f, EBlockType.Firework, BlockGrid[x, y].ColorType);
					CreateTimedAudioClip(bloomAppear, 0.5f);
					CreateSpriteEffectParticle(ESpriteEffectType.Transition, x, y, 0.0f, 0.5f, Color.white, true, true, 1f, 1f, 0f, 0f, 0f, false, false);
					return true;
				}
			}
			
			count++;
			if (count > num * 8) {
				return false;
			}
		}
	}
	
	/// <summary>
	/// First checks that at least one destroyable, non-iced regular tile exists. The random loop's
	/// test is looser than this scan, so the scanned cell guarantees that loop has a cell it can
	/// accept.
	/// </summary>
	public bool FireworkAllBlocks() {
		
		bool rBlocksExist = false;
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (BlockGrid[x, y].BlockType == EBlockType.RegularTile && IsBlockDestroyable(x, y)) {
					
					if (BlockGrid[x ,y].ForePiece.blockType == EBlockType.Ice) {

						continue;
					}
					
					rBlocksExist = true;
					// break only leaves the inner y loop; the outer x loop keeps going, which does
					// not change rBlocksExist.
					break;
				}
			}
		}
		
		if (!rBlocksExist) {
			return false;
		}
		
		for (;;) {
			
			int x = UnityEngine.Random.Range(0, gridX);
			int y = UnityEngine.Random.Range(0, gridY);
			if (BlockGrid[x, y].BlockType == EBlockType.RegularTile && IsBlockDestroyable(x, y)) {
				BlockGrid[x, y].SetTransformBlock(0.6f, EBlockType.Firework, BlockGrid[x, y].ColorType);
				CreateTimedAudioClip(bloomAppear, 0.5f);
				CreateSpriteEffectParticle(ESpriteEffectType.Transition, x, y, 0.0f, 0.5f, Color.white, true, true, 1f, 1f, 0f, 0f, 0f, false, false);
				return true;
			}
		}
	}

	/// <summary>
	/// Called after a move resolves. A win takes priority over a fail. Otherwise hazards spread,
	/// stalemate is checked and the inactivity timer resets. Chain banners and the anxious
	/// animation then follow for any outcome that is not a fail.
	/// </summary>
	void EndRound() {
		
		if (checkVictoryConditions()) {	
			
			moveState = MatchThreeGameState.PlayingWinAnimation;
			partyTime = true;
			partyTimeRemainingLimit = remainingLimit;
			
			// The party-time banner and stinger play only when something is left to celebrate
			// with: moves remaining on a move-limited level, or a destroyable power tile on the
			// board.
			if ((activeLevel.setting.limitType == ELimitType.MoveLimit && remainingLimit > 0) || PowerBlocksRemaining()) {
				chainBanner.PlayPhrase(EBannerPhrases.Phrase5);
				CreateStinger(partyTimeSound);
			}

			
		} else if (checkFail()) {
			moveState = MatchThreeGameState.Fail;
		} else {
			
			// Hazards spread only after an ordinary move; a turn spent on a block-clear booster or
			// a reshuffle skips it. Both flags are reset right after, so the skip lasts one round.
			if (!usedBlockClearBooster && !reshuffledBoard) {		

				RootsSpread(EBlockType.Ants, true);
				// Ants spread every qualifying round, but flood spreads only when no root was
				// cleared this round.
				if (!hasARootClearedThisRound) { RootsSpread(EBlockType.Flood, true); }
				// spawnTimer is a quarter of the level limit (right shift by 2). With limit 20 it
				// is 5, so while morningSunCount lasts, a yellow horizontal line tile is queued
				// whenever remainingLimit is a multiple of 5.
				int spawnTimer = activeLevel.setting.limit >> 2;
				if (morningSunCount > 0 && remainingLimit % spawnTimer == 0) {
					// forcedBlocks is created on first use, and each queued piece also increments
					// forcedShuffleCount.
					if(forcedBlocks == null){
						forcedBlocks = new List<PuzzlePiece>();
					}
					forcedBlocks.Add(new PuzzlePiece(EBlockType.PowerTileHorizontal, 0, EColorType.Yellow));
					morningSunCount--;
					forcedShuffleCount++;
				}
			}
			
			usedBlockClearBooster = false;
			reshuffledBoard = false;

			// With no hint move left, the board either enters Stalemate for a reshuffle or, if no
			// reshuffle is possible, fails with noValidMoves set. The stalemate popup is shown
			// only if no popup screen is already active.
			if (!FindHint()) {
				//no valid moves left

				if (ReshufflePossible()) {

					if (!sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps)) {
						sfUI.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.Stalemate);
						// The level number passed is the zero-based selected index plus one.
						sfUI.ShowPopup(PopUps.Popup.IntroMessage, this, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1);
					}
	
					stalemateStage = 0;
				
					moveState = MatchThreeGameState.Stalemate;
				} else {
					
					noValidMoves = true;
					moveState = MatchThreeGameState.Fail;
				}
			} 
			
			//post move timer

			inactivityTimer = (float)inactivityTimerTotal;
		
			// For an unlocked Timber booster, UpdateBoosterUI receives -1 when the board holds no
			// Timber target.
			if (!GameData.Instance.Boosters[(int)BoosterInfo.BoosterType.Timber].isLocked) {	
				if (!CheckForTimberTargets()) {
					UpdateBoosterUI(BoosterInfo.BoosterType.Timber, -1);
				}
			}
		}

		// Chains of 4 to 7 map to Phrase0..Phrase3, and 8 or more to Phrase4. Chains below 4 play
		// nothing, and nothing plays during party time or after a fail.
		if (!partyTime && moveState != MatchThreeGameState.Fail) {
			switch (chainNumber) {
			case 4:
				chainBanner.PlayPhrase(EBannerPhrases.Phrase0);  
				break;
			case 5:
				chainBanner.PlayPhrase(EBannerPhrases.Phrase1);
				break;
			case 6:
				chainBanner.PlayPhrase(EBannerPhrases.Phrase2);  
				break;
			case 7:
				chainBanner.PlayPhrase(EBannerPhrases.Phrase3); 
				break;
			default:
				if (chainNumber >= 8) {
					chainBanner.PlayPhrase(EBannerPhrases.Phrase4);
				}
				break;
			}
		}

		// On move-limited levels with fewer than 6 moves left, the anxious animation plays unless
		// this is a score level whose score target is already met.
		if (activeLevel.setting.limitType == ELimitType.MoveLimit && remainingLimit < 6 && moveState != MatchThreeGameState.Fail) {
			if (activeLevel.setting.victoryType != EVictoryType.Score || ( activeLevel.setting.victoryType == EVictoryType.Score && !checkVictoryScore() )) {
				animHelper.Trigger(EGalsafenAnimTriggers.Anxious);
			}
		}

	}
	
	/// <summary>
	/// Starts the end-of-level sequence. It clears the hint, stamps the start time, records the
	/// moves left (0 on levels without a move limit) and picks an end-game mode by level type.
	/// Score and time attack clear power tiles; Mud, Alchemy and GrowCrops generate line tiles;
	/// Feed spawns fireworks. Other level types leave endGameState and endGameMode unchanged.
	/// </summary>
	public void PostLevelCelebration() {
		
		ClearHint();
		celebrationTime = Time.time;
		
		movesRemaining = (activeLevel.setting.limitType == ELimitType.MoveLimit ? remainingLimit : 0);
		
		switch (activeLevel.setting.levelType) {
		case ELevelType.ScoreAttack:
		case ELevelType.TimeAttack:
			{
				endGameState = EndGameState.PowerBlockClear;
				endGameMode = EndGameMode.PowerBlockClearMode;	
				moveState = MatchThreeGameState.None;
			}
			break;
		case ELevelType.Mud:
		case ELevelType.Alchemy:
		case ELevelType.GrowCrops:
			{
				endGameState = EndGameState.PowerBlockClear;
				endGameMode = EndGameMode.PowerBlockGenerationMode;
				moveState = MatchThreeGameState.None;
			}
			break;
		case ELevelType.Feed:
			{
				endGameState = EndGameState.PowerBlockClear;
				endGameMode = EndGameMode.FireworkNumBlocksMode;
				moveState = MatchThreeGameState.None;
				lastCheckAfterFirework = false;
			}
			break;
		}
		animHelper.Trigger(EGalsafenAnimTriggers.Celebrate);
	}
	
	/// <summary>
	/// Strips the Spawner property from every grid cell.
	/// </summary>
	public void DisableAllSpawners() {
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				if (propertiesGrid[x, y].gTypes.Contains(EGridType.Spawner)) {
					propertiesGrid[x, y].gTypes.Remove(EGridType.Spawner);
				}
			}
		}
	}
	
	/// <summary>
	/// Seals one row into wall. Rows are scanned from the highest y index down to 1, stopping at
	/// the first row that has a cell which is not a regular tile or lacks the Wall property. Row 0
	/// is never scanned, so if every scanned row passes, nothing changes.
	/// </summary>
	public void Quake()	{
	
		int lastUnmaskedBlockIndex = -1;
		
		for (int y = gridY - 1; y > 0; y--) {
			bool unmasked = true;
			for (int x = 0; x < gridX; x++) {
				if(BlockGrid[x, y].BlockType != EBlockType.RegularTile || !propertiesGrid[x, y].gTypes.Contains(EGridType.Wall)) {
					unmasked = false;
					break;
				}
			}
			if (!unmasked) {
				lastUnmaskedBlockIndex = y;
				break;
			}
		}

		if (lastUnmaskedBlockIndex != -1) {
			
			PuzzlePiece emptyPiece = new PuzzlePiece(EBlockType.None, 0, EColorType.None);
			
			for (int x = 0; x < gridX; x++ ) {
				// A cell at y-1 becomes a spawner only if it is not already a wall, gap or
				// spawner, and the cell being sealed below it is neither wall nor gap.
				if (lastUnmaskedBlockIndex - 1 >= 0 && !propertiesGrid[x, lastUnmaskedBlockIndex - 1].gTypes.Contains(EGridType.Wall)
				    && !propertiesGrid[x, lastUnmaskedBlockIndex - 1].gTypes.Contains(EGridType.Gap)
				    && !propertiesGrid[x, lastUnmaskedBlockIndex - 1].gTypes.Contains(EGridType.Spawner) 
				    && !propertiesGrid[x, lastUnmaskedBlockIndex].gTypes.Contains(EGridType.Wall) 
				    && !propertiesGrid[x, lastUnmaskedBlockIndex].gTypes.Contains(EGridType.Gap)) {
						propertiesGrid[x, lastUnmaskedBlockIndex - 1].gTypes.Add(EGridType.Spawner);
				}

				// The property set is replaced by Wall alone and the back, block and fore pieces
				// are set to an empty piece. SetFlagsForSpecialGrid then reapplies the block's
				// flags from the new properties.
				propertiesGrid[x, lastUnmaskedBlockIndex].gTypes.Clear();
				propertiesGrid[x, lastUnmaskedBlockIndex].gTypes.Add(EGridType.Wall);
				if (BackGrid[x, lastUnmaskedBlockIndex] != null) {
					BackGrid[x, lastUnmaskedBlockIndex].piece = emptyPiece;
				}
				
				BlockGrid[x, lastUnmaskedBlockIndex].piece = emptyPiece;
				BlockGrid[x, lastUnmaskedBlockIndex].ForePiece = emptyPiece;
				BlockGrid[x, lastUnmaskedBlockIndex].SetFlagsForSpecialGrid(propertiesGrid[x, lastUnmaskedBlockIndex]);
			}
		
			CreatePuzzleWell();	
			CreateUnmask();
		}
	}
	
	/// <summary>
	/// Unlocks every locked booster whose unlock level is at or below the one-based current level,
	/// and gives it its initial amount. Index i doubles as the BoosterType value, so the Boosters
	/// array must follow the enum order. At selected index 4 (level 5), a booster with unlockLevel
	/// 5 unlocks.
	/// </summary>
	public void UnlockBoosters() {
		
		int currentLevelIndex = GameData.Instance.GetLevelInfo().GetSelectedLevelIndex();
		
		for (int i = 0; i < GameData.Instance.Boosters.Length; i++) {
			
			BoosterInfo.Data data = BoosterInfo.GetDataForType((BoosterInfo.BoosterType)i);
			
			if (GameData.Instance.Boosters[i].isLocked && data != null && currentLevelIndex + 1 >= data.unlockLevel) {
				Debug.Log("Unlocked " + data.type);
				GameData.Instance.Boosters[i].isLocked = false;
				GameData.Instance.Boosters[i].boosterCount = data.initialAmt;
			}
		}
	}
	
	
	/// <summary>
	/// Applies a pre-game booster. Farmer sets every crop tile's number to 3. Papa makes one
	/// colorless spellbook; Jokey makes a random line tile, then a gift box; Miner places three TNT
	/// pieces, preferring distinct colors. All three use random destroyable, non-iced regular tiles
	/// and set types directly, without SetTransformBlock. Returns false when the booster is locked.
	/// </summary>
	public bool PregameBoosters(BoosterInfo.BoosterType inputBoosterType) {
		
		if (GameData.Instance.Boosters[(int)inputBoosterType].isLocked) {
			return false;
		}
		
		if (inputBoosterType == BoosterInfo.BoosterType.Farmer) {
		
			for (int x = 0; x < gridX; x++) {
				for (int y = 0; y < gridY; y++) {
					if (BlockGrid[x, y].BlockType == EBlockType.CropBlueberry || BlockGrid[x, y].BlockType == EBlockType.CropStrawberry 
				    	|| BlockGrid[x, y].BlockType == EBlockType.CropCarrot || BlockGrid[x, y].BlockType == EBlockType.CropPotato) {
						BlockGrid[x, y].SetPieceNumber(3);
					}
				}
			}
			
			return true;
			
		} else {
			
			List<MatchThreeBlock> colorMatchedBlocks = new List<MatchThreeBlock>();
			int powerNum = 0;
			switch (inputBoosterType) {
			case BoosterInfo.BoosterType.Miner:
				powerNum = 3;
				break;
			case BoosterInfo.BoosterType.Jokey:
				powerNum = 2;
				break;
			}
			// dupeTryNum counts rejected same-color candidates across the whole call; once it
			// exceeds 10, Miner accepts duplicate colors.
			int dupeTryNum = 0;
			for(;;) {
				
				int x = UnityEngine.Random.Range(0, gridX);
				int y = UnityEngine.Random.Range(0, gridY);
				
				if (BlockGrid[x, y].BlockType == EBlockType.RegularTile && IsBlockDestroyable(x, y)) {
					
					if (BlockGrid[x, y].ForePiece.blockType == EBlockType.Ice) {
						continue;
					}
					
					// A cell already chosen in this call is skipped, so Jokey and Miner never put
					// two tiles on one cell.
					if (!colorMatchedBlocks.Contains(BlockGrid[x, y])) {
						
						switch (inputBoosterType) {
						case BoosterInfo.BoosterType.Papa:
							{
								BlockGrid[x, y].BlockType = EBlockType.PowerTileSpellbook;
								BlockGrid[x, y].ColorType = EColorType.None;
								colorMatchedBlocks.Clear();
								return true;
							}
						case BoosterInfo.BoosterType.Jokey:
							{
								
								if (colorMatchedBlocks.Count() == 0) {
									int colorType = UnityEngine.Random.Range(0, 2);
									if (colorType == 0) {
										BlockGrid[x, y].BlockType = EBlockType.PowerTileHorizontal;
									} else {
										BlockGrid[x, y].BlockType = EBlockType.PowerTileVertical;
									}
								} else {
									
									BlockGrid[x, y].BlockType = EBlockType.PowerTileGiftbox;
								}

								BlockGrid[x, y].ColorType = BlockGrid[x, y].ColorType;
								colorMatchedBlocks.Add(BlockGrid[x, y]);
								if (colorMatchedBlocks.Count() >= powerNum) {
									colorMatchedBlocks.Clear();
									return true;
								}
								break;
							}
						case BoosterInfo.BoosterType.Miner:
							{
								bool dupeFlag = false;
								for (int i = 0; i < colorMatchedBlocks.Count(); i++) {
									if (BlockGrid[x, y].ColorType == colorMatchedBlocks[i].ColorType) {
										dupeFlag = true;
										break;
									}
								}
								if (!dupeFlag || dupeTryNum > 10) {
									// The TNT piece keeps the tile's color and gets number 1.
									BlockGrid[x, y].piece = new PuzzlePiece(EBlockType.TNT, 1, BlockGrid[x, y].ColorType);
									colorMatchedBlocks.Add(BlockGrid[x, y]);
									if (colorMatchedBlocks.Count() >= powerNum) {
										colorMatchedBlocks.Clear();
										return true;
									}
								} else {
									dupeTryNum++;
								}
								break;
							}
						}
						
					}
				}
			}
			
		}
	}
	
	/// <summary>
	/// Only Handy is handled: it stores the target cell and booster type and switches to
	/// BoosterAnim, without clearing anything here. Any other type, or a locked booster, returns
	/// false.
	/// </summary>
	public bool IngameBoosters(BoosterInfo.BoosterType inputBoosterType, int x=0, int y=0) {	
		
		if (GameData.Instance.Boosters[(int)inputBoosterType].isLocked) {
			return false;
		}
		
		switch (inputBoosterType) {
		case BoosterInfo.BoosterType.Handy: {
			moveState = MatchThreeGameState.BoosterAnim;
			boosterTargetBlockPosition = new Vector2(x, y);
			ActiveBoosterType = inputBoosterType;
			return true; }
		}
		return (false);
	}
	
	
	/// <summary>
	/// Fisher–Yates shuffle in place. As n walks down from Count-1 to 1, list[n] is swapped with a
	/// random index k in 0..n. Lists of zero or one item are left unchanged.
	/// </summary>
	public void Shuffle<T>(IList<T> list) {
		
		int n = list.Count;  
		while (n > 1) { 
			n--;  
			int k = Random.Range(0, n+1);  
			T value = list[k];  
			list[k] = list[n];  
			list[n] = value;
		}
	}
	
	/// <summary>
	/// Uses the same swap walk as Shuffle, but k is drawn from 0..n-1, so list[n] is always swapped
	/// with an earlier item.
	/// </summary>
	public void ShuffleCList<T>(CList<T> list) {
		
		int n = list.Count;  
		while (n > 1) { 
			n--;  
			int k = Random.Range(0, n);  
			T value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}
	}
	
	/// <summary>
	/// Walks every descendant of trans depth-first, giving each the layer of this component's own
	/// GameObject; trans itself is not changed.
	/// </summary>
	void RecursivelyChangeLayer(Transform trans, int layer) {
		
		for (int i = 0; i < trans.childCount; i++) {
			trans.GetChild(i).gameObject.layer = this.gameObject.layer;
			RecursivelyChangeLayer(trans.GetChild(i), layer);
		}
	}
	
	/// <summary>
	/// Finishes the Handy booster on cell (x, y). A non-iced regular tile earns the base tile
	/// score, then the cell is cleared with PowerTileHorizontal as the block type. Queued special
	/// tiles fire, score and coins are committed, and the state moves to FadeBlocks with
	/// chainNumber reset to 0.
	/// </summary>
	public void EndHandyBooster(int x, int y) {
		
		if (BlockGrid[x, y].BlockType == EBlockType.RegularTile) {
			if (BlockGrid[x, y].ForePiece.blockType != EBlockType.Ice) {
				scoreGrid[x,y] += scoreData_.baseTileValue;
			}
		}
		
		ClearBlock(x, y, 0f, EBlockType.PowerTileHorizontal, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);


		// Each entry in powerTilesPendingRemoval is triggered with its recorded color and delay,
		// and the list is then emptied.
		for (int i = 0; i < powerTilesPendingRemoval.Count; i++ ) {
			TriggerSpecialTile(powerTilesPendingRemoval[i].coords.x, powerTilesPendingRemoval[i].coords.y, powerTilesPendingRemoval[i].colorType, powerTilesPendingRemoval[i].delayTime);
		}
		powerTilesPendingRemoval.Clear();
		
		AddScoreGridToTotalScore();
		AddCoinGridToTotalCoins();
		addParticleEffects();
		
		usedBlockClearBooster = true;
		chainNumber = 0;
		// prevState keeps the state that was active before FadeBlocks.
		prevState = moveState;
		moveState = MatchThreeGameState.FadeBlocks;
	}
	
	/// <summary>
	/// True when some live cell (not cleared, delayed or stage-cleared) holds a piece that
	/// IsTimberTarget accepts, or has an ice fore piece. This matches the first filter in
	/// PickTimberTarget.
	/// </summary>
	public bool CheckForTimberTargets() {
		
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {
				
				if (!BlockGrid[x, y].cleared && !BlockGrid[x, y].delayedClear
				    && !BlockGrid[x, y].stageCleared && BlockGrid[x, y] != null) {
					
					if (BlockGrid[x, y].IsTimberTarget(BlockGrid[x, y].piece) == false && BlockGrid[x, y].ForePiece.blockType != EBlockType.Ice) {
						continue;
					}
					
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns coordinates for the Timber booster, or (-1, -1) when nothing fits. Live Timber
	/// targets and iced cells are tried first in random order, each rejected one removed until one
	/// passes IsBlockDestroyableByPowerTile. Only if all of them fail are live regular tiles tried
	/// the same way.
	/// </summary>
	public Vector2 PickTimberTarget() {
		
		List<MatchThreeBlock> timberTargetList = new List<MatchThreeBlock>();
		List<MatchThreeBlock> normalsList = new List<MatchThreeBlock>();
		
		for (int x = 0; x < gridX; x++) {
			for (int y = 0; y < gridY; y++) {

				if (!BlockGrid[x, y].cleared && !BlockGrid[x, y].delayedClear && !BlockGrid[x, y].stageCleared && BlockGrid[x, y] != null) {
					
					if (BlockGrid[x, y].IsTimberTarget(BlockGrid[x, y].piece) || BlockGrid[x, y].ForePiece.blockType == EBlockType.Ice) {
						timberTargetList.Add(BlockGrid[x, y]);
						// The continue keeps a cell that qualified as a target out of the
						// regular-tile list.
						continue;
					}
				}
				
				if (!BlockGrid[x, y].cleared && !BlockGrid[x, y].delayedClear && !BlockGrid[x, y].stageCleared && BlockGrid[x, y].BlockType == EBlockType.RegularTile) {
					normalsList.Add(BlockGrid[x, y]);
				}
			}
		}
		
		bool foundOne = false;
		Vector2 target = new Vector2(-1, -1);
		
		while (timberTargetList.Count > 0 && !foundOne) {
			
			MatchThreeBlock targetBlock = timberTargetList.ElementAt(UnityEngine.Random.Range(0, timberTargetList.Count));
			int targetX = (int)targetBlock.position.x;
			int targetY = (int)targetBlock.position.y;
			
			if (IsBlockDestroyableByPowerTile(targetX, targetY)) {

				foundOne = true;
				target.x = targetX;
				target.y = targetY;
				
			} else {
				
				timberTargetList.Remove(targetBlock);
			}
		}
		
		while (normalsList.Count > 0 && !foundOne) {
			
			MatchThreeBlock targetBlock = normalsList.ElementAt(UnityEngine.Random.Range(0, normalsList.Count));
			int targetX = (int)targetBlock.position.x;
			int targetY = (int)targetBlock.position.y;
			
			if (IsBlockDestroyableByPowerTile(targetX, targetY)) {

				foundOne = true;
				target.x = targetX;
				target.y = targetY;
				
			} else {
				
				normalsList.Remove(targetBlock);
			}
		}
		
		return target;
	}
	
	/// <summary>
	/// Mirrors EndHandyBooster for the Timber booster. It scores a non-iced regular tile, clears
	/// the cell, fires queued special tiles, commits score and coins, and enters FadeBlocks with
	/// usedBlockClearBooster set.
	/// </summary>
	public void EndTimberBooster(int x, int y) {
		
		if (BlockGrid[x, y].BlockType == EBlockType.RegularTile) {
			if (BlockGrid[x, y].ForePiece.blockType != EBlockType.Ice) {
				scoreGrid[x,y] += scoreData_.baseTileValue;
			}
		}
		
		ClearBlock(x, y, 0.0f, EBlockType.PowerTileHorizontal, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
		
		for (int i = 0; i < powerTilesPendingRemoval.Count; i++ ) {
			TriggerSpecialTile(powerTilesPendingRemoval[i].coords.x, powerTilesPendingRemoval[i].coords.y, powerTilesPendingRemoval[i].colorType, powerTilesPendingRemoval[i].delayTime);
		}
		powerTilesPendingRemoval.Clear();
				
		AddScoreGridToTotalScore();
		AddCoinGridToTotalCoins();
		addParticleEffects();
		
		usedBlockClearBooster = true;
		chainNumber = 0;
		prevState = moveState;
		moveState = MatchThreeGameState.FadeBlocks;
	}
}
