/*
 * Resolves special tiles when they go off, scheduling every clear, transformation, particle effect
 * and sound with a delay so that a single trigger plays out over time. TriggerSpecialTile picks
 * the handler from the tile's combo effect or, when the effect is Normal, from its block type. The
 * handlers either clear cells directly (ClearRow, ClearColumn, BombRegion) or pick random target
 * tiles, which they clear or first turn into other specials. Points are gathered in scoreGrid, and
 * most handlers pool them into the source cell. FadeBlocks then animates cleared tiles, shows
 * score popups and, once every fade is done, moves the game state on, while LookUpForBlock pulls
 * the next tile down into an empty cell.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class MatchThreeGame : MonoBehaviour
{
	/// <summary>
	/// Dispatches on the tile's combo effect first, and on its BlockType only when that effect is
	/// Normal. Each branch usually sets BlockType to None afterwards so the same tile cannot fire
	/// twice. The gift box branches instead queue a delayed type through setNextBlockType, so the
	/// tile goes off a second time.
	/// </summary>
	private void TriggerSpecialTile (int x, int y, EColorType affectedColor = EColorType.None, float delayTime = 0)
	{
		// Normal means a single special tile that is not paired with another in a combo.
		if (BlockGrid [x, y]._powerTileEffect == EPowerTileEffectType.Normal) {
			switch (BlockGrid [x, y].BlockType) {
			case EBlockType.PowerTileHorizontal:
				{
					TriggerHorizontalTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EBlockType.PowerTileVertical:
				{
					TriggerVerticalTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EBlockType.PowerTileGiftbox:
				{
					//set BlockGrid [x, y].BlockType = EBlockType.PowerTileGiftboxDelay,  to avoid multiple calls on same gift box.
					TriggerBombTile (x, y, delayTime);
					// The first blast queues PowerTileGiftboxDelay with the same colour; when that
					// type fires it bombs again and then becomes None.
					BlockGrid [x, y].setNextBlockType(EBlockType.PowerTileGiftboxDelay, BlockGrid [x, y].ColorType);
					break; 
				}
			case EBlockType.PowerTileSpellbook:
			// A plain spellbook and a delayed one behave the same. If targetType is None,
			// TriggerClearColor falls back to MostCommonColor.
			case EBlockType.PowerTileSpellbookDelay:
				{
					TriggerClearColor (x, y, delayTime, BlockGrid [x, y].targetType);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EBlockType.PowerTileGiftboxDelay:
				{
					TriggerBombTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break; 
				}
			case EBlockType.TNT:
				{
					TriggerTNTTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			}
		} else {
			switch (BlockGrid [x, y]._powerTileEffect) {
			case EPowerTileEffectType.PotPotCombo:
				{
					TriggerHorizontalTile (x, y, delayTime);
					TriggerVerticalTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.PotBoxCombo:
				{
					TriggerBigHorizontalTile (x, y, delayTime);
					TriggerBigVerticalTile (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.PotBookCombo:
				{
					TriggerPowerUpColor (x, y, delayTime, BlockGrid [x, y].targetType);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.PotTNTCombo:
				{
					TriggerTNTandPotion (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.BoxBoxCombo:
				{
					TriggerBigBombTile (x, y, delayTime);

					// The second blast is only queued if the tile is still a gift box, and it
					// keeps the BoxBoxCombo effect for that second trigger.
					if (BlockGrid [x, y].BlockType == EBlockType.PowerTileGiftbox) {
						BlockGrid [x, y].setNextBlockType(EBlockType.PowerTileGiftboxDelay, BlockGrid[x,y].ColorType, EPowerTileEffectType.BoxBoxCombo);
					} 
					else {
						BlockGrid [x, y].BlockType = EBlockType.None;
					}

					break;
				}
			case EPowerTileEffectType.BoxBookCombo:
				{
					TriggerClearColor (x, y, delayTime, BlockGrid [x, y].targetType);
					// A spellbook in this combo is queued as a delayed spellbook, with its current
					// targetType passed as the colour. targetType is then reset so the value is
					// not left on the tile.
					if (BlockGrid [x, y].BlockType == EBlockType.PowerTileSpellbook) {
						BlockGrid [x, y].setNextBlockType(EBlockType.PowerTileSpellbookDelay, BlockGrid [x, y].targetType);
						BlockGrid [x, y].targetType = EColorType.None;
					} else {
						BlockGrid [x, y].BlockType = EBlockType.None;
					}
					break;
				}
			case EPowerTileEffectType.BoxTNTCombo:
				{
					TriggerTNTandBox (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.BookBookCombo:
				{
					TriggerClearAllColors (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			case EPowerTileEffectType.BookTNTCombo:
				{
					TriggerTNTandBook (x, y, delayTime);
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			// A tile with no effect is simply emptied.
			case EPowerTileEffectType.None:
				{
					BlockGrid [x, y].BlockType = EBlockType.None;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Counts uncleared tiles per colour among those a power tile can destroy, then picks a colour
	/// that has the top count. If counts is too short for an EColorType value, the indexing throws.
	/// </summary>
	private EColorType MostCommonColor ()
	{
		int[] counts = new int[8];

		for (int y = 0; y < gridY; y++) {
			for (int x = 0; x < gridX; x++) {
				if (!BlockGrid [y, x].cleared && IsBlockDestroyableByPowerTile(y,x)) {
					counts [(int)BlockGrid [y, x].ColorType]++;
				}
			}	
		}

		// Starting maxCount at -1 lets the first eligible index set the maximum, even when its
		// count is zero.
		int maxCount = -1;
		int colorsWithSameCount = 0;

		for (int i = 0; i < counts.GetLength(0); i++) {
			// Indices 6 and 7 are never allowed to raise the maximum. A later index whose count
			// equals the current maximum only raises the tie count.
			if (counts [i] > maxCount && i != 6 && i != 7) {
				maxCount = counts[i];
				colorsWithSameCount = 1;
			} else if (counts [i] == maxCount) {
				colorsWithSameCount++;
			}
		}

		EColorType maxColor = EColorType.None;

		// Each tied colour is taken with probability 1/colorsWithSameCount, and each miss lowers
		// that count. When only one colour holds the top count, the count stays 1 and Random.value
		// <= 1 selects it.
		for (int i = 0; i < counts.GetLength(0); i++) {
			if (counts[i] == maxCount) {
				if (UnityEngine.Random.value <= (1f / colorsWithSameCount)) {
					maxColor = (EColorType)i;
				}
				else {
					colorsWithSameCount--;
				}
			}
		}

		return maxColor;
	}

	/// <summary>
	/// Clears the whole column of (x, y). The column clear and its sound start 0.1s after the
	/// effect begins, so the sound lines up with the first break.
	/// </summary>
	private void TriggerVerticalTile (int x, int y, float delayTime)
	{
		ClearColumn (x, y, delayTime + 0.1f);
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Vertical, x, y, delayTime);
		CreateTimedAudioClip (powerSoundPotionBottle, delayTime + 0.1f);
	}

	/// <summary>
	/// Clears three columns: the centre one at +0.6s and its neighbours at +0.7s. The edge checks
	/// skip a neighbour that lies outside the grid.
	/// </summary>
	private void TriggerBigVerticalTile (int x, int y, float delayTime)
	{
		if (x > 0) {
			ClearColumn (x - 1, y, delayTime + 0.7f);
		}
		if (x < gridX - 1) {
			ClearColumn (x + 1, y, delayTime + 0.7f);
		}
		ClearColumn (x, y, delayTime + 0.6f);
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_VerticalBig, x, y, delayTime);
		CreateTimedAudioClip (powerSoundPotionBottle, delayTime + 0.6f);
	}

	/// <summary>
	/// Same as TriggerVerticalTile, but along the row of (x, y).
	/// </summary>
	private void TriggerHorizontalTile (int x, int y, float delayTime)
	{
		ClearRow (x, y, delayTime + 0.1f);
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Horizontal, x, y, delayTime);
		CreateTimedAudioClip (powerSoundPotionBottle, delayTime + 0.1f);
	}

	/// <summary>
	/// Clears the row of (x, y) at +0.6s and the rows above and below it at +0.7s, where those rows
	/// exist.
	/// </summary>
	private void TriggerBigHorizontalTile (int x, int y, float delayTime)
	{
		if (y > 0) {
			ClearRow (x, y - 1, delayTime + 0.7f);
		}
		if (y < gridY - 1) {
			ClearRow (x, y + 1, delayTime + 0.7f);
		}
		ClearRow (x, y, delayTime + 0.6f);
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_HorizontalBig, x, y, delayTime);
		CreateTimedAudioClip (powerSoundPotionBottle, delayTime + 0.6f);
	}

	/// <summary>
	/// Clears the 3x3 block around (x, y). For example, at (4,4) that is columns 3..5 and rows
	/// 3..5, which gives eight cells besides the source. At x = 0 the lower bound clamps to 0. An
	/// upper bound of gridX is cut off by the loop guards in BombRegion.
	/// </summary>
	private void TriggerBombTile (int x, int y, float delayTime)
	{
		// The source cell's own points are taken out first. The region's points are added to them,
		// and the total is written back so one popup shows the combined score at the source.
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;
		sPts += BombRegion (
			Mathf.Clamp (x - 1, 0, gridX), 
			Mathf.Clamp (y - 1, 0, gridY), 
			Mathf.Clamp (x + 1, 0, gridX), 
			Mathf.Clamp (y + 1, 0, gridY),
			x, y,
			delayTime
		);
		scoreGrid [x, y] = sPts;
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_GiftBox, x, y, delayTime);
		CreateTimedAudioClip (powerSoundGiftBox, delayTime);
	}

	/// <summary>
	/// Same as TriggerBombTile with a radius of 2, which gives up to a 5x5 area: 24 cells besides
	/// the source, fewer near edges.
	/// </summary>
	private void TriggerBigBombTile (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;
		sPts += BombRegion (Mathf.Clamp (x - 2, 0, gridX), Mathf.Clamp (y - 2, 0, gridY), Mathf.Clamp (x + 2, 0, gridX), Mathf.Clamp (y + 2, 0, gridY), 
			x, y, delayTime);
		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_GiftBoxBig, x, y, delayTime);
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundGiftBox, delayTime);
	}

	/// <summary>
	/// Clears every uncleared tile of one colour except puzzle items. Each tile's break is delayed
	/// by 1.5s plus a random 0.5 to 1.0s, so the clears scatter over time while an effect flies
	/// from the source to each tile.
	/// </summary>
	private void TriggerClearColor (int x, int y, float delayTime, EColorType color)
	{
		// A None colour, for example from a spellbook with no target, is replaced by the most
		// common colour on the board.
		if (color == EColorType.None)
			color = MostCommonColor ();
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Butterflies, x, y, delayTime);

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		//find blocks with ColorType to clear
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				// Puzzle items are left out here. IsBlockDestroyableByPowerTile is checked again
				// per tile below.
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].ColorType == color && BlockGrid [tempRow, tempCol].BlockType != EBlockType.PuzzleItem) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		while (list.Count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				// Example: if Random.value is 0.4, the tile breaks at delayTime + 0.7 + 1.5 =
				// delayTime + 2.2, and the transition effect starts at the same moment.
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				ClearBlock (_x, _y, delayTime + tempDelayTime + 1.5f , EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, true);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Spellbook, _x, _y, delayTime + 1.5f, 1, x, y, tempDelayTime);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Transition, _x, _y, delayTime + 1.5f + tempDelayTime, 1, x, y);

				// Each destroyed tile gets the casualty value, which is moved into the running
				// total and zeroed, so the only popup is at the source.
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				CreateTimedAudioClip (blockBreakSounds [0], delayTime + tempDelayTime + 1.5f);
			}
			list.Remove (block);
		}
		// The pooled points end up in the source cell, where FadeBlocks turns them into a popup.
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundSpellBook, delayTime);
	}

	/// <summary>
	/// Same as TriggerClearColor, but it takes every tile whose colour is not None, still leaving
	/// out puzzle items.
	/// </summary>
	private void TriggerClearAllColors (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		//find blocks with ColorType to clear
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].ColorType != EColorType.None && BlockGrid [tempRow, tempCol].BlockType != EBlockType.PuzzleItem) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		while (list.Count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				ClearBlock (_x, _y, delayTime + tempDelayTime + 1.5f , EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, true);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Spellbook, _x, _y, delayTime + 1.5f, 1, x, y, tempDelayTime);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Transition, _x, _y, delayTime + 1.5f + tempDelayTime, 1, x, y);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				CreateTimedAudioClip (blockBreakSounds [0], delayTime + tempDelayTime + 1.5f);
			}
			list.Remove (block);
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundSpellBook, delayTime);
	}

	/// <summary>
	/// Turns every uncleared regular tile of the given colour into a random horizontal or vertical
	/// line tile. Unlike TriggerClearColor, a None colour is used as it is.
	/// </summary>
	private void TriggerPowerUpColor (int x, int y, float delayTime, EColorType color)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		//find blocks with ColorType to clear
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				// Only RegularTile counts, so existing specials of that colour are not converted.
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].ColorType == color && BlockGrid [tempRow, tempCol].BlockType == EBlockType.RegularTile) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		while (list.Count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				int type = UnityEngine.Random.Range (0, 2);
				// Random.Range(0, 2) on ints returns 0 or 1, so each tile has an even chance of
				// either direction.
				if (type == 0)
					BlockGrid [_x, _y].SetTransformBlock (delayTime + tempDelayTime + 1.5f , EBlockType.PowerTileHorizontal, BlockGrid [_x, _y].ColorType);
				else
					BlockGrid [_x, _y].SetTransformBlock (delayTime + tempDelayTime + 1.5f, EBlockType.PowerTileVertical, BlockGrid [_x, _y].ColorType);
				// The clear is timed 0.5s after the transformation at +1.5s plus the random
				// offset, and it passes false where TriggerClearColor passes true.
				ClearBlock (_x, _y, delayTime + tempDelayTime + 2f , EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Spellbook, _x, _y, delayTime + 1.5f, 1, x, y, tempDelayTime);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Transition, _x, _y, delayTime + 1.5f + tempDelayTime, 1, x, y);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
			}
			list.Remove (block);
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundSpellBook, delayTime);
	}

	/// <summary>
	/// Destroys up to three tiles, taking priority targets first and then any other destroyable
	/// tiles for the rest of the count.
	/// </summary>
	private void TriggerTNTTile (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		List<MatchThreeBlock> pieceList = new List<MatchThreeBlock>();
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
			// Priority targets depend on the level type. On Mud levels they are tiles over Rubble;
			// on Alchemy levels they are cells where VictoryConditionNum is not -1. Any other
			// level type has no priority targets.
			switch (activeLevel.setting.levelType) {
				case ELevelType.Mud:
				if (!BlockGrid [tempRow, tempCol].cleared && BackGrid [tempRow, tempCol] != null) {
					if (BackGrid [tempRow, tempCol].piece.blockType == EBlockType.Rubble) {
						list.Add (BlockGrid [tempRow, tempCol]);
						// This break leaves the switch, so a priority tile is never added to
						// pieceList as well.
						break;
					}
				}
				if (!BlockGrid [tempRow, tempCol].cleared && IsBlockDestroyableByPowerTile(tempRow,tempCol)) {
					pieceList.Add (BlockGrid [tempRow, tempCol]);
				}
				break;
					case ELevelType.Alchemy:
					if (!BlockGrid [tempRow, tempCol].cleared && VictoryConditionNum(tempRow, tempCol) != -1) {
						list.Add (BlockGrid [tempRow, tempCol]);
						break;
					}
					if (!BlockGrid [tempRow, tempCol].cleared && IsBlockDestroyableByPowerTile(tempRow,tempCol)) {
						pieceList.Add (BlockGrid [tempRow, tempCol]);
					}
					break;
				default:
					if (!BlockGrid [tempRow, tempCol].cleared && IsBlockDestroyableByPowerTile(tempRow,tempCol)) {
						pieceList.Add (BlockGrid [tempRow, tempCol]);
					}
				break;
				}
			}
		}
		// Example: with one Rubble tile on a Mud level, that tile is destroyed first and the
		// remaining count of 2 is filled from pieceList.
		int count = 3;
		while (list.Count > 0 && count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			bool destroyed = false;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				ClearBlock (_x, _y, delayTime + tempDelayTime + 0.5f, EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, true);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_TNT, _x, _y, delayTime + 0.5f, 1, x, y, tempDelayTime);
				CreateTimedAudioClip (powerSoundTNTExplode, delayTime + tempDelayTime + 0.5f);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				destroyed = true;
			}
			if (destroyed == true) {
				list.Remove (block);
				count--;
			}
			else {
				list.Remove (block);
			}
		}
		// A pick that fails IsBlockDestroyableByPowerTile is dropped without using up the count,
		// so the loop ends only when three tiles are gone or the list is empty.
		while (pieceList.Count > 0 && count > 0) {
			MatchThreeBlock block = pieceList.ElementAt (UnityEngine.Random.Range (0, pieceList.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			bool destroyed = false;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				ClearBlock (_x, _y, delayTime + tempDelayTime + 0.5f, EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, true);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_TNT, _x, _y, delayTime + 0.5f, 1, x, y, tempDelayTime);
				CreateTimedAudioClip (powerSoundTNTExplode, delayTime + tempDelayTime + 0.5f);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				destroyed = true;
			}
			if (destroyed == true) {
				pieceList.Remove (block);
				count--;
			}
			else {
				pieceList.Remove (block);
			}
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundTNTFling, delayTime + 0.5f);
	}

	/// <summary>
	/// Turns up to three random regular tiles into horizontal or vertical line tiles, each reached
	/// by a flying-pot effect from the source.
	/// </summary>
	private void TriggerTNTandPotion (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].BlockType == EBlockType.RegularTile) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		// Only tiles that pass IsBlockDestroyableByPowerTile use up the count of three.
		int count = 3;
		while (list.Count > 0 && count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			bool destroyed = false;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				int type = UnityEngine.Random.Range (0, 2);
				if (type == 0) {
					BlockGrid [_x, _y].SetTransformBlock (delayTime + 0.5f + tempDelayTime, EBlockType.PowerTileHorizontal, BlockGrid [_x, _y].ColorType);
					AddPowerMoveEffect (ParticleEffectType.ParticleEffect_FlyingPotHorizontal, _x, _y, delayTime + 0.5f, 1, x, y, tempDelayTime);
				}
				else {
					BlockGrid [_x, _y].SetTransformBlock (delayTime + 0.5f + tempDelayTime, EBlockType.PowerTileVertical, BlockGrid [_x, _y].ColorType);
					AddPowerMoveEffect (ParticleEffectType.ParticleEffect_FlyingPotVertical, _x, _y, delayTime + 0.5f, 1, x, y, tempDelayTime);
				}
				// The clear comes 1.0s after the transformation, which happens at delayTime + 0.5
				// plus the random offset.
				ClearBlock (_x, _y, delayTime + 1.5f + tempDelayTime, EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				destroyed = true;
			}
			list.Remove (block);
			if (destroyed == true) {
				count--;
			}
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundTNTFling, delayTime + 0.5f);
	}

	/// <summary>
	/// Turns up to three random regular tiles into gift boxes, each reached by a flying gift box
	/// effect.
	/// </summary>
	private void TriggerTNTandBox (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].BlockType == EBlockType.RegularTile) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		int count = 3;
		while (list.Count > 0 && count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			bool destroyed = false;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				BlockGrid [_x, _y].SetTransformBlock (delayTime + 0.5f + tempDelayTime, EBlockType.PowerTileGiftbox, BlockGrid [_x, _y].ColorType);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_FlyingGiftbox, _x, _y, delayTime + 0.5f, 1, x, y, tempDelayTime);
				// The clear time is fixed at +2.5s. The latest transformation is at +1.5s (0.5
				// plus a random value of at most 1.0), so the clear is always at least 1.0s after
				// it.
				ClearBlock (_x, _y, delayTime + 2.5f, EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				destroyed = true;
			}
			list.Remove (block);
			if (destroyed == true) {
				count--;
			}
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundTNTFling, delayTime + 0.5f); 
	}

	/// <summary>
	/// Turns up to three random regular tiles into TNT, using the spellbook travel and transition
	/// effects.
	/// </summary>
	private void TriggerTNTandBook (int x, int y, float delayTime)
	{
		int sPts = scoreGrid [x, y];
		scoreGrid [x, y] = 0;

		List<MatchThreeBlock> list = new List<MatchThreeBlock> ();
		for (int tempRow = 0; tempRow < gridY; tempRow++) {
			for (int tempCol = 0; tempCol < gridX; tempCol++) {
				if (!BlockGrid [tempRow, tempCol].cleared && BlockGrid [tempRow, tempCol].BlockType == EBlockType.RegularTile) {
					list.Add (BlockGrid [tempRow, tempCol]);
				}
			}
		}
		int count = 3;
		while (list.Count > 0 && count > 0) {
			MatchThreeBlock block = list.ElementAt (UnityEngine.Random.Range (0, list.Count));
			int _x = (int)block.position.x;
			int _y = (int)block.position.y;
			bool destroyed = false;
			if (IsBlockDestroyableByPowerTile (_x, _y)) {
				float tempDelayTime = 0.5f + 0.5f * UnityEngine.Random.value;
				// The transformation is set for +1.5s plus the random offset, and the ClearBlock
				// call below for 0.1s before that.
				BlockGrid [_x, _y].SetTransformBlock (delayTime + tempDelayTime + 1.5f, EBlockType.TNT, BlockGrid [_x, _y].ColorType);
				ClearBlock (_x, _y, delayTime + tempDelayTime + 1.4f, EBlockType.TNT, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Spellbook, _x, _y, delayTime + 1.5f, 1, x, y, tempDelayTime);
				AddPowerMoveEffect (ParticleEffectType.ParticleEffect_Transition, _x, _y, delayTime + 1.5f + tempDelayTime, 1, x, y);
				scoreGrid [_x, _y] += scoreData_.powerTileCasualtyValue;
				sPts += scoreGrid [_x, _y];
				scoreGrid [_x, _y] = 0;
				destroyed = true;
			}
			list.Remove (block);
			if (destroyed == true) {
				count--;
			}
		}
		scoreGrid [x, y] = sPts;
		CreateTimedAudioClip (powerSoundSpellBook, delayTime);
	}

	/// <summary>
	/// Clears every destroyable cell in column x. The delay grows by 0.15s per cell of distance
	/// from row y, so the clear spreads outward from the source.
	/// </summary>
	private void ClearColumn (int x, int y, float delayTime)
	{
		for (int i = 0; i < gridY; i++) {
			if (IsBlockDestroyableByPowerTile (x, i)) {
				// Example: with y = 3, row 0 gets k = 3 and clears at delayTime + 0.45.
				int k = Mathf.Abs (i - y);
				ClearBlock (x, i, delayTime + 0.15f * k, EBlockType.PowerTileVertical, BlockGrid [x, y].ColorType, ParticleEffectType.ParticleEffect_Destroyed, false);
				// Points stay in each cell instead of being pooled, so every cleared cell shows
				// its own popup in FadeBlocks.
				scoreGrid [x, i] += scoreData_.powerTileCasualtyValue;
			}
		}
	}

	/// <summary>
	/// Same as ClearColumn but across row y. The delay steps by 0.15s per column of distance from
	/// x.
	/// </summary>
	private void ClearRow (int x, int y, float delayTime)
	{
		for (int i = 0; i < gridX; i++) {
			if (IsBlockDestroyableByPowerTile (i, y)) {
				int k = Mathf.Abs (i - x);
				ClearBlock (i, y, delayTime + 0.15f * k, EBlockType.PowerTileHorizontal, BlockGrid [x, y].ColorType, ParticleEffectType.ParticleEffect_Destroyed, false);
				scoreGrid [i, y] += scoreData_.powerTileCasualtyValue;
			}
		}
	}

	/// <summary>
	/// Clears every destroyable cell in the inclusive rectangle (x1, y1) to (x2, y2), except the
	/// source cell, all at delayTime + 0.8. It returns the points it collects. Bounds below zero
	/// are raised to 0, and the loop conditions stop at gridX and gridY.
	/// </summary>
	private int BombRegion (int x1, int y1, int x2, int y2, int sourceX, int sourceY, float delayTime)
	{
		int sPts = 0;
		if (x1 < 0)
			x1 = 0;
		if (y1 < 0)
			y1 = 0;
		for (int row = y1; row <= y2 && row < gridY; row++) {
			for (int col = x1; col <= x2 && col < gridX; col++) {
				if (IsBlockDestroyableByPowerTile (col, row)) {
					// The source cell is skipped because the caller handles it and stores the
					// pooled total there.
					if (sourceX != col || sourceY != row) {
						ClearBlock (col, row, delayTime + 0.8f, EBlockType.PowerTileGiftbox, BlockGrid [sourceX, sourceY].ColorType, ParticleEffectType.ParticleEffect_Destroyed, false);
						scoreGrid [col, row] += scoreData_.powerTileCasualtyValue;
						// Any points already in the cell are included, and the cell is zeroed so
						// they are not shown again.
						sPts += scoreGrid [col, row];
						scoreGrid [col, row] = 0;
					}
				}
			}
		}
		return sPts;
	}

	/// <summary>
	/// Runs the fade stage after power moves. While powerMoveEffect has entries, it fades and
	/// scales cleared or transformed tiles, clears them once they have faded out, and shows score
	/// popups. When no tile is still fading, it sets the next state and empties powerMoveEffect.
	/// </summary>
	private void FadeBlocks ()
	{
		if (powerMoveEffect.Count > 0) {
			bool fadingOut = true;

			for (int x = 0; x < gridX; x++) {
				for (int y = 0; y < gridY; y++) {
					// Shaking is reset on any tile that is being removed or transformed.
					if (BlockGrid [x, y].cleared || BlockGrid [x, y].transformed) {
						BlockGrid [x, y].StartShake (0, 0, 0);
						if (BlockGrid [x, y].destroyingEffect != null) {
							float fadePercentage = 1 - BlockGrid [x, y].destroyingEffect.percentFinished ();
							float scalePercentage = 1 - fadePercentage;
							BlockGrid [x, y].FadeTo (fadePercentage);
							// The scale follows destroyingEffect progress p = scalePercentage. It
							// grows linearly from 1 to destroyEffectScaleMax until p reaches
							// destroyEffectGrowRatio, then falls toward 0. Example: with a ratio
							// of 0.5 and a max of 1.5, p = 0.25 gives 1.25, p = 0.5 gives 1.5, and
							// p = 1 gives 0.
							BlockGrid [x, y].ScaleTo (scalePercentage < destroyEffectGrowRatio ? 1 + (destroyEffectScaleMax - 1) * (scalePercentage / destroyEffectGrowRatio) : destroyEffectScaleMax - ((scalePercentage - destroyEffectGrowRatio) / (1 - destroyEffectGrowRatio) * destroyEffectScaleMax));
						} else {
							BlockGrid [x, y].Fade ();
						}
						// A tile that has faded out has its type cleared, and a cleared background
						// puzzle piece under it is removed. Any tile still fading keeps the stage
						// open for another frame.
						if (BlockGrid [x, y].IsFadeOut ()) {
							BlockGrid [x, y].ClearBlockType ();
							if (BackGrid [x, y] != null) {
								if (BackGrid [x, y].piece.blockType != EBlockType.None && BackGrid [x, y].cleared) {
									BackGrid [x, y].ClearPuzzlePiece ();
								}
							}
						} else {
							fadingOut = false;
						}
					}
					// stageCleared is kept set only while timber boosters are still counted.
					if (BlockGrid [x, y].stageCleared && timberBoosterCount == 0) {
						BlockGrid [x, y].stageCleared = false;
					}
					// Popups appear for cells that are not cleared, or that are at least 95
					// percent faded, so a pooled score shows near the end of the fade. Coin values
					// are only reset here, with no popup.
					if (!BlockGrid [x, y].cleared || BlockGrid [x, y].IsFadeOutToLevel (0.95f)) {
						bool createdScorePopup = scoreGrid [x, y] > 0;
						bool createdTimeScorePopup = timeGrid [x, y] > 0;
						bool createdCoinScorePopup = coinGrid [x, y] > 0;

						if (createdScorePopup) {
							CreateScoreDisplay (x, y, getBlockColor (x, y), scoreGrid [x, y]);
							scoreGrid [x, y] = 0;
						}
						if (createdTimeScorePopup) {
							CreateScoreDisplay (x, y, getBlockColor (x, y), timeGrid [x, y], true);
							timeGrid [x, y] = 0;
						}
						if (createdCoinScorePopup) {
							coinGrid [x, y] = 0;
						}
					}
				}
			}
			// The next state is chosen only once every cleared or transformed tile has finished
			// fading.
			if (fadingOut) {
				UpdateObjectiveUI ();
				// A booster animation goes back to BoosterAnim. Otherwise play moves to
				// ClearMatches, except after a firework end state when lastCheckAfterFirework is
				// not set, where the state becomes None.
				if (prevState != MatchThreeGameState.BoosterAnim) {
					if (endGameState == EndGameState.FireworkExplode && !lastCheckAfterFirework) {
						moveState = MatchThreeGameState.None;
					} else {
						prevState = moveState;
						moveState = MatchThreeGameState.ClearMatches;
					}
				} else {
					prevState = moveState;
					moveState = MatchThreeGameState.BoosterAnim;
				}
				// Emptying powerMoveEffect means that later calls take the else branch below.
				while (powerMoveEffect.Count > 0) {
					powerMoveEffect.RemoveAt (0);
				}
			}
		} else {
			// With no power effects, the state moves to ClearMatches after three times moveTime,
			// or at once if a block-clear booster was used. Cleared tiles keep fading in the
			// meantime.
			moveTimeElapsed += Time.deltaTime;
			if (moveTimeElapsed > moveTime * 3 || usedBlockClearBooster) {
				UpdateObjectiveUI ();
				prevState = moveState;
				moveState = MatchThreeGameState.ClearMatches;
			}

			for (int x = 0; x < gridX; x++) {
				for (int y = 0; y < gridY; y++) {
					if (BlockGrid [x, y].cleared) {
						BlockGrid [x, y].Fade ();
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills cell (x, y) with the nearest block in column x at the same or a higher row index,
	/// moving it down and recording the path it takes. It returns false when a wall blocks the
	/// search, when the cell is outside the grid, or when nothing is found.
	/// </summary>
	private bool LookUpForBlock (int x, int y)
	{
		if (!isInGrid (x, y))
			return false;
		for (int rowNumber = y; rowNumber < gridY; rowNumber++) {
			// A wall stops the search, so nothing passes through it.
			if (BlockGrid [x, rowNumber].wall)
				return false;
			if (BlockGrid [x, rowNumber].gap)
				continue;
			// A cleared cell is passed over, unless it is a spawner. In that case
			// GenerateDummyBlock is called there and the search stops at that cell.
			if (BlockGrid [x, rowNumber].cleared) {
				if (propertiesGrid [x, rowNumber].gTypes.Contains (EGridType.Spawner)) {
					GenerateDummyBlock (x, rowNumber);
				} else
					continue;
			}
			
			// Waypoints run from the row where the block was found down to y. Example: found at
			// row 5 for y = 2, the block now at (x, y) gets waypoints for rows 5, 4, 3 and 2, each
			// offset by gridStartPoint.
			if (rowNumber != y) {
				SwitchBlocks (x, rowNumber, x, y);
				for (int i = rowNumber; i >= y; i--) {
					BlockGrid [x, y].targetBlockPositions.Add (new Vector2 (x + gridStartPoint.x, i + gridStartPoint.y));
				}
			} else {
				// A block already at y still gets one waypoint at its own position.
				BlockGrid [x, y].targetBlockPositions.Add (new Vector2 (x + gridStartPoint.x, y + gridStartPoint.y));
			}
			return true;
		}
		return false;
	}
}
