/*
 * Reports a process as Private when its latest socket message flagged it private, and Public
 * otherwise, including when nothing was received.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle) =>
        DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId)
            ? ApplicationStatus.Private
            : ApplicationStatus.Public;
}
