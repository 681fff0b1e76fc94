/*
 * Immutable pairing of a jump-list AutomaticDestination with a DateTime, so an entry and its
 * associated moment travel together as one value.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

public class AutomaticDestinationWithTimestamp {
	private readonly AutomaticDestination automaticDestination;

	private readonly DateTime timestamp;

	public AutomaticDestination AutomaticDestination => automaticDestination;

	public DateTime Timestamp => timestamp;

	public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp) {
		this.automaticDestination = automaticDestination;
		this.timestamp = timestamp;
	}
}
