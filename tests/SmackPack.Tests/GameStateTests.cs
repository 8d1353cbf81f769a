/*
 * Checks GameState's bookkeeping on its own, without a running game. It covers lives earned by
 * score and what losing a life leads to: in practise, with lives left, and on the last life. It
 * also covers how Step takes a pending target. Each test builds a fresh GameState on a made-up
 * url, so only the state's own rules decide the outcome.
 */
using SmackPack;
using Xunit;

// The game's state lives in statics (Controller, HOFs, Sounds), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmackPack.Tests
{
    public class GameStateTests
    {
        // As the program does at its start; no device is chosen, so the halls start empty.
        public GameStateTests()
        {
            StorageDeviceManager.Create(new Microsoft.Xna.Framework.Game(), "Tests");
        }

        [Fact]
        public void ExtraLifeOnCrossingEachMultipleOf10000AndLivesTakenByALowerScore()
        {
            GameState gs = new GameState("Levels/x", false);
            // Lives follow the multiples of 10000 the score has passed. 10200 passes one, giving 1
            // life. Going from 19999 to 30000 passes 20000 and 30000, giving 3. Dropping to 5000
            // leaves none.
            gs.ScoreSet(9500);
            Assert.Equal(0, gs.LivesGet());
            gs.ScoreSet(10200);
            Assert.Equal(1, gs.LivesGet());
            gs.ScoreSet(19999);
            Assert.Equal(1, gs.LivesGet());
            gs.ScoreSet(30000);
            Assert.Equal(3, gs.LivesGet());
            gs.ScoreSet(5000);
            Assert.Equal(0, gs.LivesGet());
        }

        [Fact]
        public void LiveOverInPractiseGoesBack()
        {
            GameState gs = new GameState("Levels/x", true);
            gs.GameStart(0);
            // One lost life in practise sends the player back and leaves 2 lives.
            gs.OnLiveOver(false, "", false);
            Assert.True(gs.Back());
            Assert.Equal(2, gs.LivesGet());
        }

        [Fact]
        public void LiveOverWithLivesLeftReplaysTheLevel()
        {
            GameState gs = new GameState("Levels/x", false);
            gs.GameStart(0);
            // A second GameStart keeps the game number set by the first.
            gs.GameStart(2);
            Assert.Equal(0, gs.GameGet());
            gs.OnLiveOver(false, "", false);
            Assert.Equal(2, gs.LivesGet());
            Assert.False(gs.Back());
            Assert.True(gs.Step());
            Assert.Equal("Levels/x", gs.UrlGet());
            Assert.Equal(1, gs.LevelGet());
        }

        [Fact]
        public void LastLiveWithSubmitGameEndSavesTheScoreAndShowsTheHallOfFame()
        {
            GameState gs = new GameState("Levels/x", false);
            gs.GameStart(2);
            gs.ScoreSet(700);
            // Submitting on the last life ends the game at once, keeps the score under the given
            // name, and makes game 2's hall of fame the next target.
            gs.OnLiveOver(true, "Ann", true);
            Assert.Equal(0, gs.LivesGet());
            Assert.Equal("Ann", gs.FinalScoreGet().name);
            Assert.Equal(700, gs.FinalScoreGet().value);
            Assert.True(gs.Step());
            Assert.Equal("HOF 2", gs.UrlGet());
            // saved once only
            gs.OnLiveOver(true, "Bob", false);
            Assert.Equal("Ann", gs.FinalScoreGet().name);
            Assert.True(gs.Back());
        }

        [Fact]
        public void LastLiveShowsGameOverThenCongratsOnlyWithARank()
        {
            GameState ranked = new GameState("Levels/x", false);
            ranked.GameStart(0);
            ranked.ScoreSet(500);
            // With the halls empty, a score of 500 ranks first, so game over leads on to congrats.
            // A score of 0 has no rank, so its title carries none and the next live over goes
            // back.
            ranked.OnLiveOver(false, "", true);
            Assert.Null(ranked.FinalScoreGet());
            Assert.Equal("You score 500, rank 1!", ranked.TitleGet());
            Assert.True(ranked.Step());
            Assert.Equal("Levels/gameover", ranked.UrlGet());
            ranked.OnLiveOver(false, "", false);
            Assert.True(ranked.Step());
            Assert.Equal("Levels/congrats", ranked.UrlGet());

            GameState unranked = new GameState("Levels/x", false);
            unranked.GameStart(0);
            unranked.OnLiveOver(false, "", true);
            Assert.Equal("You score 0", unranked.TitleGet());
            unranked.Step();
            unranked.OnLiveOver(false, "", false);
            Assert.True(unranked.Back());
        }

        [Fact]
        public void StepTakesThePendingTargetOnce()
        {
            // A fresh state has no target, so Next and Step are false and the url stays. OnGoto
            // sets a target that counts as level 2, Step takes it once, and the target Back turns
            // Back true.
            GameState gs = new GameState("Levels/a", false);
            Assert.False(gs.Next());
            Assert.False(gs.Step());
            Assert.Equal("Levels/a", gs.UrlGet());
            gs.OnGoto("Levels/b");
            Assert.True(gs.Next());
            Assert.False(gs.Back());
            Assert.Equal(2, gs.LevelGet());
            Assert.True(gs.Step());
            Assert.Equal("Levels/b", gs.UrlGet());
            Assert.False(gs.Next());
            gs.OnGoto("Back");
            Assert.True(gs.Back());
        }
    }
}
