/*
 * Edits the citation metadata of one source in a WPF user control, given either directly through
 * Source or through a snippet's SourceID. updateSource rebinds the item list to a filtered view of
 * the project's sources, refreshes completeness flags, fills the type selector and switches which
 * panels are visible. Each text box change runs textBoxUpdated, which compares the live source in
 * the SourceViewModel's Sources against a snapshot in originalSources, keeps ModifiedFields as a
 * flat list of field names each followed by an original value, and then recolours the box. Authors
 * and editors are ObservableCollections edited in place through per-item text boxes, which are
 * found by walking the visual tree.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using ReferenceManagerDll;
using WritingHelper.ReferenceManager;
using WritingHelper.Views.SourceCreation;
using WritingHelper.ViewModels;
using WritingHelper.Models;
using System.Threading;
using System.Linq;
using System.Windows.Automation;
using System.Collections.ObjectModel;
using SourceType = WritingHelper.Models.SourceType;

namespace WritingHelper.Views;

public partial class SourceMetadataControl : UserControl
{
    /// <summary>
    /// Registered under the names SnippetSource, Source, SourceErrorMsg, TypeSelectionMode and
    /// AllowSearching, which are the names XAML bindings use; the static field names differ from
    /// them. None of the five registrations supplies metadata or a change callback, so setting one
    /// of these properties does not rerun updateSource by itself, and the three bool properties
    /// start as false.
    /// </summary>
    public static readonly DependencyProperty snippetDP = DependencyProperty.Register("SnippetSource", typeof(SnippetModel), typeof(SourceMetadataControl));
    public static readonly DependencyProperty sourceDP = DependencyProperty.Register("Source", typeof(SourceModel), typeof(SourceMetadataControl));
    public static readonly DependencyProperty sourceErrorMsg = DependencyProperty.Register("SourceErrorMsg", typeof(bool), typeof(SourceMetadataControl));
    public static readonly DependencyProperty selectionMode = DependencyProperty.Register("TypeSelectionMode", typeof(bool), typeof(SourceMetadataControl));
    public static readonly DependencyProperty allowSearching = DependencyProperty.Register("AllowSearching", typeof(bool), typeof(SourceMetadataControl));

    /// <summary>
    /// Snippet whose source is edited when Source is null. Its SourceID is matched against IDs in
    /// the view model's Sources and in Globals.ProjectData.Sources, so a snippet whose source is in
    /// neither list leaves the control with nothing to edit.
    /// </summary>
    public SnippetModel? SnippetSource
    {
        get { return GetValue(snippetDP) as SnippetModel; }
        set { SetValue(snippetDP, value); }
    }

    /// <summary>
    /// Source edited directly. When set, it takes priority over SnippetSource in every lookup,
    /// filter and visibility decision in this control, including getCurrentSource and
    /// Source_Filter.
    /// </summary>
    public SourceModel? Source
    {
        get { return GetValue(sourceDP) as SourceModel; }
        set { SetValue(sourceDP, value); }
    }

    /// <summary>
    /// Read only when neither Source nor SnippetSource is set and TypeSelectionMode is true: true
    /// shows the no-source container and false shows the no-snippet container.
    /// </summary>
    public bool SourceErrorMsg
    {
        get { return (bool)GetValue(sourceErrorMsg); }
        set { SetValue(sourceErrorMsg, value); }
    }

    /// <summary>
    /// Chooses between the type selector (true) and the fields container (false) once a source is
    /// resolved. It also decides whether the empty-state messages are switched at all and whether
    /// updateTypeSelector fills the ComboBox.
    /// </summary>
    public bool TypeSelectionMode
    {
        get { return (bool)GetValue(selectionMode); }
        set { SetValue(selectionMode, value); }
    }

    public bool AllowSearching
    {
        get { return (bool)GetValue(allowSearching); }
        set { SetValue(allowSearching, value); }
    }


    public SourceMetadataControl()
    {
        // Builds the XAML tree; the named elements used below, such as sourceControl, TypeSelector
        // and the four containers, exist only after this call.
        InitializeComponent();
    }

    /// <summary>
    /// Update the appropriate UI styles for when a textbox is focused, to show it is being editted
    /// </summary>
    private void gotFocus(object sender, RoutedEventArgs e)
    {
        // Expects each field text box to sit directly in a Border whose parent is a StackPanel
        // holding the field's label as child 0. While the box is focused, the Border outline turns
        // black.
        var parent = (((sender as FrameworkElement).Parent as Border));
        var fieldsGrid = parent?.Parent as StackPanel;
        parent.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
        // Boxes whose name contains Authors or Editors leave the label alone. For every other box,
        // the StackPanel's first child is recoloured with the Text_Selected resource when it is a
        // TextBox.
        if (!(sender as FrameworkElement).Name.Contains("Authors") && !(sender as FrameworkElement).Name.Contains("Editors"))
        {
            var fieldName = fieldsGrid.Children[0] as TextBox;
            if (fieldName != null)
            {
                fieldName.Foreground = (SolidColorBrush)Application.Current.Resources["Text_Selected"];
            }
        }
    }

    /// <summary>
    /// Update the appropriate UI styles for when a textbox has stopped being focused, to show it is not being editted anymore
    /// </summary>
    private void lostFocus(object sender, RoutedEventArgs e)
    {
        // Reverses gotFocus: the outline returns to the light grey #EBECF0 and the label to the
        // SubheadingText resource. The Authors and Editors exclusion is the same, so the two
        // handlers must keep matching rules or a label can stay highlighted.
        var parent = (((sender as FrameworkElement).Parent as Border));
        var fieldsGrid = parent?.Parent as StackPanel;
        parent.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#EBECF0");
        if (!(sender as FrameworkElement).Name.Contains("Authors") && !(sender as FrameworkElement).Name.Contains("Editors"))
        {
            var fieldName = fieldsGrid.Children[0] as TextBox;
            if (fieldName != null)
            {
                fieldName.Foreground = (SolidColorBrush)Application.Current.Resources["SubheadingText"];
            }
        }
    }

    /// <summary>
    /// Puts the caret after the last character whenever the date text box gains keyboard focus, so
    /// typing continues the existing date text instead of replacing part of it.
    /// </summary>
    private void DatePicker_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
    }

    /// <summary>
    /// A click on the surrounding grid moves focus to the next element in tab order, which fires
    /// lostFocus on the box being edited and restores its idle styling.
    /// </summary>
    private void parentGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        (sender as FrameworkElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    /// <summary>
    /// The first updateSource call happens on Loaded, when sourceControl and the containers exist.
    /// Setting Source or SnippetSource later requires a caller to run updateSource again.
    /// </summary>
    private void SourceControl_Loaded(object sender, RoutedEventArgs e)
    {
        updateSource();
    }

    /// <summary>
    /// update the source used in the UI this encompasses updating the filtered sources, the snippet information, the type selector and the confirmation labels
    /// </summary>
    public void updateSource()
    {
        //update filtered sources
        Binding sourceBinding = new Binding();
        // A fresh CollectionViewSource over the project's source list is built on every call.
        // Source_Filter narrows it to the source whose ID matches Source or the snippet's
        // SourceID, so the filter sees the property values current at the time of this call.
        CollectionViewSource newSourceCollection = new CollectionViewSource();
        newSourceCollection.Source = Globals.ProjectData.Sources;
        newSourceCollection.Filter += Source_Filter;
        sourceBinding.Source = newSourceCollection;
        //update source used in bindings
        sourceControl.SetBinding(ItemsControl.ItemsSourceProperty, sourceBinding);

        // After rebinding, the completeness flags, the type selector items and container
        // visibility are refreshed in turn from the same Source and SnippetSource values.
        updateFields();
        updateTypeSelector();
        updateControlVisibility();
    }

    /// <summary>
    /// Update the visibility of the next step labels, and what should be seen on the right hand side of the meta data control
    /// </summary>
    private void updateControlVisibility()
    {
        // Three cases are handled: a direct Source, neither property set, or a snippet alone. In
        // both resolved cases the empty-state containers are hidden and only one of the type
        // selector or the fields container is made visible; the other keeps whatever visibility it
        // already had.
        if (Source != null)
        {
            noSnippetContainer.Visibility = Visibility.Collapsed;
            noSourceContainer.Visibility = Visibility.Collapsed;
            if (TypeSelectionMode)
            {
                typeSelectorContainer.Visibility = Visibility.Visible;
            }
            else
            {
                fieldsContainer.Visibility = Visibility.Visible;
            }
        }
        else if (SnippetSource == null)
        {
            // With nothing to edit, the message containers are switched only in type selection
            // mode and otherwise keep their previous visibility. Both editing containers are
            // collapsed in this branch whatever the mode.
            if (TypeSelectionMode)
            {
                if (SourceErrorMsg)
                {
                    noSnippetContainer.Visibility = Visibility.Collapsed;
                    noSourceContainer.Visibility = Visibility.Visible;
                }
                else
                {
                    noSourceContainer.Visibility = Visibility.Collapsed;
                    noSnippetContainer.Visibility = Visibility.Visible;
                }
            }
            fieldsContainer.Visibility = Visibility.Collapsed;
            typeSelectorContainer.Visibility = Visibility.Collapsed;
        }
        else
        {
            noSnippetContainer.Visibility = Visibility.Collapsed;
            noSourceContainer.Visibility = Visibility.Collapsed;
            if (TypeSelectionMode)
            {
                typeSelectorContainer.Visibility = Visibility.Visible;
            }
            else
            {
                fieldsContainer.Visibility = Visibility.Visible;
            }
        }
    }

    private void SourcePageLoaded(object sender, RoutedEventArgs e)
    {
        // With a direct Source, the whole source page panel is collapsed, because the page value
        // belongs to a snippet rather than to the source.
        if (Source != null)
        {
            (sender as StackPanel).Visibility = Visibility.Collapsed;
        }
        else
        {
            // Skips the panel's first logical child and takes the second. That child's first
            // logical child, cast to TextBox, gets the snippet as DataContext, so its page binding
            // reads from the SnippetModel. The fixed positions tie this handler to the panel's
            // XAML order.
            var enumerator = (LogicalTreeHelper.GetChildren(sender as DependencyObject)).GetEnumerator();
            enumerator.MoveNext();
            enumerator.MoveNext();
            var test = enumerator.Current as DependencyObject;
            var enumerator2 = LogicalTreeHelper.GetChildren(test).GetEnumerator();
            enumerator2.MoveNext();
            (enumerator2.Current as TextBox).DataContext = SnippetSource;
        }
    }

    //MARK: textbox functionality

    private void TextBox_Loaded(object sender, RoutedEventArgs e)
    {
        // Passes loaded=true, so textBoxUpdated does not add a ModifiedFields entry for the
        // initial fill. It can still remove an entry when the field already equals its original,
        // and it colours the box.
        textBoxUpdated(sender, true);
    }

    /// <summary>
    /// Update the layout of the textboxes once the parent textbox has changed size (i.e. its contents is pushing it to be wider). this is important for authors and editors where there can be multiple textboxes in one box
    /// </summary>
    private void TextBox_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Passes loaded=false, so a size change, for example from a longer text, is treated like
        // an edit and can add or clear a modification.
        textBoxUpdated(sender, false);
    }

    /// <summary>
    /// Whenever a text box is updated, organise that new text to see if a gui update is required and update the source object in concert with the text.
    /// </summary>
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The non-short-circuit | evaluates both checks, and the update runs when the box has
        // keyboard focus or is hit-test visible. updateFields runs before recolouring so the
        // completeness flags match the new text.
        if ((sender as TextBox).IsKeyboardFocused | (sender as UIElement).IsHitTestVisible)
        {
            updateFields();
            textBoxUpdated(sender, false);
        }
    }

    private void DatePickerText_Loaded(object sender, RoutedEventArgs e)
    {
        // Binds this text box two-way to SelectedDate on the nearest DatePicker ancestor,
        // formatted with the current culture's short date pattern. UpdateTarget then copies the
        // current date into the box at once instead of waiting for the next change.
        RelativeSource RemoteSource = new RelativeSource();
        RemoteSource.Mode = RelativeSourceMode.FindAncestor;
        RemoteSource.AncestorType = typeof(System.Windows.Controls.DatePicker);
        Binding internal_date_bind = new Binding("SelectedDate");
        internal_date_bind.Mode = BindingMode.TwoWay;
        internal_date_bind.RelativeSource = RemoteSource;
        internal_date_bind.StringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        (sender as TextBox).SetBinding(TextBox.TextProperty, internal_date_bind);
        (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        // Coloured as loaded, so the date shown at load time is not recorded as a user edit.
        textBoxUpdated(sender, true);
    }


    /// <summary>
    /// Used for the date picker text field to update the underlying source object whenever the text changes
    /// </summary>
    private void DatePicker_TextChanged(object sender, TextChangedEventArgs e)
    {
        TextBox text = (sender as TextBox);
        // Only text that exactly matches the current culture's short date pattern is parsed.
        // Partial input, such as a half-typed year, fails TryParseExact and leaves SelectedDate
        // unchanged. A parsed date is written to the DatePicker two templated parents above the
        // text box.
        if (DateTime.TryParseExact(text.Text, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsDate))
        {
            ((text.TemplatedParent as FrameworkElement).TemplatedParent as DatePicker).SelectedDate = parsDate;
        }
        // Uses the same guard and refresh order as TextBox_TextChanged, after any parsed date has
        // been pushed to the picker.
        if ((sender as TextBox).IsKeyboardFocused | (sender as UIElement).IsHitTestVisible)
        {
            updateFields();
            textBoxUpdated(sender, false);
        }
    }



    /// <summary>
    /// When a source is changed or has its information updated, refresh whether the metadata of the source and its snippets is complete
    /// </summary>
    private void updateFields()
    {
        // With a direct Source, the source and each of its snippets recompute their completeness.
        // With only a snippet, the resolved source's snippets are recomputed but not the source's
        // own flag. Nothing happens when no source can be resolved.
        if (Source != null)
        {
            Source.updateMetaDataComplete();
            foreach (SnippetModel snippetFocus in Source.getSnippets())
            {
                snippetFocus.updateMetaDataComplete();
            }
        }
        else if (SnippetSource != null && getCurrentSource() != null)
        {
            foreach (SnippetModel snippetFocus in getCurrentSource().getSnippets())
            {
                snippetFocus.updateMetaDataComplete();
            }
        }
    }

    //MARK: updating UI


    /// <summary>
    /// update the items sizes and layout of this user control simulatanously. this should mean that when things are changed, the layout will update to accomodate.
    /// </summary>
    private void sourceControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The list is rebound through updateSource only when it shows more than one item, which
        // reapplies Source_Filter. Highlighting is refreshed on every size change.
        if (sourceControl.Items.Count > 1)
        {
            updateSource();
        }
        updateFieldHighlighting();
    }

    /// <summary>
    /// With a source lock, go through each textbox thats important for meta data information tracking and update the UI
    /// </summary>
    public void updateFieldHighlighting()
    {
        // These names must match the x:Name of the field text boxes; a box whose name is not
        // listed is not recoloured by this method.
        List<string> names = new List<string>() { "Title", "Authors", "Publisher", "PublishDate", "AccessDate", "PublishLocation", "BookSubtitle", "BookEdition", "Editors", "SourcePage", "JournalName", "JournalVolume", "JournalIssue", "WebsiteName", "WebsiteUrl" };
        foreach (string name in names)
        {
            TextBox foundTextbox = findVisualByName(sourceControl, name) as TextBox;
            if (foundTextbox != null)
            {
                // Boxes without a DataContext are skipped. Each box found is recoloured with
                // loaded=false, which can also add or remove ModifiedFields entries.
                if (foundTextbox.DataContext != null)
                {
                    textBoxUpdated(foundTextbox, false);
                }
            }
        }
    }

    /// <summary>
    /// Recursive function that given a name of a UI element to find, it will search through the UIElement tree starting with a parent element specified
    /// </summary>
    public FrameworkElement findVisualByName(FrameworkElement parent, string targetName)
    {

        // Depth-first search in child order. It returns the first element whose Name equals
        // targetName, including the starting element itself, and returns null when nothing
        // matches.
        if (parent == null) return null;
        if (parent.Name != null && parent.Name.ToString() == targetName) return parent;

        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {

            // A child that is not a FrameworkElement becomes null and returns at once, so its
            // whole subtree is not searched.
            FrameworkElement result = findVisualByName(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetName);
            if (result != null) return result;

        }
        return null;
    }

    /// <summary>
    /// Update the colour of the textbox passed into it - will change color based on changes and valid values
    /// </summary>
    private void textBoxUpdated(object sender, bool loaded)
    {
        // Returns without any change when there is no DataContext, when neither source property is
        // set, or when sender is not a TextBox.
        if (DataContext == null || (SnippetSource == null && Source == null)) return;
        TextBox textBoxNew = sender as TextBox;
        if (textBoxNew == null) return;
        // In snippet mode the page box compares its text against the snippet's originalSourcePage
        // and does not touch ModifiedFields at all.
        if (textBoxNew.Name == "SourcePage" && SnippetSource != null && Source == null) // source page is the only field whos editted information is in the snippet class
        {
            SnippetModel snippetInfo = textBoxNew.DataContext as SnippetModel;

            // Page colours: text that differs from the original page, or blank text on an optional
            // page, uses the TextBoxBackground resource. An unchanged non-blank page is LightBlue.
            // A blank required page uses PlaceHolderText with a black caret.
            if (isRequiredFieldSet(textBoxNew))
            {
                if (snippetInfo != null && snippetInfo.originalSourcePage != textBoxNew.Text)
                {
                    textBoxNew.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                }
                else if (textBoxNew.Text.Trim() == "")
                {
                    textBoxNew.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                }
                else
                {
                    textBoxNew.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("LightBlue");
                }
                // Clearing CaretBrush drops the black caret set in the placeholder state, so the
                // caret falls back to its default.
                textBoxNew.CaretBrush = null;
            }
            else
            {
                textBoxNew.Background = (Brush)FindResource("PlaceHolderText");
                textBoxNew.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
            }
            return;
        }
        else
        {
            // Finds this source's snapshot in originalSources by ID; when several match, the last
            // one wins. The snapshot holds the values the source had when it was first copied,
            // together with its own ModifiedFields.
            SourceModel? oldSource = null;
            foreach (var sourceInfo in (DataContext as SourceViewModel).originalSources)
            {
                if (Source != null)
                {
                    if (sourceInfo.ID == Source.ID)
                    {
                        oldSource = sourceInfo;
                    }
                }
                else
                {
                    if (sourceInfo.ID == SnippetSource.SourceID)
                    {
                        oldSource = sourceInfo;
                    }
                }

            }
            // checkIfExistingSource returns false right after it creates the snapshot. Forcing
            // loaded to true then stops this first pass from recording a modification against a
            // snapshot taken from the same values.
            if (!checkIfExistingSource())
            {
                loaded = true;
            }
            // On a real edit, the first change to a field appends its name and then its original
            // value to the live source's ModifiedFields, giving pairs such as ["Title", "Old
            // title"]. This method leaves a field that is already listed alone, so later edits do
            // not overwrite its stored original.
            if (!loaded)
            {
                if (getCurrentSource() != null)
                {
                    if (!getCurrentSource().ModifiedFields.Contains(textBoxNew.Name))
                    {

                        getCurrentSource().ModifiedFields.Add(textBoxNew.Name);
                        switch (textBoxNew.Name)
                        {

                            case "Title":
                                if (oldSource.ModifiedFields.Contains("Title"))
                                {
                                    // The original comes from the value stored after the name in
                                    // the snapshot's own list when it has a pair, so an original
                                    // recorded before the snapshot was taken is carried over.
                                    // Otherwise the snapshot's property is used, and each case
                                    // below follows the same pattern.
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Title") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.Title);
                                }
                                break;
                            case "Authors":
                                if (oldSource.ModifiedFields.Contains("Authors"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Authors") + 1]);
                                }
                                else
                                {
                                    // Author lists are stored as the single string built by
                                    // authorsConverter, the same form that modifiedSource compares
                                    // against.
                                    getCurrentSource().ModifiedFields.Add(authorsConverter(oldSource.Authors));
                                }
                                break;
                            case "Publisher":
                                if (oldSource.ModifiedFields.Contains("Publisher"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Publisher") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.Publisher);
                                }
                                break;
                            case "PublishDate":
                                if (oldSource.ModifiedFields.Contains("PublishDate"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("PublishDate") + 1]);
                                }
                                else
                                {
                                    // Dates are stored as ToString text, and modifiedSource
                                    // compares the live date's ToString with that text, so both
                                    // sides depend on the same culture formatting.
                                    getCurrentSource().ModifiedFields.Add(oldSource.PublishDate.ToString());
                                }
                                break;
                            case "SourceLocation":
                                if (oldSource.ModifiedFields.Contains("SourceLocation"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("SourceLocation") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.SourceLocation);
                                }
                                break;
                            case "AccessDate":
                                if (oldSource.ModifiedFields.Contains("AccessDate"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("AccessDate") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.AccessDate.ToString());
                                }
                                break;
                            case "PublishLocation":
                                if (oldSource.ModifiedFields.Contains("PublishLocation"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("PublishLocation") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.PublishLocation);
                                }
                                break;
                            case "BookSubtitle":
                                if (oldSource.ModifiedFields.Contains("BookSubtitle"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("BookSubtitle") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.BookSubtitle);
                                }
                                break;
                            case "BookEdition":
                                if (oldSource.ModifiedFields.Contains("BookEdition"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("BookEdition") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.BookEdition);
                                }
                                break;
                            case "Editors":
                                if (oldSource.ModifiedFields.Contains("Editors"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Editors") + 1]);
                                }
                                else
                                {
                                    // Editors use the same joined-string form as Authors.
                                    getCurrentSource().ModifiedFields.Add(authorsConverter(oldSource.Editors));
                                }
                                break;
                            case "JournalName":
                                if (oldSource.ModifiedFields.Contains("JournalName"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("JournalName") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.JournalName);
                                }
                                break;
                            case "JournalVolume":
                                if (oldSource.ModifiedFields.Contains("JournalVolume"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("JournalVolume") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.JournalVolume);
                                }
                                break;
                            case "JournalIssue":
                                if (oldSource.ModifiedFields.Contains("JournalIssue"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("JournalIssue") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.JournalIssue);
                                }
                                break;
                            case "WebsiteName":
                                if (oldSource.ModifiedFields.Contains("WebsiteName"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("WebsiteName") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.WebsiteName);
                                }
                                break;
                            case "WebsiteUrl":
                                if (oldSource.ModifiedFields.Contains("WebsiteUrl"))
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("WebsiteUrl") + 1]);
                                }
                                else
                                {
                                    getCurrentSource().ModifiedFields.Add(oldSource.WebsiteUrl);
                                }
                                break;
                        }
                    }
                }
            }
            // With a direct Source, the page box stops here: it is neither cleared from
            // ModifiedFields nor recoloured by the code below.
            if (textBoxNew.Name == "SourcePage" && Source != null) return;

            // When the field equals its original again, its pair is removed: first the value slot
            // after the name, then the name, so the index computed from the name still points at
            // the value. Example: ["Title", "Old", "Publisher", "X"] becomes ["Publisher", "X"].
            if (!modifiedSource(textBoxNew.Name) && getCurrentSource() != null)
            {
                if (getCurrentSource().ModifiedFields.Contains(textBoxNew.Name))
                {
                    getCurrentSource().ModifiedFields.RemoveAt(getCurrentSource().ModifiedFields.IndexOf(textBoxNew.Name) + 1);
                    getCurrentSource().ModifiedFields.Remove(textBoxNew.Name);
                }
            }
            // For a filled or optional field, a field still listed in ModifiedFields or a blank
            // optional field gets the TextBoxBackground resource, and an unlisted field with text
            // gets LightBlue. Authors and Editors colour every box of their list at once.
            if (isRequiredFieldSet(textBoxNew))
            {
                if (getCurrentSource() != null && getCurrentSource().ModifiedFields.Contains(textBoxNew.Name)) //if local value modified, make blue with visual highlight
                {
                    if (textBoxNew.Name == "Authors")
                    {
                        updateAuthorsColour(textBoxNew, "TextBoxBackground");
                    }
                    else if (textBoxNew.Name == "Editors")
                    {
                        updateEditorsColour(textBoxNew, "TextBoxBackground");
                    }
                    else
                    {
                        textBoxNew.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                    }
                }
                else if (textBoxNew.Text.Trim() == "")
                {
                    if (textBoxNew.Name == "Authors")
                    {
                        updateAuthorsColour(textBoxNew, "TextBoxBackground");
                    }
                    else if (textBoxNew.Name == "Editors")
                    {
                        updateEditorsColour(textBoxNew, "TextBoxBackground");
                    }
                    else
                    {
                        textBoxNew.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                    }
                }
                else
                {
                    if (textBoxNew.Name == "Authors")
                    {
                        updateAuthorsColour(textBoxNew, "LightBlue");
                    }
                    else if (textBoxNew.Name == "Editors")
                    {
                        updateEditorsColour(textBoxNew, "LightBlue");
                    }
                    else
                    {
                        textBoxNew.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("LightBlue");
                    }
                }
                // Clears any black caret left from the placeholder state so the default caret
                // returns.
                textBoxNew.CaretBrush = null;
            }
            else
            {
                // For a blank required field, the box tested for Authors or Editors is only one
                // entry, so the whole list is checked. If every box is blank the list shows the
                // placeholder; otherwise the colour follows whether the field is listed in
                // ModifiedFields, and LightBlue is used when no source resolves.
                if (textBoxNew.Name == "Authors")
                {
                    if (checkAuthorsEmpty())
                    {
                        textBoxNew.Background = (Brush)FindResource("PlaceHolderText");
                        textBoxNew.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                        updateAuthorsColour(textBoxNew, "PlaceHolderText");
                    }
                    else if (getCurrentSource() != null)
                    {
                        if (getCurrentSource().ModifiedFields.Contains(textBoxNew.Name))
                        {
                            updateAuthorsColour(textBoxNew, "TextBoxBackground");
                        }
                        else
                        {
                            updateAuthorsColour(textBoxNew, "LightBlue");
                        }
                    }
                    else
                    {
                        updateAuthorsColour(textBoxNew, "LightBlue");
                    }
                }
                else if (textBoxNew.Name == "Editors")
                {
                    if (checkEditorsEmpty())
                    {
                        textBoxNew.Background = (Brush)FindResource("PlaceHolderText");
                        textBoxNew.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                        updateEditorsColour(textBoxNew, "PlaceHolderText");
                    }
                    else if (getCurrentSource() != null)
                    {
                        if (getCurrentSource().ModifiedFields.Contains(textBoxNew.Name))
                        {
                            updateEditorsColour(textBoxNew, "TextBoxBackground");
                        }
                        else
                        {
                            updateEditorsColour(textBoxNew, "LightBlue");
                        }
                    }
                    else
                    {
                        updateEditorsColour(textBoxNew, "LightBlue");
                    }
                }
                else
                {
                    // Any other blank required field shows the PlaceHolderText brush with a black
                    // caret.
                    textBoxNew.Background = (Brush)FindResource("PlaceHolderText");
                    textBoxNew.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                }
            }
        }
    }

    /// <summary>
    /// check if the textbox input is required by the source. used for colour purposes - if not required and incorrect it should be colured grey while blank
    /// </summary>
    private bool isRequiredFieldSet(TextBox textBox)
    {
        // Returns false only for a blank box whose name is required by the source's type. Any
        // text, a name that is not required, a Custom type or no resolvable source gives true.
        // Example: a blank Publisher is false for a Book or Journal but true for a Website.
        if (textBox.Text.Trim() != "")
        {
            return true;
        }
        SourceModel source = getCurrentSource();
        if (source != null)
        {
            switch (source.Type)
            {
                case SourceType.Unspecified:

                    // Whitespace-only text counts as blank because of the Trim above.
                    if (textBox.Name == "Title" || textBox.Name == "Authors" || textBox.Name == "AccessDate")
                    {
                        return false;
                    }
                    break;
                case SourceType.Book:
                    if (textBox.Name == "Title" || textBox.Name == "Authors" || textBox.Name == "Publisher" ||
                        textBox.Name == "PublishDate" || textBox.Name == "AccessDate" || textBox.Name == "SourcePage")
                    {
                        return false;
                    }
                    break;
                case SourceType.Journal:
                    if (textBox.Name == "Title" || textBox.Name == "Authors" || textBox.Name == "Publisher" ||
                        textBox.Name == "JournalName" || textBox.Name == "JournalVolume" || textBox.Name == "JournalIssue" ||
                        textBox.Name == "PublishDate" || textBox.Name == "AccessDate")
                    {
                        return false;
                    }
                    break;
                case SourceType.Website:
                    if (textBox.Name == "Title" || textBox.Name == "AccessDate" || textBox.Name == "WebsiteName" || textBox.Name == "WebsiteUrl")
                    {
                        return false;
                    }
                    break;
                // Custom sources have no required fields, so every blank box counts as set.
                case SourceType.Custom:
                    return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Check if the source provided is actually different from the original source state. 
    /// </summary>
    /// <returns>Returns true if different, and false if not</returns>
    private bool modifiedSource(string property)
    {
        // Finds the snapshot in originalSources and the live copy in the view model's Sources by
        // ID, then compares one property. The baseline is the value stored after the name in the
        // snapshot's ModifiedFields when present, otherwise the snapshot's property. Example:
        // snapshot Title "A" with no pair and live Title "B" gives true; typing "A" again gives
        // false.
        foreach (SourceModel sourceModel in (DataContext as SourceViewModel).originalSources)
        {
            if ((SnippetSource != null && sourceModel.ID == SnippetSource.SourceID) || (Source != null && sourceModel.ID == Source.ID))
            {
                foreach (SourceModel sourceModel2 in (DataContext as SourceViewModel).Sources)
                {
                    if ((SnippetSource != null && sourceModel2.ID == SnippetSource.SourceID) || (Source != null && sourceModel2.ID == Source.ID))
                    {
                        // Returns from the first matching pair, so later duplicates are not
                        // compared. Names outside the switch, such as SourcePage, fall through and
                        // end in false.
                        switch (property)
                        {
                            case "Title":
                                if (sourceModel.ModifiedFields.Contains("Title"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("Title") + 1] != sourceModel2.Title)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.Title != sourceModel2.Title)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "Authors":
                                if (sourceModel.ModifiedFields.Contains("Authors"))
                                {
                                    // Author lists are compared as joined strings from
                                    // authorsConverter rather than element by element.
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("Authors") + 1] != authorsConverter(sourceModel2.Authors))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (authorsConverter(sourceModel.Authors) != authorsConverter(sourceModel2.Authors))
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "Publisher":
                                if (sourceModel.ModifiedFields.Contains("Publisher"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("Publisher") + 1] != sourceModel2.Publisher)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.Publisher != sourceModel2.Publisher)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "PublishDate":
                                if (sourceModel.ModifiedFields.Contains("PublishDate"))
                                {
                                    // A stored baseline is text, so the live date is compared
                                    // through ToString. Without a pair, the two date values are
                                    // compared directly.
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("PublishDate") + 1] != sourceModel2.PublishDate.ToString())
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.PublishDate != sourceModel2.PublishDate)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "SourceLocation":
                                if (sourceModel.ModifiedFields.Contains("SourceLocation"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("SourceLocation") + 1] != sourceModel2.SourceLocation)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.SourceLocation != sourceModel2.SourceLocation)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "AccessDate":
                                if (sourceModel.ModifiedFields.Contains("AccessDate"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("AccessDate") + 1] != sourceModel2.AccessDate.ToString())
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.AccessDate != sourceModel2.AccessDate)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "PublishLocation":
                                if (sourceModel.ModifiedFields.Contains("PublishLocation"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("PublishLocation") + 1] != sourceModel2.PublishLocation)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.PublishLocation != sourceModel2.PublishLocation)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "BookSubtitle":
                                if (sourceModel.ModifiedFields.Contains("BookSubtitle"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("BookSubtitle") + 1] != sourceModel2.BookSubtitle)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.BookSubtitle != sourceModel2.BookSubtitle)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "BookEdition":
                                if (sourceModel.ModifiedFields.Contains("BookEdition"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("BookEdition") + 1] != sourceModel2.BookEdition)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.BookEdition != sourceModel2.BookEdition)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "Editors":
                                if (sourceModel.ModifiedFields.Contains("Editors"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("Editors") + 1] != authorsConverter(sourceModel2.Editors))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (authorsConverter(sourceModel.Editors) != authorsConverter(sourceModel2.Editors))
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "JournalName":
                                if (sourceModel.ModifiedFields.Contains("JournalName"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("JournalName") + 1] != sourceModel2.JournalName)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.JournalName != sourceModel2.JournalName)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "JournalVolume":
                                if (sourceModel.ModifiedFields.Contains("JournalVolume"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("JournalVolume") + 1] != sourceModel2.JournalVolume)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.JournalVolume != sourceModel2.JournalVolume)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "JournalIssue":
                                if (sourceModel.ModifiedFields.Contains("JournalIssue"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("JournalIssue") + 1] != sourceModel2.JournalIssue)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.JournalIssue != sourceModel2.JournalIssue)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "WebsiteName":
                                if (sourceModel.ModifiedFields.Contains("WebsiteName"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("WebsiteName") + 1] != sourceModel2.WebsiteName)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.WebsiteName != sourceModel2.WebsiteName)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            case "WebsiteUrl":
                                if (sourceModel.ModifiedFields.Contains("WebsiteUrl"))
                                {
                                    if (sourceModel.ModifiedFields[sourceModel.ModifiedFields.IndexOf("WebsiteUrl") + 1] != sourceModel2.WebsiteUrl)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                if (sourceModel.WebsiteUrl != sourceModel2.WebsiteUrl)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                        }
                    }
                }
            }
        }


        // Also reached when no snapshot or no live source has the current ID.
        return false;
    }

    /// <summary>
    /// Checks if the source has been modified/introduced. if the source is not already stored in the original sources, store it there so that the modified detection can be done
    /// </summary>
    /// <returns></returns>
    private bool checkIfExistingSource()
    {
        // Returns true as soon as a snapshot with the current ID exists. Otherwise each live
        // source with that ID is copied into originalSources, and the method returns false,
        // including when no live source matched.
        foreach (SourceModel sourceModel in (DataContext as SourceViewModel).originalSources)
        {
            if ((SnippetSource != null && sourceModel.ID == SnippetSource.SourceID) || (Source != null && sourceModel.ID == Source.ID))
            {
                return true;
            }
        }
        foreach (SourceModel sourceModel in (DataContext as SourceViewModel).Sources)
        {
            if ((SnippetSource != null && sourceModel.ID == SnippetSource.SourceID) || (Source != null && sourceModel.ID == Source.ID))
            {
                SourceModel originalSource = sourceModel;
                // ModifiedFields, Authors and Editors are copied into new ObservableCollections so
                // later edits to the live lists do not reach the snapshot. The remaining
                // properties are copied by plain assignment.
                List<String> mods = originalSource.ModifiedFields.ToList();
                ObservableCollection<String> tempList = new ObservableCollection<String>();
                for (int i = 0; i < mods.Count; i++)
                {
                    tempList.Add(mods[i]);
                }
                List<String> authorsList = originalSource.Authors.ToList();
                ObservableCollection<String> tempAuthorsList = new ObservableCollection<String>();
                for (int i = 0; i < authorsList.Count; i++)
                {
                    tempAuthorsList.Add(authorsList[i]);
                }
                List<String> editorList = originalSource.Editors.ToList();
                ObservableCollection<String> tempEditorLists = new ObservableCollection<String>();
                for (int i = 0; i < editorList.Count; i++)
                {
                    tempEditorLists.Add(editorList[i]);
                }
                // Type is not among the copied properties, so the snapshot keeps SourceModel's
                // default for it.
                SourceModel OGSource = new SourceModel()
                {
                    ID = originalSource.ID,
                    Title = originalSource.Title,
                    Authors = tempAuthorsList,
                    Publisher = originalSource.Publisher,
                    PublishDate = originalSource.PublishDate,
                    SourceLocation = originalSource.SourceLocation,
                    AccessDate = originalSource.AccessDate,
                    ModifiedFields = tempList,
                    PublishLocation = originalSource.PublishLocation,
                    BookSubtitle = originalSource.BookSubtitle,
                    BookEdition = originalSource.BookEdition,
                    Editors = tempEditorLists,
                    JournalName = originalSource.JournalName,
                    JournalVolume = originalSource.JournalVolume,
                    JournalIssue = originalSource.JournalIssue,
                    WebsiteName = originalSource.WebsiteName,
                    WebsiteUrl = originalSource.WebsiteUrl,
                };
                (DataContext as SourceViewModel).originalSources.Add(OGSource);
            }
        }
        return false;
    }


    //MARK: type selector

    private void TypeSelector_Loaded(object sender, RoutedEventArgs e)
    {
        updateTypeSelector();
    }

    public void updateTypeSelector()
    {
        // Runs only in type selection mode. The selector's DataContext is the project-level source
        // with the matching ID, so a selection writes to that object.
        if (Source != null && TypeSelectionMode)
        {
            foreach (SourceModel currentSource in Globals.ProjectData.Sources)
            {
                if (currentSource.ID == Source.ID)
                {
                    TypeSelector.DataContext = currentSource;
                    if (Source.Type != SourceType.Custom)
                    {
                        // Custom is offered only when the source already is Custom, so no other
                        // source can be switched to it here.
                        TypeSelector.ItemsSource = Enum.GetValues(typeof(SourceType)).Cast<SourceType>().Where(type => type != SourceType.Custom);
                    }
                    else
                    {
                        TypeSelector.ItemsSource = Enum.GetValues(typeof(SourceType)).Cast<SourceType>();
                    }
                    break;
                }
            }
        }
        else if (SnippetSource != null && TypeSelectionMode)
        {
            foreach (SourceModel currentSource in Globals.ProjectData.Sources)
            {
                if (currentSource.ID == SnippetSource.SourceID)
                {
                    TypeSelector.DataContext = currentSource;
                    // For a snippet, whether Custom is offered follows the snippet's IsCustom flag
                    // rather than the source's Type.
                    if (!SnippetSource.IsCustom)
                    {
                        TypeSelector.ItemsSource = Enum.GetValues(typeof(SourceType)).Cast<SourceType>().Where(type => type != SourceType.Custom);
                    }
                    else
                    {
                        TypeSelector.ItemsSource = Enum.GetValues(typeof(SourceType)).Cast<SourceType>();
                    }
                    break;
                }
            }
        }
    }

    private void TypeSelector_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Marking the wheel event handled ends its route here, so handlers further along do not
        // receive it unless they are registered for handled events.
        e.Handled = true;
    }

    private void TypeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Completeness flags are refreshed at once. The window refresh is queued at
        // ApplicationIdle priority, after pending input and layout work, and Invoke returns only
        // once that work has run.
        updateFields();
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            DependencyObject parent = Parent;
            // Starts from the logical Parent, then walks visual parents until it reaches an
            // element whose Name contains MetadataWindow.
            while (parent != null && !(parent as FrameworkElement).Name.Contains("MetadataWindow"))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent != null)
            {
                // Only when that element is a MetaDataWindow are both of its metadata controls
                // rebuilt, so the type selector and the fields show the newly chosen type.
                MetaDataWindow metaDataWindow = parent as MetaDataWindow;
                if (metaDataWindow != null)
                {
                    //find the metadata window we are going to be closing, and update its text fields and source types to match the current selected source
                    (parent as MetaDataWindow).MetadataTypeSelector.updateSource();
                    (parent as MetaDataWindow).MetadataFields.updateSource();
                }
            }
            // When the main window is showing a PDF viewer, it is given Globals.CurrentSource so
            // its metadata view follows the change.
            if (Globals.MainWindow.currentContent is PdfViewerControl)
            {
                (Globals.MainWindow.currentContent as PdfViewerControl).updateMetadataSource(Globals.CurrentSource);
            }
        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }



    /// <summary>
    /// Resolves the source being edited: Source when set, otherwise the view model's source whose
    /// ID equals the snippet's SourceID, otherwise null. The snippet lookup uses the
    /// SourceViewModel's Sources, so DataContext must be a SourceViewModel.
    /// </summary>
    private SourceModel getCurrentSource()
    {
        if (Source != null)
        {
            return Source;
        }
        else if (SnippetSource != null)
        {
            foreach (SourceModel sourceModel in (DataContext as SourceViewModel).Sources)
            {
                if (sourceModel.ID == SnippetSource.SourceID)
                {
                    return sourceModel;
                }
            }
            return null;
        }
        return null;
    }
    private void Source_Filter(object sender, FilterEventArgs e)
    {
        // Accepts only items whose ID equals the edited source's ID. With neither property set,
        // every item is rejected and sourceControl shows nothing.
        if (Source != null)
        {
            if ((e.Item as SourceModel).ID == Source.ID)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }
        else if (SnippetSource != null)
        {
            if ((e.Item as SourceModel).ID == SnippetSource.SourceID)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }
        else
        {
            e.Accepted = false;
        }
    }

    private string authorsConverter(System.Collections.ObjectModel.ObservableCollection<String> inputCollection)
    {
        // Joins the entries with no separator, for example ["Smith", "Jones"] gives "SmithJones",
        // and an empty collection gives "". The result is used only to store and compare
        // originals.
        string toReturn = "";
        foreach (string authorPart in inputCollection)
        {
            toReturn += authorPart;
        }
        return toReturn;
    }

    //MARK: authors field

    private void authorsControl_Loaded(object sender, RoutedEventArgs e)
    {
        SourceModel? source = getCurrentSource();
        if (source != null)
        {
            Binding authorBinding = new Binding();
            // An empty author list gets one blank entry so the items control renders at least one
            // text box. The binding points at the live collection, so adding or removing entries
            // adds or removes boxes.
            if (source.Authors.Count == 0)
            {
                source.Authors.Add("");
            }
            authorBinding.Source = source.Authors;
            (sender as ItemsControl).SetBinding(ItemsControl.ItemsSourceProperty, authorBinding);
        }
    }

    /// <summary>
    /// Update the background colour of the multiple textboxes of the authors field
    /// </summary>
    private void updateAuthorsColour(TextBox authorBox, string newColour)
    {
        // UpdateLayout runs first so the item containers exist. The method then walks up to the
        // ItemsControl named authorsControl and, for every item, follows first children down to
        // the element whose name contains Authors and paints it.
        UpdateLayout();
        FrameworkElement parent = VisualTreeHelper.GetParent(authorBox) as FrameworkElement;
        while (parent != null && !parent.Name.Contains("authorsControl"))
        {
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }

        if (parent != null)
        {
            ItemsControl authorsControl = parent as ItemsControl;
            for (int i = 0; i < authorsControl.Items.Count; i++)
            {
                var container = authorsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;

                if (container != null)
                {
                    FrameworkElement currentElement = container;
                    while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Authors"))
                    {
                        currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                    }
                    if (currentElement != null)
                    {
                        if (currentElement is TextBox)
                        {
                            // newColour is either a resource key, PlaceHolderText or
                            // TextBoxBackground, or a colour name for BrushConverter such as
                            // LightBlue.
                            if (newColour != "PlaceHolderText" && newColour != "TextBoxBackground")
                            {
                                (currentElement as TextBox).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(newColour);
                            }
                            else if (newColour == "TextBoxBackground")
                            {
                                (currentElement as TextBox).Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                            }
                            else
                            {
                                (currentElement as TextBox).Background = (Brush)FindResource("PlaceHolderText");
                                (currentElement as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                            }

                        }
                    }
                }

            }


        }
    }

    /// <summary>
    /// Dealing with updating the authors information of the source when the user changes the authors field
    /// </summary>
    private void AuthorTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {

        var authorTextBox = (sender as TextBox);
        FrameworkElement parent = VisualTreeHelper.GetParent(authorTextBox) as FrameworkElement;
        FrameworkElement foundTarget = null;

        // Walks up to authorsControl, remembering the outermost ContentPresenter below it, which
        // is the item container.
        while (parent != null && !parent.Name.Contains("authorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {
            ItemsControl authorsControl = parent as ItemsControl;
            if (foundTarget != null)
            {
                // The container's index is the author slot this box edits.
                int objectIndex = authorsControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                if (source != null)
                {
                    if (source.Authors.Count > 0)
                    {
                        // The text is written into that slot of the live list, or appended when
                        // the list is empty. Writing into the ObservableCollection is what keeps
                        // the model in step with the boxes.
                        source.Authors[objectIndex] = authorTextBox.Text;
                    }
                    else
                    {
                        source.Authors.Add(authorTextBox.Text);
                    }
                }
            }
        }
    }

    private void AddAuthor_KeyUp(object sender, KeyEventArgs e)
    {
        Border ancestorBorder = VisualTreeHelper.GetParent((sender as TextBox)) as Border;
        if (e.Key == Key.Return)
        {
            // Enter in the add box calls AddAuthor with the box's parent Border as sender and a
            // synthetic left-button event, matching what a click on that Border passes.
            AddAuthor(ancestorBorder, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }
    }

    /// <summary>
    /// Append an extra textbox - allowing another author to be entered
    /// </summary>
    private void AddAuthor(object sender, MouseButtonEventArgs e)
    {
        // Finds the clicked entry's index the same way AuthorTextBox_TextChanged does.
        FrameworkElement parent = VisualTreeHelper.GetParent((sender as Border)) as FrameworkElement;
        FrameworkElement foundTarget = null;

        while (parent != null && !parent.Name.Contains("authorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {
            ItemsControl authorsControl = parent as ItemsControl;
            if (foundTarget != null)
            {
                int objectIndex = authorsControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                // Inserts a blank author directly after the clicked entry, or appends when the
                // index equals Count. Example: with ["A", "B"], adding from entry 0 gives ["A",
                // "", "B"].
                if (objectIndex != source.Authors.Count)
                {
                    source.Authors.Insert(objectIndex + 1, "");
                }
                else
                {
                    source.Authors.Add("");
                }
            }
        }
        // Recolours every author box after the list changes, so the new blank box gets a colour as
        // well.
        updateAuthorsTextBoxes();
    }

    private void updateAuthorsTextBoxes()
    {
        // Descends through first children of sourceControl's first item container to the element
        // named MetadataPanel.
        UpdateLayout();
        // sourceControl.Items[0] requires the filtered list to hold at least one item.
        FrameworkElement parent = sourceControl.ItemContainerGenerator.ContainerFromItem(sourceControl.Items[0]) as FrameworkElement;
        while (parent != null && VisualTreeHelper.GetChildrenCount(parent) > 0 && !parent.Name.Contains("MetadataPanel"))
        {
            parent = (VisualTreeHelper.GetChild(parent, 0)) as FrameworkElement;
        }
        if (parent != null)
        {
            // Takes MetadataPanel's child 4 and that child's child 1 as the author ItemsControl.
            // These fixed positions tie the method to the XAML order of the panel.
            var authorsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((parent as StackPanel), 4), 1) as ItemsControl;
            if (authorsControl != null)
            {
                foreach (var item in authorsControl.Items)
                {
                    var container = authorsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (container != null)
                    {
                        // UpdateLayout for each item makes sure a newly inserted entry's template
                        // has been generated before its children are read.
                        UpdateLayout();
                        if (VisualTreeHelper.GetChildrenCount(container) > 0)
                        {
                            FrameworkElement currentElement = (VisualTreeHelper.GetChild(container, 0)) as FrameworkElement;
                            while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Authors"))
                            {
                                currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                            }
                            if (currentElement != null)
                            {
                                // Each author box found is recoloured through textBoxUpdated with
                                // loaded=false.
                                textBoxUpdated(currentElement as TextBox, false);
                            }
                        }
                    }
                }
            }
        }
    }

    private bool checkAuthorsEmpty()
    {
        // Returns true unless some author box holds non-blank text, reading the boxes rather than
        // the model. It uses the same panel positions as updateAuthorsTextBoxes.
        UpdateLayout();
        bool empty = true;
        FrameworkElement parent = sourceControl.ItemContainerGenerator.ContainerFromItem(sourceControl.Items[0]) as FrameworkElement;
        while (parent != null && VisualTreeHelper.GetChildrenCount(parent) > 0 && !parent.Name.Contains("MetadataPanel"))
        {
            parent = (VisualTreeHelper.GetChild(parent, 0)) as FrameworkElement;
        }
        if (parent != null)
        {
            try
            {
                var authorsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((parent as StackPanel), 4), 1) as ItemsControl;
                if (authorsControl != null)
                {
                    foreach (var item in authorsControl.Items)
                    {
                        var container = authorsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                        if (container != null)
                        {
                            FrameworkElement currentElement = (VisualTreeHelper.GetChild(container, 0)) as FrameworkElement;
                            while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Authors"))
                            {
                                currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                            }
                            if (currentElement != null)
                            {
                                if ((currentElement as TextBox).Text.Trim() != "")
                                {
                                    empty = false;
                                }
                            }

                        }
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // When the expected child positions are missing, GetChild throws
                // ArgumentOutOfRangeException. The authors then count as empty unless a box
                // already checked had text.
                return empty; //empty is true if the authors are empty
            }
        }
        return empty;
    }

    private void RemoveAuthor_KeyUp(object sender, KeyEventArgs e)
    {
        // Here the sender is a Frame. Its visual parent Border is passed to RemoveAuthor, just as
        // a click on that Border would pass it.
        Border ancestorBorder = VisualTreeHelper.GetParent((sender as Frame)) as Border;
        if (e.Key == Key.Return)
        {
            RemoveAuthor(ancestorBorder, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }
    }

    /// <summary>
    /// Remove a textbox from the authors field - removing an author
    /// </summary>
    private void RemoveAuthor(object sender, MouseButtonEventArgs e)
    {
        // Locates the clicked entry's index through the outermost ContentPresenter below
        // authorsControl.
        FrameworkElement parent = VisualTreeHelper.GetParent((sender as Border)) as FrameworkElement;
        FrameworkElement foundTarget = null;

        while (parent != null && !parent.Name.Contains("authorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {
            ItemsControl authorsControl = parent as ItemsControl;

            if (foundTarget != null)
            {
                int objectIndex = authorsControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                // Removes the entry at the clicked index while more than one remains; the last
                // entry is blanked instead, so one box always stays.
                if (source.Authors.Count > 1)
                {
                    source.Authors.RemoveAt(objectIndex);
                }
                else
                {
                    source.Authors[objectIndex] = "";
                }

                // Finds the snapshot the same way textBoxUpdated does, so the removal can be
                // recorded with the original author text.
                SourceModel? oldSource = null;
                foreach (var sourceInfo in (DataContext as SourceViewModel).originalSources)
                {
                    if (Source != null)
                    {
                        if (sourceInfo.ID == Source.ID)
                        {
                            oldSource = sourceInfo;
                        }
                    }
                    else
                    {
                        if (sourceInfo.ID == SnippetSource.SourceID)
                        {
                            oldSource = sourceInfo;
                        }
                    }

                }

                // Unlike textBoxUpdated, removal records Authors even before any other edit. The
                // later updateAuthorsTextBoxes call can clear that pair again when the list
                // matches its original.
                if (!source.ModifiedFields.Contains("Authors")) 
                {                           
                    source.ModifiedFields.Add("Authors");
                    // The old original value is copied when "Authors" is followed by another
                    // entry in the snapshot's list. If "Authors" is absent, the snapshot's own
                    // authors are stored. An empty string is added otherwise, which keeps the
                    // name/value pairing.
                    if (oldSource.ModifiedFields.Contains("Authors") && (oldSource.ModifiedFields.IndexOf("Authors") != oldSource.ModifiedFields.Count - 1))
                    {
                        source.ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Authors") + 1]);
                    }
                    else
                    {
                        source.ModifiedFields.Add(oldSource.ModifiedFields.Contains("Authors") ? "" : authorsConverter(oldSource.Authors));
                    }
                }
            }
        }
        // Recolours the remaining author boxes.
        updateAuthorsTextBoxes();
    }

    //MARK: editors field handling

    private void editorsControl_Loaded(object sender, RoutedEventArgs e)
    {
        SourceModel? source = getCurrentSource();
        if (source != null)
        {
            Binding editorBinding = new Binding();
            // Same as authorsControl_Loaded, for the Editors collection.
            if (source.Editors.Count == 0)
            {
                source.Editors.Add("");
            }
            editorBinding.Source = source.Editors;
            (sender as ItemsControl).SetBinding(ItemsControl.ItemsSourceProperty, editorBinding);
        }
    }

    private void updateEditorsColour(TextBox editorBox, string newColour)
    {
        // Mirrors updateAuthorsColour for editorsControl and names containing Editors, except that
        // the placeholder caret is set to Transparent rather than black.
        UpdateLayout();
        FrameworkElement parent = VisualTreeHelper.GetParent(editorBox) as FrameworkElement;
        while (parent != null && !parent.Name.Contains("editorsControl"))
        {
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }

        if (parent != null)
        {
            ItemsControl editorsControl = parent as ItemsControl;
            for (int i = 0; i < editorsControl.Items.Count; i++)
            {
                var container = editorsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;

                if (container != null)
                {
                    FrameworkElement currentElement = container;
                    while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Editors"))
                    {
                        currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                    }
                    if (currentElement != null)
                    {
                        if (newColour != "PlaceHolderText" && newColour != "TextBoxBackground")
                        {
                            (currentElement as TextBox).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(newColour);
                        }
                        else if (newColour == "TextBoxBackground")
                        {
                            (currentElement as TextBox).Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                        }
                        else
                        {
                            (currentElement as TextBox).Background = (Brush)FindResource("PlaceHolderText");
                            (currentElement as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Dealing with updating the editor information of the source when the user changes the editor field
    /// </summary>
    private void EditorTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {

        var textBox = (sender as TextBox);
        FrameworkElement parent = VisualTreeHelper.GetParent(textBox) as FrameworkElement;
        FrameworkElement foundTarget = null;

        // Same container lookup as AuthorTextBox_TextChanged; the text is written into the
        // matching slot of Editors.
        while (parent != null && !parent.Name.Contains("editorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {
            ItemsControl editorControl = parent as ItemsControl;
            if (foundTarget != null)
            {
                int objectIndex = editorControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                if (source.Editors.Count > 0)
                {
                    source.Editors[objectIndex] = textBox.Text;
                }
                else
                {
                    source.Editors.Add(textBox.Text);
                }
            }
        }
    }

    private void AddEditor_KeyUp(object sender, KeyEventArgs e)
    {
        // Enter in the add box forwards to AddEditor as a click on the parent Border.
        Border ancestorBorder = VisualTreeHelper.GetParent((sender as TextBox)) as Border;
        if (e.Key == Key.Return)
        {
            AddEditor(ancestorBorder, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }
    }

    /// <summary>
    /// Append an extra textbox - allowing another Editor to be entered
    /// </summary>
    private void AddEditor(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement parent = VisualTreeHelper.GetParent((sender as Border)) as FrameworkElement;
        FrameworkElement foundTarget = null;

        while (parent != null && !parent.Name.Contains("editorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {

            ItemsControl editorsControl = parent as ItemsControl;

            if (foundTarget != null)
            {
                int objectIndex = editorsControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                // Inserts a blank editor after the clicked entry, or appends when the index equals
                // Count, and then recolours all editor boxes.
                if (objectIndex != source.Editors.Count)
                {
                    source.Editors.Insert(objectIndex + 1, "");
                }
                else
                {
                    source.Editors.Add("");
                }
            }
        }
        updateEditorsTextBoxes();
    }

    private void updateEditorsTextBoxes()
    {
        // Follows the same walk as updateAuthorsTextBoxes but takes MetadataPanel's child 12 and
        // its child 1. The variable named authorsControl here holds the editor list.
        UpdateLayout();
        FrameworkElement parent = sourceControl.ItemContainerGenerator.ContainerFromItem(sourceControl.Items[0]) as FrameworkElement;
        while (parent != null && VisualTreeHelper.GetChildrenCount(parent) > 0 && !parent.Name.Contains("MetadataPanel"))
        {
            parent = (VisualTreeHelper.GetChild(parent, 0)) as FrameworkElement;
        }
        if (parent != null)
        {
            var authorsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((parent as StackPanel), 12), 1) as ItemsControl;
            if (authorsControl != null)
            {
                foreach (var item in authorsControl.Items)
                {
                    var container = authorsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (container != null)
                    {
                        UpdateLayout();
                        if (VisualTreeHelper.GetChildrenCount(container) > 0)
                        {
                            FrameworkElement currentElement = (VisualTreeHelper.GetChild(container, 0)) as FrameworkElement;
                            while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Editors"))
                            {
                                currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                            }
                            if (currentElement != null)
                            {
                                textBoxUpdated(currentElement as TextBox, false);
                            }
                        }

                    }
                }
            }
        }
    }


    private bool checkEditorsEmpty()
    {
        // Returns true unless some editor box holds non-blank text, using the same panel positions
        // as updateEditorsTextBoxes.
        UpdateLayout();
        bool empty = true;
        FrameworkElement parent = sourceControl.ItemContainerGenerator.ContainerFromItem(sourceControl.Items[0]) as FrameworkElement;
        while (parent != null && VisualTreeHelper.GetChildrenCount(parent) > 0 && !parent.Name.Contains("MetadataPanel"))
        {
            parent = (VisualTreeHelper.GetChild(parent, 0)) as FrameworkElement;
        }
        if (parent != null)
        {
            var authorsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild((parent as StackPanel), 12), 1) as ItemsControl;
            if (authorsControl != null)
            {
                foreach (var item in authorsControl.Items)
                {
                    var container = authorsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    if (container != null)
                    {
                        FrameworkElement currentElement = (VisualTreeHelper.GetChild(container, 0)) as FrameworkElement;
                        while (currentElement != null && VisualTreeHelper.GetChildrenCount(currentElement) > 0 && !currentElement.Name.Contains("Editors"))
                        {
                            currentElement = (VisualTreeHelper.GetChild(currentElement, 0)) as FrameworkElement;
                        }
                        if (currentElement != null)
                        {
                            if ((currentElement as TextBox).Text.Trim() != "")
                            {
                                empty = false;
                            }
                        }

                    }
                }
            }
        }
        return empty;
    }

    private void RemoveEditor_KeyUp(object sender, KeyEventArgs e)
    {
        // The sender is a Frame, and its parent Border is passed to RemoveEditor as on a click.
        Border ancestorBorder = VisualTreeHelper.GetParent((sender as Frame)) as Border;
        if (e.Key == Key.Return)
        {
            RemoveEditor(ancestorBorder, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }
    }

    /// <summary>
    /// Remove a textbox from the editors field - removing an editor
    /// </summary>
    private void RemoveEditor(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement parent = VisualTreeHelper.GetParent((sender as Border)) as FrameworkElement;
        FrameworkElement foundTarget = null;

        while (parent != null && !parent.Name.Contains("editorsControl"))
        {
            if (parent.ToString().Contains("ContentPresenter"))
            {
                foundTarget = parent;
            }
            parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        }
        if (parent != null)
        {
            ItemsControl editorsControl = parent as ItemsControl;

            if (foundTarget != null)
            {
                int objectIndex = editorsControl.ItemContainerGenerator.IndexFromContainer(foundTarget);
                var source = getCurrentSource();
                // Removes the clicked editor or blanks the last one, keeping one box.
                if (source.Editors.Count > 1)
                {
                    source.Editors.RemoveAt(objectIndex);
                }
                else
                {
                    source.Editors[objectIndex] = "";
                }

                SourceModel? oldSource = null;
                foreach (var sourceInfo in (DataContext as SourceViewModel).originalSources)
                {
                    if (Source != null)
                    {
                        if (sourceInfo.ID == Source.ID)
                        {
                            oldSource = sourceInfo;
                        }
                    }
                    else
                    {
                        if (sourceInfo.ID == SnippetSource.SourceID)
                        {
                            oldSource = sourceInfo;
                        }
                    }

                }

                // Records Editors the same way RemoveAuthor records Authors: the name, then the
                // snapshot's stored value, or the snapshot's joined editors when its list has no
                // Editors entry, or an empty string when Editors is its final entry.
                if (!source.ModifiedFields.Contains("Editors"))
                {
                    source.ModifiedFields.Add("Editors");
                    if (oldSource.ModifiedFields.Contains("Editors") && (oldSource.ModifiedFields.IndexOf("Editors") != oldSource.ModifiedFields.Count - 1))
                    {
                        source.ModifiedFields.Add(oldSource.ModifiedFields[oldSource.ModifiedFields.IndexOf("Editors") + 1]);
                    }
                    else
                    {
                        source.ModifiedFields.Add(oldSource.ModifiedFields.Contains("Editors") ? "" : authorsConverter(oldSource.Editors));
                    }
                }
            }
        }
        updateEditorsTextBoxes();
    }

    //MARK: Search button functionality


    private void SearchButton_KeyUp(object sender, KeyEventArgs e)
    {
        // The sender Frame sits two visual levels under a Viewbox whose logical parent Border is
        // the button. That border's outline is cleared before the search runs as a click.
        Border ancestorBorder = ((VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(sender as Frame)) as Viewbox).Parent as Border);
        if (e.Key == Key.Return)
        {
            ancestorBorder.BorderThickness = new Thickness(0);

            SearchButton_MouseUp(ancestorBorder, new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, 0, MouseButton.Left));
        }
    }

    private void SearchButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        SourceModel inputSource = getCurrentSource();             //Get source UI is attached to
        // Opens the reference search dialog for the source's current type with this control's
        // window as owner.
        var refWindow = new ReferencesWindow(inputSource.Type)    //create a references window of the same type as the source - type matters
        {
            Owner = Window.GetWindow(this)                          //give control back to the original window once finished
        };
        // The owning window is hidden while the dialog is open; ShowDialog blocks until the dialog
        // closes.
        refWindow.Owner.Hide();


        var result = refWindow.ShowDialog();
        ReferenceManagerSourceObject? refSource = refWindow.Result;
        // Waits 100 ms on the UI thread before showing the owner again.
        Thread.Sleep(100);
        refWindow.Owner.Show();

        // Only a dialog result of true with a returned reference replaces the source's data. On
        // cancel the source is unchanged, but the view is still refreshed below.
        if (result == true && refSource != null && refSource != null && inputSource != null)
        {


            // Maps the library's type onto the model's type: Book and Journal map directly, while
            // Unspecified, Miscellaneous and any other value become Unspecified.
            switch (refSource.Type)      //switch on the return value, and process accordingly
            {
                case ReferenceManagerDll.SourceType.Book:
                    inputSource.Type = Models.SourceType.Book;
                    break;
                case ReferenceManagerDll.SourceType.Unspecified:
                    inputSource.Type = Models.SourceType.Unspecified;
                    break;
                case ReferenceManagerDll.SourceType.Journal:
                    inputSource.Type = Models.SourceType.Journal;
                    break;
                case ReferenceManagerDll.SourceType.Miscellaneous:
                    inputSource.Type = Models.SourceType.Unspecified;
                    break;
                default:
                    inputSource.Type = Models.SourceType.Unspecified;
                    break;
            }
            // Every citation field is overwritten with the reference values, blank ones included.
            inputSource.Title = refSource.Title;
            // Lists are rebuilt as new ObservableCollections, so Authors, Editors and
            // ModifiedFields point to new collections after a search.
            List<string> refAuthors = new List<string>(refSource.Authors);
            ObservableCollection<String> tempAuthorsList = new ObservableCollection<String>();
            for (int i = 0; i < refAuthors.Count; i++)
            {
                tempAuthorsList.Add(refAuthors[i]);
            }
            inputSource.Authors = tempAuthorsList;

            inputSource.JournalName = refSource.JournalName;
            inputSource.JournalIssue = refSource.Issue;
            inputSource.JournalVolume = refSource.Volume;

            inputSource.Publisher = refSource.Publisher;

            inputSource.PublishDate = refSource.PublishedDate;


            // The access date becomes the current time and the website name is cleared.
            inputSource.AccessDate = DateTime.Now;
            inputSource.PublishLocation = refSource.CityPublished;
            inputSource.BookEdition = refSource.Edition;
            inputSource.WebsiteUrl = refSource.URL;

            inputSource.BookSubtitle = refSource.Subtitle;
            inputSource.WebsiteName = String.Empty;

            ObservableCollection<String> tempEditorList = new ObservableCollection<String>();
            for (int i = 0; i < refSource.Editors.Count; i++)
            {
                tempEditorList.Add(refSource.Editors[i]);
            }
            inputSource.Editors = tempEditorList;
            ObservableCollection<String> tempModifiedFields = new ObservableCollection<String>();
            for (int i = 0; i < refSource.ModifiedFields.Count; i++)
            {
                tempModifiedFields.Add(refSource.ModifiedFields[i]);
            }


            // ModifiedFields is replaced with the reference's own list, and then
            // refreshOrigrinalSources is called on the view model.
            inputSource.ModifiedFields = tempModifiedFields;
            (DataContext as SourceViewModel).refreshOrigrinalSources();
        }
        // Runs in both outcomes, rebinding the list and refreshing the flags, the type selector
        // and visibility.
        updateSource();
    }

    //MARK: window functionality

    private void SourceWindow_Closing(object sender, CancelEventArgs e)
    {
        // When the closing window's Frame shows a BookDataPage, matched through the ToString text,
        // that page's SourceObject is removed from the project's sources.
        if((((sender as Window).Content as Frame).Content).ToString().Contains("BookDataPage"))
        {
            SourceModel source = ((((sender as Window).Content as Frame).Content) as BookDataPage).SourceObject;
            Globals.ProjectData.Sources.Remove(source);
        }
    }

    private void CenterWindow(object sender, SizeChangedEventArgs e)
    {
        // Skips events where the size did not change. Otherwise the window is centred on the
        // primary screen; for example, an 800-wide window on a 1920-wide screen gets Left = (1920
        // - 800) / 2 = 560.
        if (e.PreviousSize == e.NewSize)
        {
            return;
        }
        (sender as Window).Left = ((SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2);
        (sender as Window).Top = ((SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2);
    }

    //MARK: button Functionality

    private void buttonGotFocus(object sender, RoutedEventArgs e)
    {
        // Button frames sit in a Viewbox inside a Border. Focus shows a 1-unit black outline on
        // that Border.
        Border ancestorBorder = (((sender as Frame).Parent as Viewbox).Parent as Border);
        ancestorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
        ancestorBorder.BorderThickness = new Thickness(1);
    }

    private void buttonLostFocus(object sender, RoutedEventArgs e)
    {
        // Sets the outline thickness back to 0, which hides the border even though its brush stays
        // black.
        Border ancestorBorder = (((sender as Frame).Parent as Viewbox).Parent as Border);
        ancestorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
        ancestorBorder.BorderThickness = new Thickness(0);
    }

    private void ToolTip_Loaded(object sender, RoutedEventArgs e)
    {
        // ShowDuration is in milliseconds, so the tooltip stays open for up to 120 seconds.
        ToolTipService.SetShowDuration(sender as FrameworkElement, 120000);
    }
}
