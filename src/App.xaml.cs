using System.Windows;
using WritingHelper.Models;

namespace WritingHelper
{
    /// <summary>
    /// The program's entry point: keeps the command line, applies the saved theme and opens the
    /// main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // WelcomeControl opens the first argument as a project once the window is drawn.
            Globals.ApplicationArgs = e.Args;

            // The views take the theme's brushes as DynamicResource, so the theme is applied
            // before any of them loads.
            Globals.Settings.LoadSettings();
            ApplySavedTheme(Globals.Settings);

            MainWindow window = new MainWindow();
            this.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// A theme never saved (a first start) holds empty strings; it then takes the preset as
        /// SettingsMenu does, Light Mode by default.
        /// </summary>
        public static void ApplySavedTheme(Settings settings)
        {
            if (settings.ApplicationTheme == null)
            {
                settings.ApplicationTheme = new AppThemes();
            }
            if (string.IsNullOrEmpty(settings.ApplicationTheme.MainText_Colour))
            {
                switch (settings.PresetTheme)
                {
                    case "Dark Mode 1":
                        settings.ApplicationTheme.LoadDarkTheme1();
                        break;
                    case "Dark Mode 2":
                        settings.ApplicationTheme.LoadDarkTheme2();
                        break;
                    default:
                        settings.ApplicationTheme.LoadLightTheme();
                        break;
                }
            }
            settings.ApplicationTheme.ApplyThemeToApplication(false);
        }
    }
}
