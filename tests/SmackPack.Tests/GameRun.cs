using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SmackPack.Tests
{
    /// <summary>
    /// Runs a program as Program.Main does (SmackPackGame with a menu and a storage name) on its own
    /// thread, feeds the stand-in's key feed line by line and reads the texts it prints. Each run has
    /// a fresh home folder, so its high-score tables start empty unless a test says otherwise.
    /// </summary>
    sealed class GameRun : IDisposable
    {
        class FeedReader : TextReader
        {
            public readonly BlockingCollection<string> lines = new BlockingCollection<string>();
            public override string ReadLine()
            {
                string line;
                return lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        readonly FeedReader feed = new FeedReader();
        readonly StringWriter output = new StringWriter();
        readonly TextWriter writer;
        readonly TextReader stdin = Console.In;
        readonly TextWriter stdout = Console.Out;
        readonly Thread thread;
        readonly SmackPackGame game;
        int mark;
        public readonly string Home;

        public GameRun(string program, string home = null)
        {
            Home = home ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "smackpack-" + Guid.NewGuid())).FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Console.SetIn(feed);
            writer = TextWriter.Synchronized(output);
            Console.SetOut(writer);
            game = new SmackPackGame("Levels/" + program + "/menu", program);
            thread = new Thread(game.Run);
            thread.Start();
        }

        // The synchronized writer locks on itself while it writes.
        /// <summary>
        /// From the splash, A on Next opens the program's menu, with its player beside Play.
        /// </summary>
        public static GameRun ToMenu(string program, string home = null)
        {
            GameRun run = new GameRun(program, home);
            run.WaitFor("Next");
            run.Keys("w2", "A");
            run.WaitFor("Play");
            return run;
        }

        /// <summary>
        /// From the menu's Play to level 1, started with A (expert) or B (novice).
        /// </summary>
        public static GameRun StartLevel1(string program, string mode, string home = null)
        {
            GameRun run = ToMenu(program, home);
            run.Keys("w2", "A");
            run.WaitFor("level 1");
            run.WaitFor("press     for expert mode");
            run.Keys("w2", mode);
            return run;
        }

        public string Text { get { lock (writer) return output.ToString(); } }

        /// <summary>
        /// Each item is one line of the key feed ("A", "Down", "LeftShift X"); "wN" is N blank lines,
        /// 8 idle frames each.
        /// </summary>
        public GameRun Keys(params string[] lines)
        {
            foreach (string line in lines)
            {
                if (Regex.IsMatch(line, "^w[0-9]+$"))
                    for (int i = int.Parse(line.Substring(1)); 0 < i; i--)
                        feed.lines.Add("");
                else
                    feed.lines.Add(line);
            }
            return this;
        }

        /// <summary>
        /// Waits until a printed line matches the pattern, looking only at what was printed since the
        /// last match, and returns that line.
        /// </summary>
        public string WaitFor(string pattern, int seconds = 15)
        {
            Regex regex = new Regex("^(" + pattern + ")\r?$", RegexOptions.Multiline);
            Match match = null;
            Until(() => (match = regex.Match(Text, mark)).Success,
                () => "no line '" + pattern + "' was printed; last frames:\n" + Tail(), seconds);
            mark = match.Index + match.Length;
            return match.Groups[1].Value;
        }

        /// <summary>
        /// The frames printed since the last match.
        /// </summary>
        public string Since { get { string text = Text; return text.Substring(Math.Min(mark, text.Length)); } }

        public static void Until(Func<bool> condition, Func<string> failure, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (end < DateTime.Now)
                    Assert.Fail(failure());
                Thread.Sleep(10);
            }
        }

        public bool Ended(int seconds) { return thread.Join(TimeSpan.FromSeconds(seconds)); }

        string Tail()
        {
            string text = Text;
            return text.Substring(Math.Max(0, text.Length - 1500));
        }

        public void Dispose()
        {
            feed.lines.CompleteAdding();
            game.Exit();
            thread.Join();
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }
    }
}
