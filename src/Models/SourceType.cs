namespace WritingHelper.Models
{
    /// <summary>
    /// The kind of a source, which decides the fields its reference shows.
    /// </summary>
    public enum SourceType
    {
        Unspecified,
        Book,
        Journal,
        Website,
        Custom
    }
}
