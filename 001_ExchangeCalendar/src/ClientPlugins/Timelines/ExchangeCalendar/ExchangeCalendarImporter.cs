/*
 * Turns calendar entries in a date range into ManicTime activities that share one group. The
 * public GetEvents picks the source. If the timeline's properties still hold both a Password and
 * an Email, it reads items through ExchangeCalendarService with the decrypted password. Otherwise,
 * if an AccessToken is set, it waits on Office365CalendarService. Either item array goes to a
 * private overload that builds one "Exchange Calendar" group and one activity per kept item. Both
 * overloads keep every timed item clipped to the range, and keep an all-day item only when its
 * start matches the shifted start of the range.
 */
using System;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.DayStartShifting;
using System.Collections.Generic;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Check if old authentication type is still in use
            if (timeline.Properties.TryGetValue("Password", out var password))
            {
                // A Password without an Email does not stop the call here; it falls through to the
                // access token check below.
                if (timeline.Properties.TryGetValue("Email", out var email))
                {
                    var calendarItems = ExchangeCalendarService.GetCalendarItems((string)email, decryptPassword((string)password), from, to);
                    return GetEvents(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
                }
            }

            // If new authentication was used
            if (timeline.AccessToken != null)
            {
                // Result blocks the calling thread until the asynchronous fetch finishes, and a
                // failure there surfaces as an AggregateException.
                var calendarItems = office365CalenderService.GetCalendarItems(from, to, timeline).Result;
                return GetEvents(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
            }

            // Reached when neither the password-and-email pair nor an access token is present on
            // the timeline.
            throw new Exception("Could not retrieve Exchange calendar events");
        }

        /// <summary>
        /// Maps Office 365 items; it mirrors the legacy overload below except in how it reads
        /// fields and compares all-day start times.
        /// </summary>
        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            Office365CalendarItem[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            List<Activity> eventActivities = new();

            // One group is created per call, and every activity from this call points at that same
            // instance.
            Group applicationGroup = getNewGroup();
            applicationGroup.DisplayName = "Exchange Calendar";
            applicationGroup.SourceId = "Exchange Calendar";
            applicationGroup.DisplayKey = applicationGroup.DisplayName;
            applicationGroup.Color = ColorHelper.RgbValuesToColor(227, 41, 75);

            for (int index = 0; index < calendarItems.Length; ++index)
            {
                Office365CalendarItem calendarItem = calendarItems[index];
                // Timed items always pass. An all-day item passes only when its raw start.dateTime
                // equals the value GetShiftedTime gives for from and dayStartShift, with no
                // local-time conversion on this side.
                if (!calendarItem.isAllDay
                    || from.GetShiftedTime(dayStartShift) == calendarItem.start.dateTime)
                {
                    Activity entity = getNewActivity();
                    entity.SourceId = calendarItem.id;   
                    // Builds "Subject [Location] (Cat1, Cat2)", dropping each bracketed part when
                    // it is empty; for example, "Standup", "Room 1" and categories Red and Blue
                    // give "Standup [Room 1] (Red, Blue)".
                    entity.DisplayName = calendarItem.subject + (string.IsNullOrEmpty(calendarItem.location.displayName) ? "" : " [" + calendarItem.location.displayName + "]") + (calendarItem.categories != null && calendarItem.categories.Count > 0 ? " (" + string.Join(", ", calendarItem.categories) + ")" : "");
                    entity.AdditionalData = calendarItem.subject;
                    entity.Group = applicationGroup;
                    if (!calendarItem.isAllDay)
                    {
                        // Clips the item to the requested range in local time; with from 09:00, to
                        // 10:00 and an item from 08:30 to 09:30, the activity spans 09:00 to
                        // 09:30.
                        entity.StartTime = from > calendarItem.start.dateTime.ToLocalTime() ? from : calendarItem.start.dateTime.ToLocalTime();
                        entity.EndTime = to < calendarItem.end.dateTime.ToLocalTime() ? to : calendarItem.end.dateTime.ToLocalTime();
                    }
                    else 
                    {
                        entity.StartTime = from;
                        entity.EndTime = to;
                        // An all-day item covers the whole requested range and is marked inactive
                        // rather than taking its own start and end.
                        entity.IsActive = false;
                    }
                    eventActivities.Add(entity);
                }
            }

            return eventActivities.ToArray();
        }

        /// <summary>
        /// Legacy EWS overload: the same filter and mapping, but it converts Start to local time
        /// before comparing it with the shifted from.
        /// </summary>
        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            List<Activity> eventActivities = new();

            Group applicationGroup = getNewGroup();
            applicationGroup.DisplayName = "Exchange Calendar";
            applicationGroup.SourceId = "Exchange Calendar";
            applicationGroup.DisplayKey = applicationGroup.DisplayName;
            applicationGroup.Color = ColorHelper.RgbValuesToColor(227, 41, 75);

            for (int index = 0; index < calendarItems.Length; ++index)
            {
                CalendarItemType calendarItem = calendarItems[index];
                if (!calendarItem.IsAllDayEvent
                    || from.GetShiftedTime(dayStartShift) == calendarItem.Start.ToLocalTime())
                {
                    Activity entity = getNewActivity();
                    entity.SourceId = calendarItem.ItemId.Id;
                    // Categories here is an array, so emptiness is checked with Length instead of
                    // Count.
                    entity.DisplayName = calendarItem.Subject + (string.IsNullOrEmpty(calendarItem.Location) ? "" : " [" + calendarItem.Location + "]") + ((calendarItem.Categories == null || calendarItem.Categories.Length == 0) ? "" : " (" + string.Join(", ", calendarItem.Categories) + ")");
                    entity.AdditionalData = calendarItem.Subject;
                    entity.Group = applicationGroup;

                    if (!calendarItem.IsAllDayEvent)
                    {
                        entity.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
                        // With to 17:00 and an item ending at 18:00 local, EndTime is cut to
                        // 17:00.
                        entity.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
                    }
                    else
                    {
                        entity.StartTime = from;
                        entity.EndTime = to;
                        entity.IsActive = false;
                    }
                    eventActivities.Add(entity);
                }
            }

            return eventActivities.ToArray();
        }
    }
}
