// Stand-in for the CloudOnce plug-in and the game-service sign-in behind it, not the plug-in: the
// local player signs in on request, one frame later as a platform answers; the "cloud" (saved
// variables, best leaderboard score, unlocked achievements) is Cloud.json in persistentDataPath.
// Signed out, saving, submitting and unlocking fail; Load fails while nothing was ever saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace CloudOnce
{
    public static class Cloud
    {
        public static event Action<bool> OnSignedInChanged, OnCloudLoadComplete, OnCloudSaveComplete;
        public static event Action OnInitializeComplete, OnSignInFailed;
        public static event Action<Texture2D> OnPlayerImageDownloaded;
        public static bool IsSignedIn { get; private set; }
        public static bool CloudSaveEnabled { get; private set; }
        const string Player = "LocalPlayer";

        static Cloud()
        {
            Engine.Launching += () =>
            {
                OnSignedInChanged = OnCloudLoadComplete = OnCloudSaveComplete = null;
                OnInitializeComplete = OnSignInFailed = null;
                OnPlayerImageDownloaded = null;
                IsSignedIn = false;
            };
        }

        public static void Initialize(bool cloudSave, bool autoSignIn, bool autoCloudLoad)
        {
            CloudSaveEnabled = cloudSave;
            if (autoSignIn) SignIn(autoCloudLoad, null);
            // Without sign-in the state is reported as it is: signed out.
            else Engine.later.Add(() => OnSignedInChanged?.Invoke(false));
            Engine.later.Add(() => OnInitializeComplete?.Invoke());
        }

        public static void SignIn(bool autoCloudLoad, Action<bool> callback)
        {
            // Sign-in always succeeds here, one frame later, and OnSignInFailed is never raised; a
            // real game service can refuse or fail a sign-in.
            Engine.later.Add(() =>
            {
                IsSignedIn = true;
                Debug.Log("[Cloud] " + Player + " signed in");
                OnSignedInChanged?.Invoke(true);
                OnPlayerImageDownloaded?.Invoke(new Texture2D { name = Player });
                if (autoCloudLoad) Storage.Load();
                callback?.Invoke(true);
            });
        }

        public static void SignOut()
        {
            IsSignedIn = false;
            Debug.Log("[Cloud] signed out");
            OnSignedInChanged?.Invoke(false);
        }

        /// <summary>
        /// Answers at once, giving each id back as its own user name; the real call asks the game
        /// service for the players' profiles.
        /// </summary>
        public static void LoadUsers(string[] userIds, Action<IUserProfile[]> callback) =>
            callback(userIds.Select(id => new Entry { userID = id, userName = id }).ToArray());

        public static class Achievements
        {
            /// <summary>
            /// Only prints the unlocked ids, where the plug-in opens the platform's achievements
            /// screen.
            /// </summary>
            public static void ShowOverlay() => Debug.Log("[Cloud] achievements overlay: " + string.Join(", ", Read().unlocked));
        }

        public static class Storage
        {
            public static void Save()
            {
                bool saved = IsSignedIn && CloudSaveEnabled;
                if (saved)
                {
                    CloudData data = Read();
                    data.best_count = CloudVariables.best_count;
                    data.best_height = CloudVariables.best_height;
                    data.saved = true;
                    Write(data);
                }
                OnCloudSaveComplete?.Invoke(saved);
            }

            public static void Load()
            {
                CloudData data = Read();
                bool loaded = IsSignedIn && CloudSaveEnabled && data.saved;
                if (loaded)
                {
                    CloudVariables.best_count = data.best_count;
                    CloudVariables.best_height = data.best_height;
                }
                OnCloudLoadComplete?.Invoke(loaded);
            }
        }

        // Runs a change on the cloud when signed in and prints it, unless it changed nothing.
        internal static CloudRequestResult<bool> Request(string what, Func<CloudData, bool> change)
        {
            if (!IsSignedIn)
            {
                Debug.Log("[Cloud] " + what + " failed: not signed in");
            }
            else
            {
                CloudData data = Read();
                if (change(data))
                {
                    Write(data);
                    Debug.Log("[Cloud] " + what);
                }
            }
            return new CloudRequestResult<bool>(IsSignedIn, IsSignedIn ? null : "not signed in");
        }

        internal static IScore[] Scores()
        {
            long best = Read().best;
            return IsSignedIn && best > 0 ? new IScore[] { new Entry { userID = Player, formattedValue = best.ToString() } } : new IScore[0];
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "Cloud.json");
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static CloudData Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<CloudData>(File.ReadAllText(FilePath), options) : new CloudData();
        static void Write(CloudData data) => File.WriteAllText(FilePath, JsonSerializer.Serialize(data, options));

        class Entry : IScore, IUserProfile
        {
            public string userID { get; set; }
            public string formattedValue { get; set; }
            public string userName { get; set; }
        }
    }

    internal class CloudData
    {
        public bool saved;
        public int best_count, best_height;
        public long best;
        public List<string> unlocked = new List<string>();
    }

    public static class CloudVariables
    {
        public static int best_count;
        public static int best_height;
    }

    public class CloudRequestResult<T>
    {
        public T Result;
        public string Error;
        public CloudRequestResult(T result, string error) { Result = result; Error = error; }
        public override string ToString() => Error ?? Result.ToString();
    }

    public class UnifiedAchievement
    {
        readonly string id;
        public UnifiedAchievement(string id) { this.id = id; }

        public void Unlock(Action<CloudRequestResult<bool>> onComplete)
        {
            CloudRequestResult<bool> result = Cloud.Request("achievement unlocked: " + id, data =>
            {
                if (data.unlocked.Contains(id)) return false;
                data.unlocked.Add(id);
                return true;
            });
            onComplete?.Invoke(result);
        }
    }

    public static class Achievements
    {
        public static readonly UnifiedAchievement Worker = new UnifiedAchievement("Worker");
        public static readonly UnifiedAchievement Master = new UnifiedAchievement("Master");
        public static readonly UnifiedAchievement Architector = new UnifiedAchievement("Architector");
        public static readonly UnifiedAchievement Designer = new UnifiedAchievement("Designer");
        public static readonly UnifiedAchievement Creator = new UnifiedAchievement("Creator");
    }

    public class UnifiedLeaderboard
    {
        public void SubmitScore(long score, Action<CloudRequestResult<bool>> onComplete)
        {
            CloudRequestResult<bool> result = Cloud.Request("score submitted: " + score, data =>
            {
                data.best = Math.Max(data.best, score);
                return true;
            });
            onComplete?.Invoke(result);
        }

        public void ShowOverlay() => Debug.Log("[Cloud] leaderboard overlay");
        /// <summary>
        /// Gives at most one score, the local player's best, and answers at once; a real
        /// leaderboard also returns other players' scores.
        /// </summary>
        public void LoadScores(Action<IScore[]> callback) => callback(Cloud.Scores());
    }

    public static class Leaderboards
    {
        public static readonly UnifiedLeaderboard TopHeight = new UnifiedLeaderboard();
    }
}
