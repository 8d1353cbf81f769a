/*
 * Keeps one game's local high-score table. It loads the table from an XML file on the storage
 * device, merges in finished games and server scores, and keeps it filtered to the game, sorted
 * best first, cut to HOFLength entries and ranked. Every public member takes the one Mutex, and
 * private helpers take it again while it is held; this works because a thread that owns a
 * System.Threading.Mutex may acquire it again. Update is where the list is reordered and ranks
 * rebuilt. Synchronize sends queued starts and unsent scores to a HofService, and ArenaGet renders
 * a copy of the ranks as a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;         // for mutex
using SmackPack.RockEngine;
using System.Xml.Serialization; // for serializer
using System.IO;                // for filestream

namespace SmackPack.HOF
{
    // Hof class: keeps local HOF list of 100 
    // Local HOF is stored on PC & xbox 360
    public class HallOfFame
    {
        /// <summary>
        /// Capacity of the table: Update trims to this many entries, and RankGet answers null for
        /// any rank past it.
        /// </summary>
        public const int HOFLength = 100;

        // hall of fame
        Mutex mutex;
        /// <summary>
        /// Game number: Update drops scores whose game differs, the XML file name is built from it,
        /// and ArenaGet picks the page title from it.
        /// </summary>
        int game;
        string XmlPath;

        // local dynamic info
        List<Gameplay> gameplays;   // start/stop
        /// <summary>
        /// Scores of this game, best first after each Update; index 0 is the leader and the last
        /// index holds the lowest kept score.
        /// </summary>
        List<HofScore> scores;

        // derived values
        Dictionary<HofScore, int> ranks; // item : rank

        // constructors
        public HallOfFame(int game)
        {
            // Created unowned; each method pairs WaitOne with ReleaseMutex on the same thread.
            this.mutex = new Mutex(false);
            this.game = game;
            XmlPath = "hof" + game + ".xml";

            gameplays = new List<Gameplay>();
            // Load fills scores from the file, then Update(false) filters, sorts and ranks them,
            // saving only when filtering, deduplication or trimming changed the count.
            Load();
            Update(false);
        }

        // rank at which this score should be added: 1 is best
        public int? RankGet(int score)
        {
            mutex.WaitOne();

            int? rank = null;   // undefined

            // Zero and negative scores never rank. Otherwise the provisional rank is one past the
            // last entry, so an empty table gives rank 1.
            if (0 < score)
            {
                rank = scores.Count + 1;

                // score doesn't exist yet;
                if (1 < rank)   // there are higher scores
                {
                    // find a higher score
                    foreach (var hof in scores)
                    {
                        // The list runs high to low, so the first entry not above score marks
                        // where it would land, and taking that entry's rank lets a tie share it.
                        // Example: values 500, 400, 400, 300 ranked 1, 2, 2, 4; score 400 stops at
                        // the first 400 and gets 2, while score 250 matches nothing and keeps 5.
                        if (hof.value <= score)
                        {
                            rank = ranks[hof];
                            break;
                        }
                    }

                    if (HOFLength < rank)
                    {
                        rank = null;
                    }
                    else
                    {
                        // With a full table a score must beat the lowest kept value; a score equal
                        // to it is refused as well.
                        if (scores.Count == HOFLength)
                        {
                            if (score <= scores[HOFLength - 1].value)
                            {
                                rank = null;
                            }
                        }
                    }
                }
            }
            mutex.ReleaseMutex();

            return rank;
        }

        public int GetMinimalScoreRanking()
        {
            mutex.WaitOne();

            int TheScore = 0;

            // Below capacity any positive score enters, so 0 is returned; at capacity the lowest
            // kept value is returned, which a new score must exceed.
            if (HOFLength <= scores.Count)
            {
                TheScore = scores[scores.Count - 1].value;
            }

            mutex.ReleaseMutex();

            return TheScore;
        }
        public int GetMinimalScoreNextRank(int currentScore)
        {
            mutex.WaitOne();

            int TheScore = 0;

            // Walks ranks in enumeration order. With entries in the best-first order Update adds
            // them, each value above currentScore overwrites the previous one, and the loop stops
            // at the first value not above it. Example: values 500, 400, 300 with currentScore 350
            // give 400; a currentScore at or above the top value gives 0.
            foreach (var kvp in ranks)
            {
                var hofscore = kvp.Key;

                if (hofscore.value <= currentScore)
                {
                    break;
                }
                TheScore = hofscore.value;
            }

            mutex.ReleaseMutex();

            return TheScore;
        }


        public int? GetBestPlayer(ref string name)
        {
            mutex.WaitOne();

            int? score = null;

            // name is written only when the table has an entry, so for an empty table the caller's
            // string is left as it was and null is returned.
            if (0 < scores.Count)
            {
                score = scores[0].value;
                name = scores[0].Name();
            }

            mutex.ReleaseMutex();

            return score;
        }

        // get all hof:rank stuff
        public Dictionary<HofScore, int> GetScores()
        {
            mutex.WaitOne();

            // The dictionary is copied under the lock so callers can enumerate it while Update
            // replaces ranks; the HofScore keys are the same objects as in the table.
            Dictionary<HofScore, int> copy_of_ranks = new Dictionary<HofScore, int>();
            foreach (var kvp in ranks)
            {
                copy_of_ranks.Add(kvp.Key, kvp.Value);
            }

            mutex.ReleaseMutex();

            return copy_of_ranks;
        }

        // handle game start
        public void GameStart()
        {
            mutex.WaitOne();
            // The start is only queued here; Synchronize hands queued gameplays to the service and
            // empties the queue.
            Gameplay gameplay = new Gameplay(game);
            gameplays.Add(gameplay);  // don't bother to save; probably not changed
            mutex.ReleaseMutex();
        }

        // handle game end
        public HofScore GameEnd(int value, string name)
        {
            mutex.WaitOne();

            // The score is added before Update, which may drop it again if it is for another game,
            // not certified, a duplicate or past the cut; the object is returned either way.
            HofScore hofscore = new HofScore(game, value, name);

            scores.Add(hofscore);
            // A forced save writes the file even when the count is unchanged, as when the new
            // score pushes the last entry out.
            Update(true);
            mutex.ReleaseMutex();

            return hofscore;
        }

        // occasional synchronize with the xbox live service
        public void Synchronize(HofService service, bool refreshFromServer)
        {
            if (refreshFromServer)
            {
                // This array shadows the field only inside this block; AddScores merges it into
                // the table under the lock.
                HofScore[] scores = service.GetScores(this.game);
                AddScores(scores);
            }

            // copy of play creation
            mutex.WaitOne();
            // Swapping in a fresh list lets StartGame run without the lock, while games started
            // meanwhile go into the new list for the next call.
            List<Gameplay> startedGameplays = this.gameplays;
            this.gameplays = new List<Gameplay>();
            mutex.ReleaseMutex();

            // start played games
            foreach (var gameplay in startedGameplays)
            {
                service.StartGame(gameplay);
            }

            // copy of new scores
            mutex.WaitOne();
            List<HofScore> copyOfNewScores = new List<HofScore>();
            // Only unsent scores are copied, and the service is called outside the lock so other
            // members are not blocked meanwhile.
            foreach (var candidate in scores)
            {
                if (!candidate.synchronized)
                {
                    copyOfNewScores.Add(candidate);
                }
            }
            mutex.ReleaseMutex();

            // send new scores
            int success = 0;
            foreach (var candidate in copyOfNewScores)
            {
                // A rejected score keeps synchronized false and is offered again on the next call.
                if (service.AddScore(candidate))
                {
                    ++success;
                    mutex.WaitOne();
                    candidate.synchronized = true; // the only place in our code that does this !!
                    mutex.ReleaseMutex();
                }
            }

            // save and update if required
            if (0 < success)
            {
                // Save rather than Update: marking scores synchronized changes neither order nor
                // count.
                Save();
            }
        }

        // RockEngine pages support
        public string ArenaGet(GameState gs)
            {
                SmackPack.Controller.Activate();

                string text =
                    "\r\n" +
                    "                                scale 0.04\r\n" +
                    "                                focus centerx\r\n" +
                    "                                postprocess 2\r\n" +
                    "                                playerglue\r\n" +
                    "                                hideScore\r\n" +
                    "                                1 Score\r\n" +
                    "                                2 Name\r\n" +
                    "                                3 Date\r\n" +
                    "                                4\r\n" +
                    "                                4-> Back\r\n" +
                    "                                5 Back\r\n" +
                    "                                5-> Back\r\n" +
                    "                                6 :score made on this console!\r\n" +
                    "                            ";
                text += "~ *High Scores";
                // Game numbers other than 0, 1 and 2 leave the title without a name.
                switch (game)
                {
                    case 0:
                        text += " Catch22";
                        break;

                    case 1:
                        text += " Snake4D";
                        break;

                    case 2:
                        text += " Rock4U";
                        break;
                }
                text += "\r\n";
                              
                Dictionary<HofScore, int> sortedRanks = GetScores();
                // The device status decides whether entries or a status message fill the first
                // block; err is tested again for the layout rows below.
                StorageDeviceManager.Status err = StorageDeviceManager.CheckStorageDeviceStatus(false);
                if (StorageDeviceManager.Status.Connected == err)
                {
                    int prevRank = 0;
                    
                    foreach (var kvp in sortedRanks)
                    {
                        var hofscore = kvp.Key;
                        int hofrank = kvp.Value;
                        // Rank and value are written only for the first entry of each rank, so
                        // tied entries appear as extra name and date lines under one score.
                        if (prevRank != hofrank)
                        {
                            prevRank = hofrank;
                            text += "~ " + hofrank + "\r\n";
                            text += "~ " + hofscore.value + "\r\n";
                        }

                        string name = hofscore.Name();
                        text += "~ " + name + "\r\n";

                        // Year printed as is, month and day padded to two digits, e.g. month 3
                        // gives 03.
                        string dateTime = String.Format("{0,2:00}/{1,2:00}/{2,2:00}", hofscore.datetime.Year, hofscore.datetime.Month, hofscore.datetime.Day);
                        text += "~ " + dateTime + "\r\n";
                    }
                }
                else
                {
                    text += "~ " + StorageDeviceManager.GetStorageDeviceStatus();
                }

            text += "\r\n" +
            "                                -\r\n" +
            "                                '           ~\r\n" +
            "                                '#################################\r\n" +
            "                                '_p5  1     2              3\r\n" +
            "                                '_ _\r\n" +
            "                             ";

            // err is compared again here to choose the layout rows that match the first block:
            // placeholder rows for no signed-in player or a missing device, one row per entry otherwise.
            if (StorageDeviceManager.Status.NotSignedIn == err || StorageDeviceManager.Status.Disconnected == err)
            {
                text += "'_ _\r\n" +
                        "'_ _        ~\r\n" +
                        "'_ _\r\n";
            }
            else
            {
                int prevRank = 0;

                foreach (var kvp in sortedRanks)
                {
                    var hofscore = kvp.Key;
                    int hofrank = kvp.Value;

                    char linestartmodulein = '_';
                    char linestartmoduleout = '_';
                    // '$' and '~' mark the first row of a rank, matching the rank and value lines
                    // written above; tied rows keep '_'.
                    if (prevRank != hofrank)
                    {
                        prevRank = hofrank;
                        linestartmodulein = '$';
                        linestartmoduleout = '~';
                    }

                    char name1 = ' ';
                    char name2 = ' ';
                    // The entry equal to the game state's final score gets a 'p' marker; name1
                    // always stays a space.
                    if (hofscore == gs.FinalScoreGet())
                    {
                        name2 = 'p';    // this one will blink up
                    }

                    text +=
                        "'" + linestartmodulein + name2 + "_" + linestartmoduleout + " " + linestartmoduleout + "    " +
                               name1 + "~              ~     " + linestartmodulein + "\r\n";
                }
            }

            text += "'_ _\r\n" +
                    "'_ 5\r\n";

            text += "'#################################\r\n";

            {
                // The marker search starts at the first separator line, so the letter p in header
                // keywords such as postprocess and playerglue is never touched.
                int fsindex = text.IndexOf("#################################");

                int markerIndex = text.IndexOf('p', fsindex);  // failsafe cursor index, early out
                if (-1 != markerIndex)
                {
                    int lastMarkerIndex = text.LastIndexOf('p');
                    // Every 'p' after the separator except the last is replaced with a space,
                    // leaving one blink marker; markerIndex is searched again after each
                    // replacement.
                    while (markerIndex != lastMarkerIndex)
                    {
                        text = text.Remove(markerIndex, 1);
                        text = text.Insert(markerIndex, " ");

                        markerIndex = text.IndexOf('p', fsindex);
                    }
                }
            }

            return text;
        }

        private void AddScores(HofScore[] scores)
        {
            mutex.WaitOne();
            // An empty array skips Update, so nothing is re-sorted or saved.
            if (0 < scores.Length)
            {
                foreach (var score in scores)
                {
                    this.scores.Add(score);
                }
                Update(true);
            }
            mutex.ReleaseMutex();
        }

        // file load & save
        private void Load()
        {
            mutex.WaitOne();
            // Reset first, so a missing file or a deserialization failure leaves an empty table.
            scores = new List<HofScore>();

            Object storageDevice = null;
            // for IsolatedStorageFile, storageDevice = isolatedStorageFile
            string pathToHOF = StorageDeviceManager.StorageDeviceOpen(XmlPath, ref storageDevice);

            try
            {
                // With a null or empty path nothing is read and the table stays empty.
                if (null != pathToHOF && "" != pathToHOF)
                {
                    if (File.Exists(pathToHOF))
                    {
                        FileStream fs = File.Open(pathToHOF, FileMode.Open, FileAccess.Read);

                        try
                        {
                            XmlSerializer s = new XmlSerializer(typeof(List<HofScore>));
                            // Any exception from deserializing is swallowed; the stream is still
                            // closed in the finally block.
                            scores = (List<HofScore>)s.Deserialize(fs);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            fs.Close();
                        }
                    }
                }
            }
            finally
            {
                // An open that throws still closes the device, which is only set with a path, and
                // releases the mutex.
                if (null != storageDevice)
                {
                    StorageDeviceManager.StorageDeviceClose(storageDevice);
                }
                mutex.ReleaseMutex();
            }
        }

        private void Save()
        {
            // Save takes the lock itself because Synchronize calls it without holding it, while
            // Update calls it inside its own lock.
            mutex.WaitOne();

            Object storageDevice = null;
            // for IsolatedStorageFile, storageDevice = isolatedStorageFile
            string pathToHOF = StorageDeviceManager.StorageDeviceOpen(XmlPath, ref storageDevice);

            if (null != pathToHOF && "" != pathToHOF)
            {
                // The table is serialized in memory before the file is truncated, so a serializer
                // failure leaves the stored file as it was; a failure to write it is dropped the
                // same way, so the device is still closed and the mutex released.
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(List<HofScore>));
                    MemoryStream ms = new MemoryStream();
                    s.Serialize(ms, scores);
                    File.WriteAllBytes(pathToHOF, ms.ToArray());
                }
                catch
                {
                }

                StorageDeviceManager.StorageDeviceClose(storageDevice);
            }
            mutex.ReleaseMutex();
        }

        // update local state: 
        // purge other games, remove duplicates, sort it, shorten it to 100 entries
        // and compute ranks for the local hall of fame only
        private void Update(bool forceSave)
        {
            mutex.WaitOne();
            // Counted before filtering so Update(false) can tell whether anything was removed and
            // the file needs writing.
            int beforeUpdate = scores.Count;

            // remove obsolete scores
            scores.RemoveAll(score => score.game != game);
            // Uncertified scores are dropped on every update, including those loaded from file or
            // received from the server.
            scores.RemoveAll(score => !score.Certified());

            // sort scores
            scores.Sort((score1, score2) =>
            {
                // sort high score to low scores
                int result = Math.Sign(score2.value - score1.value);

                // if the same, sort on date: older entries first
                if (0 == result)
                {
                    // Equal values: the earlier datetime sorts first, so the older score keeps the
                    // higher place.
                    result = DateTime.Compare(score1.datetime, score2.datetime);
                }

                // and if those are euqal too, local beats nonlocal
                if (0 == result)
                {
                    if (score1.local && !score2.local)
                    {
                        result = -1;
                    }
                    else if (!score1.local && score2.local)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                }

                // return to sort
                return result;
            });

            // remove duplicates
            if (1 < scores.Count)
            {
                // An entry is skipped only when it equals the one kept just before it, so
                // duplicates go only when the sort places them side by side.
                List<HofScore> scores2 = new List<HofScore>();
                HofScore scorePrevious = null;

                foreach (HofScore score in scores)
                {
                    if ((null == scorePrevious) || (!score.Equals(scorePrevious)))
                    {
                        scores2.Add(score);
                        scorePrevious = score;
                    }
                }
                scores = scores2;
            }

            // only keep 100
            while (HOFLength < scores.Count)
            {
                // Removing at index HOFLength repeatedly drops the lowest entries beyond the cap.
                scores.RemoveAt(HOFLength);
            }

            if (forceSave || beforeUpdate != scores.Count)
            {
                Save();
            }

            // compute ranks
            ranks = new Dictionary<HofScore, int>();
            int rank = 1;
            HofScore scorePrev = null;

            foreach (var score in scores)
            {
                int rankActual;

                // An equal value shares the previous entry's rank while rank keeps counting, so
                // values 500, 400, 400, 300 get ranks 1, 2, 2, 4.
                if ((null != scorePrev) && (scorePrev.value == score.value))
                {
                    rankActual = ranks[scorePrev];
                }
                else
                {
                    rankActual = rank;
                }

                ranks.Add(score, rankActual);
                ++rank;
                scorePrev = score;
            }

            mutex.ReleaseMutex();
        }
    }
}
