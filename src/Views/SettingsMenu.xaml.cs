/*
 * Builds the settings panel: a strip of tab borders switches between three content panels, and the
 * Loaded handlers bind or fill each control from the shared Globals.Settings object and its
 * ApplicationTheme. Check boxes and colour text boxes get two-way bindings, so edits flow straight
 * back into those objects. The combo boxes for mind map format, window mode and theme write their
 * choice back in SelectionChanged. The window-mode selector is kept in step with the main window
 * through a KeyDown handler on F11, and a colour apply button pushes the text box values into
 * application resources. Closing saves Globals.Settings before shutting the host window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WritingHelper.Models;
using Microsoft.Win32;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for SettingsMenu.xaml
    /// </summary>
    public partial class SettingsMenu : UserControl
    {
        /// <summary>
        /// The tab border that is currently highlighted; hover and click handlers compare against
        /// it so the selected tab keeps its grey highlight while the others react to the mouse.
        /// </summary>
        FrameworkElement selectedTab;

        /// <summary>
        /// Starts with General as the selected tab and gives it the selected colours, then listens
        /// to the main window's key presses so F11 can resync the window-mode selector.
        /// </summary>
        public SettingsMenu()
        {
            // Must run first: the named elements such as General and windowModeSelector are only
            // assigned once the XAML has been loaded here.
            InitializeComponent();
            // Sets the initial selection without calling openTab, so which panel is visible at
            // start comes from the XAML, not from this code.
            selectedTab = General;
            // The same grey background and black text are used by Tab_MouseEnter and
            // Tab_MouseDown, so the selected look and the hover look are identical.
            General.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#c5c5c5");
            ((TextBlock)(General.Child)).Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
            // The handler is attached to the main window, not to this control, so it fires for F11
            // presses anywhere in the main window while this menu exists.
            Globals.MainWindow.KeyDown += Window_KeyDown;
        }

        /// <summary>
        /// Gives a hovered tab the selected look, but skips the selected tab so it is not
        /// recoloured.
        /// </summary>
        private void Tab_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender is compared by reference, so only the exact Border stored in selectedTab
            // is excluded.
            if ((sender as FrameworkElement) != selectedTab)
            {
                (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#c5c5c5");
                ((TextBlock)((sender as Border).Child)).Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
            }
        }

        /// <summary>
        /// Restores the unselected look, white with grey text, when the mouse leaves any tab other
        /// than the selected one.
        /// </summary>
        private void Tab_MouseLeave(object sender, MouseEventArgs e)
        {
            // Without this check, leaving the selected tab would paint it white and it would no
            // longer look selected.
            if ((sender as FrameworkElement) != selectedTab)
            {
                (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("White");
                ((TextBlock)((sender as Border).Child)).Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#5e5e5e");
            }
        }

        /// <summary>
        /// Unpaints the old tab, makes the clicked tab the selected one and paints it, then shows
        /// the panel whose name matches the clicked Border's Name.
        /// </summary>
        private void Tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (selectedTab as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("White");
            ((TextBlock)((selectedTab as Border).Child)).Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#5e5e5e");
            // The old tab is reset before this reassignment; if the same tab is clicked again it
            // is reset and then repainted, ending in the selected look.
            selectedTab = sender as FrameworkElement;
            (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#c5c5c5");
            ((TextBlock)((sender as Border).Child)).Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
            // The tab Border's Name is the key, so a Border named "Display" opens DisplayTab.
            openTab(selectedTab.Name);
        }

        /// <summary>
        /// Shows exactly one content panel by first hiding all three and then making the matching
        /// one visible.
        /// </summary>
        private void openTab(string tab)
        {
            // Collapsing first keeps at most one panel visible at a time.
            collapseAllTabs();
            // Only "General", "Display" and "Preferences" are handled; any other name leaves all
            // three panels collapsed.
            switch (tab)
            {
                case "General":
                    GeneralTab.Visibility = Visibility.Visible;
                    break;
                case "Display":
                    DisplayTab.Visibility = Visibility.Visible;
                    break;
                case "Preferences":
                    PreferencesTab.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Collapsed, unlike Hidden, also removes the panels from layout, so the visible panel
        /// takes the full space.
        /// </summary>
        private void collapseAllTabs()
        {
            GeneralTab.Visibility = Visibility.Collapsed;
            DisplayTab.Visibility = Visibility.Collapsed;
            PreferencesTab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Points the check box at Globals.Settings and binds IsChecked two-way, so ticking it
        /// writes UseLocalOcr straight into the settings object and the box starts out showing the
        /// stored value.
        /// </summary>
        private void LocalOcrCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).DataContext = Globals.Settings;
            // The path is a property name resolved against the DataContext set just above; a name
            // that does not exist only fails silently in WPF binding, leaving the box unbound.
            Binding bindCheckBox = new Binding("UseLocalOcr");
            // TwoWay is what lets a click update the setting; with OneWay the box would only
            // display it.
            bindCheckBox.Mode = BindingMode.TwoWay;
            ((CheckBox)sender).SetBinding(CheckBox.IsCheckedProperty, bindCheckBox);
        }

        /// <summary>
        /// Same pattern as the local OCR box, bound to ConnectToOcrServer on Globals.Settings.
        /// </summary>
        private void ConnectOcrCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).DataContext = Globals.Settings;
            Binding bindCheckBox = new Binding("ConnectToOcrServer");
            bindCheckBox.Mode = BindingMode.TwoWay;
            ((CheckBox)sender).SetBinding(CheckBox.IsCheckedProperty, bindCheckBox);
        }

        /// <summary>
        /// Same two-way binding pattern, tied to MoveHighlightsIntoSubsections.
        /// </summary>
        private void HighlightsToSubsectionsCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).DataContext = Globals.Settings;
            Binding bindCheckBox = new Binding("MoveHighlightsIntoSubsections");
            bindCheckBox.Mode = BindingMode.TwoWay;
            ((CheckBox)sender).SetBinding(CheckBox.IsCheckedProperty, bindCheckBox);
        }

        /// <summary>
        /// Fills the format list and selects the stored format, falling back to the first entry
        /// when the stored value is empty or not one of the three.
        /// </summary>
        private void mindMapFormatSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // These strings are both what the user sees and what gets saved in MindMapFormat, so
            // they must match stored values exactly.
            List<string> availableFormats = new List<string>() { "TalsatecIdeas PC", "MindView", "Inspiration" };
            mindMapFormatSelector.ItemsSource = availableFormats;
            // The Contains check is case-sensitive, so a stored "mindview" would not match
            // "MindView" and would fall back to the default.
            if (!string.IsNullOrEmpty(Globals.Settings.MindMapFormat) && availableFormats.Contains(Globals.Settings.MindMapFormat))
            {
                mindMapFormatSelector.SelectedItem = Globals.Settings.MindMapFormat;
            }
            else
            {
                // Setting SelectedItem raises SelectionChanged, and through
                // mindMapFormatSelector_SelectionChanged the default is then written back to the
                // settings.
                mindMapFormatSelector.SelectedItem = "TalsatecIdeas PC";
            }
        }

        /// <summary>
        /// Copies the chosen format name into the settings whenever the selection changes,
        /// including the programmatic selection made on load.
        /// </summary>
        private void mindMapFormatSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the list has no selection, for example right after
            // ItemsSource is set, and ToString would then throw.
            if (mindMapFormatSelector.SelectedItem != null)
            {
                Globals.Settings.MindMapFormat = mindMapFormatSelector.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Same two-way binding pattern, tied to the OpenWord setting.
        /// </summary>
        private void OpenWordCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            ((CheckBox)sender).DataContext = Globals.Settings;
            Binding bindCheckBox = new Binding("OpenWord");
            bindCheckBox.Mode = BindingMode.TwoWay;
            ((CheckBox)sender).SetBinding(CheckBox.IsCheckedProperty, bindCheckBox);
        }

        /// <summary>
        /// One-way copy of the stored path at load time; typing in the box does not change the
        /// setting, only SelectInspirationPath does.
        /// </summary>
        private void InspPathTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Text = Globals.Settings.InspirationPath;
        }

        /// <summary>
        /// Like the Inspiration box, this only shows MindViewPath; SelectMindViewPath writes it.
        /// </summary>
        private void MindViewPathTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Text = Globals.Settings.MindViewPath;
        }

        /// <summary>
        /// Works out the main window's current mode and preselects it in the selector, so the list
        /// opens showing the real state.
        /// </summary>
        private void windowModeSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // The actual WPF Window is read through the main window object, because WindowState
            // and Style live on the Window.
            Window window = Globals.MainWindow.Window;
            // Stays empty only if WindowState has a value outside the three cases below.
            string currentStatus = "";
            // Full screen has no WindowState of its own, so it is inferred from the Maximized
            // state combined with the window's style.
            switch (window.WindowState)
            {
                case WindowState.Normal:
                    currentStatus = "Windowed";
                    break;
                case WindowState.Maximized:
                    // Maximized with the normal MainWindowStyle counts as Maximized, and Maximized
                    // with any other style counts as Fullscreen; FindResource throws if the key is
                    // missing.
                    if (window.Style != (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
                    {
                        currentStatus = "Fullscreen";
                    }
                    else
                    {
                        currentStatus = "Maximized";
                    }
                    break;
                case WindowState.Minimized:
                    currentStatus = "Minimized";
                    break;
            }
            // The list offers three modes; "Minimized" can be produced above but is not one of
            // them.
            List<string> availableStatuses = new List<string>() { "Windowed", "Maximized", "Fullscreen" };
            windowModeSelector.ItemsSource = availableStatuses;
            // Assigning SelectedItem raises SelectionChanged, which applies the same mode again to
            // the window.
            windowModeSelector.SelectedItem = currentStatus;
        }

        /// <summary>
        /// Applies the chosen mode to the main window; the window is changed only here and in
        /// ResetWindow.
        /// </summary>
        private void windowModeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selector field can also be null if this fires during XAML loading, before the
            // named element is assigned.
            if (windowModeSelector == null || windowModeSelector.SelectedItem == null) {
                return;
            }
            // All three branches work on this same Window instance.
            Window window = Globals.MainWindow.Window;
            // SelectedItem can be null, for example when ItemsSource is first assigned, and
            // ToString() would then throw. A null selector or a null item returns early above.
            switch (windowModeSelector.SelectedItem.ToString())
            {
                // Windowed
                case "Windowed":
                    // Normal state first, then the normal style is restored in case the window was
                    // in full screen.
                    window.WindowState = WindowState.Normal;
                    // The style is only replaced when it differs, so choosing Windowed from
                    // Maximized does not reapply an unchanged style.
                    if (window.Style != (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
                    {
                        window.Style = Globals.MainWindow.FindResource("MainWindowStyle") as Style;
                    }
                    break;
                // Maximized
                case "Maximized":
                    // Same as Windowed but maximized; restoring MainWindowStyle here is what
                    // separates Maximized from Fullscreen in the detection above.
                    window.WindowState = WindowState.Maximized;
                    if (window.Style != (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
                    {
                        window.Style = Globals.MainWindow.FindResource("MainWindowStyle") as Style;
                    }
                    break;
                // Fullscreen
                case "Fullscreen":
                    // Only acts when the window still has the normal style, meaning it is not
                    // already in full screen by the rule above.
                    if (window.Style == (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
                    {
                        // Raises a synthetic F11 KeyDown on the main window instead of changing
                        // the window directly, so the switch to full screen is left to whatever
                        // handles F11 there.
                        RoutedEventArgs eventArg = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(Globals.MainWindow), 0, Key.F11)
                        {
                            RoutedEvent = Keyboard.KeyDownEvent
                        };
                        // Window_KeyDown is subscribed to the same KeyDown event, so this also
                        // makes the selector re-read the window state.
                        Globals.MainWindow.RaiseEvent(eventArg);
                    }
                    break;
            }
        }

        /// <summary>
        /// Lets the user pick the Inspiration executable and stores the choice in both the settings
        /// and the path box.
        /// </summary>
        private void SelectInspirationPath(object sender, RoutedEventArgs e)
        {
            // Opens a file select dialog so the user can choose the path for where they have Talsatec Inspiration installed.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The dialog starts on the stored file; for "C:\Apps\Insp\insp.exe" FileName becomes
            // "insp.exe" and InitialDirectory "C:\Apps\Insp".
            openFileDialog.FileName = System.IO.Path.GetFileName(Globals.Settings.InspirationPath);
            openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(Globals.Settings.InspirationPath);
            openFileDialog.DefaultExt = ".exe";
            // The filter limits the list to .exe files; the text before the bar is the label shown
            // to the user.
            openFileDialog.Filter = "Executable (.exe)|*.exe";

            // ShowDialog blocks until the dialog closes and returns true only when a file was
            // chosen.
            Nullable<bool> result = openFileDialog.ShowDialog();

            // Cancel gives false, so the stored path and the text box are left unchanged.
            if (result == true)
            {
                // The setting is written first and the box is then filled from it, so the two
                // always show the same value.
                Globals.Settings.InspirationPath = openFileDialog.FileName;
                InspPathTextBox.Text = Globals.Settings.InspirationPath;
            }
        }

        /// <summary>
        /// Same flow as SelectInspirationPath, applied to MindViewPath and its text box.
        /// </summary>
        private void SelectMindViewPath(object sender, RoutedEventArgs e)
        {
            // Opens a file select dialog so the user can choose the path for where they have Talsatec MindView installed.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The dialog opens on the currently stored MindView path split into file name and
            // folder.
            openFileDialog.FileName = System.IO.Path.GetFileName(Globals.Settings.MindViewPath);
            openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(Globals.Settings.MindViewPath);
            openFileDialog.DefaultExt = ".exe";
            openFileDialog.Filter = "Executable (.exe)|*.exe";

            // Only a confirmed choice, a true result, replaces the stored path.
            Nullable<bool> result = openFileDialog.ShowDialog();

            if (result == true)
            {
                Globals.Settings.MindViewPath = openFileDialog.FileName;
                MindViewPathTextBox.Text = Globals.Settings.MindViewPath;
            }
        }

        /// <summary>
        /// Puts the main window back to a normal, centred 1130 by 570 window with the default style
        /// and updates the selector to match.
        /// </summary>
        private void ResetWindow(object sender, RoutedEventArgs e)
        {
            Window window = Globals.MainWindow.Window;
            window.WindowState = WindowState.Normal;
            // Any full-screen style is replaced with MainWindowStyle before resizing, so the size
            // applies to the normal frame.
            if (window.Style != (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
            {
                window.Style = Globals.MainWindow.FindResource("MainWindowStyle") as Style;
            }
            // Width and Height are device-independent units, the same units SystemParameters uses
            // below.
            window.Width = 1130;
            window.Height = 570;
            // Centres on the primary screen: on a 1920 by 1080 screen Left is (1920 - 1130) / 2 =
            // 395 and Top is (1080 - 570) / 2 = 255.
            window.Left = (SystemParameters.PrimaryScreenWidth - window.Width) / 2;
            window.Top = (SystemParameters.PrimaryScreenHeight - window.Height) / 2;

            // Keeps the selector in step; if it already showed Windowed no SelectionChanged fires,
            // and the window is already set either way.
            windowModeSelector.SelectedItem = "Windowed";
        }

        /// <summary>
        /// True only between a mouse release on the theme selector and the end of the next
        /// SelectionChanged, so selections made in code do not reload a theme.
        /// </summary>
        private bool UserChangedSelection = false;

        /// <summary>
        /// Marks the next selection change as coming from the user; PreviewMouseUp fires before the
        /// combo box commits the clicked item.
        /// </summary>
        private void ThemeSelector_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UserChangedSelection = true;
        }

        /// <summary>
        /// Fills the theme list and shows the stored preset, or Light Mode when none is stored or
        /// the stored one is unknown.
        /// </summary>
        private void ThemeSelector_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> availableStatuses = new List<string>() { "Light Mode", "Dark Mode 1", "Dark Mode 2" };
            ThemeSelector.ItemsSource = availableStatuses;
            // Like the mind map list, the stored name must match one of these strings exactly to
            // be selected.
            if (!string.IsNullOrEmpty(Globals.Settings.PresetTheme) && availableStatuses.Contains(Globals.Settings.PresetTheme))
            {
                ThemeSelector.SelectedItem = Globals.Settings.PresetTheme;
            }
            else
            {
                // Because UserChangedSelection is still false here, this selection does not load
                // or apply the Light theme; it only changes what the list shows.
                ThemeSelector.SelectedItem = "Light Mode";
            }
        }

        /// <summary>
        /// Loads and applies the chosen preset, swaps the thumbnail, then refreshes every bound
        /// colour box so it shows the preset's values.
        /// </summary>
        private void ThemeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early for changes made in code, such as the selection set in
            // ThemeSelector_Loaded.
            if (!UserChangedSelection) { return; }
            if (ThemeSelector.SelectedItem != null)
            {
                Globals.Settings.PresetTheme = ThemeSelector.SelectedItem.ToString();
            }
            // Switches on the saved value, so if SelectedItem was null the previously stored
            // preset is reloaded.
            switch(Globals.Settings.PresetTheme)
            {
                // Each case loads the preset's colours into ApplicationTheme and then applies
                // them; the thumbnail is a XAML resource from the application package.
                case "Light Mode":
                    Globals.Settings.ApplicationTheme.LoadLightTheme();
                    Globals.Settings.ApplicationTheme.ApplyThemeToApplication(true);
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/LightTheme_Thumbnail.xaml");
                    break;
                // Both dark presets share one thumbnail; only the colours loaded differ.
                case "Dark Mode 1":
                    Globals.Settings.ApplicationTheme.LoadDarkTheme1();
                    Globals.Settings.ApplicationTheme.ApplyThemeToApplication(true);
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/DarkTheme_Thumbnail.xaml");
                    break;
                // Same steps as Dark Mode 1, with the second dark colour set.
                case "Dark Mode 2":
                    Globals.Settings.ApplicationTheme.LoadDarkTheme2();
                    Globals.Settings.ApplicationTheme.ApplyThemeToApplication(true);
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/DarkTheme_Thumbnail.xaml");
                    break;
            }
            // UpdateTarget makes each box re-read its bound colour from ApplicationTheme; each box
            // must already be bound by its Loaded handler, since GetBindingExpression returns null
            // otherwise.
            Theme_MainText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_TitleText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_HeadingText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_SubheadingText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_SelectedText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_UnselectedText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonLabelText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ReviewMainText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ReviewHeadingText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_TextBoxBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_BorderBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_TabContentBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_PdfViewerBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ReviewControlBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_NavPanelBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_FileMenuBarBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_RightPanelBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_PopupWindowBackground.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonPrimaryBase_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonPrimaryBase_Text.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonPrimaryHover_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonPrimaryClick_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonSecondaryBase_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonSecondaryBase_Text.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonSecondaryHover_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonSecondaryClick_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonTertiaryBase_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonTertiaryBase_Text.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Theme_ButtonTertiaryHover_Background.GetBindingExpression(TextBox.TextProperty).UpdateTarget();

            // Cleared at the end so the next programmatic selection is ignored again until the
            // user clicks.
            UserChangedSelection = false;
        }
    
        /// <summary>
        /// Shows the thumbnail for the stored preset when the image loads; an unknown or empty
        /// preset leaves the Source from the XAML.
        /// </summary>
        private void AppThemeIcon_OnLoaded(object sender, RoutedEventArgs e)
        {
            switch (Globals.Settings.PresetTheme)
            {
                case "Light Mode":
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/LightTheme_Thumbnail.xaml");
                    break;
                case "Dark Mode 1":
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/DarkTheme_Thumbnail.xaml");
                    break;
                case "Dark Mode 2":
                    AppThemeIcon.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/DarkTheme_Thumbnail.xaml");
                    break;
            }
        }

        /// <summary>
        /// Points the box at ApplicationTheme and binds Text two-way to MainText_Colour; the other
        /// Theme_ handlers below repeat this with their own property.
        /// </summary>
        private void Theme_MainText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            // The property name must match one on ApplicationTheme exactly; the colour value is
            // held there as text.
            Binding bindTextBox = new Binding("MainText_Colour");
            // For a TextBox, a TwoWay binding writes back when the box loses focus, not on each
            // keystroke.
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// Same binding, tied to TitleText_Colour.
        /// </summary>
        private void Theme_TitleText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("TitleText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_HeadingText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("HeadingText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_SubheadingText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("SubheadingText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// The property here is TextSelected_Colour, not SelectedText_Colour, so its name does not
        /// mirror the box's.
        /// </summary>
        private void Theme_SelectedText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("TextSelected_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// Likewise bound to TextUnselected_Colour.
        /// </summary>
        private void Theme_UnselectedText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("TextUnselected_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonLabelText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonLabelText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ReviewMainText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ReviewMainText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ReviewHeadingText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ReviewHeadingText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }
        
        /// <summary>
        /// Binds OnColourBackgroundText_Colour; ButtonBase_OnClick reads this box and writes the
        /// OnColourBackgroundText resource.
        /// </summary>
        private void Theme_OnColourBackgroundText_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("OnColourBackgroundText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// From here the handlers bind background colours; the rest repeat the same two-way pattern
        /// for each ApplicationTheme property.
        /// </summary>
        private void Theme_TextBoxBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("TextBoxBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_BorderBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("BorderBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_TabContentBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("TabContentBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_PdfViewerBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("PdfViewerBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ReviewControlBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ReviewControlBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_NavPanelBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("NavPanelBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_FileMenuBarBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("FileMenuBarBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_RightPanelBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("RightPanelBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_PopupWindowBackground_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("PopupWindowBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// The button handlers bind names without the inner underscore, such as
        /// ButtonPrimaryBaseBackground_Colour for Theme_ButtonPrimaryBase_Background.
        /// </summary>
        private void Theme_ButtonPrimaryBase_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonPrimaryBaseBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonPrimaryBase_Text_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonPrimaryBaseText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonPrimaryHover_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonPrimaryHoverBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonPrimaryClick_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonPrimaryClickBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonSecondaryBase_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonSecondaryBaseBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonSecondaryBase_Text_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonSecondaryBaseText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonSecondaryHover_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonSecondaryHoverBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonSecondaryClick_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonSecondaryClickBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonTertiaryBase_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonTertiaryBaseBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonTertiaryBase_Text_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonTertiaryBaseText_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        private void Theme_ButtonTertiaryHover_Background_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).DataContext = Globals.Settings.ApplicationTheme;
            Binding bindTextBox = new Binding("ButtonTertiaryHoverBackground_Colour");
            bindTextBox.Mode = BindingMode.TwoWay;
            ((TextBox)sender).SetBinding(TextBox.TextProperty, bindTextBox);
        }

        /// <summary>
        /// Saves the settings, refreshes the PDF highlights list when it is on screen, and then
        /// closes the window hosting this control.
        /// </summary>
        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Close Menu
            Globals.Settings.SaveSettings();
            // The content is checked by its Name before its type, and both must match before the
            // highlights are refreshed.
            if(Globals.MainWindow.currentContent.Name == "Sources")
            {
                // The cast below is only safe because of this type check.
                if(Globals.MainWindow.currentContent is PdfViewerControl)
                {
                    // Only a visible highlights tab is refreshed; a hidden one is left as it is.
                    if (((PdfViewerControl)Globals.MainWindow.currentContent).HighlightsTab.Visibility == Visibility.Visible)
                    {
                        ((PdfViewerControl)Globals.MainWindow.currentContent).highlightsControl.updateSource();
                    }
                }
            }
            // Closes whichever Window contains this control, which is not necessarily the main
            // window.
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// On F11 in the main window, reads the window's mode with the same rules as
        /// windowModeSelector_Loaded and shows it in the selector.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Every other key is ignored.
            if (e.Key == Key.F11)
            {
                Window window = Globals.MainWindow.Window;
                string currentStatus = "";
                switch (window.WindowState)
                {
                    case WindowState.Normal:
                        currentStatus = "Windowed";
                        break;
                    case WindowState.Maximized:
                        if (window.Style != (Style)Globals.MainWindow.FindResource("MainWindowStyle"))
                        {
                            currentStatus = "Fullscreen";
                        }
                        else
                        {
                            currentStatus = "Maximized";
                        }
                        break;
                    case WindowState.Minimized:
                        currentStatus = "Minimized";
                        break;
                }
                // Setting the selector raises SelectionChanged, so the detected mode is also
                // applied back to the window.
                windowModeSelector.SelectedItem = currentStatus;
            }
        }

        /// <summary>
        /// Parses every colour text box and stores each as a SolidColorBrush in the application
        /// resources, then rebuilds the main content views so they pick up the new brushes.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The message box is modal, so the colours are applied only after the user dismisses
            // it.
            MessageBox.Show("Applying theme");
            // The assignments run one by one, so if a later colour fails to parse, the ones before
            // it have already been replaced.
            try
            {
            // ConvertFromString accepts names like "Red" or hex like "#FF0000" and returns an
            // object that is cast to Color; each key replaces the entry of the same name.
            Application.Current.Resources["MainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_MainText.Text));
            Application.Current.Resources["TitleText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_TitleText.Text));
            Application.Current.Resources["HeadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_HeadingText.Text));
            Application.Current.Resources["SubheadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_SubheadingText.Text));
            Application.Current.Resources["Text_Selected"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_SelectedText.Text));
            Application.Current.Resources["Text_Unselected"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_UnselectedText.Text));
            Application.Current.Resources["ButtonLabelText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonLabelText.Text));
            Application.Current.Resources["ReviewMainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ReviewMainText.Text));
            Application.Current.Resources["ReviewHeadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ReviewHeadingText.Text));
            Application.Current.Resources["OnColourBackgroundText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_OnColourBackgroundText.Text));
            Application.Current.Resources["TextBoxBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_TextBoxBackground.Text));
            Application.Current.Resources["BorderBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_BorderBackground.Text));
            Application.Current.Resources["TabContentBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_TabContentBackground.Text));
            Application.Current.Resources["PdfViewerBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_PdfViewerBackground.Text));
            Application.Current.Resources["ReviewControlBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ReviewControlBackground.Text));
            Application.Current.Resources["NavPanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_NavPanelBackground.Text));
            Application.Current.Resources["FileMenuBarBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_FileMenuBarBackground.Text));
            Application.Current.Resources["RightPanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_RightPanelBackground.Text));
            Application.Current.Resources["PopupWindowBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_PopupWindowBackground.Text));
            Application.Current.Resources["ButtonPrimaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonPrimaryBase_Background.Text));
            Application.Current.Resources["ButtonPrimaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonPrimaryBase_Text.Text));
            Application.Current.Resources["ButtonPrimaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonPrimaryHover_Background.Text));
            Application.Current.Resources["ButtonPrimaryClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonPrimaryClick_Background.Text));
            Application.Current.Resources["ButtonSecondaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonSecondaryBase_Background.Text));
            Application.Current.Resources["ButtonSecondaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonSecondaryBase_Text.Text));
            Application.Current.Resources["ButtonSecondaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonSecondaryHover_Background.Text));
            Application.Current.Resources["ButtonSecondaryClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonSecondaryClick_Background.Text));
            Application.Current.Resources["ButtonTertiaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonTertiaryBase_Background.Text));
            Application.Current.Resources["ButtonTertiaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonTertiaryBase_Text.Text));
            Application.Current.Resources["ButtonTertiaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Theme_ButtonTertiaryHover_Background.Text));
            }
            catch (FormatException)
            {
                // Returning here skips the view refresh, so partly applied colours only show where
                // brushes are looked up dynamically.
                MessageBox.Show("One of the colours is not a valid colour.");
                return;
            }
            // Each named content control is rebuilt in turn by the main window; the names must
            // match the ones it uses.
            Globals.MainWindow.refreshContentControl("ProjectInfo");
            Globals.MainWindow.refreshContentControl("QuestionReview");
            Globals.MainWindow.refreshContentControl("Structure");
            Globals.MainWindow.refreshContentControl("Sources");
            Globals.MainWindow.refreshContentControl("Snippets");
            Globals.MainWindow.refreshContentControl("Review");
            Globals.MainWindow.refreshContentControl("Publish");
        }
        }
}
