/*
 * Connects section headings to the user guide. A heading title maps to a topic key, the help
 * button built for it calls ShowHelp with that key, and ShowHelp opens the guide, switches tabs,
 * highlights the matching target and scrolls it into view once layout has run.
 * highlightedHelpTarget tracks the one highlighted target, and a counter drops the deferred
 * scrolls left over from older clicks. The last two helpers add an action button and a
 * switch-styled check box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

internal sealed partial class DesktopClock : Window {
    /// <summary>
    /// The keys returned here must match keys in helpTargets for ShowHelp to act; any title not
    /// listed returns null and gets no button.
    /// </summary>
    private string HelpTopicForHeading(string title) {
        if (title == L("時計の外観", "Clock appearance")) return "appearance";
        if (title == L("日付", "Date")) return "date";
        if (title == L("時刻", "Time")) return "time";
        if (title == L("アラーム", "Alarms")) return "alarms";
        if (title == L("プリセット", "Presets")) return "presets";
        if (title == L("お気に入り", "Favorites")) return "favorites";
        if (title == L("言語", "Language")) return "language";
        if (title == L("名前の表示", "Name bar")) return "name";
        if (title == L("設定の初期化", "Reset settings")) return "reset";
        return null;
    }

    private Button CreateHelpButton(string title, string topic) {
        // A custom template replaces the default chrome with a small circle around the content;
        // the click handler uses the captured topic rather than Tag.
        var help = new Button { Content="?", Width=24, Height=24, MinWidth=24, MinHeight=24,
            FontSize=10, FontWeight=FontWeights.SemiBold, Padding=new Thickness(0),
            Margin=new Thickness(8,0,0,0), VerticalAlignment=VerticalAlignment.Center,
            Background=Brushes.Transparent, ToolTip=L("操作方法を開く", "Open user guide")+": "+title,
            Tag=topic, Cursor=System.Windows.Input.Cursors.Hand };
        help.SetResourceReference(Control.ForegroundProperty, SettingsTextBrushKey);
        var helpTitle = L("操作方法を開く", "Open user guide")+": "+title;
        // Screen readers get the same text as the tooltip.
        System.Windows.Automation.AutomationProperties.SetName(help, helpTitle);
        var factory = new FrameworkElementFactory(typeof(Grid));
        factory.SetValue(Panel.BackgroundProperty,Brushes.Transparent);
        var circle = new FrameworkElementFactory(typeof(Border)); circle.Name="HelpCircle";
        circle.SetValue(FrameworkElement.WidthProperty,14.0); circle.SetValue(FrameworkElement.HeightProperty,14.0);
        circle.SetValue(FrameworkElement.HorizontalAlignmentProperty,HorizontalAlignment.Center);
        circle.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
        circle.SetValue(Border.CornerRadiusProperty,new CornerRadius(7));
        circle.SetValue(Border.BorderThicknessProperty,new Thickness(1));
        circle.SetBinding(Border.BorderBrushProperty,new System.Windows.Data.Binding("Foreground") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        circle.SetBinding(Border.BackgroundProperty,new System.Windows.Data.Binding("Background") { RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
        var glyph = new FrameworkElementFactory(typeof(ContentPresenter));
        glyph.SetValue(FrameworkElement.HorizontalAlignmentProperty,HorizontalAlignment.Center);
        glyph.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
        circle.AppendChild(glyph); factory.AppendChild(circle);
        var template = new ControlTemplate(typeof(Button)){VisualTree=factory};
        // Hover and keyboard focus thicken the circle border from 1 to 1.5, so focus stays visible
        // without the default chrome.
        foreach (var dependency in new[]{Button.IsMouseOverProperty,Button.IsKeyboardFocusedProperty}) {
            var highlight = new Trigger { Property=dependency, Value=true };
            highlight.Setters.Add(new Setter(Border.BorderThicknessProperty,new Thickness(1.5),"HelpCircle"));
            template.Triggers.Add(highlight);
        }
        help.Template=template;
        help.Click += delegate { ShowHelp(topic); };
        return help;
    }
    private void ClearHelpHighlight() {
        if (highlightedHelpTarget==null) return;
        // ClearValue removes the resource reference that ShowHelp set, so the chosen property must
        // match the one picked there.
        highlightedHelpTarget.ClearValue(highlightedHelpTarget is TextBlock ? TextBlock.BackgroundProperty : Panel.BackgroundProperty);
        highlightedHelpTarget=null;
    }
    private void ShowHelp(string topic) {
        FrameworkElement target;
        // Nothing happens until the tabs and the guide expander exist and the topic has a
        // registered target.
        if (settingsTabs==null || manualExpander==null || !helpTargets.TryGetValue(topic,out target)) return;
        manualExpander.IsExpanded=true; settingsTabs.SelectedIndex=4;
        ClearHelpHighlight(); highlightedHelpTarget=target;
        // Each call takes a new request number; a deferred callback from an earlier click sees a
        // different value and exits, so only the latest topic is scrolled to.
        int request = ++helpNavigationRequest;
        target.SetResourceReference(target is TextBlock ? TextBlock.BackgroundProperty : Panel.BackgroundProperty, "SettingsHover");
        Expander expander = manualExpander; ScrollViewer scroll = supportScroll;
        // Loaded priority defers the work until layout has processed the expansion and the tab
        // switch, so the target has a position to scroll to.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate {
            if (helpNavigationRequest != request) return;
            // If the expander is still more than one pixel shorter than its desired height,
            // IsExpanded is set again.
            if (expander.ActualHeight + 1 < expander.DesiredSize.Height) expander.IsExpanded = true;
            if (scroll != null) target.BringIntoView();
        }));
    }
    private static Button SettingsButton(Panel panel, string text, Action action) {
        var button = new Button { Content = text, HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(12, 5, 12, 5), Margin = new Thickness(0,3,8,3), MinHeight = 32 };
        button.Click += delegate { action(); };
        panel.Children.Add(button);
        return button;
    }
    private CheckBox SettingsToggle(Panel panel, string text, Func<bool> read, Action<bool> write)
    {
        var check = new CheckBox { Content = text, Margin = new Thickness(0,5,0,5), MinHeight = 22 };
        check.SetResourceReference(FrameworkElement.StyleProperty, "SettingsSwitch");
        // The box is not set here; it shows the stored value only when the refreshSettingsControls
        // delegates run.
        refreshSettingsControls.Add(delegate { check.IsChecked = read(); });
        // A click writes the new state, and an indeterminate value is written as false.
        check.Click += delegate { write(check.IsChecked == true); };
        panel.Children.Add(check);
        return check;
    }
}
