/*
 * Finds the weakest available swap on the board and pulses its tiles as a hint. It animates a
 * chain of dragged tiles one adjacent swap at a time, and can unwind that chain in reverse. It
 * fills the blocks queued in newBlocks with pieces under forced-piece, spore and tile-drop level
 * rules, and keeps on-board and cleared counts so the drop limits can be checked. It also lines up
 * freshly spawned tiles by height and creates pooled score and sprite effects at grid cells.
 * BlockGrid, the count arrays and the move timer are shared state, and every method here reads or
 * writes them directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class MatchThreeGame : MonoBehaviour
{
    /// <summary>
    /// Tests swapping (x, y) with (x+1, y) without touching the board. It builds three lines as
    /// they would read after the swap: column x, with row y taken from x+1; column x+1, with row y
    /// taken from x; and row y, with x and x+1 exchanged. Any matched coordinates refer to the
    /// tiles as they stand now, so the hint pulses the real tiles. Returns null when x is in the
    /// last column or when nothing would match.
    /// </summary>
    public HintData getHorizontalSwapHintData(int x, int y)
    {
        if (x >= gridX - 1)
            return null;

        HintData hintData = new HintData();

        // Build swap test board
        List<tileCoordinate> moveList = new List<tileCoordinate>();
        List<tileCoordinate> swapList = new List<tileCoordinate>();
        List<tileCoordinate> swapSourceList = new List<tileCoordinate>();

        // Walks rows 0..gridY-1. Only row y differs from the unswapped columns, because only that
        // cell takes part in the swap.
        for (int i = 0; i < gridY; i++)
        {
            if (i != y)
            {
                moveList.Add(new tileCoordinate(x, i));
                swapList.Add(new tileCoordinate(x + 1, i));
            }
            else
            {
                moveList.Add(new tileCoordinate(x + 1, i));
                swapList.Add(new tileCoordinate(x, i));
            }
        }

        for (int i = 0; i < gridX; i++)
        {
            if (i == x)
                swapSourceList.Add(new tileCoordinate(x + 1, y));
            else if (i == x + 1)
                swapSourceList.Add(new tileCoordinate(x, y));
            else
                swapSourceList.Add(new tileCoordinate(i, y));
        }

        // Merge
        List<tileCoordinate> mergedList = new List<tileCoordinate>();
        // Each line is scanned for matches and added to one merged list. hintScore is the size of
        // that list, so tiles that match in more than one line are counted only as often as the
        // merge keeps them.
        mergedList = mergeTileCoords(mergedList, getLineMatches(moveList));
        mergedList = mergeTileCoords(mergedList, getLineMatches(swapList));
        mergedList = mergeTileCoords(mergedList, getLineMatches(swapSourceList));

        // Detonator
        int currentCount = mergedList.Count();

        // The list is measured before and after adding power-tile and mushroom matches. Growth
        // shows that the swap triggers that effect, so each flag is set only when that step adds
        // new coordinates.
        mergedList = mergeTileCoords(mergedList, getPowerTileMatches(new tileCoordinate(x, y), new tileCoordinate(x + 1, y)));
        hintData.powerTileSwap = currentCount < mergedList.Count();

        // Mushroom
        currentCount = mergedList.Count();

        mergedList = mergeTileCoords(mergedList, getMushroomMatches(new tileCoordinate(x, y), new tileCoordinate(x + 1, y)));
        hintData.mushroomCollect = currentCount < mergedList.Count();

        // Returning null here lets chooseWorstHint skip swaps that do nothing.
        if (mergedList.Count() == 0)
            return null;

        hintData.hintScore = mergedList.Count();

        // Set lowest row
        hintData.lowestRow = gridY;
        hintData.blocks = new List<MatchThreeBlock>();
        for (int i = 0; i < mergedList.Count(); i++)
        {
            hintData.blocks.Add(BlockGrid[mergedList.ElementAt(i).x, mergedList.ElementAt(i).y]);
            if (mergedList.ElementAt(i).y < hintData.lowestRow)
                hintData.lowestRow = mergedList.ElementAt(i).y;
        }

        return hintData;
    }

    /// <summary>
    /// Vertical version of the horizontal test: swaps (x, y) with (x, y+1). It checks row y with
    /// column x taken from y+1, row y+1 with column x taken from y, and column x with rows y and
    /// y+1 exchanged. Returns null when y is the top row or when nothing matches.
    /// </summary>
    public HintData getVerticalSwapHintData(int x, int y)
    {
        if (y >= gridY - 1)
            return null;

        HintData hintData = new HintData();

        // Build swap test board
        List<tileCoordinate> moveList = new List<tileCoordinate>();
        List<tileCoordinate> swapList = new List<tileCoordinate>();
        List<tileCoordinate> swapSourceList = new List<tileCoordinate>();

        for (int i = 0; i < gridX; i++)
        {
            if (i != x)
            {
                moveList.Add(new tileCoordinate(i, y));
                swapList.Add(new tileCoordinate(i, y + 1));
            }
            else
            {
                moveList.Add(new tileCoordinate(i, y + 1));
                swapList.Add(new tileCoordinate(i, y));
            }
        }

        for (int i = 0; i < gridY; i++)
        {
            if (i == y)
                swapSourceList.Add(new tileCoordinate(x, y + 1));
            else if (i == y + 1)
                swapSourceList.Add(new tileCoordinate(x, y));
            else
                swapSourceList.Add(new tileCoordinate(x, i));
        }

        // Merge
        List<tileCoordinate> mergedList = new List<tileCoordinate>();
        mergedList = mergeTileCoords(mergedList, getLineMatches(moveList));
        mergedList = mergeTileCoords(mergedList, getLineMatches(swapList));
        mergedList = mergeTileCoords(mergedList, getLineMatches(swapSourceList));

        // Detonator
        int currentCount = mergedList.Count();

        mergedList = mergeTileCoords(mergedList, getPowerTileMatches(new tileCoordinate(x, y), new tileCoordinate(x, y + 1)));
        hintData.powerTileSwap = currentCount < mergedList.Count();

        // Mushroom
        currentCount = mergedList.Count();

        mergedList = mergeTileCoords(mergedList, getMushroomMatches(new tileCoordinate(x, y), new tileCoordinate(x, y + 1)));
        hintData.mushroomCollect = currentCount < mergedList.Count();

        if (mergedList.Count() == 0)
            return null;

        hintData.hintScore = mergedList.Count();

        // Set lowest row
        hintData.lowestRow = gridY;
        hintData.blocks = new List<MatchThreeBlock>();

        for (int i = 0; i < mergedList.Count(); i++)
        {
            hintData.blocks.Add(BlockGrid[mergedList.ElementAt(i).x, mergedList.ElementAt(i).y]);

            // The two swapped tiles change rows, so lowestRow uses the row each one would occupy
            // after the swap. For example, with y = 2 the tile now at (x,3) would sit in row 2, so
            // that row is what counts.
            if (mergedList.ElementAt(i).x == x && mergedList.ElementAt(i).y == y)
            {
                if (y + 1 < hintData.lowestRow)
                    hintData.lowestRow = y + 1;
            }
            else if (mergedList.ElementAt(i).x == x && mergedList.ElementAt(i).y == y + 1)
            {
                if (y < hintData.lowestRow)
                    hintData.lowestRow = y;
            }
            else if (mergedList.ElementAt(i).y < hintData.lowestRow)
                hintData.lowestRow = mergedList.ElementAt(i).y;
        }

        return hintData;
    }

    /// <summary>
    /// Scans every cell and tests only its right and upper neighbour, so each adjacent pair is
    /// tried once. A pair is skipped when either tile is stuck. chooseWorstHint folds each result
    /// into worstHint, and the return value says whether any swap produced a match.
    /// </summary>
    public bool FindHint()
    {
        // Cleared first so a board with no moves returns false instead of keeping a stale hint.
        worstHint = null;

        for (int j = 0; j < gridX; j++)
        {
            for (int k = 0; k < gridY; k++)
            {
                if (BlockGrid[j, k].IsBlockStuck())
                    continue;

                //Attempt to swap horizonally
                if (j < gridX - 1)
                {
                    if (!BlockGrid[j + 1, k].IsBlockStuck())
                        worstHint = chooseWorstHint(worstHint, getHorizontalSwapHintData(j, k));
                }

                if (k < gridY - 1)
                {
                    if (!BlockGrid[j, k + 1].IsBlockStuck())
                        worstHint = chooseWorstHint(worstHint, getVerticalSwapHintData(j, k));
                }
            }
        }

        return !(worstHint == null);
    }

    public bool isInGrid(int x, int y)
    {
        return (x >= 0 && x < gridX && y >= 0 && y < gridY);
    }

    /// <summary>
    /// Needs hintFound to be set after a successful FindHint, because it reads worstHint.blocks
    /// without a null check. It does nothing while a tutorial is on screen.
    /// </summary>
    public void ShowHint()
    {
        if (!hintFound)
            return;

        if (GameData.Instance.IsTutorialShowing)
            return;

        for (int i = 0; i < worstHint.blocks.Count(); i++)
        {
            worstHint.blocks.ElementAt(i).Pulse();
        }

        hintShown = true;
    }

    /// <summary>
    /// Resets every piece of hint state, including the idle timer, so a new hint has to be found
    /// and waited for again.
    /// </summary>
    public void ClearHint()
    {
        if (worstHint != null) worstHint = null;
        hintFound = false;

        hintShown = false;
        hintTimer = 0;
    }

    /// <summary>
    /// Called once per frame while a drag resolves. It moves travelBlock[moveCount] and
    /// travelBlock[moveCount+1] toward each other's cells, then commits that swap and moves on to
    /// the next pair along the chain.
    /// </summary>
    public void ResolveMoves()
    {
        float prevMoveTimeElapsed = moveTimeElapsed;
        moveTimeElapsed += Time.deltaTime;

        bool moveDone = false;
        // Clamping to moveTime makes the per-frame fractions add up to exactly 1, which is one
        // cell width in world units, so the tiles land on their cells.
        if (moveTimeElapsed >= moveTime)
        {
            moveTimeElapsed = moveTime;
            moveDone = true;

        }

        float timeElapsed = moveTimeElapsed - prevMoveTimeElapsed;
        // Each frame moves the tiles by the fraction of moveTime that passed. For example, with
        // moveTime 0.2 and a frame of 0.05, each tile moves 0.25 units.
        float moveDistance = timeElapsed / moveTime;

        // The direction comes from the logical grid positions, not the transforms. Those positions
        // stay fixed until the swap is committed, so the direction cannot flip partway through.
        if (travelBlock[moveCount].position.x < travelBlock[moveCount + 1].position.x)
        {
            Vector3 pos = travelBlock[moveCount].transform.position;
            pos.x += moveDistance;
            travelBlock[moveCount].transform.position = pos;

            pos = travelBlock[moveCount + 1].transform.position;
            pos.x -= moveDistance;
            travelBlock[moveCount + 1].transform.position = pos;
        }
        else if (travelBlock[moveCount].position.x > travelBlock[moveCount + 1].position.x)
        {
            Vector3 pos = travelBlock[moveCount].transform.position;
            pos.x -= moveDistance;
            travelBlock[moveCount].transform.position = pos;

            pos = travelBlock[moveCount + 1].transform.position;
            pos.x += moveDistance;
            travelBlock[moveCount + 1].transform.position = pos;
        }
        else if (travelBlock[moveCount].position.y < travelBlock[moveCount + 1].position.y)
        {
            Vector3 pos = travelBlock[moveCount].transform.position;
            pos.y += moveDistance;
            travelBlock[moveCount].transform.position = pos;

            pos = travelBlock[moveCount + 1].transform.position;
            pos.y -= moveDistance;
            travelBlock[moveCount + 1].transform.position = pos;
        }
        else if (travelBlock[moveCount].position.y > travelBlock[moveCount + 1].position.y)
        {
            Vector3 pos = travelBlock[moveCount].transform.position;
            pos.y -= moveDistance;
            travelBlock[moveCount].transform.position = pos;

            pos = travelBlock[moveCount + 1].transform.position;
            pos.y += moveDistance;
            travelBlock[moveCount + 1].transform.position = pos;
        }

        if (moveDone)
        {
            // Once the animation ends, the two blocks swap places in travelBlock and in BlockGrid,
            // and each takes the other's grid position. The array keeps the same cell order while
            // the blocks move along it.
            MatchThreeBlock tempBlock = travelBlock[moveCount];
            Vector2 tempPos = travelBlock[moveCount].position;
            Vector2 nextPos = travelBlock[moveCount + 1].position;

            travelBlock[moveCount] = travelBlock[moveCount + 1];
            travelBlock[moveCount].position = tempPos;
            BlockGrid[(int)tempPos.x, (int)tempPos.y] = travelBlock[moveCount];

            travelBlock[moveCount + 1] = tempBlock;
            travelBlock[moveCount + 1].position = nextPos;
            BlockGrid[(int)nextPos.x, (int)nextPos.y] = travelBlock[moveCount + 1];

            moveCount++;
            // A chain of dragCount blocks needs dragCount-1 swaps. After the last one, the state
            // moves to CheckMatches and the previous state is saved. moveTimeElapsed stays at
            // moveTime, so whatever starts the next move must reset it first.
            if (moveCount == dragCount - 1)
            {
                prevState = moveState;
                moveState = MatchThreeGameState.CheckMatches;
                moveCount = 0;
            }
            else
                moveTimeElapsed = 0;
        }
    }

    /// <summary>
    /// Unwinds a finished drag by stepping through the pairs from the end of travelBlock back to
    /// the start. This undoes the ResolveMoves swaps in reverse order, using the same per-frame
    /// timing.
    /// </summary>
    public void RevertMoves()
    {
        Debug.Log("Reverting!!");
        float prevMoveTimeElapsed = moveTimeElapsed;
        moveTimeElapsed += Time.deltaTime;

        bool moveDone = false;
        if (moveTimeElapsed >= moveTime)
        {
            moveTimeElapsed = moveTime;
            moveDone = true;
        }

        float timeElapsed = moveTimeElapsed - prevMoveTimeElapsed;
        float moveDistance = timeElapsed / moveTime;

        // Maps the step counter onto pairs from the end. For example, with dragCount 3, moveCount
        // 0 swaps indices 2 and 1, and moveCount 1 swaps 1 and 0.
        int count = dragCount - moveCount - 1;

        if (travelBlock[count].position.x < travelBlock[count - 1].position.x)
        {
            Vector3 pos = travelBlock[count].transform.position;
            pos.x += moveDistance;
            travelBlock[count].transform.position = pos;

            pos = travelBlock[count - 1].transform.position;
            pos.x -= moveDistance;
            travelBlock[count - 1].transform.position = pos;
        }
        else if (travelBlock[count].position.x > travelBlock[count - 1].position.x)
        {
            Vector3 pos = travelBlock[count].transform.position;
            pos.x -= moveDistance;
            travelBlock[count].transform.position = pos;

            pos = travelBlock[count - 1].transform.position;
            pos.x += moveDistance;
            travelBlock[count - 1].transform.position = pos;
        }
        else if (travelBlock[count].position.y < travelBlock[count - 1].position.y)
        {
            Vector3 pos = travelBlock[count].transform.position;
            pos.y += moveDistance;
            travelBlock[count].transform.position = pos;

            pos = travelBlock[count - 1].transform.position;
            pos.y -= moveDistance;
            travelBlock[count - 1].transform.position = pos;
        }
        else if (travelBlock[count].position.y > travelBlock[count - 1].position.y)
        {
            Vector3 pos = travelBlock[count].transform.position;
            pos.y -= moveDistance;
            travelBlock[count].transform.position = pos;

            pos = travelBlock[count - 1].transform.position;
            pos.y += moveDistance;
            travelBlock[count - 1].transform.position = pos;
        }


        if (moveDone)
        {
            MatchThreeBlock tempBlock = travelBlock[count];
            Vector2 tempPos = travelBlock[count].position;
            Vector2 nextPos = travelBlock[count - 1].position;

            travelBlock[count] = travelBlock[count - 1];
            travelBlock[count].position = tempPos;
            BlockGrid[(int)tempPos.x, (int)tempPos.y] = travelBlock[count];

            travelBlock[count - 1] = tempBlock;
            travelBlock[count - 1].position = nextPos;
            BlockGrid[(int)nextPos.x, (int)nextPos.y] = travelBlock[count - 1];

            moveCount++;
            // When the revert ends, every block is deselected and the state goes to CheckMatches,
            // as it does after a forward move.
            if (moveCount == dragCount - 1)
            {
                prevState = moveState;
                moveState = MatchThreeGameState.CheckMatches;
                moveCount = 0;

                for (int j = 0; j < gridX; j++)
                {
                    for (int k = 0; k < gridY; k++)
                    {
                        BlockGrid[j, k].selected = false;
                    }
                }
            }
            else
                moveTimeElapsed = 0;

            // Any queued power-move effects are dropped after each reverted step, so none of them
            // play for a move that was undone.
            while (powerMoveEffect.Count > 0)
                powerMoveEffect.RemoveAt(0);
        }
    }

    /// <summary>
    /// Changes only the transforms of blocks flagged justGenerated, never their grid slots, so that
    /// new tiles appear in the same vertical order as their rows.
    /// </summary>
    private void SortBlockColumns()
    {
        // A single pass per column over adjacent pairs: if the lower row's tile is drawn higher,
        // the two screen positions are exchanged.
        for (int j = 0; j < gridX; j++)
        {
            for (int k = 1; k < gridY; k++)
            {
                if (BlockGrid[j, k - 1].justGenerated && BlockGrid[j, k].justGenerated)
                {
                    if (BlockGrid[j, k - 1].transform.position.y > BlockGrid[j, k].transform.position.y)
                    {
                        Vector3 temp = BlockGrid[j, k].transform.position;
                        BlockGrid[j, k].transform.position = BlockGrid[j, k - 1].transform.position;
                        BlockGrid[j, k - 1].transform.position = temp;
                    }
                }
            }
        }

        // Compares every pair of new tiles, in time quadratic in the number of cells. Tiles count
        // as sharing a column when their world x differs by under 0.01.
        for (int j = 0; j < gridX; j++)
        {
            for (int k = 0; k < gridY; k++)
            {
                if (BlockGrid[j, k].justGenerated)
                {
                    for (int l = 0; l < gridX; l++)
                    {
                        for (int m = 0; m < gridY; m++)
                        {
                            if (BlockGrid[l, m].justGenerated)
                            {
                                if (Mathf.Abs(
                                    BlockGrid[j, k].transform.position.x -
                                    BlockGrid[l, m].transform.position.x) < 0.01f)
                                {
                                    // Swaps when tile A is drawn lower than tile B but has the
                                    // higher grid row. After the swap, a higher row is drawn
                                    // higher.
                                    if ((BlockGrid[j, k].transform.position.y -
                                        BlockGrid[l, m].transform.position.y) < -0.01f &&
                                        (BlockGrid[j, k].position.y -
                                        BlockGrid[l, m].position.y) > 0.01f)
                                    {
                                        Vector3 temp = BlockGrid[j, k].transform.position;
                                        BlockGrid[j, k].transform.position = BlockGrid[l, m].transform.position;
                                        BlockGrid[l, m].transform.position = temp;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns a piece to every block queued in newBlocks, then empties the queue. Level-scripted
    /// forcedBlocks come first, then a spore basket, then tile-drop victory items, and the
    /// generator's random pieces come last.
    /// </summary>
    private void GenerateBlocks()
    {
        // The queue is shuffled unless a forced sequence is pending with no forced shuffles left.
        // This keeps scripted pieces landing in a fixed order when required.
        if (forcedBlocks == null || forcedBlocks.Count == 0 || forcedShuffleCount > 0)
            Shuffle(newBlocks);

        for (int i = 0; i < newBlocks.Count; i++)
        {
            // Forced pieces are taken from the front of the list, so they arrive in order. Each
            // one also uses up one forced shuffle.
            if (forcedBlocks != null && forcedBlocks.Count > 0)
            {
                newBlocks[i].piece = forcedBlocks[0];
                forcedBlocks.RemoveAt(0);

                if (forcedShuffleCount > 0)
                    forcedShuffleCount--;

                // When a Hammer is placed, it is removed from the generator's rates and the Exit
                // grid effect is turned on.
                if (newBlocks[i].piece.blockType == EBlockType.Hammer)
                {
                    blockGenerator.RemoveRate(EBlockType.Hammer);
                    SetEnabledGridEffect(EGridType.Exit, true);
                }
            }
            else
            {
                // A Basket carrying sporeList[0] is spawned only when no basket is on the board.
                // It also counts against the per-move limit, where a perMove setting of 0 means no
                // limit.
                if (sporeList.Count > 0 && blockTypeCount[(int)EBlockType.Basket] == 0)
                {
                    if (perMove < activeLevel.setting.perMove || activeLevel.setting.perMove == 0)
                    {
                        newBlocks[i].piece = new PuzzlePiece(EBlockType.Basket, 0, sporeList[0]);
                        blockTypeCount[(int)EBlockType.Basket]++;
                        perMove++;
                        continue;
                    }
                }

                if (activeLevel.setting.victoryType == EVictoryType.TileDrop)
                {
                    // Places drop items until the level minimum itemMin is reached, and never more
                    // than the per-move limit allows.
                    if (perMove < activeLevel.setting.perMove && dropCount < activeLevel.setting.itemMin && availableDropPieces.Count > 0)
                    {
                        newBlocks[i].piece = RandomListElement(availableDropPieces);

                        blockTypeColorCount[(int)newBlocks[i].BlockType, (int)newBlocks[i].ColorType]++;

                        // On-board count plus cleared count is the total ever spawned for that
                        // type and colour. Once that total reaches the victory target, or the
                        // piece is a Hammer, the piece is no longer offered, and its generator
                        // rate is handed to another drop piece picked at random.
                        if (blockTypeColorCount[(int)newBlocks[i].BlockType, (int)newBlocks[i].ColorType] + ClearedBlocks[(int)newBlocks[i].BlockType, (int)newBlocks[i].ColorType] >= blockTypeColorVictory[(int)newBlocks[i].BlockType, (int)newBlocks[i].ColorType] || newBlocks[i].piece.blockType == EBlockType.Hammer)
                        {
                            availableDropPieces.Remove(newBlocks[i].piece);

                            if (availableDropPieces.Count > 0)
                                blockGenerator.ReplaceRate(newBlocks[i].piece, availableDropPieces[UnityEngine.Random.Range(0, availableDropPieces.Count)]);
                        }

                        perMove++;
                        dropCount++;
                    }
                    else
                    {
                        PuzzlePiece piece = blockGenerator.Generate();

                        if (victoryDropPieces.Contains(piece) || piece.blockType == EBlockType.Hammer)
                        {
                            // A random drop piece is replaced with a regular tile when it is not
                            // allowed. That happens when no drop pieces remain, the per-move limit
                            // or itemMax is reached (0 means unlimited for both), the target is
                            // already met, or a Hammer has already appeared once. && binds tighter
                            // than ||, so each limit is tested together with its non-zero check.
                            if (availableDropPieces.Count == 0
                            || perMove >= activeLevel.setting.perMove && activeLevel.setting.perMove != 0
                            || dropCount >= activeLevel.setting.itemMax && activeLevel.setting.itemMax != 0
                            || blockTypeColorCount[(int)piece.blockType, (int)piece.colorType] + ClearedBlocks[(int)piece.blockType, (int)piece.colorType] >= blockTypeColorVictory[(int)piece.blockType, (int)piece.colorType]
                            || (piece.blockType == EBlockType.Hammer && blockTypeColorCount[(int)piece.blockType, (int)piece.colorType] + ClearedBlocks[(int)piece.blockType, (int)piece.colorType] >= 1))
                            {
                                piece = blockGenerator.GenerateRegular();
                            }
                            else
                            {
                                blockTypeColorCount[(int)piece.blockType, (int)piece.colorType]++;

                                if (blockTypeColorCount[(int)piece.blockType, (int)piece.colorType] + ClearedBlocks[(int)piece.blockType, (int)piece.colorType] >= blockTypeColorVictory[(int)piece.blockType, (int)piece.colorType])
                                {
                                    availableDropPieces.Remove(piece);

                                    if (availableDropPieces.Count > 0)
                                        blockGenerator.ReplaceRate(piece, availableDropPieces[UnityEngine.Random.Range(0, availableDropPieces.Count)]);
                                }

                                perMove++;
                                dropCount++;
                            }
                        }

                        if (piece.blockType == EBlockType.Hammer)
                        {
                            blockGenerator.RemoveRate(EBlockType.Hammer);
                            SetEnabledGridEffect(EGridType.Exit, true);
                        }

                        newBlocks[i].piece = piece;

                        // Coloured block types that come out with no colour are given a random
                        // regular-tile colour. The piece is read out, recoloured and then assigned
                        // back as a whole.
                        if (newBlocks[i].ColorType == EColorType.None && coloredTypes.Contains(newBlocks[i].BlockType))
                        {
                            PuzzlePiece tempPiece = newBlocks[i].piece;
                            tempPiece.colorType = blockGenerator.RandomColor(EBlockType.RegularTile);
                            newBlocks[i].piece = tempPiece;
                        }
                    }
                }
                else
                {
                    PuzzlePiece piece = blockGenerator.Generate();

                    if (piece.blockType == EBlockType.Hammer)
                    {
                        blockGenerator.RemoveRate(EBlockType.Hammer);
                        SetEnabledGridEffect(EGridType.Exit, true);
                    }

                    newBlocks[i].piece = piece;

                    // Choose color
                    if (newBlocks[i].ColorType == EColorType.None && coloredTypes.Contains(newBlocks[i].BlockType))
                    {
                        PuzzlePiece tempPiece = newBlocks[i].piece;
                        tempPiece.colorType = blockGenerator.RandomColor(EBlockType.RegularTile);
                        newBlocks[i].piece = tempPiece;
                    }
                }
            }
        }

        newBlocks.Clear();
    }

    /// <summary>
    /// Swaps the grid entries at (i, j) and (x, y). The block that moves into (i, j) is placed on
    /// the spot the old block stood on, or the spot it was falling to. The block that moves into
    /// (x, y) keeps its current spot and is set falling toward the other block's old spot.
    /// </summary>
    private void SwitchBlocks(int i, int j, int x, int y)
    {
        Vector3 oldPos1 = BlockGrid[i, j].transform.position;
        Vector3 oldPos2 = BlockGrid[x, y].transform.position;
        // This default is read only when isFalling is true, and in that case it is always
        // overwritten by targetPos first.
        Vector3 fallPos = new Vector3(1, 1, 1);

        bool isFalling = false;

        if (BlockGrid[i, j].falling)
        {
            fallPos = BlockGrid[i, j].targetPos;
            isFalling = true;
        }

        MatchThreeBlock tempBlock = BlockGrid[i, j];

        BlockGrid[i, j] = BlockGrid[x, y];
        BlockGrid[x, y] = tempBlock;

        if (isFalling)
        {
            BlockGrid[i, j].transform.position = fallPos;

        }
        else
            BlockGrid[i, j].transform.position = oldPos1;

        BlockGrid[x, y].transform.position = oldPos1;
        BlockGrid[x, y].targetPos = oldPos2;
        BlockGrid[x, y].falling = true;

        // Logical positions are updated last, because the moves above use the world positions
        // recorded before the swap.
        BlockGrid[i, j].position.x = i;
        BlockGrid[i, j].position.y = j;
        BlockGrid[x, y].position.x = x;
        BlockGrid[x, y].position.y = y;
    }

    /// <summary>
    /// Scans column i downward from topRow-1 and returns the lowest cleared row it finds, or -1 if
    /// there is none. It stops at a wall, or at a cell whose lower neighbour is a spawner. For
    /// example, with topRow 5, cleared rows 3 and 1 and a wall at 0, it returns 1.
    /// </summary>
    private int LocateBottomClearedBlockY(int i, int topRow)
    {
        int bottomRow = -1;

        for (int j = topRow - 1; j >= 0; j--)
        {
            if (BlockGrid[i, j].wall || (j > 0 && propertiesGrid[i, j - 1].gTypes.Contains(EGridType.Spawner)))
                break;
            if (BlockGrid[i, j].cleared)
                bottomRow = j;
        }

        return bottomRow;
    }

    /// <summary>
    /// Scans column i upward from y. It returns false if a spawner comes first and true if a wall
    /// comes first. When it reaches the top without finding either, it also returns true, so with
    /// no spawner above there is no source of refill.
    /// </summary>
    private bool IsBlockedByWall(int i, int y)
    {
        for (int j = y; j < gridY; j++)
        {
            if (propertiesGrid[i, j].gTypes.Contains(EGridType.Spawner))
                return false;

            if (BlockGrid[i, j].wall)
                return true;
        }

        return true;
    }

    /// <summary>
    /// Cells outside the grid report false, so callers can probe neighbours without checking
    /// bounds.
    /// </summary>
    private bool IsBlockDestroyable(int i, int j)
    {
        if (i >= 0 && i < gridX && j >= 0 && j < gridY)
        {
            return BlockGrid[i, j].Destroyable();
        }

        return false;
    }

    private bool IsBlockDestroyableByPowerTile(int i, int j)
    {
        if (i >= 0 && i < gridX && j >= 0 && j < gridY)
        {
            return BlockGrid[i, j].DestroyableByPowerTile();
        }

        return false;
    }

    /// <summary>
    /// Fills the layer and property type lists from the tile table. Entries are appended, so
    /// calling this again adds the same types a second time.
    /// </summary>
    private void LoadTypeSettings()
    {
        // Load list of special types of blocks
        GameData.Instance.GetTileData();
        for (int i = 0; i < TileData.getDataCount(); i++)
        {
            TileData.Data data = TileData.getData(i);
            // The table's enum value is converted by name, so every name in TileData.EBlockType
            // must also exist in EBlockType, or Enum.Parse throws.
            EBlockType blockType = (EBlockType)System.Enum.Parse(typeof(EBlockType), Enum.GetName(typeof(TileData.EBlockType), data.BlockType));

            // Type 0 puts a block in all three layers, while types 1, 2 and 3 each select one
            // layer.
            if (data.Type == 0 || data.Type == 1)
                backTypes.Add(blockType);
            if (data.Type == 0 || data.Type == 2)
                middleTypes.Add(blockType);
            if (data.Type == 0 || data.Type == 3)
                foreTypes.Add(blockType);
            if (data.Colored > 0)
                coloredTypes.Add(blockType);
            if (data.Exit > 0)
                exitTypes.Add(blockType);
        }
    }

    /// <summary>
    /// Moves one piece from the on-board counts to the cleared count. The sum of the two stays
    /// equal to the number ever spawned, which is what the drop limits in GenerateBlocks compare
    /// against the victory targets.
    /// </summary>
    public void CountCleared(PuzzlePiece piece)
    {
        ClearedBlocks[(int)piece.blockType, (int)piece.colorType]++;
        blockTypeColorCount[(int)piece.blockType, (int)piece.colorType]--;
        blockTypeCount[(int)piece.blockType]--;
    }

    /// <summary>
    /// Only queues a description of the effect. The queue is emptied whenever a reverted swap step
    /// completes.
    /// </summary>
    public void AddPowerMoveEffect(ParticleEffectType type, int x, int y, float delayTime, int range = 1, int sourceX = 0, int sourceY = 0, float travel = 0, float fx = 0f, float fy = 0f)
    {
        PowerMoveEffect temp = new PowerMoveEffect();

        temp.x = x;
        temp.y = y;
        temp.type = type;
        temp.delayTime = delayTime;
        temp.range = range;
        temp.sourceX = sourceX;
        temp.sourceY = sourceY;
        temp.travel = travel;
        temp.fx = fx;
        temp.fy = fy;

        powerMoveEffect.Add(temp);
    }

    public void CreateScoreDisplay(int x, int y, Color color, int number, bool timeValue = false)
    {
        ObjectPool pool = particleScoreDisplayPool;

        // Grid coordinates become world coordinates by adding gridStartPoint, because each cell is
        // one world unit.
        Vector3 position = new Vector3(x + gridStartPoint.x, y + gridStartPoint.y, 0);
        GameObject particle = pool.New();
        particle.transform.position = position;
        particle.layer = this.gameObject.layer;

        ScoreDisplay scoreDisplay = particle.GetComponent<ScoreDisplay>();
        scoreDisplay.SetScoreValue(number, color);
        scoreDisplay.gameObject.SetActive(true);
        scoreDisplay.pool = pool;
    }

    public void CreateSpriteEffectParticle(ESpriteEffectType type, int x, int y, float rotZAngle, float delayTime, Color color, bool inFront, bool attachToBlock, float scaleX = 1, float scaleY = 1, float travelTime = 0, float targetX = 0, float targetY = 0, bool fade = false, bool noOffset = false)
    {
        // Front and back effects come from separate pools. Back effects are placed at z 5.05, and
        // front effects go on the ForeEffect sorting layer.
        ObjectPool pool = inFront ? particleSpriteEffectPool : particleBackSpriteEffectPool;

        float z = 0;
        if (!inFront)
        {
            z = 5.05f;
        }

        Vector3 position = new Vector3(x + gridStartPoint.x, y + gridStartPoint.y, z);
        Quaternion rotation = Quaternion.Euler(0, 0, rotZAngle);
        GameObject particle = pool.New();
        particle.transform.position = position;
        particle.transform.rotation = rotation;
        // Multiplies the object's current local scale instead of setting it.
        particle.transform.localScale = new Vector3(particle.transform.localScale.x * scaleX, particle.transform.localScale.y * scaleY, particle.transform.localScale.z);

        SpriteEffect spriteEffect = particle.GetComponent<SpriteEffect>();
        spriteEffect.SetLayer(this.gameObject.layer);
        spriteEffect.gameObject.SetActive(true);
        spriteEffect.SetObjectPool(pool);
        spriteEffect.SetColor(color);

        if (inFront && spriteEffect != null && spriteEffect.noncolored != null && spriteEffect.overlay != null && spriteEffect.underlay != null)
        {
            spriteEffect.noncolored.GetComponent<SpriteRenderer>().sortingLayerName = "ForeEffect";
            spriteEffect.overlay.GetComponent<SpriteRenderer>().sortingLayerName = "ForeEffect";
            spriteEffect.underlay.GetComponent<SpriteRenderer>().sortingLayerName = "ForeEffect";
        }

        // Effects that travel take their target in grid coordinates, which are offset by
        // gridStartPoint like the start point. With noOffset, the target is used as given.
        if (travelTime <= 0)
            spriteEffect.SetSpriteEffectType(type);
        else
        {
            if (noOffset)
                spriteEffect.SetSpriteEffectType(type, targetX, targetY, travelTime, fade);
            else
                spriteEffect.SetSpriteEffectType(type, targetX + gridStartPoint.x, targetY + gridStartPoint.y, travelTime, fade);
        }
        spriteEffect.SetTimer(delayTime);


        // Storing the effect on the block needs (x, y) to lie inside the grid, because this
        // indexes BlockGrid without a bounds check.
        if (attachToBlock)
            BlockGrid[x, y].destroyingEffect = spriteEffect;
    }

    /// <summary>
    /// Clears one in-grid, not-yet-cleared block when its type is one of the listed obstacle or
    /// crop types. Any other type is left alone.
    /// </summary>
    public void AttemptToClearSpecialBlock(int x, int y, float delayTime)
    {
        if (x >= 0 && x < gridX && y >= 0 && y < gridY)
        {
            if (BlockGrid[x, y].cleared == false)
            {
                switch (BlockGrid[x, y].BlockType)
                {
                    case EBlockType.Flytrap:
                    case EBlockType.CropBlueberry:
                    case EBlockType.CropStrawberry:
                    case EBlockType.CropCarrot:
                    case EBlockType.CropPotato:
                    case EBlockType.Flood:
                    case EBlockType.Ants:
                        ClearBlock(x, y, delayTime, BlockGrid[x, y].BlockType, EColorType.None, ParticleEffectType.ParticleEffect_Destroyed, false);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Tries the four neighbours of (x, y). Each call is given the direction that points from that
    /// neighbour back to (x, y): for example, the tile on the left receives Right.
    /// </summary>
    public void AttemptToChangeLeechedTiles(int x, int y, int matchBlockCount, EColorType colorType)
    {
        AttemptToChangeLeechedTile(x - 1, y, matchBlockCount, Directions.Right, colorType);
        AttemptToChangeLeechedTile(x + 1, y, matchBlockCount, Directions.Left, colorType);
        AttemptToChangeLeechedTile(x, y - 1, matchBlockCount, Directions.Up, colorType);
        AttemptToChangeLeechedTile(x, y + 1, matchBlockCount, Directions.Down, colorType);
    }


    public void AttemptToChangeLeechedTile(int x, int y, int matchBlockCount, Directions dir, EColorType colorType)
    {
    }

    /// <summary>
    /// Applies every queued conversion at once, turning each leeched block into a regular tile of
    /// its recorded colour. The queue is then emptied so no conversion is applied twice.
    /// </summary>
    public void ChangeLeechedBlocks()
    {
        for (int i = 0; i < leechedBlocksInfo.Count(); i++)
        {
            LeechedBlockInfo leechInfo = leechedBlocksInfo.ElementAt(i);
            leechInfo.leechedBlock.BlockType = EBlockType.RegularTile;
            leechInfo.leechedBlock.ColorType = leechInfo.turnIntoColor;
        }

        leechedBlocksInfo.Clear();
    }

}
