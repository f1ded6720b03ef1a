// Stand-in for Unity Gaming Services (Core, Authentication, Remote Config). Nothing is online here: sign-in is
// anonymous and local, and Remote Config serves the keys of RemoteConfig.json beside this library (stubs/Unity).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class SignInOptions { }
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync(SignInOptions options = null);
    }
    public static class AuthenticationService
    {
        class Local : IAuthenticationService
        {
            public bool IsSignedIn { get; private set; }
            public Task SignInAnonymouslyAsync(SignInOptions options = null) { IsSignedIn = true; return Task.CompletedTask; }
        }
        public static IAuthenticationService Instance { get; } = new Local();
    }
}

namespace Unity.Services.RemoteConfig
{
    public enum ConfigOrigin { Default, Cached, Remote }
    public struct ConfigResponse { public ConfigOrigin requestOrigin; }

    public class RuntimeConfig
    {
        internal Dictionary<string, string> m_values = new Dictionary<string, string>();
        public int GetInt(string key, int defaultValue = 0) => m_values.TryGetValue(key, out var v) && int.TryParse(v, out var r) ? r : defaultValue;
        public string GetString(string key, string defaultValue = "") => m_values.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static class Utilities
    {
        public static bool CheckForInternetConnection() => true;
    }

    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();
        public event Action<ConfigResponse> FetchCompleted;
        public RuntimeConfig appConfig { get; } = new RuntimeConfig();
        /// The settings file read at each fetch (a test may point it elsewhere).
        public static string SettingsPath = Path.Combine(AppContext.BaseDirectory, "RemoteConfig.json");

        public void FetchConfigs<T, T2>(T userAttributes, T2 appAttributes) => Fetch();
        public void FetchConfigs<T, T2, T3>(T userAttributes, T2 appAttributes, T3 filterAttributes) => Fetch();

        /// Answers on the frame loop's thread, as the service's callback does.
        void Fetch() => UnityEngine.Engine.Post(() =>
        {
            appConfig.m_values = File.Exists(SettingsPath)
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsPath))
                : new Dictionary<string, string>();
            FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = ConfigOrigin.Remote });
        });
    }
}
