/*
 * Code-behind for a WPF editor that shows one SnippetModel, or a placeholder panel when no snippet
 * is set. updateDataContext is the central step: it binds the control to SourceSnippet, tints the
 * content cell from the owning section, restyles the quote toggle and rebinds the metadata
 * controls. Callers assign the public SourceSnippet field and then call updateDataContext, because
 * assigning the field triggers nothing. The hover handlers share prevColour and prevEffect with
 * updateButtonState, so a button returns to its current look when the mouse leaves. The
 * text-to-speech buttons drive the shared Globals.TextToSpeech player, and each synthesizer state
 * change refreshes the play and stop bindings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for SnippetEditorControl.xaml
    /// </summary>
    public partial class SnippetEditorControl : UserControl
    {
        /// <summary>
        /// A plain field, not a dependency property, so nothing is rebound or restyled until
        /// updateDataContext runs. Null selects the no-snippet panel.
        /// </summary>
        public SnippetModel SourceSnippet;

        /// <summary>
        /// Background and effect that button_MouseLeave puts back. Both updateButtonState and
        /// button_MouseEnter write these, and the later write wins. They are shared by every Border
        /// that uses the hover handlers.
        /// </summary>
        private Brush prevColour;
        private Effect prevEffect;

        /// <summary>
        /// Registered under the name "ScrollBarVisible" with no metadata, so it reads false until
        /// the scroll viewer first reports its visibility.
        /// </summary>
        public static readonly DependencyProperty scrollBarVisible = DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(SnippetEditorControl));
        public bool ScrollBarVisible
        {
            get { return (bool)GetValue(scrollBarVisible); }
            set { SetValue(scrollBarVisible, value); }
        }

        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The computed visibility has no change event of its own, so a property descriptor
            // hook is attached once the ScrollViewer exists; VerticalScrollBarIsChanged then runs
            // on each change.
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        // Keep ScrollBarVisible in step with the visibility of the vertical scrollbar
        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            // Hidden and Collapsed both count as not visible.
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                ScrollBarVisible = true;
            }
            else
            {
                ScrollBarVisible = false;
            }
        }

        public SnippetEditorControl()
        {
            InitializeComponent();
            // SourceSnippet is still null during construction, so this first call shows the
            // no-snippet panel and applies no tint.
            updateDataContext();

            // Handle TTS
            // Update TTS control when available
            Globals.TextToSpeech.SpeechSynthesizer.StateChanged += SpeechSynthesizer_StateChanged;
        }

        public void updateDataContext()
        {
            // Setting the DataContext first lets the XAML bindings and the children that inherit
            // it see the new snippet before the helpers below restyle the control.
            this.DataContext = SourceSnippet;

            updatePanelColours();

            updateButtonState();

            // Also need to update the metadata selector
            updateMetadataSource();

            // Show edit controls if there is a source snippet. Otherwise show no data control
            if (SourceSnippet == null)
            {
                // Hidden rather than Collapsed, so both containers keep their layout space.
                editContainer.Visibility = Visibility.Hidden;
                noSnippetContainer.Visibility = Visibility.Visible;
            }
            else
            {
                editContainer.Visibility = Visibility.Visible;
                noSnippetContainer.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Re-applies the section tint when the event wired in XAML fires, for a snippet that was
        /// assigned earlier.
        /// </summary>
        private void SetSnippetBackground(object sender, RoutedEventArgs e)
        {
            updatePanelColours();
        }

        private void updatePanelColours()
        {
            // Update the colour shown to the user based on the section they are in
            var source = SourceSnippet;

            if (source != null)
            {
                // If the parent is null, or is neither a section nor a task, the background keeps
                // whatever colour was set for an earlier snippet.
                var p = source.getParent();

                // Relies on the source being from a parent with a colour
                if (p != null)
                {
                    SectionModel section = null;
                    TaskModel task = null;

                    // Check the parent is either a section or task
                    if (p.ToString().Contains("SectionModel"))
                    {
                        section = p as SectionModel;
                    }
                    if (p.ToString().Contains("TaskModel"))
                    {
                        task = p as TaskModel;
                    }

                    if (section != null)
                    {
                        // Colour must be a string BrushConverter can parse, such as "#FF8800" or
                        // "Red"; an unparsable value makes the conversion throw.
                        ContentCell.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(section.Colour);
                    }

                    if (task != null)
                    {
                        // A task takes the colour of its parent section; a task with no section
                        // leaves the background unchanged.
                        var s = task.getParentSection();

                        if (s != null)
                        {
                            ContentCell.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(s.Colour);
                        }
                    }
                }
            }
        }

        private void QuoteButton_Click(object sender, RoutedEventArgs e)
        {
            // Update the value in the model - button colour is based on model value
            if (SourceSnippet != null)
            {
                // Flips the flag on the model. updateButtonState then redraws the button from the
                // new value.
                if (SourceSnippet.IsQuote)
                {
                    SourceSnippet.IsQuote = false;
                }
                else
                {
                    SourceSnippet.IsQuote = true;
                }

                updateButtonState();
            }
        }

        private void updateButtonState()
        {
            if (SourceSnippet != null)
            {
                if (SourceSnippet.IsQuote)
                {
                    // The quoted state looks pressed: the click background and a transparent
                    // shadow pointing up (Direction 90).
                    QuoteText.Text = "Unmark as Quote";

                    QuoteButton.Background = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["ButtonPrimaryClick_Background"];
                    QuoteButton.Effect = new DropShadowEffect
                    {
                        Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Transparent"),
                        Direction = 90,
                        ShadowDepth = 3,
                        BlurRadius = 1,
                        Opacity = 0.44
                    };

                    // The button moves 5 down to look pushed in, and the heading's top margin
                    // shrinks by the same 5. The spacing therefore totals 15+15 = 30 here and
                    // 10+20 = 30 in the other state.
                    QuoteButton.Margin = new Thickness(0, 15, 0, 0);

                    metaDataHeading.Margin = new Thickness(0, 15, 0, 5);
                }
                else
                {
                    // The unquoted state looks raised: the base background and a dark shadow cast
                    // downward (Direction 270).
                    QuoteText.Text = "Mark as Quote";

                    QuoteButton.Background = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["ButtonPrimaryBase_Background"];
                    QuoteButton.Effect = new DropShadowEffect
                    {
                        Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#172B4D"),
                        Direction = 270,
                        ShadowDepth = 3,
                        BlurRadius = 1,
                        Opacity = 0.44
                    };

                    QuoteButton.Margin = new Thickness(0, 10, 0, 0);

                    // Lower the heading to make room
                    metaDataHeading.Margin = new Thickness(0, 20, 0, 5);
                }

                // Remember the state for the MouseEnter/MouseLeave events.
                prevColour = QuoteButton.Background;
                // Without this, a mouse leave after a toggle would restore the style from before
                // the click.
                prevEffect = QuoteButton.Effect;
            }
        }
        
        // Ensure the Metadata Source is set correctly
        private void updateMetadataSource()
        {
            // The details read the project's sources through a SourceViewModel, not the snippet
            // they would inherit, as PdfViewerControl.updateMetadataSource does.
            ViewModels.SourceViewModel sourceViewModel = new ViewModels.SourceViewModel();
            // Each call creates a fresh view model, and both metadata controls share that one
            // instance.
            MetadataTypeSelector.DataContext = sourceViewModel;
            MetadataFields.DataContext = sourceViewModel;
            // SnippetSource must be set before updateSource, so the controls read the current
            // snippet, which may be null.
            MetadataTypeSelector.SnippetSource = SourceSnippet;
            MetadataFields.SnippetSource = SourceSnippet;

            MetadataTypeSelector.updateSource();
            MetadataFields.updateSource();
        }

        private void SourceMetadataControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs again once the metadata control has loaded, so its children refresh against a
            // loaded visual tree.
            updateMetadataSource();
        }

        private void rewording_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips edits made while no snippet is bound, such as text changing during a rebind.
            if (SourceSnippet == null || this.DataContext == null)
            {
                return;
            }

            // If a user has removed everything, update the model
            if ((sender as TextBox).Text.Trim() != "")
            {
                ((sender as TextBox).DataContext as SnippetModel).HasBeenReworded = true;
            }
            else
            {
                ((sender as TextBox).DataContext as SnippetModel).HasBeenReworded = false;
            }
        }

        public void HighlightRewordingAndCiting()
        {
            // Flashes the rewording cell from red back to white over one second to draw the eye.
            var anim = new ColorAnimation
            {
                From = Colors.Red,
                To = Colors.White,
                Duration = new Duration(TimeSpan.FromSeconds(1)),
            };

            // A new brush is made on each call because a brush taken from XAML resources may be
            // frozen, and a frozen brush cannot be animated.
            RewordingCell.Background = new System.Windows.Media.SolidColorBrush(Colors.White);
            RewordingCell.Background.BeginAnimation(SolidColorBrush.ColorProperty, anim);

            rewordingTextBox.Focus();
        }

        public void FocusContents()
        {
            contentTextBox.Focus();
            // Selecting everything after focusing means the user's first keystroke replaces the
            // whole content.
            contentTextBox.SelectAll();
        }

        #region Button Styling

        // Update the colour of the button for hover 
        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Stores the current look before overwriting it, so MouseLeave can restore it. The
            // sender must be a Border.
            prevColour = (sender as Border).Background;
            prevEffect = (sender as Border).Effect;

            (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonPrimaryHover_Background"];
        }

        // Update the colour of the button for the opposite
        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            // If nothing has been stored yet, the hover colour stays.
            if (prevColour != null)
            {
                (sender as Border).Background = prevColour;
            }
            if (prevEffect != null)
            {
                (sender as Border).Effect = prevEffect;
            }
        }

        #endregion

        #region TTS
        /// <summary>
        /// One click toggles playback of the snippet content: start it, pause it, resume it, or
        /// switch to it from other text. The Text comparison decides whether this content is the
        /// text currently loaded.
        /// </summary>
        private void tts_SnippetContent(object sender, MouseButtonEventArgs e)
        {
            if (SourceSnippet == null) { return; }

            switch (Globals.TextToSpeech.SpeechSynthesizer.State)
            {
                case System.Speech.Synthesis.SynthesizerState.Ready:
                    // Stop resets any earlier playback before the new text plays, and the bindings
                    // are refreshed in between so the icons follow the new text.
                    Globals.TextToSpeech.Text = SourceSnippet.Content;
                    Globals.TextToSpeech.Stop();
                    updateTTSBindings();
                    Globals.TextToSpeech.Play();
                    break;
                case System.Speech.Synthesis.SynthesizerState.Paused:
                    if (Globals.TextToSpeech.Text == SourceSnippet.Content)
                    {
                        // Same text, so playback continues from where it paused.
                        Globals.TextToSpeech.Resume();
                    }
                    else
                    {
                        Globals.TextToSpeech.Text = SourceSnippet.Content;
                        Globals.TextToSpeech.Stop();
                        updateTTSBindings();
                        Globals.TextToSpeech.Play();
                        // The synthesizer started out paused in this branch, so Play is followed
                        // by Resume.
                        Globals.TextToSpeech.Resume();
                    }
                    break;
                case System.Speech.Synthesis.SynthesizerState.Speaking:
                    if (Globals.TextToSpeech.Text == SourceSnippet.Content)
                    {
                        // Same text while speaking, so the click pauses it.
                        Globals.TextToSpeech.Pause();
                    }
                    else
                    {
                        Globals.TextToSpeech.Text = SourceSnippet.Content;
                        Globals.TextToSpeech.Stop();
                        updateTTSBindings();
                        Globals.TextToSpeech.Play();
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors tts_SnippetContent for RewordedContent. If the content and the rewording are the
        /// same string, both buttons control the same playback.
        /// </summary>
        private void tts_SnippetRewording(object sender, MouseButtonEventArgs e)
        {
            if (SourceSnippet == null) { return; }

            switch (Globals.TextToSpeech.SpeechSynthesizer.State)
            {
                case System.Speech.Synthesis.SynthesizerState.Ready:
                    Globals.TextToSpeech.Text = SourceSnippet.RewordedContent;
                    Globals.TextToSpeech.Stop();
                    updateTTSBindings();
                    Globals.TextToSpeech.Play();
                    break;
                case System.Speech.Synthesis.SynthesizerState.Paused:
                    if (Globals.TextToSpeech.Text == SourceSnippet.RewordedContent)
                    {
                        Globals.TextToSpeech.Resume();
                    }
                    else
                    {
                        Globals.TextToSpeech.Text = SourceSnippet.RewordedContent;
                        Globals.TextToSpeech.Stop();
                        updateTTSBindings();
                        Globals.TextToSpeech.Play();
                        Globals.TextToSpeech.Resume();
                    }
                    break;
                case System.Speech.Synthesis.SynthesizerState.Speaking:
                    if (Globals.TextToSpeech.Text == SourceSnippet.RewordedContent)
                    {
                        Globals.TextToSpeech.Pause();
                    }
                    else
                    {
                        Globals.TextToSpeech.Text = SourceSnippet.RewordedContent;
                        Globals.TextToSpeech.Stop();
                        updateTTSBindings();
                        Globals.TextToSpeech.Play();
                    }
                    break;
            }
        }

        private void tts_stop(object sender, MouseButtonEventArgs e)
        {
            // Bindings are refreshed right after Stop so the icons update without waiting for the
            // state event.
            Globals.TextToSpeech.Stop();
            updateTTSBindings();
        }
       
        private void SpeechSynthesizer_StateChanged(object sender, System.Speech.Synthesis.StateChangedEventArgs e)
        {
            // Keeps the icons in step when speech ends or changes state by itself.
            updateTTSBindings();
        }

        // Update the Binding of the TTS Buttons - i.e. dependant upon active text
        private void updateTTSBindings()
        {
            // Forces each binding to read its source again now, so the play icon and the stop
            // button's visibility match the player's state and active text.
            ContentTTSFrame.GetBindingExpression(Frame.SourceProperty).UpdateTarget();
            RewordingTTSFrame.GetBindingExpression(Frame.SourceProperty).UpdateTarget();

            contentStopViewBox.GetBindingExpression(Viewbox.VisibilityProperty).UpdateTarget();
            rewordingStopViewBox.GetBindingExpression(Viewbox.VisibilityProperty).UpdateTarget();
        }
        
        private void InsertCitation(object sender, MouseButtonEventArgs e)
        {
            // The caret is saved first because assigning Text moves it. With the caret at 5, the
            // 10-character tag is inserted there and the caret goes to 15.
            var index = rewordingTextBox.CaretIndex;
            var s = "<CITATION>";
            rewordingTextBox.Text = rewordingTextBox.Text.Insert(rewordingTextBox.CaretIndex, s);
            
            // Ensure the cursor is after the text being inserted
            rewordingTextBox.CaretIndex = index + s.Length;

            // Need to dispatch to correct thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                // Queuing the focus at ContextIdle lets the mouse handling finish first, so the
                // clicked element does not keep focus over the text box.
                rewordingTextBox.Focus();
            }));
        }
        #endregion
    }
}
