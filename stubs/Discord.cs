// Stand-in for the Discord client and its Game SDK, hosts these machines lack: the client keeps the
// presence it was sent and prints it, and the SDK answers each callback with Result.Ok at the next
// RunCallbacks. Written from what DiscordController calls.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum CreateFlags { Default }

    public enum Result { Ok }

    public enum ActivityType { Playing }

    public struct ActivityAssets
    {
        public string LargeImage, LargeText, SmallImage, SmallText;
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct Activity
    {
        public ActivityType Type;
        public string State, Details;
        public ActivityAssets Assets;
        public ActivityTimestamps Timestamps;
    }

    public class Discord : IDisposable
    {
        readonly ActivityManager activityManager = new ActivityManager();
        public Discord(long clientId, ulong flags) { }
        public ActivityManager GetActivityManager() => activityManager;
        public void RunCallbacks() => activityManager.Answer();
        public void Dispose() => Console.WriteLine("discord disconnected");
    }

    public class ActivityManager
    {
        // What the client shows: the last presence sent, or none once cleared.
        public static Activity? presence;
        readonly List<Action<Result>> callbacks = new List<Action<Result>>();

        public void UpdateActivity(Activity activity, Action<Result> callback)
        {
            presence = activity;
            Console.WriteLine($"discord presence: {activity.State} | {activity.Details} | {activity.Assets.LargeImage} {activity.Assets.LargeText} | {activity.Assets.SmallImage} {activity.Assets.SmallText} | since {activity.Timestamps.Start}");
            callbacks.Add(callback);
        }

        public void ClearActivity(Action<Result> callback)
        {
            presence = null;
            Console.WriteLine("discord presence cleared");
            callbacks.Add(callback);
        }

        internal void Answer()
        {
            List<Action<Result>> answered = new List<Action<Result>>(callbacks);
            callbacks.Clear();
            answered.ForEach(callback => callback(Result.Ok));
        }
    }
}
