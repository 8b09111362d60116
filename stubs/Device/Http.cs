// Part of the phone stand-in: counts the HTTP requests in flight in this process (HttpClient's own activities),
// so the device can wait for the app's calls before it shows the screen.
using System.Diagnostics;
using System.Threading;

namespace MellaTec.Device
{
    static class Http
    {
        static ActivityListener listener;
        static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start()
        {
            if (listener != null)
            {
                return;
            }
            listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> o) => ActivitySamplingResult.AllData,
                ActivityStarted = a => Interlocked.Increment(ref inFlight),
                ActivityStopped = a => Interlocked.Decrement(ref inFlight)
            };
            ActivitySource.AddActivityListener(listener);
        }
    }
}
