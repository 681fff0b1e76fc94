using Finkit.ManicTime.Client.Wizard;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Caching;
using Finkit.ManicTime.Shared.Diagnostics;
using ManicTime.Api;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;
