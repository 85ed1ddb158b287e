/*
 * Displays an action message and a loading message in contentPanel. Two string dependency
 * properties, ActionMsg and LoadingMsg, are registered for binding. updateContents instead
 * rebuilds the panel directly with two centered TextBlocks holding the given strings.
 */
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.Views.SourceCreation
{
    public partial class LoadingControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty actionMsg = DependencyProperty.Register("ActionMsg", typeof(string), typeof(LoadingControl));

        public string ActionMsg
        {
            get { return (string)GetValue(actionMsg); }
            set { SetValue(actionMsg, value); }
        }

        public static readonly DependencyProperty loadingMsg = DependencyProperty.Register("LoadingMsg", typeof(string), typeof(LoadingControl));

        public string LoadingMsg
        {
            get { return (string)GetValue(loadingMsg); }
            set { SetValue(loadingMsg, value); }
        }

        public LoadingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does not set ActionMsg or LoadingMsg; the text goes only into the new TextBlocks.
        /// </summary>
        public void updateContents(string action, string loading)
        {
            TextBlock actionTxtBlock = new TextBlock
            {
                Name = "ActionMsgTextBlock",
                Text = action,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            TextBlock loadingTxtBlock = new TextBlock
            {
                Name = "LoadingMsgTextBlock",
                Text = loading,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Removing the old children first means repeated calls replace the two messages rather
            // than adding more.
            contentPanel.Children.Clear();
            contentPanel.InvalidateVisual();
            // UpdateLayout runs the layout pass at once instead of waiting for the dispatcher, so
            // the cleared and then the new contents are measured before the method returns.
            contentPanel.UpdateLayout();
            contentPanel.Children.Add(actionTxtBlock);
            contentPanel.Children.Add(loadingTxtBlock);
            contentPanel.InvalidateVisual();
            contentPanel.UpdateLayout();
        }
    }
}
