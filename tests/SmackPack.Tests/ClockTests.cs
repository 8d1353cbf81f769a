/*
 * Drives Clock through Run, which feeds it one GameTime per frame of 166667 ticks, about 16.7 ms,
 * together with a StepLog that records which steps the clock asks the renderer for. The theory
 * checks the time of the first steps and the step counts for each game, level and TurnUp. The
 * facts check when NextLevel turns true and that a paused clock asks only for paused steps. Each
 * Run builds its own game, so one clock can be carried across several Runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace SmackPack.Tests
{
    public class ClockTests
    {
        // Records the steps the clock asks for, at the game time they were asked.
        class StepLog : ArenaRenderer
        {
            /// <summary>
            /// These record the times of steps that asked only for the player and of steps that
            /// also asked for the environment, in the log's 16 ms frame units.
            /// </summary>
            public readonly List<int> player = new List<int>(), environment = new List<int>();
            public int paused, now, zeroProgress;
            public StepLog(SmackPackGame game) : base(game, new GameState("Levels/splash", false), "") { }
            public override void Step(bool lowFrequentAlso, bool paused)
            {
                if (paused)
                    this.paused++;
                else
                    (lowFrequentAlso ? environment : player).Add(now);
            }
        }

        static StepLog Run(Clock clock, int frames, bool paused = false)
        {
            SmackPackGame game = new SmackPackGame("Levels/Catch22/menu", "Tests");
            ((Game)game).graphics.GraphicsDevice = new GraphicsDevice(1280, 720);
            StepLog log = new StepLog(game);
            TimeSpan step = TimeSpan.FromTicks(166667);
            for (int frame = 1; frame <= frames; frame++)
            {
                // The logged times use 16 ms per frame, so 600 frames span 9600. The theory
                // divides that by the pace: at a pace of 50 it allows 190 to 192 player steps.
                log.now = frame * 16;
                // ArenaRenderer takes a progress of 0 for a level whose clock has not run yet
                if (0 == clock.Update(new GameTime(TimeSpan.FromTicks(step.Ticks * frame), step, step), log, paused))
                    log.zeroProgress++;
            }
            return log;
        }

        [Theory]
        [InlineData(0, 1, false, 50, 500)]
        [InlineData(0, 1, true, 50, 333)]
        [InlineData(0, 2, false, 50, 465)]
        [InlineData(2, 1, false, 100, 250)]
        [InlineData(2, 3, false, 90, 240)]
        public void FirstPlayerAndEnvironmentStepsPerGame(int game, int level, bool turnUp, int player, int environment)
        {
            Clock clock = new Clock(game, level);
            if (turnUp)
                clock.TurnUp();
            StepLog log = Run(clock, 600);
            Assert.InRange(log.player[0], 16 + player, 16 + player + 16);
            Assert.InRange(log.environment[0], 16 + environment, 16 + environment + player + 16);
            // an environment step is also a player step, and steps keep to their pace over ten seconds
            Assert.InRange(log.player.Count + log.environment.Count, 9600 / player - 2, 9600 / player);
            Assert.InRange(log.environment.Count, 9600 / environment - 2, 9600 / environment);
            Assert.Equal(0, log.zeroProgress);
        }

        [Fact]
        public void NextLevelOnlyAfterTheFirstTimezoneAndNeverInGame2()
        {
            Clock clock = new Clock(0, 1);
            // 5624 frames of about 16.7 ms come to about 93.7 s of game time. The level is not
            // over yet, but its progress is already within the last hundredth.
            Run(clock, 5624);
            Assert.False(clock.NextLevel());
            Assert.InRange(clock.ProgressLevel(), 0.99f, 1f);
            Run(clock, 1);
            Assert.True(clock.NextLevel());
            Assert.Equal(1, clock.TimezoneGet());

            // Game 2 also reaches timezone 1 within 12000 frames, about 200 s, but it never offers
            // a next level.
            Clock rock = new Clock(2, 1);
            Run(rock, 12000);
            Assert.Equal(1, rock.TimezoneGet());
            Assert.False(rock.NextLevel());
        }

        [Fact]
        public void NothingAdvancesWhilePaused()
        {
            Clock clock = new Clock(0, 1);
            StepLog log = Run(clock, 6000, true);
            Assert.Equal(6000, log.paused);
            Assert.Empty(log.player);
            Assert.Empty(log.environment);
            Assert.False(clock.NextLevel());
            Assert.Equal(0, clock.ProgressLevel());
        }
    }
}
