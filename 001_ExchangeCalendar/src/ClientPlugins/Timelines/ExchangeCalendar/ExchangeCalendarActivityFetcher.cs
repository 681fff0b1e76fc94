/*
 * Fetches calendar appointments from Office 365 for a timeline and turns them into timeline
 * activities. Enumerate builds a Microsoft identity client for the plugin's app and passes it, the
 * stored credentials and the requested range to the calendar service. It then maps each
 * appointment to an activity that uses its subject as both the title and the group title, sorted
 * by end time.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarActivityFetcher : IActivityFetcher
{
    #region Fields & constructors

    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _iIpe;
    private readonly GlobalAppSettings _globalAppSettings;
    
    public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _iIpe = iIpe;
        _globalAppSettings = globalAppSettings;
    }

    #endregion

    #region Enumerating and credentialing

    /// <summary>
    /// Because this is an iterator, neither the client build nor the fetch runs until the caller
    /// starts enumerating; the OrderBy then pulls every appointment before the first activity is
    /// yielded.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
    {
        // A new client is built on every call to Enumerate, so nothing is reused between
        // enumerations here.
        IPublicClientApplication app = PublicClientApplicationBuilder.Create(PluginConstants.MicrosoftAppId).WithAuthority(AadAuthorityAudience.AzureAdMultipleOrgs).WithRedirectUri(PluginConstants.MicrosoftAppRedirectUri).Build();

        var foundAppointments = _office365CalenderService.EnumerateAppointments(app, _credentials, startDate, endDate, timeline);

        var events = foundAppointments
            .Select(@event => _timelineEntityFactory.Create<Activity>(timeline).Initialize(group:() => _timelineEntityFactory.Create<Group>(timeline).Initialize(title: @event.Subject), startTime:@event.Start.EnsureTimezoneInfo(), endTime:@event.End.EnsureTimezoneInfo(), title:@event.Subject))
            .OrderBy(t => t.EndTime);
        
        foreach (var evt in events)
        {
            yield return evt;
        }
    }

    #endregion
}
