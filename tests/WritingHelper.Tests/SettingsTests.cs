/*
 * Runs tests against the shared Globals state: a settings round trip through an XML file, the
 * connectivity check, the sending of offline analytics counts, and the three mind-map exports.
 * Each test instance creates its own temp folder in the constructor. Dispose puts back the
 * Globals.Settings object captured at construction and deletes that folder recursively, so a test
 * that swaps the settings leaves nothing behind. The analytics test finds a free loopback port,
 * points AnalyticsAddress at an HttpListener on it and reads the bodies of the requests that
 * arrive. The Globals collection keeps these tests from running in parallel with other tests that
 * touch the same statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WritingHelper.Models;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Settings and themes, connectivity, offline analytics and the mind-map files.
    /// </summary>
    [Collection("Globals")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, and the N-form GUID (32 hex digits, no
        /// dashes) gives each instance a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wh-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the instance is built, before a test replaces Globals.Settings, so that
        /// Dispose has the original to restore.
        /// </summary>
        private readonly Settings saved = Globals.Settings;

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test whether it passed or failed, so the shared
            // settings are restored either way.
            Globals.Settings = saved;
            // The delete is recursive because tests write settings.xml and map.isf into the
            // folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsAndThemeAreSavedAndReadBack()
        {
            string file = Path.Combine(folder, "settings.xml");
            // Each value differs from a default, such as OpenWord false and UseLocalOcr true, so
            // each assertion after loading shows that the value passed through the file.
            Settings settings = new Settings { settingsFileLocation = file, PresetTheme = "Dark Mode 1", MindMapFormat = "MindView", OpenWord = false, UseLocalOcr = true };
            settings.ApplicationTheme.LoadDarkTheme1();
            settings.addToProjectLocations(Path.Combine(folder, "essay.cwp"));

            Assert.True(settings.SaveSettings());
            // This second object has only the file location set, so every value asserted on it can
            // only have come from the saved file.
            Settings loaded = new Settings { settingsFileLocation = file };
            Assert.True(loaded.LoadSettings());

            Assert.Equal("Dark Mode 1", loaded.PresetTheme);
            Assert.Equal("MindView", loaded.MindMapFormat);
            Assert.False(loaded.OpenWord);
            Assert.True(loaded.UseLocalOcr);
            // These two colours are compared to check that the theme set by LoadDarkTheme1 was
            // saved along with the other settings.
            Assert.Equal(settings.ApplicationTheme.MainText_Colour, loaded.ApplicationTheme.MainText_Colour);
            Assert.Equal(settings.ApplicationTheme.ButtonPrimaryBaseBackground_Colour, loaded.ApplicationTheme.ButtonPrimaryBaseBackground_Colour);
            Assert.Equal(new[] { Path.Combine(folder, "essay.cwp") }, loaded.recentProjectLocations);
        }

        [Fact]
        public void ConnectionCheckPingsTheAddressInTheSettings()
        {
            Globals.Settings = new Settings { ConnectionCheckAddress = "127.0.0.1" };
            // Resetting InternetConnectionAvailable to null means the check starts with no known
            // result and must ping the loopback address, which answers without a network.
            Globals.InternetConnectionAvailable = null;

            Assert.True(new ProjectDataModel().HasInternetConnection());
        }

        [Fact]
        public async Task OfflineCountsAreReportedOnceAndCleared()
        {
            int port = FreePort();
            string file = Path.Combine(folder, "settings.xml");
            Globals.Settings = new Settings { settingsFileLocation = file, AnalyticsAddress = "http://127.0.0.1:" + port + "/collect/" };
            // Saving here gives the settings a file on disk before the counts below are set in
            // memory.
            Globals.Settings.SaveSettings();
            // Two sessions of 7 and 3 minutes give one session-count hit with ev=2 and one
            // duration hit per entry. With one hit for each click counter, five hits are expected
            // in all.
            Globals.Settings.OA_SessionDurationMinutes.AddRange(new[] { 7, 3 });
            Globals.Settings.OA_MindMapButtonClicks = 2;
            Globals.Settings.OA_PublishButtonClicks = 1;
            Analytics.ClientId = "test-client";

            List<string> hits = new List<string>();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/collect/");
                listener.Start();

                Analytics.ReportOfflineAnalytics();

                // The loop waits for exactly five requests, one for each expected hit.
                for (int i = 0; i < 5; i++)
                {
                    Task<HttpListenerContext> next = listener.GetContextAsync();
                    // WhenAny completes with the delay task if no request arrives within 10000 ms,
                    // so the test fails and reports how many hits arrived instead of hanging.
                    Assert.True(await Task.WhenAny(next, Task.Delay(10000)) == next, "only " + hits.Count + " hits arrived");
                    HttpListenerContext context = await next;
                    using (StreamReader body = new StreamReader(context.Request.InputStream))
                    {
                        hits.Add(body.ReadToEnd());
                    }
                    // Closing the response answers the client, so the client can go on to send its
                    // next hit.
                    context.Response.Close();
                }
            }

            Assert.Single(hits, h => h.Contains("ec=Number of Offline Sessions") && h.Contains("ev=2"));
            Assert.Equal(2, hits.Count(h => h.Contains("ec=Offline Session Duration")));
            Assert.Single(hits, h => h.Contains("ec=Offline Create Mind Map") && h.Contains("ev=2"));
            Assert.Single(hits, h => h.Contains("ec=Offline Publish to Word") && h.Contains("ev=1"));
            // The counts must be cleared after reporting so that they are sent only once.
            Assert.Empty(Globals.Settings.OA_SessionDurationMinutes);
            Assert.Equal(0, Globals.Settings.OA_MindMapButtonClicks);
            Assert.Equal(0, Globals.Settings.OA_PublishButtonClicks);
        }

        [Fact]
        public void EachMindMapFormatIsWrittenFromTheConcepts()
        {
            Globals.Settings = new Settings();
            // The second concept contains & and angle brackets, which are special characters in
            // markup formats.
            List<string> concepts = new List<string> { "rivers", "floods & <rain>" };
            ExportToMindMap export = new ExportToMindMap();
            // A unique title keeps the output of separate runs apart, because CreateCidfile and
            // CreateMindViewfile choose their own output paths.
            string title = "Map " + Guid.NewGuid().ToString("N");

            string cid = export.CreateCidfile(title, concepts);
            // The CID export is a zip archive that must contain both map.map and settings.ini.
            using (ZipArchive archive = ZipFile.OpenRead(cid))
            {
                Assert.NotNull(archive.GetEntry("map.map"));
                Assert.NotNull(archive.GetEntry("settings.ini"));
            }
            Assert.Contains(">rivers<", File.ReadAllText(export.CreateMindViewfile(title, concepts)));
            string inspiration = export.WriteInspirationfile(title, concepts, Path.Combine(folder, "map.isf"));
            Assert.StartsWith("InspirationDiagramsArchive_1.0", File.ReadAllText(inspiration));
            // Only the CID file is deleted here, because the Inspiration file is in the test
            // folder that Dispose removes.
            File.Delete(cid);
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port. The port number is read and the
            // listener stopped so that HttpListener can bind to that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
