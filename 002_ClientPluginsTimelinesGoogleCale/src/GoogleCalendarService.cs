/*
 * Reads a user's Google Calendar data through the Calendar v3 API, authorizing each timeline key
 * with OAuth tokens kept in a file store. Each public operation first gets a credential from
 * GetCredentialsAsync and then builds a fresh CalendarService with it. GetCalendarEvents loads the
 * calendar color palette into CalendarColors when it is missing, lists the account's calendars and
 * keeps those whose ids were requested. It then pulls every page of events for each kept calendar
 * through the paged overload. GetCalendarList maps the account's calendars into unchecked list
 * items, each with a brush built from the calendar's background color.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Event = Google.Apis.Calendar.v3.Data.Event;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Token store shared by every authorization; its entries are keyed by the timeline key
        /// that is passed as the user.
        /// </summary>
        private readonly FileDataStore _store;


        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }
        private readonly string _clientId;
        private readonly string _clientSecret;

        public GoogleCalendarService(string keyPath)
        {
            _clientId = "CLIENT ID GOES HERE";
            _clientSecret = "CLIENT SECRET GOES HERE";
            // With the second argument true, keyPath is used as the full folder path instead of
            // being placed under the application data folder.
            _store = new FileDataStore(keyPath, true);
        }
        #region Color
        /// <summary>
        /// Replaces CalendarColors with the account's calendar color palette, which maps color ids
        /// to background and foreground colors.
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            var userCredential = await GetCredentialsAsync(timelineKey);

            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Google Calendar"
            });

            var colors = await service.Colors.Get().ExecuteAsync();

            CalendarColors = colors.Calendar;
        }

        /// <summary>
        /// The cancellation token reaches only the broker's authorization step, and
        /// ConfigureAwait(false) lets the result continue off the caller's context.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken = default)
        {
            try
            {
                // The broker looks up a stored token for this timeline key in _store and asks the
                // user to sign in only when no usable token is found; the requested scope is
                // read-only.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    new ClientSecrets
                    {
                        ClientId = _clientId,
                        ClientSecret = _clientSecret
                    },
                    new[] { CalendarService.Scope.CalendarReadonly },
                    user: timelineKey,
                    taskCancellationToken: cancellationToken,
                    dataStore: _store)
                    .ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the broker is rethrown as a plain Exception carrying a
                // message for the user, and the original exception is not attached to it.
                throw new Exception("It's not possible to connect to your account right now because there\r\nare too many accounts currently connected. Please remove some of the \r\nunused connections (through this same Timeline wizard), and try again.");
            }
            
        }
        #endregion

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            try
            {
                // The palette is fetched once per service instance and reused by later calls.
                if (CalendarColors is null)
                {
                    //To get the actual color of the events I need the Colors client. 
                    await GetColors(timelineKey);
                }
                var userCredential = await GetCredentialsAsync(timelineKey);

                var service = new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = userCredential,
                    ApplicationName = "ManicTime Google Calendar"
                });

                var calendarListRequest = await service.CalendarList.List().ExecuteAsync();

                // A calendar is kept only when its id is in calendarIds; a null calendarIds keeps
                // none, so an empty array is returned.
                var chosenCalendars = calendarListRequest.Items.Where(a => calendarIds?.Contains(a.Id) == true);

                var calendars = new List<CalendarGroup>();

                foreach (var chosenCalendar in chosenCalendars)
                {
                    var events = await GetCalendarEvents(service, chosenCalendar.Id, from, to);

                    calendars.Add(new CalendarGroup()
                    {
                        Id = chosenCalendar.Id,
                        Title = chosenCalendar.Summary,
                        Color = CalendarColors[chosenCalendar.ColorId].Background.ToRgb(),
                        CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                    });
                }

                return calendars.ToArray();
            }
            catch { throw; }
        }

        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            try
            {
                var request = service.Events.List(calendarId);
                request.TimeMin = from;
                request.TimeMax = to;
                // Recurring events are expanded into their single occurrences, so each instance
                // within the range becomes its own item.
                request.SingleEvents = true;

                // Each further page, while the service gives a page token, is added to the first.
                var events = await request.ExecuteAsync();
                while (events.NextPageToken != null)
                {
                    // The same request is reused, so the time range and the expansion setting
                    // carry over to every page.
                    request.PageToken = events.NextPageToken;
                    var page = await request.ExecuteAsync();
                    // Copying the new token onto the accumulated result is what ends the loop once
                    // the last page returns none.
                    events.NextPageToken = page.NextPageToken;
                    foreach (var item in page.Items)
                        events.Items.Add(item);
                }

                return events;
            }
            catch
            {
                throw;
            }

        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var userCredential = await GetCredentialsAsync(timelineKey);

            var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = userCredential,
                ApplicationName = "ManicTime Google Calendar"
            });

            var calendarList = await service.CalendarList.List().ExecuteAsync();

            // Each entry starts unchecked, so the caller decides which calendars are chosen.
            return calendarList.Items.Select(Convert).ToArray();
        }

        private Color ConvertArgbToColor(int argbValue)
        {
            // FromArgb unpacks the four bytes of the int, so the packed value 0xFF336699 gives
            // alpha 255, red 0x33, green 0x66 and blue 0x99; these are then copied into a WPF
            // color.
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(argbValue);

            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        private GoogleCalendarListItem Convert(CalendarListEntry entry)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = entry.Summary,
                Id = entry.Id,
                Description = entry.Description,
                BackgroundColor = new SolidColorBrush(ConvertArgbToColor(entry.BackgroundColor.ToArgb()))
            };
        }
    }
}
