using Microsoft.Xna.Framework.Audio;

namespace BlastProcessing
{
    public static class XACT
    {
        public static bool EnableXACT;
        public static XactAudioBank musicStreamAudioBank;
    }

    public class XactAudioBank
    {
        public SoundBank soundBank;

        /// <summary>
        /// Starts the cue at once and returns it, so the caller can stop or query it later.
        /// </summary>
        public Cue Play(string cueName)
        {
            Cue cue = soundBank.GetCue(cueName);
            cue.Play();
            return cue;
        }
    }
}
