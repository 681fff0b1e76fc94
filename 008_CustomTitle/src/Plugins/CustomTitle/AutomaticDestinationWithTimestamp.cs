using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
/// Pairs a jump-list destination with a timestamp; both are fixed at construction.
/// </summary>
public class AutomaticDestinationWithTimestamp {
	private readonly AutomaticDestination ay;

	private readonly DateTime az;

	public AutomaticDestination AutomaticDestination => ay;

	public DateTime Timestamp => az;

	public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp) {
		ay = automaticDestination;
		az = timestamp;
	}
}
