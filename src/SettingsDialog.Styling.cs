/*
 * Builds the look of the settings window. One method picks six brushes for the chosen theme and
 * writes them into the window's resources, under both the settings keys and the standard system
 * color keys, so every control that looks them up by resource reference repaints each time the
 * method runs again. The helpers create tabs, headings with an icon and an optional help button,
 * and font rows of one fixed height, and they bind their colors to those same keys. A template
 * built in code gives the guide expander a toggle header with a chevron and a body that stays
 * collapsed until expanded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed partial class DesktopClock : Window {
    // Applies the theme palette consumed by the XAML resources and replaces the system defaults.
    private void ApplySettingsThemePalette(Window window, SettingsTheme effectiveTheme) {
        // Night counts as dark as well as seasonal, so it takes its colors from the palette table
        // below but still gets the black switch thumb set at the end.
        bool dark = (effectiveTheme == SettingsTheme.Dark || effectiveTheme == SettingsTheme.Night);
        // Default palette: dark themes use brushes from GrayBrush with equal channels, and any
        // other theme uses the live system brushes; the seasonal block below may replace all six.
        var panel = dark ? GrayBrush(0x1E) : SystemColors.ControlBrush;
        var card = dark ? GrayBrush(0x2B) : SystemColors.WindowBrush;
        var border = dark ? GrayBrush(0x58) : SystemColors.ControlDarkBrush;
        var text = dark ? Brushes.WhiteSmoke : SystemColors.WindowTextBrush;
        var hover = dark ? GrayBrush(0x40) : SystemColors.GradientInactiveCaptionBrush;
        var accent = dark ? Brushes.LightSkyBlue : SystemColors.HighlightBrush;
        // The seven seasonal and time-of-day themes, Spring to Night in enum order, use their own
        // background/text pairs instead of the system or dark palette.
        if (effectiveTheme >= SettingsTheme.Spring && effectiveTheme <= SettingsTheme.Night) {
            // Each row holds six color strings in a fixed order (panel, card, border, text, hover,
            // accent), matching the assignments below; the row count must equal the number of enum
            // values from Spring to Night.
            string[][] palettes = {
                new[]{"#FFF3F6","#FFFFFF","#D5A3B4","#482737","#F8DDE7","#A52D5D"},
                new[]{"#D4E8D5","#E9F4E7","#7EAB83","#1D402A","#BDDABB","#2F7544"},
                new[]{"#FCF1E4","#FFFBF5","#C4A07A","#4A3021","#F5DFC7","#99501C"},
                new[]{"#EDF2FA","#F9FBFF","#A9B9D2","#25374F","#DAE5F5","#3B5F98"},
                new[]{"#DDEFFF","#F1F8FF","#90B5D4","#203F58","#C3E1FA","#22689A"},
                new[]{"#FFE5C2","#FFF4E5","#CC9A60","#573316","#FAD3A0","#9B4B0E"},
                new[]{"#251C38","#34274A","#6D5888","#F1E9FF","#483560","#C49AF1"}
            };
            // The row index is the theme's offset from Spring, so Spring gives 0 and Night gives
            // 6; this relies on the seasonal values being contiguous in the enum.
            var selectedPalette = palettes[(int)effectiveTheme - (int)SettingsTheme.Spring];
            // ThemeBrush parses and freezes each brush, so a malformed string in the table throws
            // here rather than later.
            panel = ThemeBrush(selectedPalette[0]);
            card = ThemeBrush(selectedPalette[1]);
            border = ThemeBrush(selectedPalette[2]);
            text = ThemeBrush(selectedPalette[3]);
            hover = ThemeBrush(selectedPalette[4]);
            accent = ThemeBrush(selectedPalette[5]);
        }
        // The shared style dictionary is parsed only while the window has no merged dictionaries,
        // so later calls for a theme change reuse it and only swap the brushes below; if any other
        // dictionary were merged first, these styles would never be added.
        if (window.Resources.MergedDictionaries.Count == 0) {
            window.Resources.MergedDictionaries.Add((ResourceDictionary)System.Windows.Markup.XamlReader.Parse(SettingsStyles));
        }
        // Replacing a resource entry updates every element that references the key through
        // SetResourceReference or a dynamic resource, which is how a theme change reaches controls
        // that are already built; ShowHelp also uses SettingsHover to mark a guide section.
        window.Resources["SettingsHover"] = hover;
        window.Resources["SettingsAccent"] = accent;
        window.Resources["SettingsSwitchThumbOn"] = dark ? Brushes.Black : Brushes.White;
        window.Resources[SettingsPanelBrushKey] = panel; window.Resources[SettingsCardBrushKey] = card;
        window.Resources[SettingsBorderBrushKey] = border; window.Resources[SettingsTextBrushKey] = text;
        // Overriding the system color keys in the window's own resources makes standard control
        // templates inside this window resolve to the theme brushes instead of the desktop colors;
        // the light and dark control edge keys both map to the single border brush.
        window.Resources[SystemColors.WindowBrushKey] = card;
        window.Resources[SystemColors.WindowTextBrushKey] = text;
        window.Resources[SystemColors.ControlBrushKey] = panel;
        window.Resources[SystemColors.ControlTextBrushKey] = text;
        window.Resources[SystemColors.ControlDarkBrushKey] = border;
        window.Resources[SystemColors.ControlLightBrushKey] = border;
        window.Resources[SystemColors.ControlLightLightBrushKey] = card;
    }
    /// <summary>
    /// Converts a color string in the #RRGGBB form into a brush and freezes it, which makes the
    /// brush read-only and shareable; the conversion throws on text the color converter cannot
    /// parse.
    /// </summary>
    private static SolidColorBrush ThemeBrush(string hex) {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze(); return brush;
    }
    /// <summary>
    /// Gives every child of the row the same 32-pixel height and minimum height, the same margin
    /// and vertical centering, so mixed controls line up; the foreach cast requires each child to
    /// be a FrameworkElement, and check boxes also get wider padding.
    /// </summary>
    private static void AlignFontControls(Panel panel) {
        foreach (FrameworkElement child in panel.Children) {
            child.Height = child.MinHeight = 32;
            child.Margin = new Thickness(0, 3, 8, 3); child.VerticalAlignment = VerticalAlignment.Center;
            var check = child as CheckBox; if (check != null) check.Padding = new Thickness(12, 4, 12, 4);
        }
    }
    /// <summary>
    /// Returns an unfrozen brush whose red, green and blue channels all equal the given level.
    /// </summary>
    private static SolidColorBrush GrayBrush(byte level) {
        return new SolidColorBrush(Color.FromRgb(level, level, level));
    }
    /// <summary>
    /// Creates a tab whose content is a scrollable stack panel and returns that panel for the
    /// caller to fill; the scroll bar appears only when the content is taller than the tab.
    /// </summary>
    private static StackPanel AddSettingsTab(TabControl tabs, string title)
    {
        var panel = new StackPanel{Margin = new Thickness(16,8,16,16)};
        var tab = new TabItem {
            Header = title, Padding = new Thickness(5,7,5,7),
            Content = new ScrollViewer {Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto}
        };
        // Resource references, rather than fixed brushes, let the tab follow later theme changes
        // made by ApplySettingsThemePalette.
        tab.SetResourceReference(Control.BackgroundProperty, SettingsPanelBrushKey);
        tab.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        tabs.Items.Add(tab);
        return panel;
    }
    private void SettingsHeading(Panel panel, string title, string helpTopic = null)
    {
        // The icon path is chosen by comparing the title with each L result in turn; a title with
        // no match leaves the geometry null.
        string geometry = null;
        if (title == L("日付", "Date")) geometry = "M5,5 H19 Q21,5 21,7 V19 Q21,21 19,21 H5 Q3,21 3,19 V7 Q3,5 5,5 M7,3 V7 M17,3 V7 M3,10 H21 M7,14 H9 M12,14 H14 M7,18 H9 M12,18 H14"; // calendar-days
        else if (title == L("時刻", "Time")) geometry = "M12,3 A9,9 0 1 1 11.999,3 M12,7 V12 L16,15"; // clock
        else if (title == L("時計の外観", "Clock appearance")) geometry = "M12,3 C6,3 3,7 3,12 C3,17 7,21 12,21 H14 C16,21 17,19 15,17 C14,15 16,14 18,14 H19 C22,14 22,10 20,7 C18,4 15,3 12,3 M7,9 A1,1 0 1 1 6.999,9 M11,6 A1,1 0 1 1 10.999,6 M16,7 A1,1 0 1 1 15.999,7 M6,14 A1,1 0 1 1 5.999,14"; // palette
        else if (title == L("アラーム", "Alarms")) geometry = "M6,10 Q6,5 12,5 Q18,5 18,10 V15 L20,18 H4 L6,15 Z M10,21 H14 M12,3 V5"; // bell
        else if (title == L("プリセット", "Presets")) geometry = "M3,8 V5 H10 L13,8 H21 V20 H3 Z M3,10 H21"; // folder-open
        else if (title == L("お気に入り", "Favorites")) geometry = "M12,3 L14.8,8.8 L21,9.7 L16.5,14.1 L17.6,20.5 L12,17.5 L6.4,20.5 L7.5,14.1 L3,9.7 L9.2,8.8 Z"; // star
        else if (title == L("言語", "Language")) geometry = "M12,3 A9,9 0 1 1 11.999,3 M3,12 H21 M12,3 C6,7 6,17 12,21 C18,17 18,7 12,3 M5,7 H19 M5,17 H19"; // globe
        else if (title == L("名前の表示", "Name bar")) geometry = "M4,4 H20 Q21,4 21,5 V19 Q21,20 20,20 H4 Q3,20 3,19 V5 Q3,4 4,4 M8,7 A2,2 0 1 1 7.999,7 M5,16 Q8,11 11,16 M14,8 H18 M14,12 H18 M14,16 H17"; // photo
        else if (title == L("設定の初期化", "Reset settings")) geometry = "M5,8 A8,8 0 1 1 4,14 M5,3 V8 H10"; // rotate-ccw
        else if (title == L("操作方法", "User guide")) geometry = "M3,4 H8 Q11,4 12,7 Q13,4 16,4 H21 V20 H16 Q13,20 12,22 Q11,20 8,20 H3 Z M12,7 V22 M6,8 H8 M6,12 H9 M15,8 H18 M15,12 H18"; // book-2
        var text = new SettingsHeadingText(geometry){
            Text=title, FontSize=19, FontWeight=FontWeights.Bold, Margin=new Thickness(0,14,0,6)
        };
        text.SetResourceReference(TextBlock.ForegroundProperty, SettingsTextBrushKey);
        // The row takes over the text's margin and the text's own margin is then cleared, so the
        // spacing above and below applies to the whole row, help button included, and text and
        // button stay centered on one line.
        var heading = new StackPanel{Orientation=Orientation.Horizontal, Margin=text.Margin};
        text.Margin = new Thickness(0); text.VerticalAlignment = VerticalAlignment.Center;
        heading.Children.Add(text);
        // An explicit topic wins over the title lookup; when both are null no help button is
        // added, which is the case for the user guide heading unless a topic is passed.
        string resolvedHelpTopic = helpTopic ?? HelpTopicForHeading(title);
        if (resolvedHelpTopic != null) heading.Children.Add(CreateHelpButton(title, resolvedHelpTopic));
        panel.Children.Add(heading);
    }
    // The template keeps the header in normal layout so only the expanded guide changes the height.
    private static ControlTemplate CreateManualExpanderTemplate()
    {
        // The root stack panel holds two parts: the toggle header, which gets its own template
        // further down, and the body presenter, which is appended last so it sits below the
        // header.
        var root = new FrameworkElementFactory(typeof(StackPanel));
        var header = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
        header.Name="GuideHeader"; header.SetValue(FrameworkElement.MinHeightProperty,44.0);
        header.SetValue(FrameworkElement.MarginProperty,new Thickness(0,10,0,4));
        header.SetValue(Control.PaddingProperty,new Thickness(12,8,12,8));
        header.SetValue(Control.HorizontalContentAlignmentProperty,HorizontalAlignment.Left);
        header.SetValue(Control.VerticalContentAlignmentProperty,VerticalAlignment.Center);
        header.SetValue(FrameworkElement.CursorProperty,System.Windows.Input.Cursors.Hand);
        header.SetResourceReference(Control.ForegroundProperty,SettingsTextBrushKey);
        header.SetResourceReference(Control.BackgroundProperty,SettingsCardBrushKey);
        header.SetResourceReference(Control.BorderBrushProperty,SettingsBorderBrushKey);
        header.SetValue(System.Windows.Automation.AutomationProperties.NameProperty,
                        L("操作方法の開閉", "Expand or collapse the guide"));
        header.SetValue(FrameworkElement.ToolTipProperty,
                        L("操作方法の開閉", "Expand or collapse the guide"));
        // Within the expander template, TemplatedParent is the expander, so the header shows its
        // Header, and the two-way IsChecked binding both reflects and sets IsExpanded; clicking
        // the header is what opens and closes the guide.
        header.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("Header")
         { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        header.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                          new System.Windows.Data.Binding("IsExpanded") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent,
                                                                        Mode=System.Windows.Data.BindingMode.TwoWay });
        var frame = new FrameworkElementFactory(typeof(Border)); frame.Name="GuideFrame";
        frame.SetValue(Border.CornerRadiusProperty,new CornerRadius(4));
        frame.SetValue(Border.BorderThicknessProperty,new Thickness(1));
        // These bindings sit inside the toggle's own template, so TemplatedParent here is the
        // toggle button, whose background and border come from the card and border resources set
        // on it above.
        frame.SetBinding(Border.BorderBrushProperty,new System.Windows.Data.Binding("BorderBrush") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        frame.SetBinding(Border.BackgroundProperty,new System.Windows.Data.Binding("Background") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        var content = new FrameworkElementFactory(typeof(DockPanel));
        // Keep the arrow on the right even in a right-to-left UI.
        content.SetValue(FrameworkElement.FlowDirectionProperty, FlowDirection.LeftToRight);
        // The toggle's Padding becomes the inner margin of the dock panel, which gives the
        // 12,8,12,8 spacing inside the frame.
        content.SetBinding(FrameworkElement.MarginProperty,new System.Windows.Data.Binding("Padding") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        var state = new FrameworkElementFactory(typeof(Border)); state.Name="GuideStateIndicator";
        // Docked right and added before the label, the round state marker keeps its place, while
        // the label, as the dock panel's last child, fills the remaining width.
        state.SetValue(DockPanel.DockProperty, Dock.Right);
        state.SetValue(FrameworkElement.WidthProperty, 18.0); state.SetValue(FrameworkElement.HeightProperty, 18.0);
        state.SetValue(FrameworkElement.MarginProperty,new Thickness(12,0,0,0));
        state.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
        state.SetValue(UIElement.IsHitTestVisibleProperty,false);
        state.SetValue(Border.CornerRadiusProperty,new CornerRadius(9));
        state.SetValue(Border.BorderThicknessProperty,new Thickness(1));
        state.SetBinding(Border.BorderBrushProperty,new System.Windows.Data.Binding("Foreground") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        var chevron = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path)); chevron.Name="GuideChevron";
        chevron.SetValue(FrameworkElement.WidthProperty,16.0); chevron.SetValue(FrameworkElement.HeightProperty,16.0);
        chevron.SetValue(FrameworkElement.HorizontalAlignmentProperty,HorizontalAlignment.Center);
        chevron.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
        chevron.SetValue(System.Windows.Shapes.Shape.StrokeThicknessProperty,1.4);
        chevron.SetValue(System.Windows.Shapes.Shape.StrokeStartLineCapProperty,System.Windows.Media.PenLineCap.Round);
        chevron.SetValue(System.Windows.Shapes.Shape.StrokeEndLineCapProperty,System.Windows.Media.PenLineCap.Round);
        chevron.SetValue(System.Windows.Shapes.Shape.StrokeLineJoinProperty,System.Windows.Media.PenLineJoin.Round);
        chevron.SetBinding(System.Windows.Shapes.Shape.StrokeProperty,new System.Windows.Data.Binding("Foreground") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        // In the closed state the chevron points down; the open trigger below swaps in the
        // mirrored path, which points up.
        chevron.SetValue(System.Windows.Shapes.Path.DataProperty,System.Windows.Media.Geometry.Parse("M4,6 L8,10 L12,6"));
        state.AppendChild(chevron); content.AppendChild(state);
        var labelContent = new FrameworkElementFactory(typeof(ContentPresenter));
        // The label takes back the toggle's flow direction, so right-to-left text still reads
        // correctly while the dock panel around it stays left-to-right.
        labelContent.SetBinding(FrameworkElement.FlowDirectionProperty,new System.Windows.Data.Binding("FlowDirection") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        labelContent.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
        content.AppendChild(labelContent);
        frame.AppendChild(content);
        var headerTemplate = new ControlTemplate(typeof(System.Windows.Controls.Primitives.ToggleButton)) {
            VisualTree=frame };
        // Hover, keyboard focus and the checked state each thicken the frame border from 1 to 2;
        // each trigger reaches the frame through its template name GuideFrame.
        foreach (var dependency in new[]{System.Windows.Controls.Primitives.ToggleButton.IsMouseOverProperty, System.Windows.Controls.Primitives.ToggleButton.IsKeyboardFocusedProperty, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty}) {
            var highlight = new Trigger { Property=dependency, Value=true };
            highlight.Setters.Add(new Setter(Border.BorderThicknessProperty,new Thickness(2),"GuideFrame"));
            headerTemplate.Triggers.Add(highlight);
        }
        var open = new Trigger { Property=System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, Value=true };
        open.Setters.Add(new Setter(System.Windows.Shapes.Path.DataProperty,
                          System.Windows.Media.Geometry.Parse("M4,10 L8,6 L12,10"),"GuideChevron")); // up
        headerTemplate.Triggers.Add(open);
        header.SetValue(Control.TemplateProperty,headerTemplate);
        root.AppendChild(header);
        var body = new FrameworkElementFactory(typeof(ContentPresenter)); body.Name="GuideBody";
        // The body starts collapsed and becomes visible only through the IsExpanded trigger on the
        // expander template, apart from the header's own triggers.
        body.SetValue(UIElement.VisibilityProperty,Visibility.Collapsed);
        body.SetBinding(ContentPresenter.ContentProperty,new System.Windows.Data.Binding("Content") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        body.SetBinding(ContentPresenter.ContentTemplateProperty,new System.Windows.Data.Binding("ContentTemplate") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        root.AppendChild(body);
        var expanderTemplate = new ControlTemplate(typeof(Expander)){VisualTree=root};
        var showBody = new Trigger { Property=Expander.IsExpandedProperty, Value=true };
        showBody.Setters.Add(new Setter(UIElement.VisibilityProperty,Visibility.Visible,"GuideBody"));
        expanderTemplate.Triggers.Add(showBody);
        return expanderTemplate;
    }
}
