/*
 * Registers three bool dependency properties on TableStructureControl so that bindings and styles
 * can target them. No metadata is passed, so each defaults to false and has no change callback.
 */
using System.Windows;
using System.Windows.Controls;


namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for TableStructureControl.xaml
    /// </summary>
    public partial class TableStructureControl : UserControl
    {
        #region Fields

        public static readonly DependencyProperty nestedSubsections =
            DependencyProperty.Register("NestedSubsections", typeof(bool), typeof(TableStructureControl));

        public static readonly DependencyProperty allowSnippets =
            DependencyProperty.Register("AllowSnippets", typeof(bool), typeof(TableStructureControl));

        public static readonly DependencyProperty scrollBarVisible =
            DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(TableStructureControl));

        #endregion
    }
}
