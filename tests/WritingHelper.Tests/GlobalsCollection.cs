using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Tests that set the program's static state (Globals) run one at a time.
    /// </summary>
    [CollectionDefinition("Globals", DisableParallelization = true)]
    public class GlobalsCollection : ICollectionFixture<WpfMetadata>
    {
    }
}
