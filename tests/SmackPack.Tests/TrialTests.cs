/*
 * Runs whole games to check three things: trial mode refusing level 3, practise games skipping
 * lives and the hall of fame, and Y muting the menu song. ClearLevel and ToLevel3 chain key
 * presses and waits to reach level 3. ShownTogether splits the captured text into frames to find
 * two whole lines on one screen. Guide.SimulateTrialMode is static, so the one test that turns it
 * off restores it in finally and other tests still start in trial mode.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace SmackPack.Tests
{
    public class TrialTests
    {
        // Rock4U's first level in novice mode: the four gems, then A on to the next level.
        static void ClearLevel(GameRun run)
        {
            // The same moves as the Rock4U scoring test collect all four gems.
            run.Keys("Right", "Right", "Right", "Right", "Down");
            run.WaitFor("Level completed!");
            run.Keys("w2", "A");
        }

        static GameRun ToLevel3()
        {
            GameRun run = GameRun.StartLevel1("Rock4U", "B");
            ClearLevel(run);
            run.WaitFor("level 2");
            run.WaitFor("press     for expert mode");
            run.Keys("w2", "B");
            ClearLevel(run);
            run.WaitFor("level 3");
            return run;
        }

        static bool ShownTogether(string text, string line, string other)
        {
            // Frames are split at the "-- frame " markers. Carriage returns are removed first, so
            // the "\n"-wrapped search matches only whole lines.
            foreach (string frame in text.Replace("\r", "").Split(new[] { "-- frame " }, StringSplitOptions.None))
                if (frame.Contains("\n" + line + "\n") && frame.Contains("\n" + other + "\n"))
                    return true;
            return false;
        }

        [Fact]
        public void Level3IsRefusedInTrialModeAndStartsOutOfIt()
        {
            // Under simulated trial mode, a new Gameplay reports no license.
            Assert.False(new Gameplay(2).license);
            using (GameRun run = ToLevel3())
            {
                run.WaitFor("     Thank you for trying!");
                run.WaitFor("Buy to play level 3 or higher");
                // Buy buys nothing here
                run.Keys("w2", "X", "w2", "A");
                // The pattern accepts any score as long as it ranks first.
                run.WaitFor("You score [0-9]+, rank 1!");
                // Each listed screen must appear in the same frame as a Buy line; the screen text
                // doubles as the failure message.
                foreach (string screen in new[] { "Next", "Play", "     Thank you for trying!" })
                    Assert.True(ShownTogether(run.Text, screen, "Buy"), screen);
            }

            Guide.SimulateTrialMode = false;
            try
            {
                Assert.True(new Gameplay(2).license);
                using (GameRun run = ToLevel3())
                {
                    run.WaitFor("press     for expert mode");
                    // With the license, level 3 plays normally: one step right eats a gem, and Buy
                    // never appears in the run.
                    run.Keys("w2", "B", "Right");
                    run.WaitFor("gems: 3");
                    Assert.DoesNotContain("Buy", run.Text);
                }
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void APractiseGameReturnsToThePractiseMenuAndLeavesTheHallOfFameUnchanged()
        {
            using (GameRun run = GameRun.ToMenu("Rock4U"))
            {
                // Down then A picks the second menu entry, which leads to the practise menu.
                run.Keys("w2", "Down", "w2", "A");
                run.WaitFor("Practise Rock4U");
                run.Keys("w2", "A");
                run.WaitFor("practise");
                run.WaitFor("press     for expert mode");
                // the hunter takes the only life a practise game has
                run.Keys("w2", "A", "Right");
                // After one gem is eaten, the wait allows 15 for the hunter to end the game and
                // return to the practise menu.
                run.WaitFor("score: 20");
                run.WaitFor("Practise Rock4U", 15);
                string text = run.Text;
                // None of the lives counter, the ranking, the hall of fame or the name entry may
                // show at any point in the run.
                foreach (string gone in new[] { "lives:", "You score", "High Scores.", "You have rank", "Best player", "Enter your name" })
                    Assert.DoesNotContain(gone, text);
                string table = Path.Combine(run.Home, "SavedGames", "Rock4U", "hof2.xml");
                // The hall of fame file either does not exist or holds no value element.
                Assert.True(!File.Exists(table) || !File.ReadAllText(table).Contains("<value>"));
            }
        }

        [Fact]
        public void YMutesTheMenusSongAndTheNextPressBringsItBack()
        {
            using (GameRun run = GameRun.ToMenu("Catch22"))
            {
                for (int i = 0; i < 5; i++)
                {
                    run.Keys("w1", "Y");
                    // Until polls the condition, and the second lambda supplies the failure
                    // message.
                    GameRun.Until(() => MediaPlayer.IsMuted, () => "Y did not mute");
                    // Any key after Y unmutes, whichever of Down and Up it is.
                    run.Keys(0 == i % 2 ? "Down" : "Up");
                    GameRun.Until(() => !MediaPlayer.IsMuted, () => "the press after Y did not unmute");
                }
            }

            // a song started while muted, as on a level change, stays silent until unmuted
            Microsoft.Xna.Framework.Content.ContentManager content = new Microsoft.Xna.Framework.Game().Content;
            content.RootDirectory = "Content";
            // Muting before Play makes the new song start muted.
            Sounds.Mute();
            Sounds.Play(content, "Sounds/Effects/Back");
            // The song instance is a private static field, read through reflection; its state goes
            // from Paused to Playing once Unmute is called.
            FieldInfo song = typeof(Sounds).GetField("activeSongInstance", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("Paused", ((SoundEffectInstance)song.GetValue(null)).state);
            Sounds.Unmute();
            Assert.Equal("Playing", ((SoundEffectInstance)song.GetValue(null)).state);
        }
    }
}
