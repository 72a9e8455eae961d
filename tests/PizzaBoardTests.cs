/*
 * Plays the pizza board through simulated mouse input and checks it only through the scene's
 * "look" output. Board turns reported pixel positions back into cells. ShiftRight and HasLine
 * model the expected shift and line rule inside the test, Find picks a shift by whether it makes a
 * line, and Drag performs it. Each test first lets the board settle, so a board still clearing is
 * never read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The pizza board (StoredBlock) played through the mouse, as the board's look shows it.</summary>
public class PizzaBoardTests
{
    // Cell (i, j) sits at world (i - 1, j - 1); the scene's camera maps a unit to 640/9 pixels around (3.5, 4).
    const float Unit = 640f / 9f;
    /// <summary>
    /// For example, At(0, 0) gives "40 284": (0 - 4.5) * 640/9 = -320, plus 360 is 40, and -5 *
    /// 640/9 + 640 ≈ 284.4 rounds to 284.
    /// </summary>
    static string At(int i, int j) => string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", (i - 4.5f) * Unit + 360, (j - 5) * Unit + 640);

    /// <summary>The board's colours by cell, and the spare's (row 10 on this grid).</summary>
    static (string[,] grid, string spare) Board(GameRun run)
    {
        // Only output after this mark is parsed, so earlier looks don't leak in.
        int from = run.Text.Length;
        run.Do("look Block");
        var grid = new string[9, 9];
        string spare = null;
        foreach (Match m in Regex.Matches(run.Text.Substring(from), @"material (\w+) at (\d+) (\d+)"))
        {
            // Inverts At, with rounding absorbing the pixel rounding: x = 40 gives (40 - 360) /
            // Unit + 4.5 = 0.
            int i = (int)Math.Round((int.Parse(m.Groups[2].Value) - 360) / Unit + 4.5f), j = (int)Math.Round((int.Parse(m.Groups[3].Value) - 640) / Unit + 5);
            // Row 10 is the slot above the grid; unreported cells stay null.
            if (j == 10) spare = m.Groups[1].Value; else grid[i, j] = m.Groups[1].Value;
        }
        return (grid, spare);
    }

    static string Points(GameRun run)
    {
        int from = run.Text.Length;
        run.Do("look Points");
        // Takes the first quoted text, such as "120 (+30)" while a clear is scoring.
        return Regex.Match(run.Text.Substring(from), "text \"([^\"]*)\"").Groups[1].Value;
    }

    /// <summary>Runs frames until the board has stopped clearing.</summary>
    static void Settle(GameRun run)
    {
        // Waits while a pending "(+" shows, capped at 40 rounds, then one more step.
        for (int k = 0; k < 40 && Points(run).Contains("(+"); k++) run.Do("frames 30");
        run.Do("frames 30");
    }

    /// <summary>The block at (i, j) dragged onto its right neighbour: the spare enters at i, the row's last block leaves.</summary>
    static string[,] ShiftRight(string[,] g, string spare, int i, int j)
    {
        var s = (string[,])g.Clone();
        // Reads from g, not s, so each cell takes its left neighbour's old colour and g[8, j]
        // drops out.
        for (int x = 8; x > i; x--) s[x, j] = g[x - 1, j];
        s[i, j] = spare;
        return s;
    }

    /// <summary>
    /// b stops at 6 so b + 2 stays inside the 9-wide board.
    /// </summary>
    static bool HasLine(string[,] g) => Enumerable.Range(0, 9).Any(a => Enumerable.Range(0, 7).Any(b =>
        (g[a, b] == g[a, b + 1] && g[a, b] == g[a, b + 2]) || (g[b, a] == g[b + 1, a] && g[b, a] == g[b + 2, a])));

    /// <summary>
    /// i stops at 7 because the dragged block needs a right neighbour; First throws when no shift
    /// fits.
    /// </summary>
    static (int i, int j) Find(string[,] g, string spare, bool scores) =>
        (from j in Enumerable.Range(0, 9) from i in Enumerable.Range(0, 8) where HasLine(ShiftRight(g, spare, i, j)) == scores select (i, j)).First();

    static void Drag(GameRun run, int i, int j, int toI, int toJ) => run.Do("touch " + At(i, j), "drag " + At(toI, toJ), "release " + At(toI, toJ));

    [Fact]
    public void AShiftThatMatchesScoresAndOneThatDoesNotReverts()
    {
        var run = new GameRun().Start("PizzaBoard");
        Settle(run);
        var (g, spare) = Board(run);
        Assert.False(HasLine(g));
        int before = int.Parse(Points(run));

        var (i, j) = Find(g, spare, true);
        Drag(run, i, j, i + 1, j);
        // Six frames is enough for the shift to show while its score is still pending.
        run.Do("frames 6");
        var (shifted, newSpare) = Board(run);
        Assert.Equal(ShiftRight(g, spare, i, j), shifted);
        Assert.Equal(g[8, j], newSpare);
        Assert.Matches(@"^\d+ \(\+\d+\)$", Points(run));
        Settle(run);
        Assert.True(int.Parse(Points(run)) > before);

        (g, spare) = Board(run);
        Assert.False(HasLine(g));
        string points = Points(run);
        (i, j) = Find(g, spare, false);
        Drag(run, i, j, i + 1, j);
        // A shift that makes no line is logged as reverted and leaves board, spare and points
        // unchanged.
        run.Do("frames 30");
        Assert.Contains("[Log] Reverting Right!", run.Text);
        var (back, backSpare) = Board(run);
        Assert.Equal(g, back);
        Assert.Equal(spare, backSpare);
        Assert.Equal(points, Points(run));
    }

    [Fact]
    public void ANonNeighbourIsIgnoredAndBackGoesToTheMainMenu()
    {
        var run = new GameRun().Start("PizzaBoard");
        Settle(run);
        var (g, spare) = Board(run);
        // Two cells apart and then a diagonal: neither is a neighbour, so no move is logged.
        Drag(run, 0, 0, 2, 0);
        Drag(run, 4, 4, 5, 5);
        run.Do("frames 30");
        Assert.DoesNotContain("Move ", run.Text);
        Assert.Equal(g, Board(run).grid);

        // The back button sits at world (8, 9).
        run.Do("click " + At(9, 10), "frames 2");
        Assert.Contains("[Application] LoadLevel MainMenu", run.Text);
    }
}
