/*
 * Loads Office 365 calendar appointments for the day view in a queued work item and reports them
 * per timeline through a callback. BeginLoad queues the work and returns at once. The work walks
 * the requested timelines and fetches appointments for each syncable one with a freshly built
 * identity client, wrapping them as activities in a load result. The callback gets either the full
 * result map with a null error, or a map of nulls with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarDayViewLoader : IDayViewLoader
{
    #region Fields & constructors

    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _iIpe;
    private readonly GlobalAppSettings _globalAppSettings;
    
    public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _iIpe = iIpe;
        _globalAppSettings = globalAppSettings;
    }

    #endregion

    /// <summary>
    /// Only the dictionary's keys are read, to pick the timelines; their timestamp values are
    /// ignored, and fromLocalTime and toLocalTime set one shared range for all of them.
    /// </summary>
    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                var results = new Dictionary<Timeline, DayViewLoadResult>();

                // The keys are copied to an array before looping, so the loop walks a snapshot
                // rather than the live key collection.
                foreach (var timeline in timelinesWithTimestamps.Keys.ToArray())
                {

                    // Timelines that cannot sync still get an entry, mapped to null, so the
                    // callback sees every requested timeline.
                    if (timeline.CanSync)
                    {  
                        IPublicClientApplication app = PublicClientApplicationBuilder.Create(PluginConstants.MicrosoftAppId).WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs).WithRedirectUri(PluginConstants.MicrosoftAppRedirectUri).Build();

                        var foundAppointments = _office365CalenderService.EnumerateAppointments(app, _credentials, fromLocalTime.ToTimestamp(), toLocalTime.ToTimestamp(), timeline);

                        // Unlike in the activity fetcher, these activities are not sorted by end
                        // time and keep the order the service returned.
                        var events = foundAppointments
                            .Select(@event => _timelineEntityFactory.Create<Activity>(timeline).Initialize(group: () => _timelineEntityFactory.Create<Group>(timeline).Initialize(title: @event.Subject), startTime: @event.Start.EnsureTimezoneInfo(), endTime: @event.End.EnsureTimezoneInfo(), title: @event.Subject))

                            .ToArray();
                        // The load result carries only the activities, with an empty folder array.
                        results.Add(timeline, new DayViewLoadResult(events, Array.Empty<Folder>(), null));
                    }
                    else
                    {
                        results.Add(timeline, null);
                    }
                }

                onLoadComplete(results, null);
            }
            catch (Exception e)
            {
                // A failed fetch reports every timeline as null with the error.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, _ => (DayViewLoadResult)null), e);
            }
        });
    }
}
