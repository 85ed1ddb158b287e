// Stand-in for the PdfConvert wrapper around wkhtmltopdf (Codaxy.WkHtmlToPdf), which is not
// served here: it runs the wkhtmltopdf program to turn a web page into a PDF file. Its types sit
// in the namespace of the program's web source page, which uses them without a using directive.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Where the converter finds the wkhtmltopdf program.
    /// </summary>
    public class PdfConvertEnvironment
    {
        public string WkHtmlToPdfPath { get; set; }
    }

    /// <summary>
    /// The page to convert and the header and footer texts printed on every page; the texts may
    /// hold wkhtmltopdf's fields such as [page], [topage], [title], [date] and [time].
    /// </summary>
    public class PdfDocument
    {
        public string Url { get; set; }
        public string HeaderLeft { get; set; }
        public string HeaderRight { get; set; }
        public string FooterCenter { get; set; }
    }

    /// <summary>
    /// Where the PDF is written.
    /// </summary>
    public class PdfOutput
    {
        public string OutputFilePath { get; set; }
    }

    public static class PdfConvert
    {
        /// <summary>
        /// How long one conversion may run before it is stopped.
        /// </summary>
        private const int TimeoutMilliseconds = 60000;

        public static PdfConvertEnvironment Environment { get; } = new PdfConvertEnvironment();

        /// <summary>
        /// Runs wkhtmltopdf on the document's Url and writes the PDF to the output path. Throws
        /// when the program cannot be started, runs too long, or leaves no PDF behind (it may exit
        /// with an error over a missing image yet still write the PDF, which then counts).
        /// </summary>
        public static void ConvertHtmlToPdf(PdfDocument document, PdfOutput output)
        {
            string program = Environment.WkHtmlToPdfPath;
            // On Linux the program named next to the exe is usually absent; the installed one on
            // PATH is used then.
            if (System.Environment.OSVersion.Platform == PlatformID.Unix && !File.Exists(program))
            {
                program = "wkhtmltopdf";
            }

            StringBuilder arguments = new StringBuilder("-q");
            AddOption(arguments, "--header-left", document.HeaderLeft);
            AddOption(arguments, "--header-right", document.HeaderRight);
            AddOption(arguments, "--footer-center", document.FooterCenter);
            arguments.Append(' ').Append(Quote(document.Url));
            arguments.Append(' ').Append(Quote(output.OutputFilePath));

            if (File.Exists(output.OutputFilePath))
            {
                File.Delete(output.OutputFilePath);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // Read while it runs, so a full error pipe cannot stall the program.
                var errorText = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(TimeoutMilliseconds))
                {
                    process.Kill();
                    throw new Exception("wkhtmltopdf took longer than " + TimeoutMilliseconds / 1000 + " seconds to convert " + document.Url);
                }
                process.WaitForExit();

                if (!File.Exists(output.OutputFilePath))
                {
                    throw new Exception("wkhtmltopdf exited with code " + process.ExitCode + " and wrote no PDF: " + errorText.Result);
                }
            }
        }

        private static void AddOption(StringBuilder arguments, string option, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                arguments.Append(' ').Append(option).Append(' ').Append(Quote(value));
            }
        }

        /// <summary>
        /// Quotes one argument for the command line, escaping the quotes and the backslashes
        /// before them that it holds.
        /// </summary>
        private static string Quote(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
    }
}
