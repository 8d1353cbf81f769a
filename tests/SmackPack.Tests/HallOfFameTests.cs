/*
 * Checks the high-score tables through full program runs and directly on HallOfFame. Tables are
 * hofN.xml files under SavedGames and the program name in a home folder, read and written here
 * with XmlSerializer as lists of HofScore. That lets a test seed a table before a run or inspect
 * it afterwards. ChooseDevice sets up a device for the program name Tests in a fresh home, so Load
 * can seed a table and build a HallOfFame on it. The direct tests cover ordering, shared ranks,
 * the 100-entry limit, certification on load and the minimal scores used in messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SmackPack.HOF;
using SmackPack.RockEngine;
using Xunit;

namespace SmackPack.Tests
{
    public class HallOfFameTests
    {
        static string Table(string home, string program, int game)
        {
            // This is the path the storage container opens: SavedGames and the program name under
            // the home folder.
            return Path.Combine(home, "SavedGames", program, "hof" + game + ".xml");
        }

        static void Write(string path, params HofScore[] scores)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
                new XmlSerializer(typeof(List<HofScore>)).Serialize(file, scores.ToList());
        }

        static List<HofScore> Read(string path)
        {
            using (FileStream file = File.OpenRead(path))
                return (List<HofScore>)new XmlSerializer(typeof(List<HofScore>)).Deserialize(file);
        }

        static void DeleteTheName(GameRun run)
        {
            // Name entry starts with the login name followed by a cursor; one Back per character
            // clears it.
            run.WaitFor("Enter your name");
            run.WaitFor(Environment.UserName + "_");
            run.Keys(Enumerable.Repeat("Back", Environment.UserName.Length).ToArray());
        }

        [Fact]
        public void AGameLostToItsEndIsSavedUnderTheTypedNameAndShownOnTheHallOfFame()
        {
            using (GameRun run = GameRun.StartLevel1("Rock4U", "A"))
            {
                // Right scores 20 in expert mode. The two lives lost after that each need A to
                // restart, and losing the last one ends the game.
                run.Keys("w2", "Right");
                run.WaitFor("score: 20");
                foreach (string lives in new[] { "2", "1" })
                {
                    run.WaitFor("lives: " + lives, 15);
                    run.WaitFor("press     for expert mode");
                    run.Keys("w2", "A");
                }
                run.WaitFor("You score 20, rank 1!", 15);
                // B on the final score leads to name entry, and Escape after typing shows the High
                // Scores table.
                run.Keys("w2", "B");
                DeleteTheName(run);
                run.Keys("Z", "O", "Space", "E");
                run.WaitFor("ZO E_");
                run.Keys("w2", "Escape");
                run.WaitFor("High Scores Rock4U");
                run.WaitFor("1");
                run.WaitFor("20");
                run.WaitFor("ZO E");
                HofScore saved = Read(Table(run.Home, "Rock4U", 2)).Single();
                Assert.Equal("ZO E", saved.name);
                Assert.Equal(20, saved.value);
                Assert.True(saved.Certified());
            }
        }

        [Fact]
        public void ASecondRunShowsTheSavedTableSendsItToTheServerAndTellsTheRank()
        {
            // The home folder is made here so the table can be seeded before the program starts.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "smackpack-" + Guid.NewGuid())).FullName;
            string table = Table(home, "Rock4U", 2);
            Write(table, new HofScore(2, 80, "Bo"), new HofScore(2, 90, "Ann"), new HofScore(2, 80, "Cy"));
            using (GameRun run = GameRun.ToMenu("Rock4U", home))
            {
                run.Keys("w2", "Down", "Down", "w2", "A");
                run.WaitFor("High Scores Rock4U");
                // high to low, the tie sharing rank 2, each with its date
                foreach (string line in new[] { "1", "90", "Ann", "[0-9]{4}/[0-9]{2}/[0-9]{2}", "2", "80", "Bo|Cy", "[0-9/]{10}", "Bo|Cy", "[0-9/]{10}" })
                    run.WaitFor(line);
                Assert.DoesNotContain("\n3", run.Since);

                // The program marks each score synchronized once it has been handed to the server,
                // so the test polls the file until every score is marked.
                GameRun.Until(() => Read(table).All(score => score.synchronized), () => "the scores were not handed to the server");

                // B returns to the menu, two Ups reach Play, and B then starts novice mode.
                run.Keys("w2", "B", "w4", "Up", "Up", "w2", "A");
                run.WaitFor("press     for expert mode");
                run.Keys("w2", "B");
                run.WaitFor("Score more than 0 to get in the High Scores.");
                run.WaitFor("Best player is Ann with score 90.");
                // Right scores 10 in novice mode. Behind 90 and the two 80s sharing rank 2, that
                // score is rank 4, and 80 is what moves it up.
                run.Keys("Right");
                run.WaitFor("You have rank 4! Score 80 to move up.");
            }
        }

        [Fact]
        public void ABlankNameIsKeptAndShownAsNoName()
        {
            using (GameRun run = GameRun.StartLevel1("Rock4U", "B"))
            {
                run.Keys("w2", "Right", "w2", "Escape");
                run.WaitFor("You score 10, rank 1!");
                run.Keys("w2", "B");
                DeleteTheName(run);
                run.Keys("w2", "Escape");
                run.WaitFor("High Scores Rock4U");
                run.WaitFor("<no name>");
                // The blank name is stored as an empty string; only the display shows <no name>.
                Assert.Equal("", Read(Table(run.Home, "Rock4U", 2)).Single().name);
            }
        }

        // As a game start does: player One's press makes it the latest player, Controller.Activate
        // makes it active and asks for a device, and the manager picks it on its next Update.
        static string ChooseDevice()
        {
            // HOME points to a folder that does not exist yet; opening the container creates it.
            string home = Path.Combine(Path.GetTempPath(), "smackpack-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("HOME", home);
            Game game = new Game();
            StorageDeviceManager.Create(game, "Tests");
            Keyboard.feed = new KeyFeed(TextReader.Null) { pressed = new[] { Keys.A } };
            Controller.Refresh(true);
            Controller.IsButtonDown(Buttons.A);
            Keyboard.feed.pressed = new Keys[0];
            Controller.Clear();
            Controller.Clear();
            Controller.Activate();
            foreach (GameComponent component in game.Components.items.OfType<GameComponent>())
                component.Update(null);
            HOFs.Stop();
            return Table(home, "Tests", 2);
        }

        static HallOfFame Load(params HofScore[] scores)
        {
            // The seeded file goes where the chosen device keeps game 2's table, so the new
            // HallOfFame(2) loads these scores.
            Write(ChooseDevice(), scores);
            return new HallOfFame(2);
        }

        [Fact]
        public void ATableThatCannotBeWrittenLeavesTheHallFreeForTheServerThread()
        {
            // a folder where the table belongs: opening it to write fails
            Directory.CreateDirectory(ChooseDevice());
            HallOfFame hall = new HallOfFame(2);
            hall.GameEnd(10, "Ann");
            // After the failed write, GetScores on another thread must still return within 5 s.
            Thread server = new Thread(() => hall.GetScores());
            server.Start();
            Assert.True(server.Join(5000));
        }

        [Fact]
        public void AHallOfFameReloadedAfterARestartHasOnePlayer()
        {
            ChooseDevice();
            Arena arena = ContentTests.Open("HOF 2");
            HOFs.Start();
            arena.Reload();
            HOFs.Stop();
            Assert.Single(arena.emoticons);
        }

        [Fact]
        public void EntriesAreSortedHighToLowEqualValuesByDateWithSharedRanks()
        {
            HofScore older = new HofScore(2, 80, "Old");
            // Waiting over a second gives Old an earlier date than New, so it sorts ahead of the
            // other 80.
            Thread.Sleep(1100);
            HallOfFame hall = Load(new HofScore(2, 70, "Low"), new HofScore(2, 80, "New"), new HofScore(2, 90, "Top"), older);
            Dictionary<HofScore, int> ranks = hall.GetScores();
            Assert.Equal(new[] { "Top", "Old", "New", "Low" }, ranks.Keys.Select(score => score.name));
            // The tied 80s share rank 2 and the next entry is 4th; a new 80 would also rank 2, and
            // a 75 would rank 4th.
            Assert.Equal(new[] { 1, 2, 2, 4 }, ranks.Values);
            Assert.Equal(2, hall.RankGet(80));
            Assert.Equal(4, hall.RankGet(75));
        }

        [Fact]
        public void OtherGamesAndUncertifiedEntriesAreDroppedOnLoad()
        {
            HofScore forged = new HofScore(2, 10, "Forged");
            // Changing the value after construction makes this entry fail certification.
            forged.value = 99999;
            HallOfFame hall = Load(new HofScore(0, 50, "Other"), forged, new HofScore(2, 10, "Fair"));
            Assert.Equal("Fair", hall.GetScores().Keys.Single().name);
        }

        [Fact]
        public void TheTableKeeps100AndAFullTableAdmitsOnlyAScoreAboveTheLast()
        {
            // Only 100 of the values 1 to 101 are kept, leaving 2 to 101. A new score must beat 2,
            // and 3, with 98 entries above it, ranks 99.
            HallOfFame hall = Load(Enumerable.Range(1, 101).Select(value => new HofScore(2, value, "N" + value)).ToArray());
            Assert.Equal(100, hall.GetScores().Count);
            Assert.Equal(2, hall.GetMinimalScoreRanking());
            Assert.Null(hall.RankGet(2));
            Assert.Equal(99, hall.RankGet(3));
            Assert.Equal(1, hall.RankGet(500));
            Assert.Null(hall.RankGet(0));
        }

        [Fact]
        public void MinimalScoresAndTheBestPlayer()
        {
            HallOfFame empty = Load();
            string name = "none";
            // An empty hall has no best player and leaves the name as it was. It needs only a
            // score above 0 and ranks any score first.
            Assert.Null(empty.GetBestPlayer(ref name));
            Assert.Equal("none", name);
            Assert.Equal(0, empty.GetMinimalScoreRanking());
            Assert.Equal(1, empty.RankGet(5));

            HallOfFame hall = Load(new HofScore(2, 90, ""), new HofScore(2, 80, "Bo"), new HofScore(2, 80, "Cy"), new HofScore(2, 70, "Di"));
            Assert.Equal(90, hall.GetBestPlayer(ref name));
            Assert.Equal("<no name>", name);
            // Four entries leave room, so any score above 0 ranks. The next rank up from 75 needs
            // 80, from 85 it needs 90, and above the top it is 0.
            Assert.Equal(0, hall.GetMinimalScoreRanking());
            Assert.Equal(80, hall.GetMinimalScoreNextRank(75));
            Assert.Equal(90, hall.GetMinimalScoreNextRank(85));
            Assert.Equal(0, hall.GetMinimalScoreNextRank(95));
        }
    }
}
