/*
 * Draws a face made of a head, two eyes, two irises and a mouth. Each part's position and size
 * spring toward targets held in Elastic2 objects. EmotionSet loads a target set for one emotion.
 * Update advances every spring. Step runs frame counters that return the face to normal, blink the
 * eyes and squeeze the mouth by pushing velocities into the springs. Draw turns each spring's
 * current value into a screen rectangle through the projection matrix. TexturesInit must be called
 * before any Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SmackPack.RockEngine;

namespace SmackPack.Animation
{
    class Emoticon
    {
        public enum Emotion { normal, angry, sad }

        /// <summary>
        /// Emotion coordinates are divided by this before projection, so the head size of 50
        /// becomes 1 world unit.
        /// </summary>
        private const float scale = 50f;
        /// <summary>
        /// Number of Step calls a non-normal emotion lasts before the face reverts.
        /// </summary>
        private const int timeoutNormalDelay = 20;
        /// <summary>
        /// f and g are shared by every spring on the face. Draw declares its own local f, which
        /// hides this one.
        /// </summary>
        private const float f = 0.6f;
        private const float g = 0.1f;

        /// <summary>
        /// These textures are static and shared by all faces. They stay null until TexturesInit is
        /// called.
        /// </summary>
        private static Texture2D texturePlayer = null, textureSmartEnemy = null;
        private static Dictionary<Emotion, Texture2D> emotionMouthTextures;
        /// <summary>
        /// Each emotion maps to 12 vectors, in the same order as elastic2s entries 1 to 12.
        /// </summary>
        private static Dictionary<Emotion, List<Vector2>> emotionSizes;

        private Emotion emotion;
        private bool player;
        private Color color;

        /// <summary>
        /// One generator is shared by all faces for blink timing, mouth squeeze timing and the
        /// choice of eye.
        /// </summary>
        private static Random random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Each counter counts Step calls and starts at 0. The first Step therefore re-applies
        /// normal, blinks and squeezes at once.
        /// </summary>
        private int timeoutNormal;
        private int timeoutBling;
        private int timeoutSqueeze;

        // face outside, faceboundary, right eye and right iris and left eye and left iris
        //offset 0, head 1, right eye 2 and 3, left eye 4 and 5, mouth 6
        private List<Elastic2> elastic2s = new List<Elastic2>();
        /// <summary>
        /// Index 0 has no entry in emotionSizes. Only DirectionSet gives it a target.
        /// </summary>
        private Elastic2 posOffset = new Elastic2(f, g);

        private Elastic2 headPos = new Elastic2(f, g);
        private Elastic2 headSize = new Elastic2(f, g);

        private Elastic2 righteyePos = new Elastic2(f, g);
        private Elastic2 righteyeSize = new Elastic2(f, g);
        private Elastic2 rightirisPos = new Elastic2(f, g);
        private Elastic2 rightirisSize = new Elastic2(f, g);

        private Elastic2 lefteyePos = new Elastic2(f, g);
        private Elastic2 lefteyeSize = new Elastic2(f, g);
        private Elastic2 leftirisPos = new Elastic2(f, g);
        private Elastic2 leftirisSize = new Elastic2(f, g);

        private Elastic2 mouthPos = new Elastic2(f, g);
        private Elastic2 mouthSize = new Elastic2(f, g);


        static Emoticon()
        {
            // relative position of (x,y) and size (x,y)

            emotionSizes = new Dictionary<Emotion, List<Vector2>>();
            {
                // The head sits at (0,0) with size 50. Eye and mouth positions are offsets from it
                // in the same unscaled units.
                List<Vector2> lst = new List<Vector2>();

                lst.Add(new Vector2(0 + 0, 0 + 0));
                lst.Add(new Vector2(50, 50));

                lst.Add(new Vector2(-7, -6));
                lst.Add(new Vector2(16, 16));
                lst.Add(new Vector2(-7, -5));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(7, -6));
                lst.Add(new Vector2(16, 16));
                lst.Add(new Vector2(7, -5));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(0, 8));
                lst.Add(new Vector2(30, 30));
                emotionSizes.Add(Emotion.normal, lst);
            }
            {
                List<Vector2> lst = new List<Vector2>();

                lst.Add(new Vector2(0 + 0, 0 + 0));
                lst.Add(new Vector2(50, 50));

                lst.Add(new Vector2(-8, -5));
                lst.Add(new Vector2(20, 12));
                lst.Add(new Vector2(-6, -5));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(8, -5));
                lst.Add(new Vector2(20, 12));
                lst.Add(new Vector2(6, -5));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(0, 10));
                lst.Add(new Vector2(20, 20));
                emotionSizes.Add(Emotion.angry, lst);
            }
            {
                List<Vector2> lst = new List<Vector2>();

                lst.Add(new Vector2(0 + 0, 0 + 0));
                lst.Add(new Vector2(50, 50));

                lst.Add(new Vector2(-7, -3));
                lst.Add(new Vector2(16, 20));
                lst.Add(new Vector2(-8, -1));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(7, -3));
                lst.Add(new Vector2(16, 20));
                lst.Add(new Vector2(8, -1));
                lst.Add(new Vector2(6, 6));

                lst.Add(new Vector2(0, 12));
                lst.Add(new Vector2(15, 15));
                emotionSizes.Add(Emotion.sad, lst);
            }
        }
        /// <summary>
        /// Only texturePlayer is checked. The mouth textures are set in the same call.
        /// </summary>
        public static bool TexturesInitialized()
        {
            return (null != texturePlayer);
        }
        /// <summary>
        /// A second call builds a fresh dictionary, so Add never meets a duplicate key.
        /// </summary>
        public static void TexturesInit(Texture2D texturePlayer, Texture2D textureSmartEnemy,
            Texture2D mouthNormal, Texture2D mouthAngry, Texture2D mouthSad)
        {
            Emoticon.texturePlayer = texturePlayer;
            Emoticon.textureSmartEnemy = textureSmartEnemy;

            emotionMouthTextures = new Dictionary<Emotion, Texture2D>();
            emotionMouthTextures.Add(Emotion.normal, mouthNormal);
            emotionMouthTextures.Add(Emotion.angry, mouthAngry);
            emotionMouthTextures.Add(Emotion.sad, mouthSad);
        }

        public Emoticon(Color color, bool player)
        {
            this.color = color;
            this.player = player;

            // The order of these Add calls must match the order of the lists in the static
            // constructor. EmotionSet copies sizes[i] into elastic2s[1+i].
            elastic2s.Add(posOffset);

            elastic2s.Add(headPos);
            elastic2s.Add(headSize);

            elastic2s.Add(righteyePos);
            elastic2s.Add(righteyeSize);
            elastic2s.Add(rightirisPos);
            elastic2s.Add(rightirisSize);

            elastic2s.Add(lefteyePos);
            elastic2s.Add(lefteyeSize);
            elastic2s.Add(leftirisPos);
            elastic2s.Add(leftirisSize);

            elastic2s.Add(mouthPos);
            elastic2s.Add(mouthSize);

            // This sets only the targets. The parts move toward them through later Update calls.
            EmotionSet(Emotion.normal);
        }

        /// <summary>
        /// Steps every spring once per call. The emotion and blink timers advance only in Step.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (Elastic2 elastic2 in elastic2s)
            {
                elastic2.Step();
            }
        }

        public void Step()
        {
            if (0 < timeoutNormal)
            {
                timeoutNormal--;
            }
            // Counter at 0: normal targets are re-applied on every Step until another emotion
            // restarts the counter. Example: EmotionSet(angry) sets the counter to 20, and the
            // 20th Step brings it to 0 and reverts in the same call.
            if (0 == timeoutNormal)
            {
                EmotionSet(Emotion.normal);
            }

            // bling

            if (timeoutBling > 0)
            {
                timeoutBling--;
            }

            if (timeoutBling == 0)
            {
                // can be any of the three combinations

                bool lefteye, righteye;
                // A result of 0 blinks the left eye only and 1 the right eye only. Values 2 to 9
                // blink both, which is 80% of blinks.
                switch (random.Next(10))
                {
                    case 0: lefteye = true; righteye = false; break;
                    case 1: lefteye = false; righteye = true; break;
                    default: lefteye = true; righteye = true; break;
                }

                // miss the eye by decreasing the height, so it does not matter how fast you look back
                if (lefteye)
                {
                    // The push changes only velocity, not the target. The height dips and then
                    // springs back to the emotion's size.
                    lefteyeSize.Push(new Vector2(0, -200));
                    leftirisSize.Push(new Vector2(0, -200));
                }
                if (righteye)
                {
                    righteyeSize.Push(new Vector2(0, -200));
                    rightirisSize.Push(new Vector2(0, -200));
                }

                // The next blink comes after 100 to 199 Steps.
                timeoutBling = 100 + random.Next(100);

            }

            // squeze mouth corners

            if (0 < timeoutSqueeze)
            {
                timeoutSqueeze--;
            }

            if (0 == timeoutSqueeze)
            {
                // Shrinks the mouth's width and height by velocity alone. The next squeeze comes
                // 100 to 199 Steps later.
                mouthSize.Push(new Vector2(-50, -100));
                timeoutSqueeze = 100 + random.Next(100);
            }
        }

        public void EmotionSet(Emotion emotion)
        {
            this.emotion = emotion;
            // All three Emotion values have lists, so this lookup finds each of them.
            List<Vector2> sizes = emotionSizes[emotion];
            for (int i = 0; i < sizes.Count; i++)
            {
                // The +1 skips posOffset at index 0.
                elastic2s[1 + i].Set(sizes[i]);
            }

            // Setting normal leaves a running counter as it is. When it reaches 0, the normal
            // targets are simply applied again.
            if (Emotion.normal != emotion)
            {
                timeoutNormal = timeoutNormalDelay;
            }
        }

        public void DirectionSet(Point2 direction)
        {
            // Example: direction (1,0) gives posOffset a target of (10,0).
            float scalePosOffset = 10;
            posOffset.Set(scalePosOffset * direction.ToVector2());
        }

        private Rectangle Rectangle2Get(
            Elastic2 pos, Elastic2 size, Vector2 offset,
            float scale, Matrix Projection)
        {
            // Positions are centres, so half the size is subtracted to get the top-left corner.
            Vector2 sourcePos = pos.Get() - size.Get() / 2;

            // reposition
            Vector2 position = sourcePos / scale + offset;
            Vector2 extent = size.Get() / scale;

            // convert to screen
            Vector3 p1 = Vector3.Transform(new Vector3(position.X, position.Y, 0.0f), Projection);
            // Both corners go through Projection, so the matrix alone decides where and how large
            // the part lands on screen.
            Point2 lt = new Point2(p1.X, p1.Y);

            Vector3 p2 = Vector3.Transform(new Vector3(position.X + extent.X,
                position.Y + extent.Y, 0.0f), Projection);
            Point2 rb = new Point2(p2.X, p2.Y);

            // Min and Abs keep the rectangle's width and height positive even if the projection
            // flips an axis.
            return new Rectangle(Math.Min(lt.X, rb.X), Math.Min(lt.Y, rb.Y),
                Math.Abs(rb.X - lt.X), Math.Abs(rb.Y - lt.Y));
        }

        public void Draw(SpriteBatch spriteBatch, Matrix Projection, bool supersize, float rotationFinal)
        {
            float scale = Emoticon.scale;
            // Dividing the scale by 1.5 makes every part 1.5 times larger: 50 becomes about 33.3.
            if (supersize) scale /= 1.5f;

            const float f = 1.0f;

            // the faces need to be shown on taller
            Vector2 offset = (posOffset.Get() * f) / (2*scale);

            // head
            Rectangle rect = Rectangle2Get(headPos, headSize, offset, scale, Projection);

            // The head is the only part tinted with the face colour. Its texture depends on the
            // player flag.
            Texture2D faceTexture = player ? texturePlayer : textureSmartEnemy;
            spriteBatch.Draw(faceTexture, rect, null, color,
                0, Vector2.Zero, SpriteEffects.None, 0);


            // eyes
            offset *= 2;

            // From here the offset is twice the head's, so the eyes and mouth shift more than the
            // head. Example: posOffset (10,0) at scale 50 gives 0.1 for the head and 0.2 for the
            // eyes. The eyes reuse texturePlayer tinted white.
            rect = Rectangle2Get(righteyePos, righteyeSize, offset, scale, Projection);            
            spriteBatch.Draw(texturePlayer, rect, null, Color.White,
                0, Vector2.Zero, SpriteEffects.None, 0);

            // left eye
            rect = Rectangle2Get(lefteyePos, lefteyeSize, offset, scale, Projection);
            spriteBatch.Draw(texturePlayer, rect, null, Color.White,
                0, Vector2.Zero, SpriteEffects.None, 0);


          
            // mouth
            Texture2D texture = emotionMouthTextures[emotion];
            // Mouth texture follows the current emotion. emotionMouthTextures is null before
            // TexturesInit.
            rect = Rectangle2Get(mouthPos, mouthSize, offset, scale, Projection);
            // mouth need to rotate
            rect.X += rect.Width / 2;
            rect.Y += rect.Height / 2;
            spriteBatch.Draw(texture, rect, null, Color.White ,
                rotationFinal, new Vector2(texture.Width / 2, texture.Height / 2), SpriteEffects.None, 0);


            // irises

            offset *= 1.3f;
            // Irises use 1.3 times the eye offset: 0.26 in the example above. They are drawn last,
            // in black, so they sit on top of the white eyes.
            rect = Rectangle2Get(rightirisPos, rightirisSize, offset, scale, Projection);
            spriteBatch.Draw(texturePlayer, rect, null, Color.Black,
                0, Vector2.Zero, SpriteEffects.None, 0);

            // left iris
            rect = Rectangle2Get(leftirisPos, leftirisSize, offset, scale, Projection);
            spriteBatch.Draw(texturePlayer, rect, null, Color.Black,
                0, Vector2.Zero, SpriteEffects.None, 0);

        }
    }
}
