using System.Speech.Synthesis;

namespace WritingHelper
{
    /// <summary>
    /// Reads a text aloud through one shared speech synthesizer. The synthesizer is made the first
    /// time it is used, not when this object is built, so building it needs no speech engine.
    /// </summary>
    public class TextToSpeech
    {
        // Kept as object, so loading this class does not load System.Speech.
        private object synthesizer;

        public TextToSpeech(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The text that Play reads. Changing it does not change what is being spoken.
        /// </summary>
        public string Text { get; set; }

        public SpeechSynthesizer SpeechSynthesizer
        {
            get
            {
                if (synthesizer == null)
                {
                    synthesizer = new SpeechSynthesizer();
                }
                return (SpeechSynthesizer)synthesizer;
            }
        }

        /// <summary>
        /// Starts reading Text without waiting for the end. Nothing is read when Text is empty.
        /// </summary>
        public void Play()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                SpeechSynthesizer.SpeakAsync(Text);
            }
        }

        public void Pause()
        {
            if (SpeechSynthesizer.State == SynthesizerState.Speaking)
            {
                SpeechSynthesizer.Pause();
            }
        }

        public void Resume()
        {
            if (SpeechSynthesizer.State == SynthesizerState.Paused)
            {
                SpeechSynthesizer.Resume();
            }
        }

        /// <summary>
        /// Drops everything queued or being spoken.
        /// </summary>
        public void Stop()
        {
            SpeechSynthesizer.SpeakAsyncCancelAll();
        }
    }
}
