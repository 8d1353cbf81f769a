/*
 * Tests Rock4U in two ways: whole game runs driven by key presses that wait for on-screen text,
 * and small Arena levels built by Levels that are stepped by hand and compared as drawn grids.
 * Together they cover gem scoring, level completion, losing a life, falling blocks, gem creation,
 * eating, crushing and path finding.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SmackPack.RockEngine;
using Xunit;

namespace SmackPack.Tests
{
    public class Rock4UTests
    {
        [Fact]
        public void EatingGemsScoresAndTheLastGemCompletesTheLevelWithATimeBonus()
        {
            using (GameRun run = GameRun.StartLevel1("Rock4U", "B"))
            {
                // The first level opens with four gems, and one step right eats one of them.
                run.WaitFor("gems: 4");
                run.Keys("Right");
                run.WaitFor("gems: 3");
                // novice: half of the expert's 20
                run.WaitFor("score: 10");
                // These moves collect the remaining three gems, which must happen before the
                // completion message appears.
                run.Keys("Right", "Right", "Right", "Down");
                run.WaitFor("gems: 0");
                run.WaitFor("Level completed!");
                // The pattern requires a bonus whose first digit is 1 to 9, so a zero bonus fails.
                run.WaitFor("time bonus is [1-9][0-9]*!");
                run.Keys("w2", "A");
                run.WaitFor("level 2");
                run.WaitFor("gems: 4");
            }
        }

        [Fact]
        public void TheHuntingEnemyNextToThePlayerEndsALife()
        {
            using (GameRun run = GameRun.StartLevel1("Rock4U", "A"))
            {
                // No key is pressed, so the enemy alone costs the life; the wait allows 15 rather
                // than the default, and play resumes on level 1.
                run.WaitFor("lives: 2", 15);
                run.WaitFor("level 1");
            }
        }

        [Fact]
        public void AFallingBlockFallsAndSlidesSidewaysOffAnotherFallingBlock()
        {
            Arena arena = Levels.Open(
                "p# G  #",
                "## G  #",
                "::::::#");
            // the falling pass runs only while the field has focus
            arena.SetFocus(true);
            Levels.Steps(arena, 1);
            // The upper G rests on the lower one. The first step slides it right from (3, 0) to
            // (4, 0), and the second drops it to (4, 1), while the lower G stays on the sand.
            Assert.Equal("p#..G.#\n##.G..#\n::::::#\n", Levels.Show(arena));
            Levels.Steps(arena, 1);
            Assert.Equal("p#....#\n##.GG.#\n::::::#\n", Levels.Show(arena));
        }

        [Fact]
        public void ADiamondIsOnlyCreatedOnAnEmptyOrSandCellAndCountsFromMinus1To1()
        {
            Arena arena = Levels.Open("p# :#");
            // With no gems the count is -1, and the first creation jumps straight to 1.
            Assert.Equal(-1, arena.diamondCount);
            // (1, 0) is the gray wall and (9, 0) lies past the five-cell row, so both calls return
            // null and leave the count alone.
            Assert.Null(arena.CreateDiamond(new Point2(1, 0)));
            Assert.Null(arena.CreateDiamond(new Point2(9, 0)));
            Assert.Equal(-1, arena.diamondCount);
            // (3, 0) holds sand and (2, 0) is empty, so both accept a gem.
            Assert.NotNull(arena.CreateDiamond(new Point2(3, 0)));
            Assert.Equal(1, arena.diamondCount);
            Assert.NotNull(arena.CreateDiamond(new Point2(2, 0)));
            Assert.Equal(2, arena.diamondCount);
            Assert.Equal("p#dd#\n", Levels.Show(arena));
        }

        [Fact]
        public void AnEaterEatsWhatMovesOntoIt()
        {
            // the pusher moves the player onto the sand, then onto the gem
            Arena arena = Levels.Open("Rp:d #");
            // The pusher at 0 moves the player from 1 onto the sand at 2, which disappears while
            // the gem count stays at 1.
            arena.Step(false, false);
            Assert.Equal(".Rpd.#\n", Levels.Show(arena));
            Assert.Equal(1, arena.diamondCount);
            // The next push puts the player on the gem, which drops the count to 0 and scores 20.
            arena.Step(false, false);
            Assert.Equal("..Rp.#\n", Levels.Show(arena));
            Assert.Equal(0, arena.diamondCount);
            Assert.Equal(20, arena.PlayerScoreGet());
        }

        [Fact]
        public void ACrushedEnemyLeavesItsGems()
        {
            Arena arena = Levels.Open(
                "p#G  #",
                "##   #",
                "  E  #",
                "######");
            arena.SetFocus(true);
            // After one step E is still there. After the second, E is gone, and four d cells
            // account for the count of 4.
            Levels.Steps(arena, 1);
            Assert.Contains("E", Levels.Show(arena));
            Levels.Steps(arena, 1);
            string field = Levels.Show(arena);
            Assert.DoesNotContain("E", field);
            Assert.Equal(4, arena.diamondCount);
            Assert.Equal(4, field.Count(c => 'd' == c));
        }

        [Fact]
        public void PathStopsAtABlockBetweenAndReachablesAreTheEmptyCellsJoinedToTheStart()
        {
            Arena arena = Levels.Open(
                " p# #",
                "  # #",
                "### #");
            // A path lists each cell after the start up to and including the target, even when the
            // target is a wall as at (2, 0). Between (1, 1) and (3, 1) the wall column at x = 2
            // leaves no path.
            Assert.Equal(new List<Point> { new Point(0, 1), new Point(0, 0) }, arena.Path(new Point(0, 2), new Point(0, 0)));
            Assert.Equal(new List<Point> { new Point(2, 0) }, arena.Path(new Point(1, 0), new Point(2, 0)));
            Assert.Null(arena.Path(new Point(1, 1), new Point(3, 1)));
            // From the player at (1, 0), only the three empty cells left of the wall column are
            // joined, and the start itself is not listed.
            List<Point> reachable = arena.ReachablesGet(new Point(1, 0));
            // The key x * 10 + y orders these small coordinates by column, then by row.
            reachable.Sort((a, b) => a.X * 10 + a.Y - b.X * 10 - b.Y);
            Assert.Equal(new List<Point> { new Point(0, 0), new Point(0, 1), new Point(1, 1) }, reachable);
        }
    }
}
