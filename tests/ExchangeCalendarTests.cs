using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

namespace Tests;

public class ExchangeCalendarTests
{
    private const string TypeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

    [Fact]
    public void PluginRegistersEverythingUnderItsTypeName()
    {
        var registry = TestHost.Host.Timelines;

        Assert.Contains(TestHost.Host.Plugins, plugin => plugin is ExchangeCalendarPlugin);
        Assert.IsType<ExchangeCalendarTimeline>(registry.Create(TypeName, TypeName));
        Assert.IsType<SingleGroupActivity>(registry.Create<Activity>(registry.Create(TypeName, TypeName)));
        Assert.Equal(TypeName, registry.TimelineTypes[TypeName].TypeName);
        Assert.Equal("ClientPlugins;component/images/Exchange.ico", registry.SourceTypes[TypeName].Icon32Path);
        Assert.IsType<ExchangeCalendarDayViewLoader>(registry.DayViewLoaders[TypeName]);
        Assert.IsType<ExchangeCalendarActivityFetcher>(registry.ActivityFetchers[TypeName]);
        Assert.Contains(TypeName, registry.AddTimelineViewModelFactories.Keys);
    }

    [Fact]
    public void EachTimelineIsCheckedForSyncOnItsOwn()
    {
        var registry = TestHost.Host.Timelines;
        var cannotSync = registry.Create(TypeName, TypeName);
        cannotSync.CanSync = false;
        var canSync = registry.Create(TypeName, TypeName);

        (Dictionary<Timeline, DayViewLoadResult> Results, Exception Error) Load(params Timeline[] timelines)
        {
            var answered = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
            registry.DayViewLoaders[TypeName].BeginLoad(timelines.ToDictionary(t => t, _ => (object)null),
                new DateTime(2024, 3, 5), new DateTime(2024, 3, 6), (results, error) => answered.TrySetResult((results, error)));
            Assert.True(answered.Task.Wait(TimeSpan.FromSeconds(5)));
            return answered.Task.Result;
        }

        var skipped = Load(cannotSync);
        Assert.Null(skipped.Error);
        Assert.Null(Assert.Single(skipped.Results).Value);
        // The second timeline goes on to its calendar request, which stops on the hidden constants
        // here: the loader answers both with that error, not as skipped.
        var failed = Load(cannotSync, canSync);
        Assert.NotNull(failed.Error);
        Assert.Equal(2, failed.Results.Count);
        Assert.All(failed.Results.Values, Assert.Null);
    }
}
