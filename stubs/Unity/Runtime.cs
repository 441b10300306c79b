// Stand-in for UnityEngine: Time, Application, RuntimePlatform and Debug (plain statics the example and tests set).
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Settable here, unlike Unity, where these are read-only and advanced by the engine.
        /// </summary>
        public static float time { get; set; }
        public static float deltaTime { get; set; }
        public static float realtimeSinceStartup { get; set; }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        WindowsServer = 47,
        LinuxServer = 49,
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isBatchMode { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
