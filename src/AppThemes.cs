/*
 * Holds one colour string for each themed part of a WPF interface, fills them from one of three
 * fixed palettes, and publishes them as brushes in the application's resource dictionary. A new
 * instance starts with every colour blank. A caller picks a palette with LoadLightTheme,
 * LoadDarkTheme1 or LoadDarkTheme2, each of which overwrites every property, and then calls
 * ApplyThemeToApplication. That method parses each string with ColorConverter, wraps it in a
 * SolidColorBrush and stores it under a fixed resource key, so the strings on this object are the
 * only state the steps share. Its flag decides whether named sections of the main window are also
 * refreshed afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper
{
    /// <summary>
    /// A plain data holder with a public parameterless constructor and public string properties
    /// with setters; the palette is made up only of these properties, with no hidden fields.
    /// </summary>
    [Serializable]
    public class AppThemes
    {
        /// <summary>
        /// Runs InitTheme so that every colour property is a non-null string from the moment the
        /// object exists. A palette still has to be loaded, or the properties set, before
        /// ApplyThemeToApplication is called, because that method parses each of these strings as a
        /// colour.
        /// </summary>
        public AppThemes()
        {
            InitTheme();
        }

        /// <summary>
        /// Button colours come in four families (Primary, Secondary, Tertiary, Help), each with a
        /// background and a text colour for the base, hover and click states. Values are strings
        /// that ColorConverter accepts, either "#RRGGBB" hex or a named colour such as
        /// "Transparent". When published, the state is split from the part, so
        /// ButtonPrimaryHoverText_Colour goes under the key ButtonPrimaryHover_Text.
        /// </summary>
        public string ButtonPrimaryBaseBackground_Colour { get; set; }
        public string ButtonPrimaryBaseText_Colour { get; set; }
        public string ButtonPrimaryHoverBackground_Colour { get; set; }
        public string ButtonPrimaryHoverText_Colour { get; set; }
        public string ButtonPrimaryClickBackground_Colour { get; set; }
        public string ButtonPrimaryClickText_Colour { get; set; }
        public string ButtonSecondaryBaseBackground_Colour { get; set; }
        public string ButtonSecondaryBaseText_Colour { get; set; }
        public string ButtonSecondaryHoverBackground_Colour { get; set; }
        public string ButtonSecondaryHoverText_Colour { get; set; }
        public string ButtonSecondaryClickBackground_Colour { get; set; }
        public string ButtonSecondaryClickText_Colour { get; set; }
        public string ButtonTertiaryBaseBackground_Colour { get; set; }
        public string ButtonTertiaryBaseText_Colour { get; set; }
        public string ButtonTertiaryHoverBackground_Colour { get; set; }
        public string ButtonTertiaryHoverText_Colour { get; set; }
        public string ButtonTertiaryClickBackground_Colour { get; set; }
        public string ButtonTertiaryClickText_Colour { get; set; }
        public string ButtonHelpBaseBackground_Colour { get; set; }
        public string ButtonHelpBaseText_Colour { get; set; }
        public string ButtonHelpHoverBackground_Colour { get; set; }
        public string ButtonHelpHoverText_Colour { get; set; }
        public string ButtonHelpClickBackground_Colour { get; set; }
        public string ButtonHelpClickText_Colour { get; set; }
        public string ButtonDisabledBackground_Colour { get; set; }
        public string ButtonDisabledText_Colour { get; set; }
        public string CollapsePanelHoverBackground_Colour { get; set; }
        /// <summary>
        /// Text colours; ApplyThemeToApplication stores most of them under the property name
        /// without _Colour, so MainText_Colour becomes MainText, but the two selection colours
        /// become Text_Selected and Text_Unselected.
        /// </summary>
        public string MainText_Colour { get; set; }
        public string TitleText_Colour { get; set; }
        public string HeadingText_Colour { get; set; }
        public string SubheadingText_Colour { get; set; }
        public string TextSelected_Colour { get; set; }
        public string TextUnselected_Colour { get; set; }
        public string ButtonLabelText_Colour { get; set; }
        public string ReviewMainText_Colour { get; set; }
        public string ReviewHeadingText_Colour { get; set; }
        public string OnColourBackgroundText_Colour { get; set; }
        /// <summary>
        /// Background and highlight colours for panels, tabs, viewers, popups and rows; each is
        /// published under its name minus the _Colour suffix, so NavPanelBackground_Colour becomes
        /// NavPanelBackground.
        /// </summary>
        public string TitleBackground_Colour { get; set; }
        public string TextBoxBackground_Colour { get; set; }
        public string BorderBackground_Colour { get; set; }
        public string TabContentBackground_Colour { get; set; }
        public string PdfViewerBackground_Colour { get; set; }
        public string ReviewControlBackground_Colour { get; set; }
        public string NavPanelBackground_Colour { get; set; }
        public string FileMenuBarBackground_Colour { get; set; }
        public string NavPanelSelectedTabBackground_Colour { get; set; }
        public string RightPanelBackground_Colour { get; set; }
        public string RightPanelSelectedTabBackground_Colour { get; set; }
        public string RightPanelUnselectedTabBackground_Colour { get; set; }
        public string PopupWindowBackground_Colour { get; set; }
        public string RowShadowBackground_Colour { get; set; }
        public string QuestionConceptHighlight_Colour { get; set; }

       
        /// <summary>
        /// Resets every colour property to an empty string, giving a known starting state with no
        /// nulls. It is public, so a caller can also use it to clear a loaded palette, but the
        /// blanks have to be replaced by a load method or by setters before the colours are
        /// applied.
        /// </summary>
        public void InitTheme()
        {
            this.ButtonPrimaryBaseBackground_Colour = "";
            this.ButtonPrimaryBaseText_Colour = "";
            this.ButtonPrimaryHoverBackground_Colour = "";
            this.ButtonPrimaryHoverText_Colour = "";
            this.ButtonPrimaryClickBackground_Colour = "";
            this.ButtonPrimaryClickText_Colour = "";
            this.ButtonSecondaryBaseBackground_Colour = "";
            this.ButtonSecondaryBaseText_Colour = "";
            this.ButtonSecondaryHoverBackground_Colour = "";
            this.ButtonSecondaryHoverText_Colour = "";
            this.ButtonSecondaryClickBackground_Colour = "";
            this.ButtonSecondaryClickText_Colour = "";
            this.ButtonTertiaryBaseBackground_Colour = "";
            this.ButtonTertiaryBaseText_Colour = "";
            this.ButtonTertiaryHoverBackground_Colour = "";
            this.ButtonTertiaryHoverText_Colour = "";
            this.ButtonTertiaryClickBackground_Colour = "";
            this.ButtonTertiaryClickText_Colour = "";
            this.ButtonHelpBaseBackground_Colour = "";
            this.ButtonHelpBaseText_Colour = "";
            this.ButtonHelpHoverBackground_Colour = "";
            this.ButtonHelpHoverText_Colour = "";
            this.ButtonHelpClickBackground_Colour = "";
            this.ButtonHelpClickText_Colour = "";
            this.ButtonDisabledBackground_Colour = "";
            this.ButtonDisabledText_Colour = "";
            this.CollapsePanelHoverBackground_Colour = "";
            this.MainText_Colour = "";
            this.TitleText_Colour = "";
            this.HeadingText_Colour = "";
            this.SubheadingText_Colour = "";
            this.TextSelected_Colour = "";
            this.TextUnselected_Colour = "";
            this.ButtonLabelText_Colour = "";
            this.ReviewMainText_Colour = "";
            this.ReviewHeadingText_Colour = "";
            this.OnColourBackgroundText_Colour = "";
            this.TitleBackground_Colour = "";
            this.TextBoxBackground_Colour = "";
            this.BorderBackground_Colour = "";
            this.TabContentBackground_Colour = "";
            this.PdfViewerBackground_Colour = "";
            this.ReviewControlBackground_Colour = "";
            this.NavPanelBackground_Colour = "";
            this.FileMenuBarBackground_Colour = "";
            this.NavPanelSelectedTabBackground_Colour = "";
            this.RightPanelBackground_Colour = "";
            this.RightPanelSelectedTabBackground_Colour = "";
            this.RightPanelUnselectedTabBackground_Colour = "";
            this.PopupWindowBackground_Colour = "";
            this.RowShadowBackground_Colour = "";
            this.QuestionConceptHighlight_Colour = "";
        }

        /// <summary>
        /// Overwrites every colour property with the light palette, so nothing from a previously
        /// loaded palette survives. In this palette the Primary, Secondary and Tertiary button
        /// families have identical values, so they only look different once one of them is changed
        /// here. Calling this changes only the strings; nothing on screen changes until
        /// ApplyThemeToApplication runs.
        /// </summary>
        public void LoadLightTheme()
        {
            this.ButtonPrimaryBaseBackground_Colour = "#38578C";
            this.ButtonPrimaryBaseText_Colour = "#FFFFFF";
            this.ButtonPrimaryHoverBackground_Colour = "#82A2D9";
            this.ButtonPrimaryHoverText_Colour = "#124A78";
            this.ButtonPrimaryClickBackground_Colour = "#1A3666";
            this.ButtonPrimaryClickText_Colour = "#124A78";
            this.ButtonSecondaryBaseBackground_Colour = "#38578C";
            this.ButtonSecondaryBaseText_Colour = "#FFFFFF";
            this.ButtonSecondaryHoverBackground_Colour = "#82A2D9";
            this.ButtonSecondaryHoverText_Colour = "#124A78";
            this.ButtonSecondaryClickBackground_Colour = "#1A3666";
            this.ButtonSecondaryClickText_Colour = "#124A78";
            this.ButtonTertiaryBaseBackground_Colour = "#38578C";
            this.ButtonTertiaryBaseText_Colour = "#FFFFFF";
            this.ButtonTertiaryHoverBackground_Colour = "#82A2D9";
            this.ButtonTertiaryHoverText_Colour = "#124A78";
            this.ButtonTertiaryClickBackground_Colour = "#1A3666";
            this.ButtonTertiaryClickText_Colour = "#124A78";
            // Transparent is a named colour rather than a hex string; ColorConverter accepts both
            // forms, so either may be used in any property.
            this.ButtonHelpBaseBackground_Colour = "Transparent";
            this.ButtonHelpBaseText_Colour = "#124A78";
            this.ButtonHelpHoverBackground_Colour = "#124A78";
            this.ButtonHelpHoverText_Colour = "#124A78";
            this.ButtonHelpClickBackground_Colour = "#FEA500";
            this.ButtonHelpClickText_Colour = "#124A78";
            this.ButtonDisabledBackground_Colour = "#999999";
            this.ButtonDisabledText_Colour = "#124A78";
            this.CollapsePanelHoverBackground_Colour = "#BEE6FD";
            this.MainText_Colour = "#172B4D";
            this.TitleText_Colour = "#172B4D";
            this.HeadingText_Colour = "#172B4D";
            this.SubheadingText_Colour = "#172B4D";
            this.TextSelected_Colour = "#000000";
            this.TextUnselected_Colour = "#172B4D";
            this.ButtonLabelText_Colour = "#38578C";
            this.ReviewMainText_Colour = "#494949";
            this.ReviewHeadingText_Colour = "#4f6EA6";
            this.OnColourBackgroundText_Colour = "#172B4D";
            this.TitleBackground_Colour = "#D2D3DD";
            this.TextBoxBackground_Colour = "#FFFFFF";
            this.BorderBackground_Colour = "#EAEAEA";
            this.TabContentBackground_Colour = "#EBECF0";
            // PdfViewerBackground, ReviewControlBackground, BorderBackground,
            // FileMenuBarBackground, NavPanelSelectedTabBackground, both right-panel tab
            // backgrounds, OnColourBackgroundText and QuestionConceptHighlight have the same
            // values in all three palettes, so changing one of them for every theme means editing
            // all three load methods.
            this.PdfViewerBackground_Colour = "#6F6F6F";
            this.ReviewControlBackground_Colour = "#6F6F6F";
            this.NavPanelBackground_Colour = "#FBFBFB";
            this.FileMenuBarBackground_Colour = "#38578C";
            this.NavPanelSelectedTabBackground_Colour = "#ADD8E6";
            this.RightPanelBackground_Colour = "#FBFBFB";
            this.RightPanelSelectedTabBackground_Colour = "#B9BDCA";
            this.RightPanelUnselectedTabBackground_Colour = "#D1D3DC";
            this.PopupWindowBackground_Colour = "#FBFBFB";
            this.RowShadowBackground_Colour = "#D0D0D0";
            this.QuestionConceptHighlight_Colour = "#FFA500";
        }

        /// <summary>
        /// Overwrites every colour property with the first dark palette. Unlike the light palette,
        /// the three main button families differ here in base background and base text, while
        /// sharing their hover and click colours. It differs from LoadDarkTheme2 only in MainText,
        /// ReviewMainText, ReviewHeadingText and TextBoxBackground.
        /// </summary>
        public void LoadDarkTheme1()
        {
            this.ButtonPrimaryBaseBackground_Colour = "#A8D033";
            this.ButtonPrimaryBaseText_Colour = "#124A78";
            this.ButtonPrimaryHoverBackground_Colour = "#82A2D9";
            this.ButtonPrimaryHoverText_Colour = "#124A78";
            this.ButtonPrimaryClickBackground_Colour = "#FEA500";
            this.ButtonPrimaryClickText_Colour = "#124A78";
            // The Secondary base background here reuses the value the light palette gives to its
            // button text in the hover and click states.
            this.ButtonSecondaryBaseBackground_Colour = "#124A78";
            this.ButtonSecondaryBaseText_Colour = "#FFFFFF";
            this.ButtonSecondaryHoverBackground_Colour = "#82A2D9";
            this.ButtonSecondaryHoverText_Colour = "#FFFFFF";
            this.ButtonSecondaryClickBackground_Colour = "#FEA500";
            this.ButtonSecondaryClickText_Colour = "#124A78";
            this.ButtonTertiaryBaseBackground_Colour = "#6E7591";
            this.ButtonTertiaryBaseText_Colour = "#FFFFFF";
            this.ButtonTertiaryHoverBackground_Colour = "#82A2D9";
            this.ButtonTertiaryHoverText_Colour = "#FFFFFF";
            this.ButtonTertiaryClickBackground_Colour = "#FEA500";
            this.ButtonTertiaryClickText_Colour = "#124A78";
            this.ButtonHelpBaseBackground_Colour = "#124A78";
            this.ButtonHelpBaseText_Colour = "#FFFFFF";
            this.ButtonHelpHoverBackground_Colour = "#82A2D9";
            this.ButtonHelpHoverText_Colour = "#1CC8E3";
            this.ButtonHelpClickBackground_Colour = "#FEA500";
            this.ButtonHelpClickText_Colour = "#124A78";
            this.ButtonDisabledBackground_Colour = "";
            this.ButtonDisabledText_Colour = "#124A78";
            this.CollapsePanelHoverBackground_Colour = "#393E50";
            // MainText keeps the same value as in LoadLightTheme; LoadDarkTheme2 sets it to
            // #FFFFFF instead.
            this.MainText_Colour = "#172B4D";
            this.TitleText_Colour = "#FFFFFF";
            this.HeadingText_Colour = "#FFFFFF";
            this.SubheadingText_Colour = "#E6E6E6";
            this.TextSelected_Colour = "#82A2D9";
            this.TextUnselected_Colour = "#FFFFFF";
            this.ButtonLabelText_Colour = "#FFFFFF";
            // Both review text colours are the same as in LoadLightTheme, whereas LoadDarkTheme2
            // replaces them with #ADADAD and #97A9CE.
            this.ReviewMainText_Colour = "#494949";
            this.ReviewHeadingText_Colour = "#4f6EA6";
            this.OnColourBackgroundText_Colour = "#172B4D";
            this.TitleBackground_Colour = "#6E7591";
            // TextBoxBackground is #EBECF0 here against #000000 in LoadDarkTheme2.
            this.TextBoxBackground_Colour = "#EBECF0";
            this.BorderBackground_Colour = "#EAEAEA";
            this.TabContentBackground_Colour = "#222530";
            this.PdfViewerBackground_Colour = "#6F6F6F";
            this.ReviewControlBackground_Colour = "#6F6F6F";
            this.NavPanelBackground_Colour = "#393E50";
            this.FileMenuBarBackground_Colour = "#38578C";
            this.NavPanelSelectedTabBackground_Colour = "#ADD8E6";
            this.RightPanelBackground_Colour = "#393E50";
            this.RightPanelSelectedTabBackground_Colour = "#B9BDCA";
            this.RightPanelUnselectedTabBackground_Colour = "#D1D3DC";
            this.PopupWindowBackground_Colour = "#707070";
            this.RowShadowBackground_Colour = "#000000";
            this.QuestionConceptHighlight_Colour = "#FFA500";
        }

        /// <summary>
        /// Overwrites every colour property with the second dark palette, which matches
        /// LoadDarkTheme1 value for value except for MainText, ReviewMainText, ReviewHeadingText
        /// and TextBoxBackground. Neither dark method calls the other, so a change meant for both
        /// dark palettes has to be made in both places.
        /// </summary>
        public void LoadDarkTheme2()
        {
            this.ButtonPrimaryBaseBackground_Colour = "#A8D033";
            this.ButtonPrimaryBaseText_Colour = "#124A78";
            this.ButtonPrimaryHoverBackground_Colour = "#82A2D9";
            this.ButtonPrimaryHoverText_Colour = "#124A78";
            this.ButtonPrimaryClickBackground_Colour = "#FEA500";
            this.ButtonPrimaryClickText_Colour = "#124A78";
            this.ButtonSecondaryBaseBackground_Colour = "#124A78";
            this.ButtonSecondaryBaseText_Colour = "#FFFFFF";
            this.ButtonSecondaryHoverBackground_Colour = "#82A2D9";
            this.ButtonSecondaryHoverText_Colour = "#FFFFFF";
            this.ButtonSecondaryClickBackground_Colour = "#FEA500";
            this.ButtonSecondaryClickText_Colour = "#124A78";
            this.ButtonTertiaryBaseBackground_Colour = "#6E7591";
            this.ButtonTertiaryBaseText_Colour = "#FFFFFF";
            this.ButtonTertiaryHoverBackground_Colour = "#82A2D9";
            this.ButtonTertiaryHoverText_Colour = "#FFFFFF";
            this.ButtonTertiaryClickBackground_Colour = "#FEA500";
            this.ButtonTertiaryClickText_Colour = "#124A78";
            this.ButtonHelpBaseBackground_Colour = "#124A78";
            this.ButtonHelpBaseText_Colour = "#FFFFFF";
            this.ButtonHelpHoverBackground_Colour = "#82A2D9";
            this.ButtonHelpHoverText_Colour = "#1CC8E3";
            this.ButtonHelpClickBackground_Colour = "#FEA500";
            this.ButtonHelpClickText_Colour = "#124A78";
            this.ButtonDisabledBackground_Colour = "";
            this.ButtonDisabledText_Colour = "#124A78";
            this.CollapsePanelHoverBackground_Colour = "#393E50";
            // This is the first of the four values that differ from LoadDarkTheme1, where MainText
            // is #172B4D.
            this.MainText_Colour = "#FFFFFF";
            this.TitleText_Colour = "#FFFFFF";
            this.HeadingText_Colour = "#FFFFFF";
            this.SubheadingText_Colour = "#E6E6E6";
            this.TextSelected_Colour = "#82A2D9";
            this.TextUnselected_Colour = "#FFFFFF";
            this.ButtonLabelText_Colour = "#FFFFFF";
            // ReviewMainText and ReviewHeadingText also differ from LoadDarkTheme1, which uses
            // #494949 and #4f6EA6 for them.
            this.ReviewMainText_Colour = "#ADADAD";
            this.ReviewHeadingText_Colour = "#97A9CE";
            this.OnColourBackgroundText_Colour = "#172B4D";
            this.TitleBackground_Colour = "#6E7591";
            // TextBoxBackground is the last of the four differences; LoadDarkTheme1 uses #EBECF0
            // here.
            this.TextBoxBackground_Colour = "#000000";
            this.BorderBackground_Colour = "#EAEAEA";
            this.TabContentBackground_Colour = "#222530";
            this.PdfViewerBackground_Colour = "#6F6F6F";
            this.ReviewControlBackground_Colour = "#6F6F6F";
            this.NavPanelBackground_Colour = "#393E50";
            this.FileMenuBarBackground_Colour = "#38578C";
            this.NavPanelSelectedTabBackground_Colour = "#ADD8E6";
            this.RightPanelBackground_Colour = "#393E50";
            this.RightPanelSelectedTabBackground_Colour = "#B9BDCA";
            this.RightPanelUnselectedTabBackground_Colour = "#D1D3DC";
            this.PopupWindowBackground_Colour = "#707070";
            this.RowShadowBackground_Colour = "#000000";
            this.QuestionConceptHighlight_Colour = "#FFA500";
        }

        /// <summary>
        /// Publishes the current colour strings into Application.Current.Resources and, when
        /// ReloadUI is true, asks the main window to refresh its content sections. It reads the
        /// properties at call time, so it has to run after the load method or setter changes it
        /// should reflect. Calling it again with unchanged values replaces each entry with a new
        /// brush of the same colour. It needs Application.Current to exist, which ties it to a
        /// running WPF application.
        /// </summary>
        public void ApplyThemeToApplication(bool ReloadUI)
        {
            // Each line parses a string, casts the boxed result to Color and wraps it in a new
            // SolidColorBrush stored under a fixed key. For example, "#38578C" parses to A=255,
            // R=0x38, G=0x57, B=0x8C. The indexer adds the key if it is missing or replaces the
            // existing entry. Elements that use DynamicResource follow the change, while those
            // that resolved the key once keep the old brush. A string that ColorConverter cannot
            // parse throws: entries written on earlier lines stay replaced, and later ones keep
            // their old brushes.
            System.Windows.Application.Current.Resources["ButtonPrimaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryBaseBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonPrimaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryBaseText_Colour));
            System.Windows.Application.Current.Resources["ButtonPrimaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryHoverBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonPrimaryHover_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryHoverText_Colour));
            System.Windows.Application.Current.Resources["ButtonPrimaryClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryClickBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonPrimaryClick_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonPrimaryClickText_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryBaseBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryBaseText_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryHoverBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryHover_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryHoverText_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryClickBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonSecondaryClick_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonSecondaryClickText_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryBaseBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryBaseText_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryHoverBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryHover_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryHoverText_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryClickBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonTertiaryClick_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonTertiaryClickText_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpBase_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpBaseBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpBase_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpBaseText_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpHover_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpHoverBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpHover_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpHoverText_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpClick_Background"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpClickBackground_Colour));
            System.Windows.Application.Current.Resources["ButtonHelpClick_Text"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonHelpClickText_Colour));
            // From here on, the keys are the property names without _Colour, except Text_Selected
            // and Text_Unselected below. Keys are plain strings, so renaming a property leaves its
            // key unchanged, while editing a key string breaks any lookup that still uses the old
            // name.
            System.Windows.Application.Current.Resources["MainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(MainText_Colour));
            System.Windows.Application.Current.Resources["TitleText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TitleText_Colour));
            System.Windows.Application.Current.Resources["HeadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(HeadingText_Colour));
            System.Windows.Application.Current.Resources["SubheadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(SubheadingText_Colour));
            System.Windows.Application.Current.Resources["Text_Selected"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TextSelected_Colour));
            System.Windows.Application.Current.Resources["Text_Unselected"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TextUnselected_Colour));
            System.Windows.Application.Current.Resources["ButtonLabelText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ButtonLabelText_Colour));
            System.Windows.Application.Current.Resources["ReviewMainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ReviewMainText_Colour));
            System.Windows.Application.Current.Resources["ReviewHeadingText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ReviewHeadingText_Colour));
            System.Windows.Application.Current.Resources["OnColourBackgroundText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(OnColourBackgroundText_Colour));
            System.Windows.Application.Current.Resources["TitleBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TitleBackground_Colour));
            System.Windows.Application.Current.Resources["TextBoxBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TextBoxBackground_Colour));
            System.Windows.Application.Current.Resources["BorderBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BorderBackground_Colour));
            System.Windows.Application.Current.Resources["TabContentBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TabContentBackground_Colour));
            System.Windows.Application.Current.Resources["PdfViewerBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(PdfViewerBackground_Colour));
            System.Windows.Application.Current.Resources["ReviewControlBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ReviewControlBackground_Colour));
            System.Windows.Application.Current.Resources["NavPanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(NavPanelBackground_Colour));
            System.Windows.Application.Current.Resources["FileMenuBarBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FileMenuBarBackground_Colour));
            System.Windows.Application.Current.Resources["NavPanelSelectedTabBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(NavPanelSelectedTabBackground_Colour));
            System.Windows.Application.Current.Resources["RightPanelBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(RightPanelBackground_Colour));
            System.Windows.Application.Current.Resources["RightPanelSelectedTabBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(RightPanelSelectedTabBackground_Colour));
            System.Windows.Application.Current.Resources["RightPanelUnselectedTabBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(RightPanelUnselectedTabBackground_Colour));
            System.Windows.Application.Current.Resources["PopupWindowBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(PopupWindowBackground_Colour));
            System.Windows.Application.Current.Resources["RowShadowBackground"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(RowShadowBackground_Colour));
            System.Windows.Application.Current.Resources["QuestionConceptHighlight"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(QuestionConceptHighlight_Colour));

            // Every resource is replaced before this point, so any section refreshed below sees
            // the new brushes on whatever lookup it performs. With ReloadUI false, only the
            // dictionary changes.
            if (ReloadUI)
            {
                // Each call passes a section name to refreshContentControl on the window held in
                // Globals.MainWindow; these seven names are refreshed in this fixed order,
                // whichever one is currently on screen.
                Globals.MainWindow.refreshContentControl("ProjectInfo");
                Globals.MainWindow.refreshContentControl("QuestionReview");
                Globals.MainWindow.refreshContentControl("Structure");
                Globals.MainWindow.refreshContentControl("Sources");
                Globals.MainWindow.refreshContentControl("Snippets");
                Globals.MainWindow.refreshContentControl("Review");
                Globals.MainWindow.refreshContentControl("Publish");
                // The Welcome section is refreshed only when the window's currentContent is named
                // Welcome; otherwise it is left as it was.
                if (Globals.MainWindow.currentContent.Name == "Welcome")
                {
                    Globals.MainWindow.refreshContentControl("Welcome");
                }
            }
        }

    }
    
}
