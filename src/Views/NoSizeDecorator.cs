/*
 * Reports zero desired size and measures its child at zero, so it claims no layout space.
 */
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.Views {
    public class NoSizeDecorator : Decorator {
        protected override Size MeasureOverride ( Size constraint ) {
            Child.Measure( new Size( 0, 0 ) );
            return new Size( 0, 0 );
        }
    }
}
