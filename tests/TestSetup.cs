using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests change process-wide state (the language, environment variables), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniLauncher.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Runs before any test, and so before LocalizationManager is first used: the user's
        /// application-data folders point into a temporary folder, never the real ones.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryUserFolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "unilauncher-tests-" + Guid.NewGuid().ToString("N"));
            // GetFolderPath answers "" for a folder that does not exist, so both are made here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(root, "config")).FullName);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "data")).FullName);
        }
    }
}
