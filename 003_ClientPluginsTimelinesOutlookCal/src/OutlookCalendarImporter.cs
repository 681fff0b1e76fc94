using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Reads the calendar folders and appointments of the running Outlook.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        private const int OlAppointmentItem = 1;

        public static OutlookCalendarFolder[] GetAllCalendarFolders()
        {
            var folders = new List<OutlookCalendarFolder>();
            foreach (dynamic store in GetNamespace().Folders)
                AddCalendarFolders(store, folders);
            return folders.ToArray();
        }

        private static void AddCalendarFolders(dynamic folder, List<OutlookCalendarFolder> folders)
        {
            if (folder.DefaultItemType == OlAppointmentItem)
                folders.Add(new OutlookCalendarFolder { Name = folder.Name, Id = folder.EntryID });
            foreach (dynamic subfolder in folder.Folders)
                AddCalendarFolders(subfolder, folders);
        }

        /// <summary>
        /// The appointments of the calendars that overlap [from, to], one group per calendar, clipped
        /// to the window. An all-day appointment shows only on the day it starts (after the day-start
        /// shift), filling the window, inactive.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> calendars, bool useCategories, Func<Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var outlookNamespace = GetNamespace();
            var activities = new List<Activity>();
            foreach (var calendar in calendars ?? new List<OutlookCalendar>())
            {
                var group = createGroup();
                group.DisplayName = calendar.Name;
                group.SourceId = calendar.OutlookCalendarId;
                group.DisplayKey = group.DisplayName;
                group.Color = calendar.Color;

                foreach (dynamic appointment in outlookNamespace.GetFolderFromID(calendar.OutlookCalendarId).Items)
                {
                    DateTime start = appointment.Start;
                    DateTime end = appointment.End;
                    bool isAllDay = appointment.AllDayEvent;
                    if (end <= from || start >= to || (isAllDay && from.GetShiftedTime(dayStartShift) != start))
                        continue;

                    string location = appointment.Location;
                    var categories = ((string)appointment.Categories ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var activity = createActivity();
                    activity.SourceId = appointment.EntryID;
                    activity.DisplayName = appointment.Subject + (string.IsNullOrEmpty(location) ? "" : " [" + location + "]") + (useCategories && categories.Length > 0 ? " (" + string.Join(", ", categories) + ")" : "");
                    activity.AdditionalData = appointment.Subject;
                    activity.Group = group;
                    activity.StartTime = isAllDay || from > start ? from : start;
                    activity.EndTime = isAllDay || to < end ? to : end;
                    activity.IsActive = !isAllDay;
                    activities.Add(activity);
                }
            }

            return activities.ToArray();
        }

        private static dynamic GetNamespace() => ((dynamic)MarshalEx.GetActiveObject("Outlook.Application")).GetNamespace("MAPI");
    }
}
