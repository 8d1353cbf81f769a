using Xunit;

namespace SmackPack.Tests
{
    public class Catch22Tests
    {
        [Fact]
        public void AShotPieceIsCaughtAndGluedThenAMissedOneCostsALifeAndPauseOffersRetry()
        {
            using (GameRun run = GameRun.StartLevel1("Catch22", "A"))
            {
                // the creator shoots along the player's row: standing still catches the piece
                run.WaitFor("score: [1-9][0-9]*", 20);
                run.Keys("Y");
                run.WaitFor("press     to continue");
                run.Keys("w2", "A");
                // the board has turned to the shot, so Left steps off the row and the next piece
                // hits the wall
                run.Keys("w2", "Left");
                run.WaitFor("lives: 2", 25);
                run.WaitFor("press     for expert mode");
                run.Keys("w2", "A", "w2", "Y");
                run.WaitFor("press     to continue");
                run.Keys("w2", "B");
                run.WaitFor("lives: 1", 10);
            }
        }

        [Fact]
        public void TheLevelCompletesAtTheEndOfItsTimeAndGoesOnToLevel2()
        {
            using (GameRun run = GameRun.StartLevel1("Catch22", "B"))
            {
                run.WaitFor("Level completed!", 110);
                Assert.DoesNotContain("lives: 2", run.Since);
                run.Keys("A");
                run.WaitFor("level 2");
                run.WaitFor("press     for expert mode");
            }
        }
    }
}
