/*
 * Brings the signed-in user's scheduled alarm task in line with the alarm presets and reports
 * success as a bool. It first reads the user's SID to name the task, then reaches the Task
 * Scheduler's root folder through late-bound COM calls. If alarms are switched off or every preset
 * is disabled, it deletes the task. Otherwise it builds a new definition with one trigger per
 * enabled preset and one action that starts this program with ScheduledAlarmArgument. Any COM,
 * I/O, access or security failure returns false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

internal sealed partial class DesktopClock
{
    private static bool TryConfigureAlarmTask(AlarmPreset[] presets, bool enabled)
    {
        string userSid;
        try { using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) { userSid = identity.User.Value; } }
        catch (COMException) { return false; }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (SecurityException) { return false; }
        // Appending the SID keeps each user's task separate in the shared root folder.
        string taskName = "DesktopClock-Alarms-" + userSid;

        try
        {
            dynamic service = Activator.CreateInstance(Type.GetTypeFromProgID("Schedule.Service", true));
            service.Connect();
            dynamic folder = service.GetFolder("\\");

            // Returning true here means no alarm task is left to run, whether or not one existed.
            if (!enabled || !Array.Exists(presets, delegate(AlarmPreset alarm) { return alarm.Repeat != AlarmRepeat.Disabled; }))
            {
                DeleteAlarmTaskIfPresent(folder, taskName);
                return true;
            }

            dynamic task = service.NewTask(0);
            task.RegistrationInfo.Description = "Plays DesktopClock alarms for the signed-in user.";
            task.Principal.UserId = userSid;
            task.Principal.LogonType = 3;
            task.Principal.RunLevel = 0;
            task.Settings.DisallowStartIfOnBatteries = false;
            task.Settings.StopIfGoingOnBatteries = false;
            task.Settings.StartWhenAvailable = false;
            task.Settings.WakeToRun = false;
            task.Settings.MultipleInstances = 2;
            task.Settings.ExecutionTimeLimit = "PT4H";

            DateTime current = DateTime.Now;
            foreach (AlarmPreset preset in presets)
            {
                if (preset.Repeat == AlarmRepeat.Disabled)
                {
                    continue;
                }

                // Daily presets become weekly triggers limited to their chosen weekdays. Every
                // other enabled preset becomes a single one-time trigger.
                bool daily = preset.Repeat == AlarmRepeat.Daily;
                // A one-time preset with a set OnceDate fires on that date offset by Minutes. For
                // example, a midnight OnceDate with Minutes 450 gives 07:30. Without a set
                // OnceDate, NextAlarmTime computes the time starting from now.
                DateTime fireAt = (!daily && preset.OnceDate != DateTime.MinValue)
                    ? preset.OnceDate.AddMinutes(preset.Minutes)
                    : NextAlarmTime(current, preset.Minutes, daily ? preset.Weekdays : AllAlarmWeekdays);
                dynamic trigger = task.Triggers.Create(daily ? 3 : 1);
                // Invariant culture keeps the timestamp format fixed whatever the user's regional
                // settings, and no time-zone offset is written.
                trigger.StartBoundary = fireAt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                if (daily)
                {
                    trigger.DaysOfWeek = (short)preset.Weekdays;
                    trigger.WeeksInterval = (short)1;
                }
            }

            dynamic action = task.Actions.Create(0);
            action.Path = typeof(DesktopClock).Assembly.Location;
            action.Arguments = ScheduledAlarmArgument;
            folder.RegisterTaskDefinition(taskName, task, 6, userSid, null, 3, null);
            return true;
        }
        catch (COMException) { return false; }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
        catch (SecurityException) { return false; }
    }
}
