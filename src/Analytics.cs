/*
 * Collects usage and crash telemetry and posts it as form-encoded key/value pairs to the address
 * in Globals.Settings.AnalyticsAddress. All state is static and shared by every send: client id,
 * tracking id, opt-out flag, app version, screen name, crash description and a user-agent string
 * that is built on first use. SendEvent and SendSessionEvent start their async counterparts
 * without waiting, while SendSyncSessionEvent blocks until the request body is written. All three
 * build the same field string and hand it to CallScriptAsync or CallScriptSync. ClientId must be
 * set before anything is sent, and ReportOfflineAnalytics replays counters saved in settings while
 * offline and then resets them.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Text;
using WritingHelper.Models;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security;

namespace WritingHelper
{
    /// <summary>
    /// Static holder for telemetry state. Nothing is sent until ClientId is non-empty and OptOut is
    /// false.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// While this is null or empty, every send method returns false without making a request.
        /// </summary>
        private static string _clientId = string.Empty;
        /// <summary>
        /// Sent as the tid field of every request; callers can change it through TrackingId.
        /// </summary>
        private static string _trackingId = "YOUR_TRACKING_ID";
        /// <summary>
        /// When true, all three send methods skip building the fields and return false.
        /// </summary>
        private static bool _optOut = false;
        private static string _appVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
        /// <summary>
        /// Sent as the cd field; it goes out empty if never set.
        /// </summary>
        private static string _screenView = String.Empty;
        /// <summary>
        /// Filled by GetUserAgent on the first send. If building fails it stays empty, so the next
        /// send tries again.
        /// </summary>
        private static string _userAgent = string.Empty;
        /// <summary>
        /// Any non-empty value switches the hit type of every later send from event to exception
        /// and is sent as exd. The send methods never clear it, so it keeps marking hits as
        /// exceptions until a caller resets it.
        /// </summary>
        private static string _crashDescription = string.Empty;

        public enum Hit_Type
        {
            pageview, screenview, @event, transaction, item, social, exception, timing
        };

        /// <summary>
        /// Sent as the sc field through ToString, giving "start" or "end".
        /// </summary>
        public enum Session_Control
        {
            start, end
        };

        public static string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        public static string TrackingId
        {
            get { return _trackingId; }
            set { _trackingId = value; }
        }

        public static string CrashDescription
        {
            get { return _crashDescription; }
            set { _crashDescription = value; }
        }

        public static bool OptOut
        {
            get { return _optOut; }
            set { _optOut = value; }
        }

        public static string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        public static string ScreenView
        {
            get { return _screenView; }
            set { _screenView = value; }
        }

        /// <summary>
        /// Builds the user-agent from the OS version, the OS bitness and the browser token from
        /// GetBrowserVersion, and stores it in _userAgent. Any exception resets _userAgent to
        /// empty.
        /// </summary>
        private static void GetUserAgent()
        {
            // Get a user Agent string of the form
            //Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/28.0.1500.72 Safari/537.36
            //Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/39.0.2171.95 Safari/537.36

            try
            {
                string OS_Ver = String.Empty;
                string user_agent = "Mozilla / 5.0({0}) AppleWebKit/537.36 (KHTML, like Gecko) {1} Safari/537.36";

                // On a 64-bit OS, OS_Ver becomes the Environment.OSVersion text followed by ";
                // Win64; x64". Otherwise "; Win32; x86" is appended, even for a 32-bit process on
                // 64-bit Windows, since only the OS is tested.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    OS_Ver = Environment.OSVersion.ToString() + "; Win64; x64";
                }
                else
                {
                    OS_Ver = Environment.OSVersion.ToString() + "; Win32; x86";
                }

                string browser_Ver = GetBrowserVersion();
                _userAgent = string.Format(user_agent, OS_Ver, browser_Ver);
            }
            catch (Exception)
            {
                _userAgent = String.Empty;
            }
        }

        private static string GetBrowserVersion()
        {
            //Later Versions of Google Chrome dont provide this by default -- so take a default value as last resort
            string DefaultVal = "1.0.0.0";
            // Returned when the association key or ProgId is absent, no branch matches, or an
            // exception is caught.
            string DefaultId = "IE/ 1.0.0.0";
            try
            {

                // Opened read-only under the current user; a null result falls through to
                // DefaultId.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\.htm\\UserChoice", false);
                if (regKey != null)
                {
                    object id = regKey.GetValue("ProgId");
                    if (id != null)
                    {
                        // Each test lowercases the ProgId, so matching ignores case. The tests run
                        // in order and the first match wins, so a ProgId containing both "appx"
                        // and "edge" takes the appx branch.
                        if (id.ToString().ToLower().Contains("chrome"))
                        {

                            RegistryKey chromeReg = Registry.CurrentUser.OpenSubKey("Software\\Google\\Chrome\\BLBeacon", false);
                            if (chromeReg != null)
                            {
                                object version = chromeReg.GetValue("version");
                                if (version != null)
                                {
                                    return "Chrome/ " + version.ToString();
                                }
                                else
                                {
                                    return "Chrome/ " + DefaultVal;
                                }
                            }
                            else
                            {
                                return "Chrome/ " + DefaultVal;
                            }

                        }
                        else if (id.ToString().ToLower().Contains("firefox"))
                        {

                            RegistryKey mozillaReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Mozilla\\Mozilla Firefox", false);
                            if (mozillaReg != null)
                            {
                                object version = mozillaReg.GetValue("CurrentVersion");
                                if (version != null)
                                {
                                    return "Firefox/ " + version.ToString();
                                }
                                else
                                {
                                    return "Firefox/ " + DefaultVal;
                                }
                            }
                            else
                            {
                                return "Firefox/ " + DefaultVal;
                            }
                        }
                        else if (id.ToString().ToLower().Contains("appx"))
                        {
                            // The ProgId itself is used as the subkey path under the classes root.
                            RegistryKey edgeReg = Registry.ClassesRoot.OpenSubKey(id + "\\Shell\\open", false);
                            if (edgeReg != null)
                            {
                                object version = edgeReg.GetValue("PackageId");
                                if (version != null)
                                {
                                    // PackageId is split on underscores and the second piece is
                                    // used as the version, so "Name_1.2.3_neutral" gives "1.2.3".
                                    string[] arr = version.ToString().Split('_');
                                    if (arr.Length > 0)
                                    {
                                        return "Microsoft Edge/ " + arr[1].ToString();
                                    }
                                }
                                else
                                {
                                    return "Microsoft Edge/ " + DefaultVal;
                                }

                            }
                            else
                            {
                                return "Microsoft Edge/ " + DefaultVal;
                            }
                        }
                        else if (id.ToString().ToLower().Contains("edge"))
                        {
                            // Unlike the appx branch, this one reads a fixed class key and returns
                            // the PackageId whole, without splitting.
                            RegistryKey edgeReg = Registry.ClassesRoot.OpenSubKey("AppX3xxs313wwkfjhythsb8q46xdsq8d2cvv\\Shell\\open", false);
                            if (edgeReg != null)
                            {
                                object version = edgeReg.GetValue("PackageId");
                                if (version != null)
                                {
                                    return "MS Edge/ " + version.ToString();
                                }
                                else
                                {
                                    return "MS Edge/ " + DefaultVal;
                                }
                            }
                            else
                            {
                                return "MS Edge/ " + DefaultVal;
                            }
                        }
                        else if (id.ToString().ToLower().Contains("htmlfile"))
                        {

                            // Reads svcVersion from the local machine hive, not the current user.
                            RegistryKey IEReg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer", false);
                            if (IEReg != null)
                            {
                                object version = IEReg.GetValue("svcVersion");
                                if (version != null)
                                {
                                    return "Internet Explorer/ " + version.ToString();
                                }
                                else
                                {
                                    return "Internet Explorer/ " + DefaultVal;
                                }
                            }
                            else
                            {
                                return "Internet Explorer/ " + DefaultVal;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception caught above also lands here, so callers never see a registry failure
            // from this method.
            return DefaultId;
        }

        /// <summary>
        /// Fire-and-forget wrapper: it returns to the caller at the first incomplete await, so the
        /// caller cannot observe the result. Failures are logged inside SendEventAsync.
        /// </summary>
        public static async void SendEvent(String _eventCategory, String _eventLabel, int _eventValue)
        {
            await SendEventAsync(_eventCategory, _eventLabel, _eventValue);
        }

        /// <summary>
        /// Checks opt-out and client id, builds the user-agent if needed, picks the hit type, and
        /// assembles the field string before posting it. It returns false when skipped or on any
        /// exception.
        /// </summary>
        private static async Task<bool> SendEventAsync(String _eventCategory, String _eventLabel, int _eventValue)
        {
            String URL = Globals.Settings.AnalyticsAddress;
            String Ver = "1";
            String post_data = string.Empty;
            Hit_Type tType = Hit_Type.@event;
            bool _return = false;

            try
            {
                // Opting out skips everything, including the user-agent lookup, and returns false.
                if (_optOut == false)
                {
                    //Atleast Cid is needed to get this sent
                    if (string.IsNullOrEmpty(_clientId))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(_userAgent))
                    {
                        // Called only while _userAgent is empty, so the registry is read once
                        // unless the build failed.
                        GetUserAgent();
                    }
                    if (string.IsNullOrEmpty(_crashDescription) == false)
                    {
                        // A pending crash description turns this hit into an exception hit.
                        tType = Hit_Type.exception;
                    }
                    // For category "Startup", value 1 and client id "abc", the string starts
                    // "v=1&tid=...&cid=abc&t=event&ec=Startup&ea=abc&ev=1". The client id is sent
                    // both as cid and as ea.
                    post_data = "v=" + Ver + "&tid=" + TrackingId + "&cid=" + _clientId + "&t=" + tType.ToString() + "&ec=" + _eventCategory
                        + "&ea=" + _clientId + "&ev=" + _eventValue.ToString() + "&an=Writing Helper" + "&av=" + _appVersion + "&ua=" + _userAgent
                        + "&cd=" + _screenView + "&exd=" + _crashDescription;
                    // The el field is omitted for a null or empty label, as with the session count
                    // in ReportOfflineAnalytics.
                    if (!string.IsNullOrEmpty(_eventLabel))
                    {
                        post_data = post_data + "&el=" + _eventLabel;
                    }
                    // True means only that CallScriptAsync finished writing the request body.
                    _return = await CallScriptAsync(URL, post_data);
                }
            }
            catch (Exception ex)
            {
                // Network and other failures are written to both trace and console and reported as
                // false; they are never rethrown.
                Trace.WriteLine("Analytics failed: " + ex.Message);
                Console.WriteLine("Analytics failed: " + ex.Message);
            }
            return _return;
        }

        public static async void SendSessionEvent(String _eventCategory, String _eventLabel, int _eventValue, Session_Control _sessionControl)
        {
            // Fire-and-forget like SendEvent; the result and any failure stay inside
            // SendSessionEventAsync.
            await SendSessionEventAsync(_eventCategory, _eventLabel, _eventValue, _sessionControl);
        }

        /// <summary>
        /// Same checks and fields as SendEventAsync, plus the sc field carrying the session start
        /// or end.
        /// </summary>
        private static async Task<bool> SendSessionEventAsync(String _eventCategory, String _eventLabel, int _eventValue, Session_Control _sessionControl)
        {
            String URL = Globals.Settings.AnalyticsAddress;
            String Ver = "1";
            String post_data = string.Empty;
            Hit_Type tType = Hit_Type.@event;
            bool _return = false;

            try
            {
                if (_optOut == false)
                {
                    //Atleast Cid is needed to get this sent
                    if (string.IsNullOrEmpty(_clientId))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(_userAgent))
                    {
                        GetUserAgent();
                    }
                    if (string.IsNullOrEmpty(_crashDescription) == false)
                    {
                        tType = Hit_Type.exception;
                    }
                    // sc is appended after exd. Only el, when present, comes after it.
                    post_data = "v=" + Ver + "&tid=" + TrackingId + "&cid=" + _clientId + "&t=" + tType.ToString() + "&ec=" + _eventCategory
                        + "&ea=" + _clientId + "&ev=" + _eventValue.ToString() + "&an=Writing Helper" + "&av=" + _appVersion + "&ua=" + _userAgent
                        + "&cd=" + _screenView + "&exd=" + _crashDescription
                        + "&sc=" + _sessionControl.ToString();
                    if (!string.IsNullOrEmpty(_eventLabel))
                    {
                        post_data = post_data + "&el=" + _eventLabel;
                    }

                    _return = await CallScriptAsync(URL, post_data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Analytics failed: " + ex.Message);
                Console.WriteLine("Analytics failed: " + ex.Message);
            }
            return _return;
        }

        //Call the script and send across the data
        private static async Task<bool> CallScriptAsync(string URL, string postData)
        {
            // Becomes true only once the body stream opens and the write completes. Exceptions
            // from Create or the stream propagate to the calling send method, which logs them.
            bool _return = false;
            try
            {
                // Gives the default proxy the logged-on user's credentials. Any exception here,
                // such as a missing default proxy, is ignored so the request still proceeds.
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            catch (Exception) { }
            WebRequest request = WebRequest.Create(URL);
            request.Method = "POST";
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            // Length must be the UTF-8 byte count, not the character count; for example "é" adds
            // two bytes.
            request.ContentLength = (long)byteArray.Length;
            // The timeout is in milliseconds, so 10000 is ten seconds.
            request.Timeout = 10000;
            using (Stream dataStream = await request.GetRequestStreamAsync())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                _return = true;
            }
            // No response is requested or read, so the true result reflects only that the body was
            // written.
            request.Abort();

            return _return;
        }

        //Call the script and send across the data. Wait for the operation to complete.
        public static bool SendSyncSessionEvent(String _eventCategory, String _eventLabel, int _eventValue, Session_Control _sessionControl)
        {
            // Blocking version of SendSessionEventAsync with the same checks and fields. It suits
            // callers that must wait for the post, and it returns true only if the body was
            // written.
            String URL = Globals.Settings.AnalyticsAddress;
            String Ver = "1";
            String post_data = string.Empty;
            Hit_Type tType = Hit_Type.@event;
            bool _return = false;

            try
            {
                if (_optOut == false)
                {
                    //Atleast Cid is needed to get this sent
                    if (string.IsNullOrEmpty(_clientId))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(_userAgent))
                    {
                        GetUserAgent();
                    }
                    if (string.IsNullOrEmpty(_crashDescription) == false)
                    {
                        tType = Hit_Type.exception;
                    }
                    post_data = "v=" + Ver + "&tid=" + TrackingId + "&cid=" + _clientId + "&t=" + tType.ToString() + "&ec=" + _eventCategory
                        + "&ea=" + _clientId + "&ev=" + _eventValue.ToString() + "&an=Writing Helper" + "&av=" + _appVersion + "&ua=" + _userAgent
                        + "&cd=" + _screenView + "&exd=" + _crashDescription
                        + "&sc=" + _sessionControl.ToString();
                    if (!string.IsNullOrEmpty(_eventLabel))
                    {
                        post_data = post_data + "&el=" + _eventLabel;
                    }

                    // Runs on the calling thread and can block up to the request timeout.
                    _return = CallScriptSync(URL, post_data);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Analytics failed: " + ex.Message);
                Console.WriteLine("Analytics failed: " + ex.Message);
            }
            return _return;
        }

        //Call the script and send across the data. Wait for the operation to complete.
        private static bool CallScriptSync(string URL, string postData)
        {
            // Synchronous twin of CallScriptAsync. GetRequestStream blocks the caller, and any
            // exception reaches SendSyncSessionEvent, which logs it.
            bool _return = false;
            try
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            catch (Exception) { }
            WebRequest request = WebRequest.Create(URL);
            request.Method = "POST";
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.Length;
            request.Timeout = 10000;
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                _return = true;
            }
            request.Abort();

            return _return;
        }

        //Report and cear offline analytics stats, when you have an internet connection
        public static void ReportOfflineAnalytics()
        {
            // Nothing is reported until the settings file exists on disk.
            if (File.Exists(Globals.Settings.settingsFileLocation) == false)
            {
                return;
            }

            //Offline session duration, in minutes
            if (Globals.Settings.OA_SessionDurationMinutes.Count == 0)
            {
                // An empty session list stops here. The mind map and publish counters below are
                // then left untouched even when they are non-zero.
                return;
            }
            // Sends the number of sessions first and then one event per session with its minutes
            // as the value. A list of [12, 30] sends three events: count 2, then 12, then 30.
            SendEvent("Number of Offline Sessions", null, Globals.Settings.OA_SessionDurationMinutes.Count);
            foreach (var item in Globals.Settings.OA_SessionDurationMinutes)
            {
                SendEvent("Offline Session Duration", "Minutes", item);
            }
            // SendEvent does not wait for its requests, so the list and counters are cleared
            // whether or not the sends succeed.
            Globals.Settings.OA_SessionDurationMinutes.Clear();

            //Offline Create Mind Map button clicks
            if (Globals.Settings.OA_MindMapButtonClicks > 0)
            {
                // The saved MindMapFormat is sent as the label and the click count as the value.
                // The counter is then reset to zero.
                SendEvent("Offline Create Mind Map", Globals.Settings.MindMapFormat, Globals.Settings.OA_MindMapButtonClicks);
                Globals.Settings.OA_MindMapButtonClicks = 0;
            }

            //Offline Publish to Word button clicks
            if (Globals.Settings.OA_PublishButtonClicks > 0)
            {
                // The version string from getWordVersion is mapped to a release name. Unlisted
                // values such as "13.0", or an empty result, give "Not Found".
                string version = new ExportToWord().getWordVersion();
                string versionName = "Not Found";
                switch (version)
                {
                    case "7.0":
                        versionName = "Office 97";
                        break;
                    case "8.0":
                        versionName = "Office 98";
                        break;
                    case "9.0":
                        versionName = "Office 2000";
                        break;
                    case "10.0":
                        versionName = "Office XP";
                        break;
                    case "11.0":
                        versionName = "Office 2003";
                        break;
                    case "12.0":
                        versionName = "Office 2007";
                        break;
                    case "14.0":
                        versionName = "Office 2010";
                        break;
                    case "15.0":
                        versionName = "Office 2013";
                        break;
                    case "16.0":
                        versionName = "Office 365/2019/2016";
                        break;
                }

                // Sends the release name as the label and the click count as the value, then
                // resets the counter.
                SendEvent("Offline Publish to Word", versionName, Globals.Settings.OA_PublishButtonClicks);
                Globals.Settings.OA_PublishButtonClicks = 0;
            }
        }
    }
}
