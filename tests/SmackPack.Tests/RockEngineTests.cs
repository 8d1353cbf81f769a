/*
 * Exercises the block engine on small hand-written levels, checking the grid Levels.Show draws
 * after each Step. The cases are pushes, rigid blocks, blank rows, opposed forces, shape rotation
 * and row collapse, and one test sets the static Creator.forceValue, whose value persists for the
 * rest of the process.
 */
using SmackPack.RockEngine;
using Xunit;

namespace SmackPack.Tests
{
    public class RockEngineTests
    {
        [Fact]
        public void APushMovesAFreeBlockAndItsStickyNeighboursOnly()
        {
            Arena arena = Levels.Open(
                "  o   #",
                "Roo   #",
                " a    #");
            // One step moves R and both oranges in its row one cell right. The orange above,
            // touching them, moves with them, while the green below stays at (1, 2).
            Levels.Steps(arena, 1);
            Assert.Equal("...o..#\n.Roo..#\n.a....#\n", Levels.Show(arena));
        }

        [Fact]
        public void ARigidWallStopsAPushAndARigidHorizontallyBlockOnlyHorizontalOnes()
        {
            Arena arena = Levels.Open(
                "Roo#  #",
                "R|    #",
                "      #",
                "   |  #",
                "   !  #");
            // the pump under the | waits 20 steps, then pushes up
            Levels.Steps(arena, 21);
            // The wall at (3, 0) holds the row-0 pair, and the | in row 1 does not move under the
            // sideways push. The pump below carries the lower | up one row and is drawn as R
            // itself.
            Assert.Equal("Roo#..#\nR|....#\n...|..#\n...R..#\n......#\n", Levels.Show(arena));
        }

        [Fact]
        public void ABlankLineAmongTheRowsTakesNoRow()
        {
            // the first row ends with a blank line
            Arena arena = Levels.Open("o #\n", "a #");
            // The "\n" ending the first row adds no row of its own, so the grid stays two rows
            // high.
            Assert.Equal("o.#\na.#\n", Levels.Show(arena));
        }

        [Fact]
        public void OpposedEqualForcesCancel()
        {
            Arena arena = Levels.Open(" RoL #");
            Levels.Steps(arena, 3);
            // After three steps the orange is still at 2, between the two pushers; the block at 3
            // draws as R because Show maps its colour to that letter.
            Assert.Equal(".RoR.#\n", Levels.Show(arena));
        }

        [Fact]
        public void AShapeRotatesAndRollsBackWhenItsNewCellsAreTaken()
        {
            Arena arena = Levels.Open(
                "    #",
                " oo #",
                " o  #",
                "    #");
            // Rotating right moves the L from (1, 1), (2, 1), (1, 2) to (1, 2), (1, 3), (2, 3).
            arena.blocks[1, 1].shape.RotateAndPublish(true);
            Assert.Equal("....#\n....#\n.o..#\n.oo.#\n", Levels.Show(arena));

            Arena blocked = Levels.Open(
                "    #",
                " oo #",
                " o  #",
                "  a #");
            // Here (2, 3) holds a green block, so the rotation is rolled back and every cell stays
            // where it was.
            blocked.blocks[1, 1].shape.RotateAndPublish(true);
            Assert.Equal("....#\n.oo.#\n.o..#\n..a.#\n", Levels.Show(blocked));
        }

        [Fact]
        public void ARowOf10CollapsesAndTheCutOffBlocksFallAwayAsLoosePieces()
        {
            Arena arena = Levels.Open(new[] { "playerglue" },
                "############",
                "#         o#",
                "#pooooooooo#",
                "#          #",
                "############");
            // the orange piece falls left onto the player, as a shot piece does
            Shape piece = arena.blocks[2, 2].shape;
            piece.glueable = true;
            piece.applyGravity = true;
            // forceValue is static, so this value persists into anything run later in the same
            // process.
            Creator.forceValue = new Point2(-1, 0);
            arena.DirectionSet(new Point2(-1, 0));
            arena.SetFocus(true);
            arena.Step(true, false);
            // 10 blocks glued at 20, then the 9 of the row beside the head removed at 20
            Assert.Equal(380, arena.PlayerScoreGet());
            Assert.Equal("############\n#.........o#\n#p.........#\n#..........#\n############\n", Levels.Show(arena));
            // The orange at (10, 1), cut off from the removed row, becomes its own shape that can
            // glue, falls, and is registered in arena.shapes.
            Shape loose = arena.blocks[10, 1].shape;
            Assert.True(loose.glueable && loose.applyGravity && arena.shapes.Contains(loose));
            arena.Step(true, false);
            // One more step moves that loose piece left from (10, 1) to (9, 1).
            Assert.Equal("#........o.#\n", Levels.Show(arena).Split('\n')[1] + "\n");
        }
    }
}
