using System;
using System.Collections.Generic;
using System.Threading;

namespace SmackPack.HOF
{
    /// <summary>
    /// Static facade over one HallOfFame per game; the game index must lie in 0..gameCount-1,
    /// otherwise the array access throws.
    /// </summary>
    public static class HOFs
    {
        // number of games that have a HOF

        private const int gameCount = 3;
        public static connectionStatus status = connectionStatus.connecting;
        private static int version = 0;
        private static Thread oThread = null;

        // webservice client
        private static HofService service = null;

        // the local hall of fame with the highscores
        private static HallOfFame[] hof = new HallOfFame[gameCount];


 
        // check if rank has to be recorded
        // be tolerant about exceptions
        public static int? RankGet(int game, int score)
        {
            // Any failure, including a game index out of range or a hall not yet loaded by Start,
            // yields null instead of throwing.
            try
            {
                return hof[game].RankGet(score);
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// No try/catch here, so an unloaded hall or bad index throws to the caller.
        /// </summary>
        public static int GetMinimalScoreRanking(int game)
        {
            return hof[game].GetMinimalScoreRanking();
        }

        public static int GetMinimalScoreNextRank(int game, int score)
        {
            return hof[game].GetMinimalScoreNextRank(score);
        }

        // name of highest scorer, nullable for if private name is unknown
        public static int? GetBestPlayer(ref string name, int game)
        {
            return hof[game].GetBestPlayer(ref name);
        }


        public static Dictionary<HofScore, int> GetScores(int game)
        {
            return hof[game].GetScores();
        }

        public static void GameStart(int game)
        {
            // Failures are swallowed, so starting a game never stops play when the hall is missing
            // or broken.
            try
            {
                hof[game].GameStart();
            }
            catch (Exception) { }
       }


        public static HofScore GameEnd(int game, int value, string name)
        {
            return hof[game].GameEnd(value, name);
        }


        public static string ArenaGet(GameState gs,int game)
        {
            return hof[game].ArenaGet(gs);
        }

        public static int VersionGet()
        {
            return version;
        }


        /// <summary>
        /// loads the hall of fame information for every game
        /// </summary>
        public static void Start()
        {
            // Stop first so a running sync thread is not left working on the halls about to be
            // replaced.
            Stop();

            // load the hall of fame information
            for (int i = 0; i < gameCount; i++)
            {
                hof[i] = new HallOfFame(i);
            }
            // hand started games and unsent scores to the score server until Stop
            oThread = new Thread(SyncWithServer) { IsBackground = true };
            oThread.Start();
            // Bumped on every Start, so callers holding an older version can tell the halls were
            // reloaded.
            version++;
        }

        public static void Stop()
        {
            // stop thread
            // thread abortion makes the thread stop

            if (null != oThread)
            {
                try
                {
                    // Abort raises ThreadAbortException inside the sync loop; Join then waits
                    // until the thread has really ended.
                    oThread.Abort();
                    oThread.Join();
                }
                catch { }
            }
        }

        /// <summary>
        /// Loops forever until aborted; a thrown sync marks the status noconnection and retries
        /// after the 5 second pause.
        /// </summary>
        private static void SyncWithServer()
        {
            service = new HofService();

                
            // sync every 15 minutes or at least every 60 seconds
            DateTime start = DateTime.Now.Subtract(new TimeSpan(0, 15, 0));

            // The first pass skips the sleep so the first sync happens at once.
            uint syncCount = 0;
            while (true)
            {
                // make sure that thread does not hog the cpu
                if (0 < syncCount)
                {
                    Thread.Sleep(5000);
                }
                syncCount++;

                // minimal 15 minutes between syncs
                DateTime end = DateTime.Now;
                double minutes = end.Subtract(start).TotalMinutes;
                // Start was backdated 15 minutes, so the first pass is always a full sync; later
                // ones are full once 15 minutes have passed since the last successful full pass.
                bool full = 15 <= minutes;

                try
                {
                    for (int i = 0; i < gameCount; i++)
                    {
                        hof[i].Synchronize(service, full);
                    }
                    // Reset only after a full pass synced every game; a failure keeps the old
                    // start, so the next pass is full again.
                    if (full)
                    {
                        start = DateTime.Now;
                    }
                    status = connectionStatus.connected;

                    // HOF are checked every 60 seconds
                    // Compensates for the time spent synchronizing
                    // This is not perfect but close enough
                    Thread.Sleep(55 * 1000);
                }
                catch
                {
                    status = connectionStatus.noconnection;
                }
            }
        }


        public enum connectionStatus { connecting, connected, noconnection }
    }
}
