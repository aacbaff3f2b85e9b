// Stands in for the Firebase Unity SDK: Firebase.Auth (sign-in) and Firebase.Analytics (Firebase.Messaging is in Unused.cs).
// Auth is local: CurrentUser is a signed-in local user whose UserId is SystemInfo.deviceUniqueIdentifier,
// TokenAsync returns an already completed task with a token; SignOut clears the user (of that data folder).
// Analytics does nothing.
using System.Threading.Tasks;
using UnityEngine;


namespace Firebase.Auth
{
    public class FirebaseUser
    {
        public string UserId { get; }
        internal FirebaseUser(string userId) { UserId = userId; }

        /// <summary>A completed task whose result is "local-token-" + UserId.</summary>
        public Task<string> TokenAsync(bool forceRefresh) => Task.FromResult("local-token-" + UserId);
    }

    public class FirebaseAuth
    {
        private static FirebaseAuth instance;
        private FirebaseUser user;
        private string signedOutPath;   // the data folder whose user signed out (per device)

        public static FirebaseAuth DefaultInstance => instance ??= new FirebaseAuth();

        /// <summary>The local user of this device (data folder), or null after SignOut.</summary>
        public FirebaseUser CurrentUser
        {
            get
            {
                if (signedOutPath != null && signedOutPath == Application.persistentDataPath) return null;
                string id = SystemInfo.deviceUniqueIdentifier;
                if (user == null || user.UserId != id) user = new FirebaseUser(id);
                return user;
            }
        }

        public void SignOut() { user = null; signedOutPath = Application.persistentDataPath; }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, long parameterValue) { }
        public Parameter(string parameterName, double parameterValue) { }
        public Parameter(string parameterName, string parameterValue) { }
    }

    public static class FirebaseAnalytics
    {
        public static string EventAppOpen => "app_open";
        public static void LogEvent(string name) { }
        public static void LogEvent(string name, string parameterName, long parameterValue) { }
        public static void LogEvent(string name, params Parameter[] parameters) { }
    }
}

