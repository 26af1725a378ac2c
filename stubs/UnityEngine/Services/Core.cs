// Stand-in for Unity Gaming Services' core (stubs/UnityEngine/Services): initialisation with an environment name, nothing sent anywhere.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initialized }

    public class InitializationOptions
    {
        internal string environmentName = "production";
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }
        public static string EnvironmentName { get; private set; }

        /// <summary>
        /// Finishes at once and only stores the environment name and the Initialized state, whereas
        /// Unity's InitializeAsync starts the installed services asynchronously and can fail.
        /// </summary>
        public static Task InitializeAsync(InitializationOptions options = null)
        {
            EnvironmentName = (options ?? new InitializationOptions()).environmentName;
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions options, string environmentName)
        {
            options.environmentName = environmentName;
            return options;
        }
    }
}
