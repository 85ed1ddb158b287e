// Stand-in for the maker's ReferenceManagerDll library, which can't be had: the row that shows one
// search result in the program's results list.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReferenceManagerDll;

namespace ReferenceManager.UserControls
{
    /// <summary>
    /// One search result: its title, then its authors and year, then its kind and where it
    /// appeared.
    /// </summary>
    public class SourceItem : UserControl
    {
        public SourceData Data { get; }

        public SourceItem(SourceData data)
        {
            Data = data;

            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock
            {
                Text = data.Title ?? "",
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap
            });

            string byLine = string.Join("; ", data.Authors);
            if (data.PublishedDate.HasValue)
            {
                byLine += (byLine.Length > 0 ? " " : "") + "(" + data.PublishedDate.Value.Year + ")";
            }
            panel.Children.Add(new TextBlock { Text = byLine, TextWrapping = TextWrapping.Wrap });

            string where = new[] { data.JournalName, data.ConferenceName, data.Publisher }
                .FirstOrDefault(text => !string.IsNullOrEmpty(text));
            panel.Children.Add(new TextBlock
            {
                Text = data.Type + (where != null ? " - " + where : ""),
                TextWrapping = TextWrapping.Wrap
            });

            Content = panel;
        }
    }
}
