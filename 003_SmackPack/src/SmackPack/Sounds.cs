/*
 * Keeps the game's sounds in static fields. Init loads every one-shot effect from content, and the
 * Sound methods play them at half volume. Play keeps a single looping song running and swaps it
 * only when a different, non-empty name is asked for. Mute and Unmute set MediaPlayer.IsMuted and
 * pause or resume that song instance. The one-shot effects play without checking that flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace SmackPack
{
    public static class Sounds
    {
        /// <summary>
        /// Shared by the song and every effect. SoundEffect volumes range from 0 to 1.
        /// </summary>
        const float volume = 0.5f;

        /// <summary>
        /// The current song and its playing instance. Both stay null until the first Play with a
        /// non-empty name, which is why Play, Mute and Unmute check for null.
        /// </summary>
        static SoundEffect activeSong = null;
        static SoundEffectInstance activeSongInstance = null;

        /// <summary>
        /// Every effect field stays null until Init, so each Sound method below does nothing if
        /// called earlier.
        /// </summary>
        static SoundEffect soundCollected;
        static SoundEffect soundExtraLife;
        static SoundEffect soundScore;
        static SoundEffect soundSelect;
        static SoundEffect soundHilight;
        static SoundEffect soundBack;
        static SoundEffect soundStart;
        static SoundEffect soundLiveOver;

        static SoundEffect soundImplode;
        static SoundEffect soundLevelCompleted;
        static SoundEffect soundExplosion;
        static SoundEffect soundGameOver;

        static SoundEffect soundEnemyKilled;
        static SoundEffect soundBlockFallsDown;
        static SoundEffect soundDiamondFallsDown;
        static SoundEffect soundDiamondCollected;

        static SoundEffect soundEatSand;

        /// <summary>
        /// Content.Load throws if an asset path is missing, and the fields after it then stay
        /// unset.
        /// </summary>
        public static void Init(ContentManager Content)
        {
            soundCollected = Content.Load<SoundEffect>("Sounds/Effects/GemCollected");
            soundExtraLife = Content.Load<SoundEffect>("Sounds/Effects/ExtraLife");
            soundScore = Content.Load<SoundEffect>("Sounds/Effects/Score");
            soundSelect = Content.Load<SoundEffect>("Sounds/Effects/Select");
            soundHilight = Content.Load<SoundEffect>("Sounds/Effects/Hilight");
            soundBack = Content.Load<SoundEffect>("Sounds/Effects/Back");
            soundStart = Content.Load<SoundEffect>("Sounds/Effects/Start");
            soundLiveOver = Content.Load<SoundEffect>("Sounds/Effects/LiveOver");

            soundImplode = Content.Load<SoundEffect>("Sounds/Effects/Implode");
            soundLevelCompleted = Content.Load<SoundEffect>("Sounds/Effects/LevelCompleted");
            soundExplosion = Content.Load<SoundEffect>("Sounds/Effects/Explosion");
            soundGameOver = Content.Load<SoundEffect>("Sounds/Effects/GameOver");

            soundEnemyKilled = Content.Load<SoundEffect>("Sounds/Effects/EnemyKilled");
            soundBlockFallsDown = Content.Load<SoundEffect>("Sounds/Effects/BlockFallsDown");
            soundDiamondFallsDown = Content.Load<SoundEffect>("Sounds/Effects/DiamondFallsDown");
            soundDiamondCollected = Content.Load<SoundEffect>("Sounds/Effects/DiamondCollected");

            soundEatSand = Content.Load<SoundEffect>("Sounds/Effects/EatSand");
        }

        public static void Play(ContentManager Content,string songname)
        {
            // A name equal to the current song's does nothing. Calling Play every frame with the
            // same name keeps the song going without restarting it.
            if ((null == activeSong) || (songname != activeSong.Name))
            {
                // songname != "" , optimistic guarantee that songname exists

                if ("" != songname)
                {
                    // stop old song if it exists

                    if (null != activeSongInstance)
                    {
                        // An empty name skips this whole block and leaves the current song
                        // playing. Otherwise the old instance stops first, so only one song loops
                        // at a time.
                        activeSongInstance.Stop();
                    }

                    // Name is overwritten with the requested string so that the comparison above
                    // matches it exactly on the next call.
                    activeSong = Content.Load<SoundEffect>(songname);
                    // save song name in Name also, for comparisons
                    activeSong.Name = songname;
                    // The arguments are volume, pitch 0, pan 0 and loop true, so the song repeats
                    // until a different song replaces it.
                    activeSongInstance = activeSong.Play(volume, 0.0f, 0.0f, true);
                    // a song started while muted waits for Unmute
                    if (MediaPlayer.IsMuted) activeSongInstance.Pause();
                }
            }


           
        }

        public static void Mute()
        {
            // This flag is also what Play reads when it starts a new song, so the mute state
            // outlasts song changes.
            MediaPlayer.IsMuted = true;
            if (null != activeSongInstance) activeSongInstance.Pause();
        }
        public static void Unmute()
        {           
            MediaPlayer.IsMuted = false;
            // Resume only has an effect if the instance was paused, by Mute or by Play while
            // muted.
            if (null != activeSongInstance) activeSongInstance.Resume();            
        }


        public static void SoundCollected()
        {
            // Every effect method below follows this pattern: one fire-and-forget Play at the
            // shared volume, skipped if Init has not loaded the effect.
            if (null != soundCollected) soundCollected.Play(volume);
        }

        public static void SoundExtraLife()
        {
            if (null != soundExtraLife) soundExtraLife.Play(volume);
        }

        public static void SoundScore()
        {
            if (null != soundScore) soundScore.Play(volume);
        }
        public static void SoundSelect()
        {
            if (null != soundSelect) soundSelect.Play(volume);
        }
        public static void SoundHilight()
        {
            if (null != soundHilight) soundHilight.Play(volume);
        }
        public static void SoundBack()
        {
            if (null != soundBack) soundBack.Play(volume);
        }
        public static void SoundStart()
        {
            if (null != soundStart) soundStart.Play(volume);
        }
        public static void SoundLiveOver()
        {
            if (null != soundLiveOver) soundLiveOver.Play(volume);
        }

        public static void SoundImplode()
        {
            if (null != soundImplode) soundImplode.Play(volume);
        }
        public static void SoundLevelCompleted()
        {
            if (null != soundLevelCompleted) soundLevelCompleted.Play(volume);
        }
        public static void SoundExplosion()
        {
            if (null != soundExplosion) soundExplosion.Play(volume);
        }
        public static void SoundGameOver()
        {
            if (null != soundGameOver) soundGameOver.Play(volume);
        }

        public static void SoundEnemyKilled()
        {
            if (null != soundEnemyKilled) soundEnemyKilled.Play(volume);
        }
        public static void SoundBlockFallsDown()
        {
            if (null != soundBlockFallsDown) soundBlockFallsDown.Play(volume);
        }
        public static void SoundDiamondFallsDown()
        {
            if (null != soundDiamondFallsDown) soundDiamondFallsDown.Play(volume);
        }
        public static void SoundDiamondCollected()
        {
            if (null != soundDiamondCollected) soundDiamondCollected.Play(volume);
        }

        public static void SoundEatSand()
        {
            if (null != soundEatSand) soundEatSand.Play(volume);
        }
    }
}
