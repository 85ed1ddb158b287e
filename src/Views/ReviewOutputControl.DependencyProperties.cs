/*
 * Registers two boolean dependency properties, NestedSubsections and AllowSnippets, on
 * ReviewOutputControl so XAML can bind or style them.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Path = System.IO.Path;

#endregion


namespace WritingHelper.Views
{
    // Interaction logic for ReviewOutputControl.xaml
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// No metadata is passed, so each property defaults to false.
        /// </summary>
        public static readonly DependencyProperty nestedSubsections = DependencyProperty.Register("NestedSubsections", typeof(bool), typeof(ReviewOutputControl));

        public static readonly DependencyProperty allowSnippets = DependencyProperty.Register("AllowSnippets", typeof(bool), typeof(ReviewOutputControl));
    }
}
