using System;
using System.Linq;

namespace SmackPack
{
    /// <summary>
    /// Turns elapsed game time into player steps and slower environment steps; the environment
    /// delay shrinks each timezone but never drops below the player delay.
    /// </summary>
    class Clock
    {
            private const int maxTimezone = 1;

            private int game;
            private bool levelCompletedAtTimeUp = true;

            // exact milliseconds
            private int millisecsElapsed = 0;

            // according to arena model, which change every Step
            private int millisecsEnvironment = 0;

            // according to player response
            private int millisecsPlayer = 0;
            private int millisecsPerStepEnvironment;
            private int millisecsPerStepPlayer;

            private int timezone;
            // predefined
            private int millisecsPerFrequencyChange;

            private int millisecsPerStepDecrease;
            // remaining time till the next player or environment step occurs , localized between 0 and 1

            private float progress;


            public Clock(int game, int level)
            {
                this.game = game;

                switch (game)
                {
                    case 0:
                        // the time in millisecs between the increase of the acceleration
                        millisecsPerFrequencyChange = 90000;
                        // the time in startvalue to decrease to per one level increase
                        millisecsPerStepDecrease = 35;
                        // start value in level 1 for time in millisecs between two environment movements
                        millisecsPerStepEnvironment = Math.Max(150, 500 - (level - 1) * millisecsPerStepDecrease);
                        // start value in level 1 for time in millisecs between two player movements
                        millisecsPerStepPlayer = 50;

                        levelCompletedAtTimeUp = true;
                        break;
                    case 1:
                        millisecsPerFrequencyChange = 90000;
                        // the player has a slightly reduced startvalue, the difference decreases over the levels
                        millisecsPerStepDecrease = 10;
                        millisecsPerStepEnvironment = Math.Max(100, 200 - (level - 1) * millisecsPerStepDecrease);
                        // Player and environment start at the same pace here; the environment
                        // still slows to no less than this value.
                        millisecsPerStepPlayer = millisecsPerStepEnvironment;

                        levelCompletedAtTimeUp = true;
                        break;
                    case 2:
                        millisecsPerFrequencyChange = 180000;
                        millisecsPerStepDecrease = 5;
                        millisecsPerStepEnvironment = Math.Max(50, 250 - (level - 1) * millisecsPerStepDecrease);
                        // Both floors are 50 ms, reached at level 41 for the environment and at
                        // level 11 for the player.
                        millisecsPerStepPlayer = Math.Max(50, 100 - (level - 1) * millisecsPerStepDecrease);
                        // Game 2 never ends the level by time; NextLevel always returns false.
                        levelCompletedAtTimeUp = false;
                        break;
                    default:
                        millisecsPerFrequencyChange = 90000;
                        millisecsPerStepDecrease = 35;
                        millisecsPerStepEnvironment = 80;
                        millisecsPerStepPlayer = 80;
                        levelCompletedAtTimeUp = false;
                        break;
                }
            }

            // obligitory step, environment faster than usual, not affecting timer, caused by player action
            public void TurnUp()
            {
                // a third shorter than default time between steps
                millisecsPerStepEnvironment *= 2;
                // Integer math: 500 becomes 333. Repeated calls keep shrinking the value, because
                // nothing here restores it.
                millisecsPerStepEnvironment /= 3;
            }

            public int TimezoneGet()
            {
                return timezone;
            }

            public bool NextLevel()
            {
                // True once the first 90 s or 180 s timezone has passed, and only in games that
                // end levels by time.
                return (1 <= timezone && levelCompletedAtTimeUp);
            }

            public float ProgressLevel()
            {
                // Fraction of the first timezone passed, capped at 1; the float multiply avoids
                // integer division giving 0.
                return Math.Min(1,millisecsElapsed / (millisecsPerFrequencyChange * 1.0f));
            }

            public float Update(Microsoft.Xna.Framework.GameTime gameTime, ArenaRenderer arena, bool paused)
            {

                if (paused)
                {
                    // While paused the arena still gets a non-stepping update and time does not
                    // advance.
                    arena.Step(false, true);
                }
                else
                {

                    millisecsElapsed += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                    // Zero means not yet started, so both step clocks are anchored to the first
                    // elapsed value.
                    if (millisecsEnvironment == 0)
                    {
                        millisecsEnvironment = millisecsElapsed;
                    }
                    if (millisecsPlayer == 0)
                    {
                        millisecsPlayer = millisecsElapsed;
                    }

                    // level is fixed for this loop
                    timezone = millisecsElapsed / millisecsPerFrequencyChange;

                    // environment step decreases as timezone increases

                    int millisecsDelayEnvironment = Math.Max(millisecsPerStepEnvironment - timezone * millisecsPerStepDecrease, millisecsPerStepPlayer);

                    // player step first step, to compensate for the player input queue buffer, take a bite out of the sand, so there is a possiblity to move a block
                    // forward
                    // A step that is due exactly now is taken now, so progress below is 0 only
                    // before the clock has run, which is how ArenaRenderer tells a level start.
                    if (millisecsPlayer + millisecsPerStepPlayer <= millisecsElapsed)
                    {
                        // Advance by one fixed step, not to now, so a long frame catches up one
                        // step per Update.
                        millisecsPlayer += millisecsPerStepPlayer;

                        bool lowFrequent = false;
                        // Environment steps are checked only on a player step, so they land on
                        // player ticks.
                        if (millisecsEnvironment + millisecsDelayEnvironment < millisecsElapsed)
                        {
                            lowFrequent = true;
                            millisecsEnvironment += millisecsDelayEnvironment;
                        }
                        arena.Step(lowFrequent, false);
                    }


                    // progress indicates the time till the next player step or environment step, gives a slight overshoot for better visuals
                    progress = Math.Min(1, 1 - (float)(millisecsElapsed - millisecsPlayer) / (float)this.millisecsPerStepPlayer);
                }
                return progress;
            }

        public float ProgressGet()
        {
            return progress;
        }
    }
}
