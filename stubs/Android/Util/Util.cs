// Stand-in for Android.Util (Mono.Android): DisplayMetrics and Log. The log is the device's log.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public int DensityDpi => (int)(Density * 160);
        /// <summary>
        /// Android multiplies density by the user's font scale setting to get the scaled density,
        /// but this stub always returns Density, as if the font scale were 1.
        /// </summary>
        public float ScaledDensity => Density;
    }

    public enum LogPriority
    {
        Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7
    }

    public static class Log
    {
        static readonly List<string> entries = new List<string>();

        public static event Action<LogPriority, string, string> Written;

        public static IReadOnlyList<string> Entries
        {
            get
            {
                lock (entries)
                {
                    return entries.ToArray();
                }
            }
        }

        public static void Clear()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        public static int Verbose(string tag, string msg) => Write(LogPriority.Verbose, tag, msg);
        public static int Debug(string tag, string msg) => Write(LogPriority.Debug, tag, msg);
        public static int Info(string tag, string msg) => Write(LogPriority.Info, tag, msg);
        public static int Warn(string tag, string msg) => Write(LogPriority.Warn, tag, msg);
        public static int Error(string tag, string msg) => Write(LogPriority.Error, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg) => Write(priority, tag, msg);

        static int Write(LogPriority priority, string tag, string msg)
        {
            if (priority >= LogPriority.Info)
            {
                lock (entries)
                {
                    entries.Add($"{priority.ToString()[0]}/{tag}: {msg}");
                }
            }
            Written?.Invoke(priority, tag, msg);
            return msg?.Length ?? 0;
        }
    }
}
