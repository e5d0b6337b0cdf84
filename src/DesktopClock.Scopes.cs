/*
 * Nested helper classes hold the state that WPF event handlers and setting delegates capture, so
 * each handler reaches the owning clock through a stored field. The alarm editor's save handler
 * validates the rows and builds new presets. It updates the task scheduler off the UI thread,
 * stores the alarms and then refreshes the clock's alarm state. The notification and player
 * helpers keep alarm sounds playing and looping, and ignore events from players the clock has
 * already replaced. The settings helpers pair a control with read and write delegates: changing a
 * control writes the model, and RefreshSettingsControls then pulls every control back from the
 * model, guarded by refreshingSettings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

internal sealed partial class DesktopClock : Window
{
    private sealed partial class AlarmEditorScope
    {
        public DesktopClock clock;
        public Action<DateTime> validate;
        public Button save;
        public AlarmEditorRow[] rows;
        public CheckBox scheduled;
        public StackPanel root;
        public string savedEditorState;
        public Func<string> editorState;

        /// <summary>
        /// Carries one save's new presets and scheduler flags to the Task Scheduler calls, which
        /// run on a worker thread.
        /// </summary>
        private sealed class SaveContext
        {
            public AlarmEditorScope scope;
            public AlarmPreset[] updated;
            public bool enableScheduler, previouslyScheduled;

            public bool RegisterTask()
            {
                return TryConfigureAlarmTask(updated, enableScheduler);
            }

            /// <summary>
            /// Puts the task back as it was, from the alarms that the failed save left unchanged.
            /// </summary>
            public bool RestoreTask()
            {
                return TryConfigureAlarmTask(scope.clock.alarms, previouslyScheduled);
            }
        }

        public async void SaveAlarms(object sender, RoutedEventArgs e)
        {
            // The context carries the new presets and scheduler flags into RegisterTask and
            // RestoreTask, which run on a worker thread.
            SaveContext context = new SaveContext();
            context.scope = this;
            if (clock.useAlarmScheduler)
            {
                // When the scheduler is in use, the stored settings are read again before
                // validating, so the checks see alarm state the scheduler may have changed.
                clock.ReloadScheduledAlarmSettings();
            }
            DateTime now = DateTime.Now;
            // Validation runs against a single captured time, and the save goes ahead only if the
            // save button is still enabled afterwards.
            validate(now);
            if (!save.IsEnabled)
            {
                return;
            }
            // Each editor row becomes one preset, and the array has room for three.
            context.updated = new AlarmPreset[AlarmCount];
            for (int index = 0; index < rows.Length; index++)
            {
                AlarmEditorRow row = rows[index];
                // The repeat picker's item order must match the AlarmRepeat values, because the
                // selected index is cast straight to the enum.
                AlarmRepeat repeat = (AlarmRepeat)row.Repeat.SelectedIndex;
                // Sound index 0 stores an empty file name. A one-time alarm is stamped with
                // today's date, and repeating alarms get DateTime.MinValue.
                context.updated[index] = new AlarmPreset(repeat, GetAlarmMinutes(row), AlarmDurations[row.Duration.SelectedIndex], row.Sound.SelectedIndex > 0 ? (string)row.Sound.SelectedItem : "", GetAlarmWeekdays(row), repeat == AlarmRepeat.Once ? now.Date : DateTime.MinValue, row.Blink.SelectedIndex);
            }
            context.enableScheduler = scheduled.IsChecked == true;
            context.previouslyScheduled = clock.useAlarmScheduler;
            // The editor is disabled and alarmSaveInProgress is set for the whole await sequence;
            // the finally block clears both, including on the early returns.
            root.IsEnabled = false;
            clock.alarmSaveInProgress = true;
            try
            {
                bool registered = true;
                // The task is also touched when the scheduler was on before and is now being
                // turned off, so RegisterTask runs in both cases.
                if (context.enableScheduler || context.previouslyScheduled)
                {
                    registered = await Task.Run(new Func<bool>(context.RegisterTask));
                }
                if (!registered)
                {
                    MessageBox.Show(clock.SettingsOwner, L("Windowsのタスク スケジューラにアラームを登録できませんでした。", "Windows Task Scheduler could not save the alarm task."), clock.SettingsOwner.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Alarms stored while the scheduler is enabled carry ScheduledAlarmPrefix in front
                // of the serialized presets; otherwise only the serialized presets are written.
                if (!WriteStoredSettings(AlarmSettingsValue, (context.enableScheduler ? ScheduledAlarmPrefix : "") + SerializeAlarms(context.updated)))
                {
                    // Undo the scheduler change when the alarms themselves could not be stored.
                    if (context.enableScheduler || context.previouslyScheduled)
                    {
                        // The scheduler change is undone only when a scheduler call was made,
                        // which matches the condition used before RegisterTask.
                        await Task.Run(new Func<bool>(context.RestoreTask));
                    }
                    MessageBox.Show(clock.SettingsOwner, L("アラームを保存できませんでした。", "Could not save the alarms."), clock.SettingsOwner.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                for (int index = 0; index < clock.alarms.Length; index++)
                {
                    // An alarm whose time or repeat changed loses its last-fired date, so the
                    // edited alarm can fire again even if the old one already rang today.
                    if (clock.alarms[index].Minutes != context.updated[index].Minutes || clock.alarms[index].Repeat != context.updated[index].Repeat)
                    {
                        clock.alarmLastDates[index] = DateTime.MinValue;
                    }
                    clock.alarms[index] = context.updated[index];
                }
                clock.useAlarmScheduler = context.enableScheduler;
                // The saved snapshot is taken before validate runs again, so the editor compares
                // its current state with what was just stored.
                savedEditorState = editorState();
                validate(DateTime.Now);
                clock.StopAlarmPreview();
                // Clearing the handled minute when it equals the current minute makes the next
                // check look at this minute again, so an alarm just set for now can still ring.
                if (clock.lastAlarmMinute == AlarmMinute(DateTime.Now))
                {
                    clock.lastAlarmMinute = DateTime.MinValue;
                }
                clock.CheckAndPlayAlarms(DateTime.Now);
            }
            finally
            {
                root.IsEnabled = true;
                clock.alarmSaveInProgress = false;
            }
        }
    }

    /// <summary>
    /// Holds one alarm editor row together with the controls its handlers need.
    /// </summary>
    private sealed class AlarmRowScope
    {
        public AlarmEditorRow row;
        public WrapPanel weekdays;
        public Action updateWeekdaysVisibility;
        public Button preview;
        public DesktopClock clock;

        public void UpdateWeekdaysVisibility()
        {
            // The weekday checkboxes show only when the repeat picker is at index 1; every other
            // repeat choice collapses them.
            weekdays.Visibility = row.Repeat.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void RepeatChanged(object sender, SelectionChangedEventArgs e)
        {
            updateWeekdaysVisibility();
        }

        public void PreviewClicked(object sender, RoutedEventArgs e)
        {
            clock.ToggleAlarmPreview(preview, row.Sound);
        }

        public void SoundDropDownOpened(object sender, EventArgs e)
        {
            // The sound list is rebuilt each time it opens, keeping the current file selected by
            // name. Index 0 is treated as no file, and an empty name is passed for it.
            PopulateAlarmSoundChoices(row.Sound, row.Sound.SelectedIndex > 0 ? (string)row.Sound.SelectedItem : "");
        }

        public void SoundChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the sound stops the preview only when this row's button started it, so a
            // preview from another row keeps playing.
            if (clock.alarmPreviewButton == preview)
            {
                clock.StopAlarmPreview();
            }
        }
    }

    /// <summary>
    /// Matches a path when its file name equals the preferred name, ignoring case.
    /// </summary>
    private sealed class AlarmFileMatch
    {
        public string preferred;

        public bool Matches(string path)
        {
            return string.Equals(AlarmFileName(path), preferred, StringComparison.OrdinalIgnoreCase);
        }
    }

    private sealed class AlarmNotificationScope
    {
        public Window notification;
        public DispatcherTimer playbackTimer;
        public DesktopClock clock;

        public void CloseClicked(object sender, RoutedEventArgs e)
        {
            notification.Close();
        }

        public void NotificationKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                notification.Close();
            }
        }

        /// <summary>
        /// On each tick, a change of minute reloads the scheduler settings. The scheduler path then
        /// processes that minute's alarms, and the other path only records the minute as handled.
        /// </summary>
        public void PlaybackTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if (AlarmMinute(now) != clock.lastAlarmMinute)
            {
                clock.ReloadScheduledAlarmSettings();
                if (clock.useAlarmScheduler)
                {
                    clock.ProcessScheduledAlarms(now);
                }
                else
                {
                    clock.lastAlarmMinute = AlarmMinute(now);
                }
            }
            clock.UpdateAlarmPlayback();
            // The notice closes itself once nothing is ringing and no alarms are queued.
            if (clock.ringingAlarm == null && clock.pendingAlarms.Count == 0)
            {
                notification.Close();
            }
        }

        public void NotificationLoaded(object sender, RoutedEventArgs e)
        {
            // Playback is brought up to date before the timer starts, so sound begins as the
            // window appears instead of one tick later.
            clock.UpdateAlarmPlayback();
            playbackTimer.Start();
        }

        public void NotificationClosed(object sender, EventArgs e)
        {
            // Any way of closing the notice (close button, Escape or the tick) stops the timer and
            // silences every alarm.
            playbackTimer.Stop();
            clock.StopAlarms();
        }
    }

    private sealed class PreviewPlayerScope
    {
        public MediaPlayer player;
        public DesktopClock clock;

        public void MediaOpened(object sender, EventArgs e)
        {
            // Events from a preview player the clock has already replaced are ignored, so a stale
            // player cannot stop a newer preview.
            if (clock.alarmPreviewPlayer != player)
            {
                return;
            }
            if (player.HasAudio)
            {
                player.Play();
            }
            else
            {
                // A file that opens without audio ends the preview instead of playing silence.
                clock.StopAlarmPreview();
            }
        }

        public void MediaFailed(object sender, ExceptionEventArgs e)
        {
            if (clock.alarmPreviewPlayer == player)
            {
                clock.StopAlarmPreview();
            }
        }

        public void MediaEnded(object sender, EventArgs e)
        {
            // Unlike the alarm player, the preview plays only once and stops at the end.
            if (clock.alarmPreviewPlayer == player)
            {
                clock.StopAlarmPreview();
            }
        }
    }

    /// <summary>
    /// Holds the queue of candidate sound files that one alarm player works through; later failures
    /// keep taking from the same queue.
    /// </summary>
    private sealed class AlarmQueueScope
    {
        public DesktopClock clock;
        public Queue<string> candidates;
    }

    private sealed class AlarmPlayerScope
    {
        public AlarmQueueScope queueScope;
        public MediaPlayer player;

        public void MediaOpened(object sender, EventArgs e)
        {
            if (queueScope.clock.alarmPlayer != player)
            {
                return;
            }
            if (player.HasAudio)
            {
                player.Play();
            }
            else
            {
                // A file with no audio is skipped, and the next candidate from the shared queue is
                // tried.
                queueScope.clock.PlayNextAlarmFile(queueScope.candidates);
            }
        }

        public void MediaFailed(object sender, ExceptionEventArgs e)
        {
            if (queueScope.clock.alarmPlayer == player)
            {
                // A failed file falls through to the next candidate, the same as a file with no
                // audio.
                queueScope.clock.PlayNextAlarmFile(queueScope.candidates);
            }
        }

        // Loops the alarm sound while it rings.
        public void MediaEnded(object sender, EventArgs e)
        {
            if (queueScope.clock.alarmPlayer != player)
            {
                return;
            }
            // Rewinding to zero before Play restarts the same file, so the sound repeats until the
            // clock replaces or stops this player.
            player.Position = TimeSpan.Zero;
            player.Play();
        }
    }

    private sealed class DialogScope
    {
        public Window dialog;

        public void CloseClicked(object sender, RoutedEventArgs e)
        {
            dialog.Close();
        }
    }

    private sealed class LanguageScope
    {
        public string code;
        public DesktopClock clock;

        /// <summary>
        /// Switches to the language code captured when the menu entry was built.
        /// </summary>
        public void Switch()
        {
            clock.SwitchLanguage(code);
        }
    }

    private sealed class SettingsScope
    {
        public TabControl tabs;
        public CheckBox fullScreen;
        public CheckBox compact;
        public FrameworkElement placementCard;
        public Button undoRandom;
        public TextBox nameInput;
        public DesktopClock clock;

        public void UpdateFullScreen()
        {
            // Full screen cannot be changed while compact mode is on, and compact mode cannot be
            // changed while wallpaper mode is on.
            fullScreen.IsEnabled = !clock.compactMode;
        }

        public void UpdateCompact()
        {
            compact.IsEnabled = !clock.wallpaperMode;
        }

        public void UpdatePlacementCard()
        {
            // Placement applies only in wallpaper mode without the world clock. A disabled card is
            // also dimmed to 45% opacity.
            placementCard.IsEnabled = clock.wallpaperMode && !clock.worldClockMode;
            placementCard.Opacity = placementCard.IsEnabled ? 1d : 0.45;
        }

        public void UpdateUndoRandom()
        {
            // Undo is available only while the random-settings history has entries.
            undoRandom.IsEnabled = clock.randomHistory.Count > 0;
        }

        public void NameChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes made while the controls are being refreshed from settings are not
            // written back.
            if (clock.refreshingSettings)
            {
                return;
            }
            clock.brandName = nameInput.Text;
            if (clock.brandName.Length == 0)
            {
                // An empty name removes the fixed width from the layout, and SetDigital then
                // rebuilds the face with the current mode.
                clock.layout.ClearValue(FrameworkElement.WidthProperty);
            }
            clock.SetDigital(clock.digital);
        }

        public void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from pickers inside the tabs, so only events raised by
            // the tab control itself switch the face.
            if (e.Source != tabs)
            {
                return;
            }
            // Tab 1 switches to the analog face and tab 2 to the digital face; other tabs leave
            // the mode as it is.
            if (tabs.SelectedIndex == 1 || tabs.SelectedIndex == 2)
            {
                clock.SetDigital(tabs.SelectedIndex == 2);
            }
        }
    }

    private sealed class AppearanceScope
    {
        /// <summary>
        /// The appearance delegate picks the profile these setters edit, and apply redraws the
        /// clock after each change.
        /// </summary>
        public Func<Appearance> appearance;
        public Action apply;
        public StackPanel dateSettings;
        public string[] examples;
        public ComboBox dateFormatPicker;
        public FrameworkElement dateSizeControl;
        public FrameworkElement timeSizeControl;
        public FrameworkElement spacingControl;
        public FrameworkElement imageFitCard;
        public FrameworkElement darknessCard;
        public StackPanel borderSettings;
        public int[] frameStyleOrder;
        public DesktopClock clock;
        public bool isDigital;

        public Appearance CurrentAppearance()
        {
            // Index 1 holds the digital profile and index 0 the analog one.
            return clock.appearances[isDigital ? 1 : 0];
        }

        public void ApplyDigital()
        {
            clock.SetDigital(isDigital);
        }

        public void SetTwelveHour(int choice)
        {
            clock.twelveHour = choice == 0;
            apply();
        }

        public void SetTimeColor(int choice)
        {
            // Choice 2 opens the color picker and stops here if it is cancelled. On success the
            // picked color is stored as the custom time color, and linking is turned off because
            // the choice is not 1.
            if (choice == 2 && !clock.ChooseColor(BrushColor(clock.time.Foreground), color => clock.customTimeColor = color))
            {
                return;
            }
            clock.linkDigitalColors = choice == 1;
            apply();
        }

        public void SetDigitalShadow(bool value)
        {
            clock.digitalShadow = value;
            apply();
        }

        public void SetShowAnalogPeriod(bool value)
        {
            clock.showAnalogPeriod = value;
            apply();
        }

        public void SetDialMarkerStyle(int choice)
        {
            clock.dialMarkerStyle = choice;
            apply();
        }

        public void SetHandsShadow(bool value)
        {
            clock.handsShadow = value;
            apply();
        }

        public bool GetHideSeconds()
        {
            return appearance().hideSeconds;
        }

        public void SetHideSeconds(bool value)
        {
            appearance().hideSeconds = value;
            apply();
        }

        public int GetDatePosition()
        {
            // Maps the two flags to one picker index: 0 puts the date above, 1 below, and 2 hides
            // it.
            return appearance().hideDate ? 2 : appearance().dateBelow ? 1 : 0;
        }

        public void SetDatePosition(int choice)
        {
            appearance().hideDate = choice == 2;
            // Hiding the date keeps dateBelow unchanged, so showing it again restores the earlier
            // position.
            if (choice != 2)
            {
                appearance().dateBelow = choice == 1;
            }
            apply();
        }

        public void UpdateDateSettings()
        {
            dateSettings.Visibility = appearance().hideDate ? Visibility.Collapsed : Visibility.Visible;
        }

        public int GetDateFormat()
        {
            return appearance().dateFormat;
        }

        public void SetDateFormat(int choice)
        {
            appearance().dateFormat = choice;
            apply();
        }

        public void UpdateDateFormatToolTip()
        {
            // The tooltip uses dateFormat to index the examples array, so examples needs one entry
            // for each format choice.
            dateFormatPicker.ToolTip = examples[appearance().dateFormat];
        }

        public int GetDateSize()
        {
            return appearance().dateSize;
        }

        public void SetDateSize(int size)
        {
            appearance().dateSize = size;
            apply();
        }

        public int GetDateColor()
        {
            return appearance().customDateColor.HasValue ? 1 : 0;
        }

        public void SetDateColor(int choice)
        {
            if (choice == 1 && !clock.ChooseColor(BrushColor(clock.date.Foreground), color => appearance().customDateColor = color))
            {
                return;
            }
            if (choice == 0)
            {
                appearance().customDateColor = null;
            }
            apply();
        }

        public int GetTimeSize()
        {
            return appearance().timeSize;
        }

        public void SetTimeSize(int size)
        {
            appearance().timeSize = size;
            apply();
        }

        public void UpdateSizeControls()
        {
            // Size sliders are disabled and dimmed in compact mode.
            bool enabled = !clock.compactMode;
            foreach (FrameworkElement control in new FrameworkElement[] { dateSizeControl, timeSizeControl })
            {
                control.IsEnabled = enabled;
                control.Opacity = enabled ? 1d : 0.45;
            }
        }

        public int GetMinimumSpacing()
        {
            // Spacing ranges from minus one unit to four units; for example, with a unit of 10 the
            // slider covers -10 to 40.
            return -SpacingUnit(appearance());
        }

        public int GetMaximumSpacing()
        {
            return SpacingUnit(appearance()) * 4;
        }

        public int GetDateSpacing()
        {
            return appearance().dateSpacing;
        }

        public void SetDateSpacing(int spacing)
        {
            appearance().dateSpacing = spacing;
            apply();
        }

        public void UpdateSpacingControl()
        {
            spacingControl.Visibility = appearance().hideDate ? Visibility.Collapsed : Visibility.Visible;
        }

        public void ChooseDateFont()
        {
            // False selects the date font; ChooseTimeFont passes true for the time font.
            clock.ChooseFont(false);
            apply();
        }

        public bool GetFontBold()
        {
            return appearance().fontBold;
        }

        public void SetFontBold(bool value)
        {
            appearance().fontBold = value;
            apply();
        }

        public bool GetFontItalic()
        {
            return appearance().fontItalic;
        }

        public void SetFontItalic(bool value)
        {
            appearance().fontItalic = value;
            apply();
        }

        public int GetDateTransparency()
        {
            return appearance().dateTransparency;
        }

        public void SetDateTransparency(int value)
        {
            appearance().dateTransparency = value;
            apply();
        }

        public int GetTimeTransparency()
        {
            return appearance().timeTransparency;
        }

        public void SetTimeTransparency(int value)
        {
            appearance().timeTransparency = value;
            apply();
        }

        public void ChooseTimeFont()
        {
            clock.ChooseFont(true);
            apply();
        }

        public bool GetTimeFontBold()
        {
            return appearance().timeFontBold;
        }

        public void SetTimeFontBold(bool value)
        {
            appearance().timeFontBold = value;
            apply();
        }

        public bool GetTimeFontItalic()
        {
            return appearance().timeFontItalic;
        }

        public void SetTimeFontItalic(bool value)
        {
            appearance().timeFontItalic = value;
            apply();
        }

        public int GetDialMarkerColor()
        {
            // Picker order: 0 is no override, 1 black, 2 white, and 3 any other custom color.
            Color? color = appearance().dialMarkerColor;
            if (!color.HasValue)
            {
                return 0;
            }
            if (color.Value == Colors.Black)
            {
                return 1;
            }
            return color.Value == Colors.White ? 2 : 3;
        }

        public void SetDialMarkerColor(int choice)
        {
            if (choice == 3)
            {
                // A custom marker color is stored and applied only inside the picker callback, so
                // cancelling leaves the old color.
                clock.ChooseColor(BrushColor(clock.dialNumbers[0].Foreground), color =>
                {
                    appearance().dialMarkerColor = color;
                    apply();
                });
            }
            else
            {
                appearance().dialMarkerColor = choice == 0 ? default(Color?) : choice == 1 ? Colors.Black : Colors.White;
                apply();
            }
        }

        public int GetBackground()
        {
            return appearance().backgroundIndex;
        }

        public void SetBackground(int choice)
        {
            // Choices above 5 are extra custom entries mapped onto stored backgrounds: 6 becomes 0
            // and 7 becomes 5, and the chooser must succeed before the choice is stored.
            if (choice > 5)
            {
                int[] customChoices = new int[] { 0, 5 };
                choice = customChoices[choice - 5 - 1];
                if (!clock.ChooseBackground(choice))
                {
                    return;
                }
            }
            else if ((choice == GradientBackground || choice == ImageBackground && appearance().backgroundImage == null) && !clock.ChooseBackground(choice))
            {
                return;
            }
            appearance().backgroundIndex = choice;
            apply();
        }

        public int GetImageFit()
        {
            return appearance().imageFit;
        }

        public void SetImageFit(int choice)
        {
            appearance().imageFit = choice;
            apply();
        }

        public int GetImageDarkness()
        {
            // Darkness is stored as the choice times 10 and divided back with integer division.
            // For example, choice 3 stores 30, which reads back as 3.
            return appearance().imageDarkness / 10;
        }

        public void SetImageDarkness(int choice)
        {
            appearance().imageDarkness = choice * 10;
            apply();
        }

        public void UpdateDarknessCard()
        {
            // Darkness and image fit apply only to background 5, so both cards show only when it
            // is selected.
            darknessCard.Visibility = appearance().backgroundIndex == ImageBackground ? Visibility.Visible : Visibility.Collapsed;
        }

        public void UpdateImageFitCard()
        {
            imageFitCard.Visibility = appearance().backgroundIndex == ImageBackground ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool GetHideFrame()
        {
            return appearance().hideFrame;
        }

        public void SetHideFrame(bool value)
        {
            appearance().hideFrame = value;
            apply();
        }

        public void UpdateBorderSettings()
        {
            borderSettings.Visibility = appearance().hideFrame ? Visibility.Collapsed : Visibility.Visible;
        }

        public void ChooseFrameColor()
        {
            Color? current = appearance().customFrameColor;
            // With no custom frame color yet, the picker starts at slate gray.
            clock.ChooseColor(current.HasValue ? current.Value : Colors.SlateGray, color =>
            {
                appearance().customFrameColor = color;
                apply();
            });
        }

        public int GetFrameShape()
        {
            // Shape 0 is a circular digital face, or a dial that is not rectangular. Otherwise the
            // result is 2 when squareCorners is set and 1 when it is not.
            return (isDigital ? appearance().circularDigital : !appearance().rectangularDial) ? 0 : appearance().squareCorners ? 2 : 1;
        }

        public void SetFrameShape(int choice)
        {
            if (isDigital)
            {
                appearance().circularDigital = choice == 0;
            }
            else
            {
                appearance().rectangularDial = choice != 0;
            }
            // Choosing shape 0 leaves squareCorners as it was, so the earlier corner style comes
            // back with shape 1 or 2.
            if (choice != 0)
            {
                appearance().squareCorners = choice == 2;
            }
            apply();
        }

        public int GetFrameStyle()
        {
            // frameStyleOrder maps picker positions to stored style values. A stored style missing
            // from the order gives -1, which leaves the picker with no selection.
            return Array.IndexOf(frameStyleOrder, appearance().frameStyle);
        }

        public void SetFrameStyle(int choice)
        {
            appearance().frameStyle = frameStyleOrder[choice];
            apply();
        }

        public bool GetFrameShadow()
        {
            return appearance().frameShadow;
        }

        public void SetFrameShadow(bool value)
        {
            appearance().frameShadow = value;
            apply();
        }
    }

    private sealed class HandColorScope
    {
        public AppearanceScope appearanceScope;
        public int part;

        public void ChooseHandColor()
        {
            // part indexes both the drawn hands and handColors, so the picker opens on that hand's
            // current stroke color.
            appearanceScope.clock.ChooseColor(BrushColor(appearanceScope.clock.hands[part].Stroke), color =>
            {
                appearanceScope.clock.handColors[part] = color;
                appearanceScope.apply();
            });
        }
    }

    private sealed class HelpLinkScope
    {
        public DesktopClock clock;
        public string topic;

        public void HelpClicked(object sender, RoutedEventArgs e)
        {
            // Marking the click handled keeps it from bubbling further while the help topic opens.
            e.Handled = true;
            clock.ShowHelp(topic);
        }
    }

    private sealed class HelpScrollScope
    {
        public FrameworkElement target;
        public int request;
        public Expander expander;
        public ScrollViewer scroll;
        public DesktopClock clock;

        public void ScrollToTarget()
        {
            // The request number makes a delayed scroll give up when a newer navigation started,
            // when the manual was collapsed or replaced, when the highlight moved, or when the
            // help tab (index 4) is no longer selected.
            if (request != clock.helpNavigationRequest || clock.manualExpander != expander || !expander.IsExpanded || clock.highlightedHelpTarget != target || clock.settingsTabs.SelectedIndex != 4)
            {
                return;
            }
            // Forcing layout first lets TranslatePoint measure the target's current position
            // inside the scroll content.
            scroll.UpdateLayout();
            Point offset = target.TranslatePoint(new Point(0d, 0d), (UIElement)scroll.Content);
            // The scroll leaves 8 pixels above the target and never goes below zero; for example,
            // a target at y 5 scrolls to 0.
            scroll.ScrollToVerticalOffset(Math.Max(0d, offset.Y - 8d));
        }
    }

    private sealed class ActionScope
    {
        public Action action;

        public void Clicked(object sender, RoutedEventArgs e)
        {
            action();
        }
    }

    private sealed class CheckBoxScope
    {
        public CheckBox check;
        public Func<bool> read;
        public Action<bool> write;

        public void Refresh()
        {
            // A null IsChecked counts as false when written back, and Refresh sets the box from
            // the model.
            check.IsChecked = read();
        }

        public void Clicked(object sender, RoutedEventArgs e)
        {
            write(check.IsChecked == true);
        }
    }

    private sealed class ComboBoxScope
    {
        public ComboBox picker;
        public DesktopClock clock;
        public Func<int> read;
        public Action<int> write;
        public Func<int, bool> reselect;

        public void Refresh()
        {
            picker.SelectedIndex = read();
        }

        public void DropDownOpened(object sender, EventArgs e)
        {
            // When reselect approves the current index, the selection is cleared while the list is
            // open, so choosing the same item again still raises SelectionChanged.
            if (reselect(picker.SelectedIndex))
            {
                picker.SelectedIndex = -1;
            }
        }

        public void DropDownClosed(object sender, EventArgs e)
        {
            // If the list closed with nothing chosen, refreshing from settings puts the previous
            // selection back.
            if (picker.SelectedIndex < 0)
            {
                clock.RefreshSettingsControls();
            }
        }

        public void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made during a refresh, and the cleared index -1, are not written to
            // settings.
            if (clock.refreshingSettings || picker.SelectedIndex < 0)
            {
                return;
            }
            write(picker.SelectedIndex);
            clock.RefreshSettingsControls();
        }
    }

    private sealed class SliderScope
    {
        public TextBlock label;
        public Slider slider;
        public DesktopClock clock;
        public Func<string> title;
        public Func<int> minimum;
        public Func<int> maximum;
        public Func<int> read;
        public Action<int> write;
        public int step;
        public string unit;

        public void Refresh()
        {
            // Maximum is first raised to at least the new bound, so a new Minimum is not set above
            // the old maximum before the exact range is applied.
            slider.Maximum = Math.Max(slider.Maximum, maximum());
            slider.Minimum = minimum();
            slider.Maximum = maximum();
            slider.Value = read();
            label.Text = title() + "  " + read().ToString(CultureInfo.CurrentCulture) + " " + unit;
        }

        public void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (clock.refreshingSettings)
            {
                return;
            }
            // The slider value snaps to the nearest step, rounding halves to even; with step 5, 37
            // becomes 35 and 32.5 becomes 30.
            write((int)Math.Round(slider.Value / step) * step);
            clock.RefreshSettingsControls();
        }
    }

    private sealed partial class FavoriteScope
    {
        public ComboBox picker;
        public Func<int> slot;
        public TextBox name;
        public int namedSlot;
        public Action updateName;
        public Button load;
        public DesktopClock clock;

        public int SelectedSlot()
        {
            // Favorite slots are numbered from 1, so picker index 0 is slot 1.
            return picker.SelectedIndex + 1;
        }

        public void UpdateName()
        {
            // namedSlot records which slot the name box was filled from. Names are shown only when
            // settings are persistent.
            namedSlot = slot();
            name.Text = clock.persistentSettings ? ReadFavoriteName(ReadFavorite(namedSlot)) : "";
        }

        public void SaveFavorite()
        {
            // Slots below 1 mean nothing is selected, and the save is skipped.
            if (slot() < 1)
            {
                return;
            }
            // An occupied slot is overwritten only after the user answers Yes; the dialog defaults
            // to No.
            if (ReadFavorite(slot()) != null && MessageBox.Show(clock.SettingsOwner, L("このお気に入りを現在の設定で上書きしますか？", "Replace this favorite with your current settings?"), clock.SettingsOwner.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }
            // The trimmed name is stored as UTF-8 bytes in Base64, so any characters fit on the
            // single name line under the header.
            string encodedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(name.Text.Trim()));
            if (!WriteStoredSettings(FavoriteKey(slot()), ProfileFavoriteHeader + "\nname:" + encodedName + "\n" + clock.SerializeProfiles(false, true)))
            {
                MessageBox.Show(clock.SettingsOwner, L("お気に入りを登録できませんでした。", "Could not save the favorite."));
            }
            clock.RefreshSettingsControls();
        }

        public void LoadFavorite()
        {
            string favorite = ReadFavorite(slot());
            if (favorite != null && clock.ApplyImportedSettings(favorite, true))
            {
                // Settings are saved only after the favorite was read and applied successfully; a
                // missing slot or a failed import shows the error instead.
                clock.SaveSettings();
            }
            else
            {
                MessageBox.Show(clock.SettingsOwner, L("お気に入りを読み込めませんでした。", "Could not load the favorite."));
            }
        }

        public void PickerChanged(object sender, SelectionChangedEventArgs e)
        {
            if (clock.refreshingSettings)
            {
                return;
            }
            updateName();
            // Load is enabled only for a real slot, with persistent settings, that already holds a
            // favorite.
            load.IsEnabled = slot() > 0 && clock.persistentSettings && ReadFavorite(slot()) != null;
        }
    }
}
