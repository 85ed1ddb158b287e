/*
 * Registers three bool dependency properties owned by the organise control, so that bindings and
 * styles can set them through the WPF property system.
 */
using System.Drawing.Printing;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
    {

        //----Fields----\\
        //DependencyProperty for nested subsections

        public static readonly DependencyProperty nestedSubsections =
            DependencyProperty.Register("NestedSubsections", typeof(bool), typeof(OrganiseStructureControl));

        /// <summary>
        /// Bindings find this property by the string passed to Register, AllowSnippets, not by this
        /// field's name.
        /// </summary>
        public static readonly DependencyProperty allowSnippets =
            DependencyProperty.Register("AllowSnippets", typeof(bool), typeof(OrganiseStructureControl));


        /// <summary>
        /// No property metadata is given, so ScrollBarVisible, like the other two, reads false
        /// until something sets it.
        /// </summary>
        public static readonly DependencyProperty scrollBarVisible =
            DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(OrganiseStructureControl));

    }
}
