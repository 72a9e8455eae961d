/*
 * Loads every level in LevelList from the real Resources, as MatchThreeGame does without remote
 * data, and checks its settings, score targets, top-row spawners, that it does not start with a
 * match, and that some swap makes one. HasMove swaps each free pair of neighbours in place, asks
 * HasLine, and swaps back, so the level is unchanged afterwards. The test points EngineHost at the
 * real folder and restores the old paths in finally, even when an assertion fails.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Every level named in LevelList loads from Resources/Levels as MatchThreeGame loads it, and is playable.</summary>
public class LevelFilesTests
{
    /// <summary>
    /// Only these block types count their colour toward a line.
    /// </summary>
    static readonly EBlockType[] Matchable = { EBlockType.RegularTile, EBlockType.HourGlass, EBlockType.TNT };
    /// <summary>
    /// A swap may not move these cells.
    /// </summary>
    static readonly EBlockType[] Stuck = { EBlockType.None, EBlockType.Flytrap, EBlockType.CropBlueberry, EBlockType.CropCarrot, EBlockType.Flood, EBlockType.Ants };

    // A cell's matchable colour, or a number no other cell has.
    static int Col(PuzzlePiece[,] m, int x, int y) =>
        Array.IndexOf(Matchable, m[x, y].blockType) >= 0 && m[x, y].colorType < EColorType.None ? (int)m[x, y].colorType : -1 - x - 9 * y;

    /// <summary>
    /// A run is tested from its first cell, to the right and upward. Non-matchable cells get a
    /// negative Col, which never equals a colour, and a run only starts from a cell with Col &gt;=
    /// 0.
    /// </summary>
    static bool HasLine(PuzzlePiece[,] m)
    {
        int w = m.GetLength(0), h = m.GetLength(1);
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                if (Col(m, x, y) >= 0 && ((x + 2 < w && Col(m, x + 1, y) == Col(m, x, y) && Col(m, x + 2, y) == Col(m, x, y)) ||
                                          (y + 2 < h && Col(m, x, y + 1) == Col(m, x, y) && Col(m, x, y + 2) == Col(m, x, y)))) return true;
        return false;
    }

    static bool HasMove(LevelData d)
    {
        PuzzlePiece[,] m = d.gridData.middle;
        // Only the upper bound is checked, because neighbours are only ever x + 1 or y + 1. A cell
        // under foreground Ice also counts as not free.
        Func<int, int, bool> free = (x, y) => x < m.GetLength(0) && y < m.GetLength(1) &&
            Array.IndexOf(Stuck, m[x, y].blockType) < 0 && d.gridData.foreground[x, y].blockType != EBlockType.Ice;
        // Trying only the right and upper neighbour covers each adjacent pair once.
        for (int x = 0; x < m.GetLength(0); x++)
            for (int y = 0; y < m.GetLength(1); y++)
                foreach (var (x2, y2) in new[] { (x + 1, y), (x, y + 1) })
                {
                    if (!free(x, y) || !free(x2, y2)) continue;
                    (m[x, y], m[x2, y2]) = (m[x2, y2], m[x, y]);
                    bool line = HasLine(m);
                    (m[x, y], m[x2, y2]) = (m[x2, y2], m[x, y]);
                    if (line) return true;
                }
        return false;
    }

    [Fact]
    public void EveryListedLevelLoadsAndIsPlayable()
    {
        string resources = Program.FindResources(), dataPath = EngineHost.DataPath, resPath = EngineHost.ResourcesPath;
        EngineHost.Reset();
        EngineHost.ResourcesPath = resources;
        // Both paths are set after Reset, which would otherwise clear them.
        EngineHost.DataPath = Path.GetDirectoryName(resources); // LoadLevelJSON reads <dataPath>/Resources/Levels/json
        try
        {
            ResourceManager.AddSearchPath("data"); // as GameData does before loading its tables
            LevelList.load();
            Assert.Equal(8, LevelList.getDataCount());
            for (int i = 0; i < LevelList.getDataCount(); i++)
            {
                LevelList.Data row = LevelList.getData(i);
                var level = new LevelData();
                Assert.True(level.LoadLevel(row.levelName), row.levelName); // MatchThreeGame passes true to try remote A/B data first; without it, it is this bundled path
                LevelSetting s = level.setting;
                Assert.Equal(row.levelType, s.levelType.ToString());
                // Time attack levels must use a time limit, and every other type a move limit.
                Assert.Equal(s.levelType == ELevelType.TimeAttack ? ELimitType.TimeLimit : ELimitType.MoveLimit, s.limitType);
                Assert.InRange(s.limit, 10, 120);
                Assert.Equal(new[] { row.scoreTarget1, row.scoreTarget2, row.scoreTarget3 }, new[] { s.score1Star, s.score2Star, s.score3Star });
                // A level has no victory conditions exactly when it is won on score.
                Assert.Equal(s.victoryType == EVictoryType.Score, level.victoryConditions.Count == 0);
                int top = level.gridData.middle.GetLength(1) - 1;
                // Every column of the top row must hold a spawner so the board can refill.
                for (int x = 0; x < level.gridInfo.properties.GetLength(0); x++)
                    Assert.True(level.gridInfo.properties[x, top].gTypes.Contains(EGridType.Spawner), row.levelName + " spawner " + x);
                Assert.False(HasLine(level.gridData.middle), row.levelName + " starts with a match");
                Assert.True(HasMove(level), row.levelName + " has no move");
            }

            // The packed and the JSON form of one level hold the same level.
            var packed = new LevelData();
            var json = new LevelData();
            // With &&, the JSON form is not loaded if the packed one fails.
            Assert.True(packed.LoadLevel("Level4") && json.LoadLevelJSON("Level4"));
            Assert.Equal(packed.setting, json.setting);
            Assert.Equal(packed.victoryConditions, json.victoryConditions);
            Assert.Equal(packed.rates, json.rates);
            Assert.Equal(packed.gridData.middle, json.gridData.middle);
        }
        finally
        {
            // The host paths are restored even on failure, so later tests get the paths they
            // started with.
            EngineHost.DataPath = dataPath;
            EngineHost.ResourcesPath = resPath;
        }
    }
}
