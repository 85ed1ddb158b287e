using System.Diagnostics;

namespace WritingHelper
{
    /// <summary>
    /// Opens the web version of Writing Helper in the default browser; its address is the
    /// WritingHelperWebAddress setting.
    /// </summary>
    public class WritingHelperWeb
    {
        public void LaunchWritingHelperWeb()
        {
            Process.Start(new ProcessStartInfo(Properties.Settings.Default.WritingHelperWebAddress) { UseShellExecute = true });
        }
    }
}
