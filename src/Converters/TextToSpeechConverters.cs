using System;
using System.Globalization;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Data;
using WritingHelper.Models;

namespace WritingHelper.Converters
{
    /// <summary>
    /// Gives the icon for a text's read-aloud button: pause while the reader
    /// (Globals.TextToSpeech) is speaking that text, the speaker otherwise. The views refresh the
    /// binding by hand when the reader's state changes, since the text itself does not change.
    /// </summary>
    public class TextToSpeechIconConverter : IValueConverter
    {
        private static readonly Uri SpeakIcon = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/tts_speak.xaml", UriKind.Absolute);
        private static readonly Uri PauseIcon = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/tts_pause.xaml", UriKind.Absolute);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && Globals.TextToSpeech.Text == value as string
                && Globals.TextToSpeech.SpeechSynthesizer.State == SynthesizerState.Speaking)
            {
                return PauseIcon;
            }
            return SpeakIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Shows a text's stop button while the reader holds that text speaking or paused, and
    /// collapses it otherwise.
    /// </summary>
    public class TextToSpeechStopVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && Globals.TextToSpeech.Text == value as string
                && Globals.TextToSpeech.SpeechSynthesizer.State != SynthesizerState.Ready)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
