// Stand-in for the Play Games plug-in (GooglePlayGames), a sign-in service that can't be had here:
// it signs in the account that the PLAY_GAMES_ACCOUNT setting names, and keeps the achievements
// reported to it in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) =>
            Instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public void Authenticate(Action<bool> callback)
        {
            user.userName = Environment.GetEnvironmentVariable("PLAY_GAMES_ACCOUNT") ?? string.Empty;
            callback(user.userName != string.Empty);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            achievements[achievementID] = progress;
            callback(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback) =>
            callback(achievements.Select(a => new Achievement(a.Key, a.Value)).ToArray());

        public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) =>
            callback(achievements.Select(a => new Achievement(a.Key, a.Value)).ToArray());

        class LocalUser : ILocalUser
        {
            public string userName { get; set; } = string.Empty;
        }

        record Achievement(string id, double percentCompleted) : IAchievement, IAchievementDescription
        {
            public string title => id;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

// Only imported by the scripts; a namespace reaches another assembly only through a type in it
namespace GooglePlayGames.BasicApi.SavedGame { internal static class Imported { } }

namespace GooglePlayGames.OurUtils
{
    public static class PlayGamesHelperObject
    {
        // The stand-in calls back on the game's thread already
        public static void RunOnGameThread(Action action) => action();
    }
}
