// Stand-in for the host program's COM helpers. There is no COM here: running applications are
// objects that a caller registers under their ProgID.
using System.Dynamic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MkEUnavailable = unchecked((int)0x800401E3);
        private static readonly Dictionary<string, object> RunningObjects = new(StringComparer.OrdinalIgnoreCase);

        public static void Register(string progId, object application)
        {
            lock (RunningObjects)
            {
                if (application == null)
                    RunningObjects.Remove(progId);
                else
                    RunningObjects[progId] = application;
            }
        }

        public static object GetActiveObject(string progId)
        {
            lock (RunningObjects)
            {
                return RunningObjects.TryGetValue(progId, out var application)
                    ? application
                    : throw new COMException($"Operation unavailable: {progId} is not running.", MkEUnavailable);
            }
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic ToDynamicWrapper(object target) => new ReflectionWrapper(target);

        private class ReflectionWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                var property = target.GetType().GetProperty(binder.Name);
                try
                {
                    result = property?.GetValue(target);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Throw(e.InnerException);
                    throw;
                }
                return property != null;
            }
        }
    }
}
