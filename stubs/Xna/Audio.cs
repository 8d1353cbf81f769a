// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework.Audio and .Media), which is not to be had.
// There is no audio device: playing gives an instance whose Stop, Pause and Resume record its state only.
namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        internal SoundEffect() { }
        public string Name { get; set; }
        public SoundEffectInstance Play(float volume) { return Play(volume, 0, 0, false); }
        public SoundEffectInstance Play(float volume, float pitch, float pan, bool loop) { return new SoundEffectInstance(); }
    }

    public class SoundEffectInstance
    {
        internal string state = "Playing";
        internal SoundEffectInstance() { }
        public void Stop() { state = "Stopped"; }
        public void Pause() { state = "Paused"; }
        public void Resume() { state = "Playing"; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        public static bool IsMuted { get; set; }
    }
}
