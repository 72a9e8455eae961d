/*
 * Builds and refreshes the objective panel, the booster buttons and their spending or purchase,
 * and one-shot sounds for the match-three board. SetupObjectiveUI maps each victory condition of
 * the active level to one EUIObjectiveTypes entry in ActiveObjectives, keeping the same index, so
 * every later lookup pairs ActiveObjectives[i] with victoryConditions[i].numValue.
 * UpdateObjectiveUI rebuilds the display strings from ClearedBlocks and the block counts, and it
 * only calls Scaleform when a string differs from the copy cached in ActiveObjectivesStrings.
 * Booster use goes through HandleBoost, which either spends one booster and sets moveState to
 * BoosterAnim, arms Handy for a later HandleBoostClick, or opens a purchase popup; handlePurchase
 * then grants what was bought. The audio helpers play a clip now, after a delay through a pool, or
 * as a stinger bound to the music container.
 */
using System;
using UnityEngine;

public partial class MatchThreeGame : MonoBehaviour
{
    /// <summary>
    /// Rebuilds ActiveObjectives from the level's victory conditions, then sends the first one to
    /// four of them to the Scaleform UI together with their starting strings. It must run before
    /// UpdateObjectiveUI, which reads these lists and never rebuilds them.
    /// </summary>
    private void SetupObjectiveUI()
    {
        // Both lists are cleared so that a level restart or level change never leaves entries from
        // the previous level behind.
        this.ActiveObjectives.Clear();
        this.ActiveObjectivesStrings.Clear();
        // Exactly one objective is added per condition, so index i in ActiveObjectives always
        // matches index i in victoryConditions.
        for (int i = 0; i < this.activeLevel.victoryConditions.Count; i++)
        {
            // Rubble is tested first and becomes the Mud objective. Its count comes from the
            // originalBlockTypeCount and blockTypeCount arrays rather than from a fixed target
            // alone.
            if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.Rubble)
            {
                this.ActiveObjectives.Add(EUIObjectiveTypes.Mud);
            }
            else
            {
                // Regular tiles map to one objective per colour. Each colour branch ends with
                // continue, so only one entry is ever added per condition.
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Blue)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.BlueTile);
                    continue;
                }
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Green)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.GreenTile);
                    continue;
                }
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Orange)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.OrangeTile);
                    continue;
                }
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Pink)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.PinkTile);
                    continue;
                }
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.White)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.WhiteTile);
                    continue;
                }
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.RegularTile && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Yellow)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.YellowTile);
                    continue;
                }
                // The crop and Hammer checks sit in an else chain rather than using continue,
                // which gives the same effect of one entry per condition.
                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.CropBlueberry)
                {
                    this.ActiveObjectives.Add(EUIObjectiveTypes.CropBlueberry);
                }
                else
                {
                    if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.CropStrawberry)
                    {
                        this.ActiveObjectives.Add(EUIObjectiveTypes.CropStrawberry);
                    }
                    else
                    {
                        if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.CropCarrot)
                        {
                            this.ActiveObjectives.Add(EUIObjectiveTypes.CropCarrot);
                        }
                        else
                        {
                            if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.CropPotato)
                            {
                                this.ActiveObjectives.Add(EUIObjectiveTypes.CropPotato);
                            }
                            else
                            {
                                // A PuzzleItem counts as Logs when blue and as Rope when green. A
                                // PuzzleItem of any other colour falls through to the Hammer test
                                // and then to Score.
                                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.PuzzleItem && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Blue)
                                {
                                    this.ActiveObjectives.Add(EUIObjectiveTypes.Logs);
                                    continue;
                                }
                                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.PuzzleItem && this.activeLevel.victoryConditions[i].piece.colorType == EColorType.Green)
                                {
                                    this.ActiveObjectives.Add(EUIObjectiveTypes.Rope);
                                    continue;
                                }
                                if (this.activeLevel.victoryConditions[i].piece.blockType == EBlockType.Hammer)
                                {
                                    this.ActiveObjectives.Add(EUIObjectiveTypes.Hammer);
                                }
                                else
                                {
                                    // Every condition not matched above becomes Score, including
                                    // regular tiles in colours not listed. GetObjectiveAmount
                                    // returns 0 for Score and GetObjectiveString returns an empty
                                    // string for it.
                                    this.ActiveObjectives.Add(EUIObjectiveTypes.Score);
                                }
                            }
                        }
                    }
                }
            }
        }
        // A UnityEngine.Object evaluates to false when it is null or destroyed, so without a UI
        // only ActiveObjectives is filled and ActiveObjectivesStrings stays empty.
        if (this.sfUI)
        {
            // A level with no victory conditions shows a single objective slot of type 0 whose
            // text is the one-star score threshold. Nothing is cached, so UpdateObjectiveUI does
            // nothing for such a level.
            if (this.ActiveObjectives.Count == 0)
            {
                this.sfUI.SetObjectiveInfo(1, 0, 0, 0, 0, this.activeLevel.setting.score1Star.ToString(), null, null, null);
                return;
            }
            if (this.ActiveObjectives.Count == 1)
            {
                // The cache needs at least one slot before index 0 is written. When the list
                // already holds an entry, it is overwritten.
                if (this.ActiveObjectivesStrings.Count == 0)
                {
                    this.ActiveObjectivesStrings.Add(string.Empty);
                }
                // isPopup is false, so a counted objective shows how many remain; for example a
                // target of 20 with 7 cleared gives "13".
                string objectiveString = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                this.ActiveObjectivesStrings[0] = objectiveString;
                this.sfUI.SetObjectiveInfo(1, (int)this.ActiveObjectives[0], 0, 0, 0, objectiveString, null, null, null);
                return;
            }
            // Each branch passes the objective count first and pads the unused type slots with 0
            // and the unused strings with null. Scaleform therefore always receives four type and
            // four string arguments.
            if (this.ActiveObjectives.Count == 2)
            {
                if (this.ActiveObjectivesStrings.Count < 2)
                {
                    // A cache shorter than needed is cleared and refilled with empty strings
                    // rather than topped up, so it always holds exactly the slots this branch
                    // writes.
                    this.ActiveObjectivesStrings.Clear();
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                }
                string objectiveString2 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                string objectiveString3 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                this.ActiveObjectivesStrings[0] = objectiveString2;
                this.ActiveObjectivesStrings[1] = objectiveString3;
                // GetObjectiveString is called again here instead of reusing the cached strings.
                // Both calls read the same counters, so they return equal text.
                this.sfUI.SetObjectiveInfo(2, (int)this.ActiveObjectives[0], (int)this.ActiveObjectives[1], 0, 0, this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false), this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false), null, null);
                return;
            }
            if (this.ActiveObjectives.Count == 3)
            {
                if (this.ActiveObjectivesStrings.Count < 3)
                {
                    this.ActiveObjectivesStrings.Clear();
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                }
                string objectiveString4 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                string objectiveString5 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                string objectiveString6 = this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false);
                this.ActiveObjectivesStrings[0] = objectiveString4;
                this.ActiveObjectivesStrings[1] = objectiveString5;
                this.ActiveObjectivesStrings[2] = objectiveString6;
                this.sfUI.SetObjectiveInfo(3, (int)this.ActiveObjectives[0], (int)this.ActiveObjectives[1], (int)this.ActiveObjectives[2], 0, this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false), this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false), this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false), null);
                return;
            }
            // The panel holds at most four objectives. With more than four conditions, only the
            // first four are shown and tracked, while ActiveObjectives still keeps every entry.
            if (this.ActiveObjectives.Count > 3)
            {
                if (this.ActiveObjectivesStrings.Count < 4)
                {
                    this.ActiveObjectivesStrings.Clear();
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                    this.ActiveObjectivesStrings.Add(string.Empty);
                }
                string objectiveString7 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                string objectiveString8 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                string objectiveString9 = this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false);
                string objectiveString10 = this.GetObjectiveString(this.ActiveObjectives[3], this.activeLevel.victoryConditions[3].numValue, false);
                this.ActiveObjectivesStrings[0] = objectiveString7;
                this.ActiveObjectivesStrings[1] = objectiveString8;
                this.ActiveObjectivesStrings[2] = objectiveString9;
                this.ActiveObjectivesStrings[3] = objectiveString10;
                this.sfUI.SetObjectiveInfo(4, (int)this.ActiveObjectives[0], (int)this.ActiveObjectives[1], (int)this.ActiveObjectives[2], (int)this.ActiveObjectives[3], this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false), this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false), this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false), this.GetObjectiveString(this.ActiveObjectives[3], this.activeLevel.victoryConditions[3].numValue, false));
            }
        }
    }

    /// <summary>
    /// Pushes new objective text and completion flags to the UI, but only when at least one string
    /// has changed since the last push. It assumes SetupObjectiveUI has already filled
    /// ActiveObjectives for the current level.
    /// </summary>
    private void UpdateObjectiveUI()
    {
        // With zero objectives no branch matches, so score-only levels never get an update from
        // here.
        if (this.sfUI)
        {
            if (this.ActiveObjectives.Count == 1)
            {
                if (this.ActiveObjectivesStrings.Count == 0)
                {
                    this.ActiveObjectivesStrings.Add(string.Empty);
                }
                string objectiveString = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                // The cached string acts as a dirty check. An unchanged count skips both the
                // success check and the Scaleform call.
                if (!this.ActiveObjectivesStrings[0].Equals(objectiveString))
                {
                    this.ActiveObjectivesStrings[0] = objectiveString;
                    // Success is only worked out after a change has been seen, so the Mud debug
                    // log in GetObjectiveSuccess fires only on those frames.
                    bool objectiveSuccess = this.GetObjectiveSuccess(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue);
                    this.sfUI.UpdateObjectiveInfo(objectiveString, null, null, null, objectiveSuccess, false, false, false);
                    return;
                }
            }
            else
            {
                // For two or more objectives a change in any one slot resends every slot, because
                // UpdateObjectiveInfo takes all four strings and flags in one call.
                if (this.ActiveObjectives.Count == 2)
                {
                    if (this.ActiveObjectivesStrings.Count < 2)
                    {
                        // This is the same clear-and-refill sizing as in SetupObjectiveUI. The
                        // empty strings then differ from any real text and so force the first
                        // push.
                        this.ActiveObjectivesStrings.Clear();
                        this.ActiveObjectivesStrings.Add(string.Empty);
                        this.ActiveObjectivesStrings.Add(string.Empty);
                    }
                    string objectiveString2 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                    string objectiveString3 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                    if (!this.ActiveObjectivesStrings[0].Equals(objectiveString2) || !this.ActiveObjectivesStrings[1].Equals(objectiveString3))
                    {
                        this.ActiveObjectivesStrings[0] = objectiveString2;
                        this.ActiveObjectivesStrings[1] = objectiveString3;
                        bool objectiveSuccess2 = this.GetObjectiveSuccess(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue);
                        bool objectiveSuccess3 = this.GetObjectiveSuccess(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue);
                        this.sfUI.UpdateObjectiveInfo(objectiveString2, objectiveString3, null, null, objectiveSuccess2, objectiveSuccess3, false, false);
                        return;
                    }
                }
                else
                {
                    if (this.ActiveObjectives.Count == 3)
                    {
                        if (this.ActiveObjectivesStrings.Count < 3)
                        {
                            this.ActiveObjectivesStrings.Clear();
                            this.ActiveObjectivesStrings.Add(string.Empty);
                            this.ActiveObjectivesStrings.Add(string.Empty);
                            this.ActiveObjectivesStrings.Add(string.Empty);
                        }
                        string objectiveString4 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                        string objectiveString5 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                        string objectiveString6 = this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false);
                        if (!this.ActiveObjectivesStrings[0].Equals(objectiveString4) || !this.ActiveObjectivesStrings[1].Equals(objectiveString5) || !this.ActiveObjectivesStrings[2].Equals(objectiveString6))
                        {
                            this.ActiveObjectivesStrings[0] = objectiveString4;
                            this.ActiveObjectivesStrings[1] = objectiveString5;
                            this.ActiveObjectivesStrings[2] = objectiveString6;
                            bool objectiveSuccess4 = this.GetObjectiveSuccess(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue);
                            bool objectiveSuccess5 = this.GetObjectiveSuccess(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue);
                            bool objectiveSuccess6 = this.GetObjectiveSuccess(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue);
                            this.sfUI.UpdateObjectiveInfo(objectiveString4, objectiveString5, objectiveString6, null, objectiveSuccess4, objectiveSuccess5, objectiveSuccess6, false);
                            return;
                        }
                    }
                    else
                    {
                        // The first four objectives are compared and sent here, matching the
                        // four-slot limit used at setup.
                        if (this.ActiveObjectives.Count > 3)
                        {
                            if (this.ActiveObjectivesStrings.Count < 4)
                            {
                                this.ActiveObjectivesStrings.Clear();
                                this.ActiveObjectivesStrings.Add(string.Empty);
                                this.ActiveObjectivesStrings.Add(string.Empty);
                                this.ActiveObjectivesStrings.Add(string.Empty);
                                this.ActiveObjectivesStrings.Add(string.Empty);
                            }
                            string objectiveString7 = this.GetObjectiveString(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue, false);
                            string objectiveString8 = this.GetObjectiveString(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue, false);
                            string objectiveString9 = this.GetObjectiveString(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue, false);
                            string objectiveString10 = this.GetObjectiveString(this.ActiveObjectives[3], this.activeLevel.victoryConditions[3].numValue, false);
                            if (!this.ActiveObjectivesStrings[0].Equals(objectiveString7) || !this.ActiveObjectivesStrings[1].Equals(objectiveString8) || !this.ActiveObjectivesStrings[2].Equals(objectiveString9) || !this.ActiveObjectivesStrings[3].Equals(objectiveString10))
                            {
                                this.ActiveObjectivesStrings[0] = objectiveString7;
                                this.ActiveObjectivesStrings[1] = objectiveString8;
                                this.ActiveObjectivesStrings[2] = objectiveString9;
                                this.ActiveObjectivesStrings[3] = objectiveString10;
                                this.sfUI.UpdateObjectiveInfo(objectiveString7, objectiveString8, objectiveString9, objectiveString10, this.GetObjectiveSuccess(this.ActiveObjectives[0], this.activeLevel.victoryConditions[0].numValue), this.GetObjectiveSuccess(this.ActiveObjectives[1], this.activeLevel.victoryConditions[1].numValue), this.GetObjectiveSuccess(this.ActiveObjectives[2], this.activeLevel.victoryConditions[2].numValue), this.GetObjectiveSuccess(this.ActiveObjectives[3], this.activeLevel.victoryConditions[3].numValue));
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the cleared count for an objective type from ClearedBlocks, using the same cell that
    /// GetObjectiveString and GetObjectiveSuccess read for that type. Score and any other type
    /// return 0.
    /// </summary>
    private int GetObjectiveAmount(EUIObjectiveTypes oType)
    {
        switch (oType)
        {
            case EUIObjectiveTypes.Mud:
                return this.ClearedBlocks[17, 6];
            case EUIObjectiveTypes.BlueTile:
                return this.ClearedBlocks[1, 0];
            case EUIObjectiveTypes.GreenTile:
                return this.ClearedBlocks[1, 1];
            case EUIObjectiveTypes.OrangeTile:
                return this.ClearedBlocks[1, 2];
            case EUIObjectiveTypes.PinkTile:
                return this.ClearedBlocks[1, 3];
            case EUIObjectiveTypes.WhiteTile:
                return this.ClearedBlocks[1, 4];
            case EUIObjectiveTypes.YellowTile:
                return this.ClearedBlocks[1, 5];
            case EUIObjectiveTypes.CropBlueberry:
                return this.ClearedBlocks[11, 6];
            case EUIObjectiveTypes.CropStrawberry:
                return this.ClearedBlocks[12, 6];
            case EUIObjectiveTypes.CropPotato:
                return this.ClearedBlocks[14, 6];
            case EUIObjectiveTypes.CropCarrot:
                return this.ClearedBlocks[13, 6];
            case EUIObjectiveTypes.Logs:
                return this.ClearedBlocks[8, 0];
            case EUIObjectiveTypes.Rope:
                return this.ClearedBlocks[8, 1];
            case EUIObjectiveTypes.Hammer:
                return this.ClearedBlocks[24, 6];
            default:
                return 0;
        }
    }

    /// <summary>
    /// For every type except Mud the requirement is simply the condition's numValue. For Mud it is
    /// always the level's starting rubble count, whatever targetValue is.
    /// </summary>
    private int GetObjectiveRequirement(EUIObjectiveTypes oType, int targetValue)
    {
        if (oType != EUIObjectiveTypes.Mud)
        {
            return targetValue;
        }
        return this.originalBlockTypeCount[17];
    }

    /// <summary>
    /// Formats an objective's progress text. Popup text shows cleared against target, such as
    /// "7/20", while HUD text shows how many remain, such as "13" for the same numbers. The
    /// difference is not clamped, so 22 cleared against a target of 20 shows "-2".
    /// </summary>
    private string GetObjectiveString(EUIObjectiveTypes oType, int targetValue, bool isPopup = false)
    {
        switch (oType)
        {
            case EUIObjectiveTypes.Mud:
                // A Mud target of 0 means all mud on the board. The HUD then shows the rubble
                // count still present, and the popup shows cleared against the starting count,
                // such as "4/12".
                if (targetValue == 0)
                {
                    if (isPopup)
                    {
                        return this.ClearedBlocks[17, 6].ToString() + "/" + this.originalBlockTypeCount[17].ToString();
                    }
                    return this.blockTypeCount[17].ToString();
                }
                else
                {
                    // A nonzero Mud target shows cleared against target in both HUD and popup.
                    // This is the only type whose HUD text is not a remaining count.
                    return this.ClearedBlocks[17, 6].ToString() + "/" + targetValue;
                }
            case EUIObjectiveTypes.BlueTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 0].ToString() + "/" + targetValue;
                }
                // The remaining count is the target minus the ClearedBlocks cell for this colour.
                // Each later case uses its own cell in the same way.
                return (targetValue - this.ClearedBlocks[1, 0]).ToString();
            case EUIObjectiveTypes.GreenTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 1].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[1, 1]).ToString();
            case EUIObjectiveTypes.OrangeTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 2].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[1, 2]).ToString();
            case EUIObjectiveTypes.PinkTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 3].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[1, 3]).ToString();
            case EUIObjectiveTypes.WhiteTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 4].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[1, 4]).ToString();
            case EUIObjectiveTypes.YellowTile:
                if (isPopup)
                {
                    return this.ClearedBlocks[1, 5].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[1, 5]).ToString();
            case EUIObjectiveTypes.CropBlueberry:
                if (isPopup)
                {
                    return this.ClearedBlocks[11, 6].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[11, 6]).ToString();
            case EUIObjectiveTypes.CropStrawberry:
                if (isPopup)
                {
                    return this.ClearedBlocks[12, 6].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[12, 6]).ToString();
            case EUIObjectiveTypes.CropPotato:
                if (isPopup)
                {
                    return this.ClearedBlocks[14, 6].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[14, 6]).ToString();
            case EUIObjectiveTypes.CropCarrot:
                if (isPopup)
                {
                    return this.ClearedBlocks[13, 6].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[13, 6]).ToString();
            case EUIObjectiveTypes.Logs:
                if (isPopup)
                {
                    return this.ClearedBlocks[8, 0].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[8, 0]).ToString();
            case EUIObjectiveTypes.Rope:
                if (isPopup)
                {
                    return this.ClearedBlocks[8, 1].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[8, 1]).ToString();
            case EUIObjectiveTypes.Hammer:
                if (isPopup)
                {
                    return this.ClearedBlocks[24, 6].ToString() + "/" + targetValue;
                }
                return (targetValue - this.ClearedBlocks[24, 6]).ToString();
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Reports whether an objective is met by comparing the cleared count with the target. It uses
    /// the same ClearedBlocks cells as GetObjectiveString, so the text and the tick stay
    /// consistent.
    /// </summary>
    private bool GetObjectiveSuccess(EUIObjectiveTypes oType, int targetValue)
    {
        switch (oType)
        {
            case EUIObjectiveTypes.Mud:
                UnityEngine.Debug.Log(string.Concat(new string[]
                {
                    "TargetValue: ",
                    targetValue.ToString(),
                    ", 1) ",
                    this.blockTypeCount[17].ToString(),
                    ", 2) ",
                    this.ClearedBlocks[17, 6].ToString()
                }));
                // For the all-mud target of 0, success means no rubble is left on the board (count
                // below 1) rather than a cleared total. Otherwise it is cleared at least equal to
                // the target, so reaching 20 of 20 counts as done.
                return (targetValue == 0) ? (this.blockTypeCount[17] < 1) : (this.ClearedBlocks[17, 6] >= targetValue);
            case EUIObjectiveTypes.BlueTile:
                return this.ClearedBlocks[1, 0] >= targetValue;
            case EUIObjectiveTypes.GreenTile:
                return this.ClearedBlocks[1, 1] >= targetValue;
            case EUIObjectiveTypes.OrangeTile:
                return this.ClearedBlocks[1, 2] >= targetValue;
            case EUIObjectiveTypes.PinkTile:
                return this.ClearedBlocks[1, 3] >= targetValue;
            case EUIObjectiveTypes.WhiteTile:
                return this.ClearedBlocks[1, 4] >= targetValue;
            case EUIObjectiveTypes.YellowTile:
                return this.ClearedBlocks[1, 5] >= targetValue;
            case EUIObjectiveTypes.CropBlueberry:
                return this.ClearedBlocks[11, 6] >= targetValue;
            case EUIObjectiveTypes.CropStrawberry:
                return this.ClearedBlocks[12, 6] >= targetValue;
            case EUIObjectiveTypes.CropPotato:
                return this.ClearedBlocks[14, 6] >= targetValue;
            case EUIObjectiveTypes.CropCarrot:
                return this.ClearedBlocks[13, 6] >= targetValue;
            case EUIObjectiveTypes.Logs:
                return this.ClearedBlocks[8, 0] >= targetValue;
            case EUIObjectiveTypes.Rope:
                return this.ClearedBlocks[8, 1] >= targetValue;
            case EUIObjectiveTypes.Hammer:
                return this.ClearedBlocks[24, 6] >= targetValue;
            // Score and any unlisted type are never reported as met here.
            default:
                return false;
        }
    }

    /// <summary>
    /// Fills the four booster slots for the current level from its LevelTypeData entry, then sends
    /// their names and counts to the UI. The boosts array is kept so that later refreshes and the
    /// Handy selection can loop over the same slots.
    /// </summary>
    private void SetupBoosterUI()
    {
        this.boosts = new BoosterInfo.BoosterType[4];
        int[] array = new int[4];
        // The level type is converted between two enums by member name: Enum.GetName reads the
        // name from one enum and Enum.Parse looks it up in the other. Both enums must therefore
        // contain the same names, or Enum.Parse throws.
        int index = (int)Enum.Parse(typeof(LevelTypeData.ELevelType), Enum.GetName(typeof(ELevelType), this.activeLevel.setting.levelType));
        LevelTypeData.Data data = LevelTypeData.getData(index);
        for (int i = 0; i < this.boosts.Length; i++)
        {
            if (data.gameBoosterTypes.Length > i)
            {
                // Each configured booster type is swapped for the variant that fits the level's
                // limit type (moves or time) before its inventory entry is read.
                this.boosts[i] = BoosterInfo.GetEquivalentBooster(data.gameBoosterTypes[i], this.activeLevel.setting.limitType);
                // A locked booster is sent as -1 instead of its count. The same rule is repeated
                // each time a button is refreshed.
                array[i] = ((!GameData.Instance.Boosters[(int)this.boosts[i]].isLocked) ? GameData.Instance.Boosters[(int)this.boosts[i]].boosterCount : -1);
            }
            else
            {
                // Slots beyond the level's configured boosters get a placeholder type and -1, so
                // all four array entries stay valid for the UI call and for later loops.
                this.boosts[i] = BoosterInfo.BoosterType.Greedy;
                array[i] = -1;
            }
        }
        if (this.sfUI)
        {
            // The first argument is the configured booster count, so the UI can tell how many of
            // the four slots are real.
            this.sfUI.SetBoosterInfo(data.gameBoosterTypes.Length, this.boosts[0].ToString(), this.boosts[1].ToString(), this.boosts[2].ToString(), this.boosts[3].ToString(), array[0], array[1], array[2], array[3]);
        }
    }

    /// <summary>
    /// Sends one booster button a new value. Callers pass its count, -1 when it is locked, or -2
    /// while Handy is armed for a board tap.
    /// </summary>
    private void UpdateBoosterUI(BoosterInfo.BoosterType bType, int amount)
    {
        if (this.sfUI)
        {
            this.sfUI.UpdateBoosterInfo(bType.ToString(), amount);
        }
    }

    /// <summary>
    /// Grants the purchased item once a store purchase succeeds. Greedy raises the level's limit
    /// straight away, while the other three add 3 to the inventory and refresh their button.
    /// </summary>
    private void handlePurchase(BoosterInfo.BoosterType bType)
    {
        switch (bType)
        {
            case BoosterInfo.BoosterType.Greedy:
                // Greedy adds 5 on move-limited levels and 15 otherwise. numMovesPurchased keeps
                // the running total either way.
                if (this.activeLevel.setting.limitType == ELimitType.MoveLimit)
                {
                    this.AwardBoostLimit(5);
                    this.numMovesPurchased += 5;
                }
                else
                {
                    this.AwardBoostLimit(15);
                    this.numMovesPurchased += 15;
                }
                break;
            case BoosterInfo.BoosterType.Handy:
            case BoosterInfo.BoosterType.Hefty:
            case BoosterInfo.BoosterType.Timber:
                // The limit-boost indicator is switched off, because these purchases add inventory
                // and do not touch the level limit.
                this.sfUI.SetLimitBoost(false);
                GameData.Instance.ChangeBoosterAmount((int)bType, 3);
                this.UpdateBoosterUI(bType, (!GameData.Instance.Boosters[(int)bType].isLocked) ? GameData.Instance.Boosters[(int)bType].boosterCount : -1);
                break;
        }
    }

    /// <summary>
    /// Adds amount to boostLimit, switches on the limit-boost display and recomputes boostDelay.
    /// boostLimit uses -1 when no boost is pending.
    /// </summary>
    private void AwardBoostLimit(int amount)
    {
        // The -1 state is first moved to 0, so a grant of 5 gives a boostLimit of 5 instead of 4.
        if (this.boostLimit == -1)
        {
            this.boostLimit++;
        }
        this.boostLimit += amount;
        if (this.sfUI)
        {
            this.sfUI.SetLimitBoost(true);
        }
        if (this.boostLimit > 0)
        {
            // The delay shrinks as the pending boost grows, keeping boostLimit × boostDelay at
            // 0.5. For example, 5 gives 0.1 and 15 gives about 0.033.
            this.boostDelay = 0.5f / (float)this.boostLimit;
        }
        else
        {
            // boostLimit can only be 0 or less here when amount was 0 or negative, and a fixed 0.2
            // then avoids dividing by zero.
            this.boostDelay = 0.2f;
        }
    }

    /// <summary>
    /// Handles a booster button press. An instant booster is spent and starts its animation, Handy
    /// is armed or disarmed, and an empty inventory opens the purchase popup.
    /// </summary>
    private void HandleBoost(BoosterInfo.BoosterType bType, bool forced = false)
    {
        // Presses are ignored while any popup screen is up, unless forced is set. They are also
        // ignored whenever moveState is not None, and forced does not override that.
        if ((this.sfUI && this.sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) && !forced) || this.moveState != MatchThreeGameState.None)
        {
            return;
        }
        switch (bType)
        {
            case BoosterInfo.BoosterType.Greedy:
                // One Greedy booster is spent, the level limit is raised, and the use is logged
                // with the one-based level number.
                if (GameData.Instance.Boosters[7].boosterCount > 0)
                {
                    GameData.Instance.ChangeBoosterAmount((int)bType, -1);
                    this.UpdateBoosterUI(bType, (!GameData.Instance.Boosters[(int)bType].isLocked) ? GameData.Instance.Boosters[(int)bType].boosterCount : -1);
                    if (this.activeLevel.setting.limitType == ELimitType.MoveLimit)
                    {
                        this.AwardBoostLimit(5);
                        this.numMovesPurchased += 5;
                    }
                    else
                    {
                        this.AwardBoostLimit(15);
                        this.numMovesPurchased += 15;
                    }
                    GameAnalytics.GetInstance().RecordUseBooster(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1, bType.ToString());
                    this.numLimitsUsed++;
                    this.ActiveBoosterType = bType;
                    // Setting BoosterAnim here also blocks further presses until moveState is
                    // returned to None.
                    this.moveState = MatchThreeGameState.BoosterAnim;
                    return;
                }
                // With no Greedy left, the purchase popup opens. Its last argument is true only on
                // move-limited levels, matching the 5-or-15 grant in handlePurchase.
                this.showPurchasePopup(PurchaseInfo.BoosterType.Greedy, PopUps.PurchaseType.Greedy, LastPurchaseUI.GameHud, 1, this.activeLevel.setting.limitType == ELimitType.MoveLimit);
                return;
            case BoosterInfo.BoosterType.Handy:
                // Handy is not spent on the press. The press only arms it, and the count goes down
                // in HandleBoostClick once a board tap succeeds.
                if (GameData.Instance.Boosters[(int)bType].boosterCount > 0)
                {
                    // _Count stands for no booster armed. Arming sets SelectBlock so the next
                    // board tap is routed to HandleBoostClick, and it marks every Handy slot with
                    // -2.
                    if (this.BoosterClickType == BoosterInfo.BoosterType._Count && this.moveState == MatchThreeGameState.None)
                    {
                        this.BoosterClickType = bType;
                        this.moveState = MatchThreeGameState.SelectBlock;
                        for (int i = 0; i < this.boosts.Length; i++)
                        {
                            if (this.boosts[i].Equals(bType))
                            {
                                this.UpdateBoosterUI(this.boosts[i], -2);
                            }
                        }
                        return;
                    }
                    // If Handy is already the armed type, every button gets its real count back
                    // and the selection is cleared. moveState is only reset when it is still
                    // SelectBlock.
                    if (this.BoosterClickType == bType)
                    {
                        for (int j = 0; j < this.boosts.Length; j++)
                        {
                            this.UpdateBoosterUI(this.boosts[j], (!GameData.Instance.Boosters[(int)this.boosts[j]].isLocked) ? GameData.Instance.Boosters[(int)this.boosts[j]].boosterCount : -1);
                        }
                        this.BoosterClickType = BoosterInfo.BoosterType._Count;
                        if (this.moveState == MatchThreeGameState.SelectBlock)
                        {
                            this.moveState = MatchThreeGameState.None;
                        }
                    }
                    return;
                }
                this.showPurchasePopup(PurchaseInfo.BoosterType.Handy, PopUps.PurchaseType.Handy, LastPurchaseUI.GameHud, 1, false);
                return;
            case BoosterInfo.BoosterType.Hefty:
                if (GameData.Instance.Boosters[5].boosterCount > 0)
                {
                    GameData.Instance.ChangeBoosterAmount((int)bType, -1);
                    this.UpdateBoosterUI(bType, (!GameData.Instance.Boosters[(int)bType].isLocked) ? GameData.Instance.Boosters[(int)bType].boosterCount : -1);
                    GameAnalytics.GetInstance().RecordUseBooster(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1, bType.ToString());
                    this.numBoostersUsed++;
                    // Hefty is spent right away and leaves heftyBoosterActive set for the code
                    // that runs during BoosterAnim.
                    this.heftyBoosterActive = true;
                    this.ActiveBoosterType = bType;
                    this.moveState = MatchThreeGameState.BoosterAnim;
                    return;
                }
                this.showPurchasePopup(PurchaseInfo.BoosterType.Hefty, PopUps.PurchaseType.Heafty, LastPurchaseUI.GameHud, 1, false);
                return;
            case BoosterInfo.BoosterType.Timber:
                {
                    // The target check runs before the inventory check, so a level with no valid
                    // targets shows a message and never spends a Timber booster or offers to sell
                    // one.
                    if (!this.CheckForTimberTargets())
                    {
                        this.sfUI.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.noTimberTargetTitle, Strings.noTimberTargetBody, false, 0);
                        this.sfUI.ShowPopup(PopUps.Popup.MessageWindow, 0);
                        return;
                    }
                    if (GameData.Instance.Boosters[6].boosterCount > 0)
                    {
                        GameData.Instance.ChangeBoosterAmount((int)bType, -1);
                        this.UpdateBoosterUI(bType, (!GameData.Instance.Boosters[(int)bType].isLocked) ? GameData.Instance.Boosters[(int)bType].boosterCount : -1);
                        GameAnalytics.GetInstance().RecordUseBooster(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1, bType.ToString());
                        this.numBoostersUsed++;
                        // timberBoosterCount is set to 3 when Timber is used.
                        this.timberBoosterCount = 3;
                        this.ActiveBoosterType = bType;
                        this.moveState = MatchThreeGameState.BoosterAnim;
                        return;
                    }
                    this.showPurchasePopup(PurchaseInfo.BoosterType.Timber, PopUps.PurchaseType.Timber, LastPurchaseUI.GameHud, 1, false);
                    return;
                }
        }
    }

    /// <summary>
    /// Applies the armed touch booster to the tapped cell. It is spent only when IngameBoosters
    /// returns true, and a failed tap leaves the booster armed for another try.
    /// </summary>
    public void HandleBoostClick(int x, int y)
    {
        bool flag = false;
        switch (this.BoosterClickType)
        {
            case BoosterInfo.BoosterType.Handy:
                // Only Handy is handled. For any other armed type, including _Count, flag stays
                // false and nothing changes.
                flag = this.IngameBoosters(this.BoosterClickType, x, y);
                if (flag)
                {
                    // Spending happens here rather than in HandleBoost, so a Handy booster is used
                    // up only by a tap that took effect.
                    GameData.Instance.ChangeBoosterAmount((int)this.BoosterClickType, -1);
                    GameAnalytics.GetInstance().RecordUseBooster(GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1, this.BoosterClickType.ToString());
                    this.numBoostersUsed++;
                    this.sfUI.HideGameTip(true);
                }
                break;
        }
        if (flag)
        {
            // After a successful tap, every slot gets its real count back, which replaces the -2
            // marks set on arming, and then the selection clears.
            for (int i = 0; i < this.boosts.Length; i++)
            {
                this.UpdateBoosterUI(this.boosts[i], (!GameData.Instance.Boosters[(int)this.boosts[i]].isLocked) ? GameData.Instance.Boosters[(int)this.boosts[i]].boosterCount : -1);
            }
            this.BoosterClickType = BoosterInfo.BoosterType._Count;
            if (this.moveState == MatchThreeGameState.SelectBlock)
            {
                this.moveState = MatchThreeGameState.None;
            }
        }
    }

    /// <summary>
    /// Handy is the only booster that needs a board tap after its button is pressed.
    /// </summary>
    private bool isTouchBooster(BoosterInfo.BoosterType bType)
    {
        return bType == BoosterInfo.BoosterType.Handy;
    }

    /// <summary>
    /// Plays a sound effect now or after delayTime seconds. Nothing plays when the clip is null or
    /// sound effects are turned off in the player's preferences.
    /// </summary>
    public void CreateTimedAudioClip(AudioClip clip, float delayTime = 0f)
    {
        if (clip == null || !GameData.Instance.Prefs.IsSFXEnabled)
        {
            return;
        }
        if (delayTime > 0f)
        {
            // A delayed clip uses a pooled object. It gets the clip, the delay and a reference to
            // the pool it came from.
            GameObject gameObject = this.timedAudioClipPool.New();
            TimedAudioClip component = gameObject.GetComponent<TimedAudioClip>();
            component.clip = clip;
            component.delayTime = delayTime;
            component.pool = this.timedAudioClipPool;
        }
        else
        {
            // Unity's PlayClipAtPoint creates a temporary AudioSource that removes itself when
            // done. Placing it at the main camera keeps the sound at full level for the listener,
            // and it requires a camera tagged MainCamera.
            AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
        }
    }

    /// <summary>
    /// Creates a stinger object from the stingerAudioClip prefab under the shared audio parent and
    /// starts it. The same sound-effects setting and null clip check apply here.
    /// </summary>
    public void CreateStinger(AudioClip clip)
    {
        if (clip == null || !GameData.Instance.Prefs.IsSFXEnabled)
        {
            return;
        }
        GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.stingerAudioClip);
        gameObject.transform.parent = this.timedAudioClipParent.transform;
        StingerAudioClip component = gameObject.GetComponent<StingerAudioClip>();
        component.stinger = clip;
        // The music container is only assigned when one exists, so the prefab's own value stays in
        // place otherwise.
        if (this.musicContainer != null)
        {
            component.musicContainer = this.musicContainer;
        }

        // Every field is set before PlayStinger is called, and destroyOnFinish makes each stinger
        // a one-shot object.
        component.destroyOnFinish = true;
        component.PlayStinger();
    }
    private void SendFriendRequestLivesCallback(object pUserData, SocialFriend[] socialFriends, bool success)
    {
        Debug.Log("SendFriendRequestLivesCallback");

        if (this.sfUI)
        {
        }
    }

    /// <summary>
    /// Android purchase callback. It logs the pending purchase ID, hands the result to
    /// OnDLCPurchaseComplete, and only then hides the popup, for both success and failure.
    /// </summary>
    public void OnDLCPurchaseCompleteAndroid(bool successful)
    {
        Debug.Log("OnDLC-ANDROID - Pending=" + GameData.Instance.PendingPurchaseID);
        this.OnDLCPurchaseComplete(successful);
        this.sfUI.HidePopup();
    }
}
