namespace WritingHelper.ViewModels
{
    /// <summary>
    /// The source list's view model: the project's Sources, as SourceViewModel holds them, so the
    /// metadata controls under the source list find their SourceViewModel in the DataContext.
    /// </summary>
    public class SourceBrowserViewModel : SourceViewModel
    {
    }
}
