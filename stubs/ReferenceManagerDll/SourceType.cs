// Stand-in for the maker's ReferenceManagerDll library, which can't be had: the kinds of source
// the reference search tells apart.
namespace ReferenceManagerDll
{
    /// <summary>
    /// The kinds of source a search result can have. ALL is used only as a search filter that
    /// keeps every kind.
    /// </summary>
    public enum SourceType
    {
        ALL,
        Unspecified,
        Generic,
        Book,
        Journal,
        JournalArticle,
        ConferenceProceedingsArticle,
        Miscellaneous
    }
}
