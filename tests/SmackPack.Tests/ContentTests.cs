/*
 * Checks the shipped content in two ways. One test runs each program from its splash through its
 * menu and out again. The other loads each level file into an Arena through Open. That level check
 * asks for the scale and postprocess attributes, exactly one selector block and, on the menus, the
 * url behind each labelled block.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using SmackPack.RockEngine;
using Xunit;

namespace SmackPack.Tests
{
    public class ContentTests
    {
        [Theory]
        [InlineData("Catch22")]
        [InlineData("Rock4U")]
        public void ProgramStartsOnTheSplashOpensItsMenuAndEndsFromTheSplash(string program)
        {
            using (GameRun run = new GameRun(program))
            {
                run.WaitFor("SmackPack");
                run.WaitFor("Next");
                run.Keys("w4", "A");
                run.WaitFor(program);
                foreach (string item in new[] { "Play", "Practise", "High Scores", "Back" })
                    Assert.Contains(item + "\n", run.Since.Replace("\r", ""));
                // The first Escape leaves the menu for the splash and the second ends the program,
                // which must stop within 10 s.
                run.Keys("w2", "Escape", "w8", "Escape");
                Assert.True(run.Ended(10));
            }
        }

        internal static Arena Open(string url)
        {
            // A bare Game supplies the ContentManager, and the level is named only by the url of
            // the GameState handed to the Arena.
            ContentManager content = new Microsoft.Xna.Framework.Game().Content;
            content.RootDirectory = "Content";
            return new Arena(content, new GameState(url, false));
        }

        [Fact]
        public void EveryLevelOpensWithItsPlayerAndTheMenusCarryTheirUrls()
        {
            string[] levels = { "Levels/splash", "Levels/gameover", "Levels/congrats",
                "Levels/Catch22/menu", "Levels/Catch22/practise", "Levels/Catch22/1",
                "Levels/Rock4U/menu", "Levels/Rock4U/practise", "Levels/Rock4U/1" };
            foreach (string level in levels)
            {
                Arena arena = Open(level);
                Assert.True(arena.attribs.ContainsKey("scale") && arena.attribs.ContainsKey("postprocess"), level);
                Dictionary<string, string> urls = new Dictionary<string, string>();
                int players = 0;
                foreach (Block block in arena.blocks)
                {
                    if (null != block && block.selector)
                        players++;
                    // If a label appears twice, the url of its last block wins.
                    if (null != block && null != block.text)
                        urls[block.text] = block.url;
                }
                Assert.True(1 == players, level);
                if (level.EndsWith("menu"))
                {
                    string game = level.Split('/')[1];
                    Assert.Equal("Levels/" + game + "/1", urls["Play"]);
                    Assert.Equal("Levels/" + game + "/practise", urls["Practise"]);
                    // Catch22's high scores are table 0 and Rock4U's are table 2.
                    Assert.Equal("Catch22" == game ? "HOF 0" : "HOF 2", urls["High Scores"]);
                    Assert.Equal("Back", urls["Back"]);
                }
            }
            Assert.Equal("Levels/Catch22/1", Open("Levels/Catch22/practise").attribs["1->"]);
            Assert.True(Open("Levels/Rock4U/practise").attribs.ContainsKey("practise"));
            Assert.Equal("Back", Open("Levels/congrats").attribs["0->"]);
        }
    }
}
