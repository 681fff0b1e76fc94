/*
 * Fetches Office 365 calendar items over HTTP for a date range and maps them to appointments.
 * Before each request, EnsureAuthenticated checks the token's expiry against a margin. It runs
 * full authentication when no token cache exists, and a silent refresh otherwise. When a timeline
 * is passed, the resulting token data is copied onto that timeline and saved through the messaging
 * client. EnumerateAppointments converts day numbers to dates and waits synchronously on
 * GetCalendarItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365CalendarService
	{
		public Office365CalendarService(
			Office365Credentials globCredentials,
			Office365Authentication authentication, 
			TimelinesMessageClient timelinesMessageClient
			)
		{
			_credentials = globCredentials;
			_authentication = authentication;
			_timelinesMessageClient = timelinesMessageClient;
		}

		/// <summary>
		/// Authenticates first, then sends one GET whose URL embeds from and to, both formatted
		/// with the same format string. It returns the array found under a single property of the
		/// JSON response.
		/// </summary>
		public async Task<Office365CalendarItem[]> GetCalendarItems(
			DateTime from, 
			DateTime to,
			ExchangeCalendarTimeline timeline = null
			)
		{
			await EnsureAuthenticated(timeline).ConfigureAwait(false);

			var authorization = new AuthenticationHeaderValue(ResourceStrings.GetString(21130), _credentials.AccessToken);
			// A new client is created and disposed on every call, with the accept header,
			// authorization and one extra header set on it.
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ResourceStrings.GetString(21414)));
				client.DefaultRequestHeaders.Authorization = authorization;
				client.DefaultRequestHeaders.Add(ResourceStrings.GetString(21380), ResourceStrings.GetString(21406));

				var response =
					await client.GetAsync(
						$"{ResourceStrings.GetString(20575)}{from.ToString(ResourceStrings.GetString(20674))}{ResourceStrings.GetString(20672)}{to.ToString(ResourceStrings.GetString(20674))}{ResourceStrings.GetString(20689)}").ConfigureAwait(false);
				{
					// The body is read before the status check so that a failed response's content
					// can go into the exception message along with the status code.
					var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

					if (!response.IsSuccessStatusCode)
						throw new Exception($"{ResourceStrings.GetString(20642)}{response.StatusCode}{ResourceStrings.GetString(20695)}{content}");

					var jsonString = JToken.Parse(content)[ResourceStrings.GetString(20863)].ToString();

					var result = JsonConvert.DeserializeObject<Office365CalendarItem[]>(jsonString, JsonSettings.Default);
					return result;
				}
			}
		}

		/// <summary>
		/// The timeline's calendar items from the start of day startDate to the start of day endDate
		/// (day numbers), as appointments; the calendar request itself is GetCalendarItems.
		/// </summary>
		public IEnumerable<Office365Appointment> EnumerateAppointments(IPublicClientApplication app, Office365Credentials credentials, int startDate, int endDate, Timeline timeline)
		{
			// Waits on the asynchronous request through Result, so any failure surfaces wrapped in
			// an AggregateException.
			var calendarItems = GetCalendarItems(startDate.AsStartDateTime(TimeSpan.Zero), endDate.AsStartDateTime(TimeSpan.Zero), timeline as ExchangeCalendarTimeline).Result;
			return calendarItems.Select(item => new Office365Appointment { Subject = item.subject, Start = item.start.dateTime, End = item.end.dateTime });
		}

		private async Task EnsureAuthenticated(ExchangeCalendarTimeline timeline)
		{
			// Returns early while the token expires at or after now plus a margin in minutes from
			// ConstantAccessor, so a token near expiry is renewed ahead of time.
			if (_credentials.ExpiresOnUtc >= DateTime.UtcNow.Add(TimeSpan.FromMinutes(ConstantAccessor.GetDouble(0))))
				return;

			// Without a serialized token cache there is nothing to refresh from, so full
			// authentication runs instead.
			if (_credentials.SerializedTokenCache is null)
				await _authentication.AuthenticateAsync().ConfigureAwait(false);
			else
				await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);

			// Credentials are written back only when the caller supplied a timeline.
			if (timeline is not null)
				SaveCredentials(timeline);
		}

		private void SaveCredentials(ExchangeCalendarTimeline timeline)
		{
			timeline.AccessToken = _credentials.AccessToken;
			timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ExpiresOnUtc);
			// Each byte of the token cache is widened to an int for storage on the timeline.
			timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(@byte => (int)@byte).ToArray();
			timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

			// Saves synchronously and copies the returned timestamp onto the timeline.
			var streamResult = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
			timeline.Timestamp = streamResult.Timestamp;
		}

		private readonly Office365Authentication _authentication;
		private readonly Office365Credentials _credentials;
		private readonly TimelinesMessageClient _timelinesMessageClient;
	}
}
