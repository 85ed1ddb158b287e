using System.Windows.Controls;

namespace WritingHelper.Views
{
    public partial class MetaDataControl : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the MetaDataControl class.
        /// </summary>
        public MetaDataControl()
        {
            // Creates the XAML text boxes; their fields stay null until this runs.
            InitializeComponent();
        }
    }
}
