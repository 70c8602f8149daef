// Stand-ins of the error-reporting and analytics services (not available here): they keep and
// print their state and send nothing.
using System;
using System.Threading.Tasks;

namespace Sentry.Unity
{
    public sealed class SentryUnityOptions
    {
        public bool Enabled { get; set; } = true;
    }

    public static class SentryUnity
    {
        /// <summary>
        /// The options of the last Init; null before it.
        /// </summary>
        public static SentryUnityOptions Options { get; private set; }

        public static void Init(Action<SentryUnityOptions> configure)
        {
            var options = new SentryUnityOptions();
            configure(options);
            Options = options;
            Console.WriteLine("Error reporting initialized (enabled: " + options.Enabled + ")");
        }

        internal static void Reset()
        {
            Options = null;
        }
    }
}

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized = 0,
        Initializing = 1,
        Initialized = 2
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync()
        {
            // The state becomes Initialized at once and a completed task is returned, so
            // Initializing is never seen; in Unity Services, initialization runs asynchronously
            // and State reads Initializing until it finishes.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }

        internal static void Reset()
        {
            State = ServicesInitializationState.Uninitialized;
        }
    }
}

namespace Unity.Services.Analytics
{
    public sealed class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        /// <summary>
        /// Whether StartDataCollection was called.
        /// </summary>
        public bool IsCollecting { get; private set; }

        public void StartDataCollection()
        {
            IsCollecting = true;
            Console.WriteLine("Analytics data collection started");
        }

        internal void Reset()
        {
            IsCollecting = false;
        }
    }
}
