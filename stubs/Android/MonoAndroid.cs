// Stand-in for Mono.Android: only the members the Android head calls.
using System;

namespace Android.App
{
    public class Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// What the Android system does to start an activity.
        /// </summary>
        public void Create(Android.OS.Bundle savedInstanceState = null) => OnCreate(savedInstanceState);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Process
    {
        /// <summary>
        /// What KillProcess does; ends this process unless a test sets another action.
        /// </summary>
        public static Action<int> Kill { get; set; } = pid => Environment.Exit(0);

        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            Console.WriteLine($"[Android] KillProcess({pid})");
            Kill(pid);
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        static void Write(string level, string tag, string msg) => Console.WriteLine($"{level}/{tag}: {msg}");

        public static void Verbose(string tag, string msg) => Write("V", tag, msg);
        public static void Debug(string tag, string msg) => Write("D", tag, msg);
        public static void Info(string tag, string msg) => Write("I", tag, msg);
        public static void Warn(string tag, string msg) => Write("W", tag, msg);
        public static void Error(string tag, string msg) => Write("E", tag, msg);
        public static void Wtf(string tag, string msg) => Write("F", tag, msg);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Resource ids are fixed at build time here; there are no libraries' ids to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
