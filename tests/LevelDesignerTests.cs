/*
 * Drives the level designer with GUI commands and synthetic clicks on a private copy of Resources,
 * then checks the grid through "look" output, the saved JSON and packed files, and a saved level
 * played from the map. Designer copies the resource tree, resets the host through GameRun,
 * switches to LevelDesigner on the copy with the same save folder, and presses New Level so the
 * grid exists before any click. Click turns a grid cell into a screen point, and Look returns only
 * what one look command printed.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

/// <summary>The level designer driven by its GUI and the mouse, saving into a copy of Resources.</summary>
public class LevelDesignerTests
{
    // Block (i, j) sits at world (1.1 i, 1.1 j); the scene's camera maps a unit to 640/9 pixels around (4.4, 4.4).
    static string At(int i, int j) => string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}",
        (1.1f * i - 4.4f) * 640f / 9f + 360, (1.1f * j - 4.4f) * 640f / 9f + 640);
    /// <summary>
    /// For Click(2, 4), x = (2.2 - 4.4) * 640 / 9 + 360 ≈ 203.6, printed as 204, and y = 640, so
    /// the command is "click 204 640"; Click(4, 4) lands on "click 360 640".
    /// </summary>
    static string Click(int i, int j) => "click " + At(i, j);

    /// <summary>The designer started on a fresh copy of the Resources folder.</summary>
    static GameRun Designer(out string resources)
    {
        // A GUID folder per call keeps saved levels out of the shipped Resources and out of other
        // tests' copies.
        resources = Path.Combine(Path.GetTempPath(), "designer-" + Guid.NewGuid().ToString("N"), "Resources");
        string from = Program.FindResources();
        // Each file keeps its relative path, and its parent folder is created first because
        // File.Copy does not create directories.
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(resources, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        // Starting EmptyScene through GameRun resets the host and sets its output and saves, and
        // the next Start switches to LevelDesigner on the copied resources while keeping those
        // saves.
        var run = new GameRun().Start("EmptyScene");
        Program.Start("LevelDesigner", resources, run.Saves);
        // New Level builds the grid that later clicks hit, and the frames let the scene start and
        // the blocks appear.
        run.Do("frames 5", "gui New Level", "frames 2");
        return run;
    }

    static string Look(GameRun run, string name)
    {
        // The length is taken before the command, so earlier matches for the same name are not
        // returned.
        int from = run.Text.Length;
        run.Do("look " + name);
        return run.Text.Substring(from);
    }

    [Fact]
    public void ALevelMadeFromTypedInputIsSavedAndPlayed()
    {
        var run = Designer(out string resources);
        // A Click followed by "key LeftShift" adds a block to the selection, so the tutorial's
        // three blocks are picked before Blue is applied, and (7,7) gets Rubble with the number 2
        // under Ice.
        run.Do("gui-text Level Name = Level1", "gui-text Limit Number = 25", "gui-text 1 Star Score = 500",
            "gui-text 2 Star Score = 1000", "gui-text 3 Star Score = 2000", "gui Goal", "gui Tile",
            // Level 1's tutorial asks for (4,3) dragged up beside (2,4) and (3,4).
            Click(2, 4), "frames 1", Click(3, 4), "key LeftShift", Click(4, 3), "key LeftShift", "gui None#2", "gui Blue", "gui Apply",
            Click(4, 4), "frames 1", "gui None#2", "gui Pink",
            Click(7, 7), "frames 1", "gui None", "gui Rubble", "gui-text 2", "gui None#2", "gui Ice", "gui Save Level");
        // The first lookup uses the full path, the second the name alone.
        Assert.Contains("sprite RegularTile Blue", Look(run, "Root/Block_4_3"));
        Assert.Contains("BackText: text \"2\"", Look(run, "Block_7_7"));
        // Save Level writes both forms under the typed name into the copied Resources.
        Assert.True(File.Exists(Path.Combine(resources, "Levels", "Level1.bytes")));
        Assert.True(File.Exists(Path.Combine(resources, "Levels", "json", "Level1.json")));

        // Earlier output is skipped, so the HUD checks see only the play from the map.
        int from = run.Text.Length;
        // Played from the map: level 1's button, Play, and the window's close callback.
        Program.Start("WorldMap", resources, run.Saves);
        // The first click hits level 1's button, the sf commands call the level window's callbacks
        // directly, the bottom tap dismisses the welcome, and the touch, drag and release make the
        // tutorial swap.
        run.Do("frames 30", "click 240 240", "frames 5", "sf LevelWindows PlayLevel 0", "sf LevelWindows CloseLevelMenu 0", "frames 60", "click 10 1270", "frames 60", "touch 360 545", "drag 360 621", "release 360 621", "frames 60");
        string play = run.Text.Substring(from);
        Assert.Contains("[GameHUD] setStarValue(500, 1000, 2000)", play);
        // The typed limit of 25, less the one move made.
        Assert.Contains("[GameHUD] updateLimitValue(24)", play);
        Assert.Matches(@"updateScore\([1-9]", play);
    }

    [Fact]
    public void BothSavedFormsLoadBackTheSameLevel()
    {
        var run = Designer(out string resources);
        string levels = Path.Combine(resources, "Levels");
        run.Do("gui-text Level Name = Level9", "gui-text Limit Number = 30", "gui Goal", "gui Tile",
            Click(1, 1), "frames 1", "gui None", "gui Rubble", "gui-text 3", "gui None", "gui Green",
            Click(0, 8), "frames 1", "gui Wall", "gui Exit", "gui Add",
            "gui Tile", "gui Rates", "gui #2", "gui-text #3 = 5", "gui Apply",
            // The picked last row (#5, as row 1 shows "->") stays picked when a row above it is removed.
            "gui #5", "gui Remove", "gui-text #3 = 9", "gui Apply",
            "gui Rates", "gui VictoryCon", "gui-text #2 = 10", "gui Add", "gui Save Level", "gui VictoryCon", "gui Goal");
        // These fragments carry the limit, the victory value, both rates, the rubble number and
        // the grid types added at (0,8).
        string json = File.ReadAllText(Path.Combine(levels, "json", "Level9.json"));
        Assert.Contains("\"limit\":30", json);
        Assert.Contains("\"numValue\":10", json);
        Assert.Contains("\"rate\":5", json);
        Assert.Contains("\"colorType\":\"Yellow\"},\"min\":0,\"max\":0,\"rate\":9", json);
        Assert.Contains("\"blockType\":\"Rubble\",\"number\":3", json);
        Assert.Contains("[\"Spawner\",\"Exit\"]", json);

        // The JSON (Load Level) and the packed form (Import Level) each rebuild the grid; saved again they are the same files.
        run.Do("gui Reset Level", "frames 2", "gui Load Level", "frames 2");
        Assert.Contains("sprite RegularTile Green", Look(run, "Root/Block_1_1"));
        // The name goes back to Level9 before the import, and each rebuild is saved under its own
        // name, so Level9's files are not overwritten.
        run.Do("gui-text Level Name = FromJson", "gui Save Level", "gui-text Level Name = Level9",
            "gui Reset Level", "frames 2", "gui Import Level", "frames 2", "gui-text Level Name = FromBytes", "gui Save Level");
        foreach (string copy in new[] { "FromJson", "FromBytes" })
        {
            // Each copy must match Level9 byte for byte, in both the JSON and the packed form.
            Assert.Equal(json, File.ReadAllText(Path.Combine(levels, "json", copy + ".json")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(levels, "Level9.bytes")), File.ReadAllBytes(Path.Combine(levels, copy + ".bytes")));
        }
    }

    [Fact]
    public void ClicksSelectShiftClicksToggleAndAnEmptyNameIsNotSaved()
    {
        var run = Designer(out string resources);
        // Click(0,0) picks a block and each click followed by "key LeftShift" adds one, so three
        // blocks end up selected.
        run.Do("gui Goal", "gui Tile", Click(0, 0), "frames 1", Click(1, 0), "key LeftShift", Click(2, 0), "key LeftShift");
        string look = Look(run, "Block_");
        Assert.Contains("Block_0_0/Selected", look);
        Assert.Contains("Block_1_0/Selected", look);
        Assert.Contains("Block_2_0/Selected", look);
        // The same pattern on a selected block removes only that block.
        run.Do(Click(1, 0), "key LeftShift");
        look = Look(run, "Block_");
        Assert.DoesNotContain("Block_1_0/Selected", look);
        Assert.Contains("Block_2_0/Selected", look);
        // A plain click replaces the selection; a click beside the grid hits no block and keeps it.
        run.Do(Click(5, 5), "frames 1", "click 700 100", "frames 1");
        look = Look(run, "Block_");
        Assert.Contains("Block_5_5/Selected", look);
        Assert.DoesNotContain("Block_0_0/Selected", look);

        // The empty "gui-text" clears the name, and then both Save Level and Save to Swrve are
        // tried with it.
        run.Do("gui Tile", "gui Goal", "gui-text", "gui Save Level", "gui-text Swrve Key = key", "gui Save to Swrve", "frames 2");
        Assert.Contains("[Error] Invalid Level Name", run.Text);
        Assert.Contains("[Error] Invalid Level Name: Empty", run.Text);
        // Only files starting with "Level" exist, so the empty name wrote no packed file.
        Assert.DoesNotContain(Directory.GetFiles(Path.Combine(resources, "Levels"), "*.bytes"), f => !Path.GetFileName(f).StartsWith("Level"));
        Assert.DoesNotContain(GameServers.Requests, r => r.Contains("swrve"));
    }
}
