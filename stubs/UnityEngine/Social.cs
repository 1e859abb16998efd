// Stand-in for the Unity engine's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms).
// Calls go to the active platform; until a platform activates itself (the Play Games stand-in
// does) the engine's local one answers, which signs nobody in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }

    internal class Local : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
    }
}
