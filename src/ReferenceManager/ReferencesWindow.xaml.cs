/*
 * A window that starts a source search in its frame, narrowed to books or journals when the
 * model's source type asks for that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ReferenceManagerDll;
using WritingHelper.ReferenceManager.Pages;
using Source = WritingHelper.Models.SourceModel;

namespace WritingHelper.ReferenceManager
{
    /// <summary>
    /// Interaction logic for ReferencesWindow.xaml
    /// </summary>
    public partial class ReferencesWindow : Window
    {
        /// <summary>
        /// Uses the reference library's SourceType, not the model's. It defaults to ALL and is
        /// narrowed only for Book and Journal.
        /// </summary>
        public SourceType SearchType = SourceType.ALL;
        /// <summary>
        /// Not assigned in this class.
        /// </summary>
        public ReferenceManagerSourceObject Result;
        /// <summary>
        /// The model type is mapped by hand to the library type. Website, Custom, Unspecified and
        /// any other value keep the ALL search.
        /// </summary>
        public ReferencesWindow(WritingHelper.Models.SourceType type)
        {
            if(type == WritingHelper.Models.SourceType.Book)
            {
                SearchType = SourceType.Book;
            }
            else if(type == WritingHelper.Models.SourceType.Journal)
            {
                SearchType = SourceType.Journal;
            }
            InitializeComponent();
            // Runs after InitializeComponent because WindowFrame is created there.
            WindowFrame.NavigationService.Navigate(new SourceSearchPage(SearchType));              
        }
    }
}
