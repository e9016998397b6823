using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UniLauncher.Stubs;
using Xunit;

namespace UniLauncher.Tests
{
    /// <summary>
    /// Each test gets its own temporary install root and server folder, and talks to the
    /// stand-in update server on a free loopback port.
    /// </summary>
    public class ProductManagerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "unilauncher-pm-" + Guid.NewGuid().ToString("N"));
        private readonly string _served;
        private readonly string _installDir;
        private readonly int _port;
        private readonly List<string> _log = new();
        private readonly List<ApplicationState> _states = new();
        private readonly List<double> _progress = new();

        public ProductManagerTests()
        {
            _served = Path.Combine(_root, "served");
            // On Unix, LocalApplicationData follows XDG_DATA_HOME, so the manager installs under
            // _root/data/UniLauncher/Player. _installDir is computed afterwards to get that same
            // path.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_root, "data")).FullName);
            _installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "UniLauncher", "Player");
            // Binding to port 0 lets the system choose a free port. The probe is stopped at once
            // so UpdateServer.Start can bind that port later.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Environment.SetEnvironmentVariable("UNILAUNCHER_SERVER", $"http://127.0.0.1:{_port}");
            LocalizationManager.CurrentAppLanguage = AppLanguage.English;
        }

        public void Dispose()
        {
            // The variable is cleared so a later manager does not use this test's port.
            // XDG_DATA_HOME is left set, and each new test instance overwrites it.
            Environment.SetEnvironmentVariable("UNILAUNCHER_SERVER", null);
            try { Directory.Delete(_root, recursive: true); } catch { }
        }

        /// <summary>
        /// The progress callback keeps only the number and drops the text. Log lines and states are
        /// kept in the order reported.
        /// </summary>
        private ProductManager NewManager() =>
            new(ProductType.Player, _log.Add, (value, _) => _progress.Add(value), _states.Add);

        /// <summary>
        /// Serves version and a package holding the given files, and enough stored, uncompressed bytes that
        /// the download arrives in several pieces.
        /// </summary>
        private void Serve(int version, params (string Name, string Text)[] files)
        {
            string dir = Path.Combine(_served, "player");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "version.txt"), version.ToString());
            string zip = Path.Combine(dir, "package.zip");
            File.Delete(zip);
            using ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create);
            foreach (var (name, text) in files)
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
            using Stream padding = archive.CreateEntry("padding.bin", CompressionLevel.NoCompression).Open();
            // 400,000 zero bytes stored without compression make the package far larger than
            // Deploy's 81,920-byte buffer. The download therefore takes several reads, each
            // reporting progress below 90.
            padding.Write(new byte[400_000]);
        }

        private void InstallByHand(int version, string file)
        {
            Directory.CreateDirectory(_installDir);
            File.WriteAllText(Path.Combine(_installDir, "version.txt"), version.ToString());
            File.WriteAllText(Path.Combine(_installDir, file), "old");
        }

        [Fact]
        public async Task AutomaticCheckOnAFreshMachineInstallsTheServedPackage()
        {
            Serve(7, ("UniversePlayer.exe", "program"), ("data/level1.dat", "level"));
            using var server = UpdateServer.Start(_port, _served);
            var manager = NewManager();

            await manager.AutomaticCheck();

            Assert.Equal("program", File.ReadAllText(Path.Combine(_installDir, "UniversePlayer.exe")));
            Assert.True(File.Exists(Path.Combine(_installDir, "data", "level1.dat")));
            Assert.Equal("7", File.ReadAllText(Path.Combine(_installDir, "version.txt")));
            Assert.Equal(new[] { ApplicationState.Checking, ApplicationState.ReadyToInstall,
                ApplicationState.Installing, ApplicationState.UpToDate }, _states);
            Assert.Equal("7", manager.CurrentVersion);
            Assert.Contains(_progress, p => p > 0 && p < 90);
            Assert.Equal(100, _progress[^1]);
            Assert.False(manager.IsProcessing);
        }

        [Fact]
        public async Task ANewerServedVersionIsOfferedAndUpdateReplacesTheFiles()
        {
            InstallByHand(3, "stale.dat");
            Serve(5, ("UniversePlayer.exe", "new program"));
            using var server = UpdateServer.Start(_port, _served);
            var manager = NewManager();

            await manager.CheckServerVersion();
            Assert.Equal(ApplicationState.UpdateAvailable, manager.CurrentState);
            Assert.Equal("3", manager.CurrentVersion);
            Assert.Equal("5", manager.LatestVersion);

            await manager.Update();

            Assert.Equal(ApplicationState.UpToDate, manager.CurrentState);
            Assert.Equal("new program", File.ReadAllText(Path.Combine(_installDir, "UniversePlayer.exe")));
            Assert.False(File.Exists(Path.Combine(_installDir, "stale.dat")));
            Assert.Equal("5", File.ReadAllText(Path.Combine(_installDir, "version.txt")));
            Assert.Equal("5", manager.CurrentVersion);
        }

        [Fact]
        public async Task LaunchStartsTheInstalledProgramAndReportsAMissingOne()
        {
            var manager = NewManager();
            manager.Launch();
            Assert.Equal(LocalizationManager.Get("AppNotFoundError", ProductType.Player), Assert.Single(_log));

            InstallByHand(1, "unused.dat");
            string program = Path.Combine(_installDir, "UniversePlayer.exe");
            // The program is a shell script that keeps its .exe name. With UseShellExecute false
            // it runs through its shebang line, and it writes started.txt into the install folder
            // because Launch sets that folder as the working directory.
            File.WriteAllText(program, "#!/bin/sh\necho started > started.txt\n");
            File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            manager.Launch();

            string started = Path.Combine(_installDir, "started.txt");
            // The started program is not awaited, so the test polls up to 100 times at 100 ms,
            // about 10 seconds in all.
            for (int i = 0; i < 100 && !File.Exists(started); i++) await Task.Delay(100);
            Assert.True(File.Exists(started));
            Assert.Equal(LocalizationManager.Get("AppLaunched", ProductType.Player), _log[^1]);
        }

        [Fact]
        public async Task AServerThatIsDownEndsInErrorAndARetryRecovers()
        {
            InstallByHand(4, "game.dat");
            var manager = NewManager();

            // Nothing listens on the port yet, so the connection is refused, HttpRequestException
            // follows and the state becomes Error. The retry then finds version 4 on both sides
            // and reports UpToDate.
            await manager.CheckServerVersion();
            Assert.Equal(ApplicationState.Error, manager.CurrentState);
            Assert.False(manager.IsProcessing);

            Serve(4, ("UniversePlayer.exe", "program"));
            using var server = UpdateServer.Start(_port, _served);
            await manager.CheckServerVersion();

            Assert.Equal(ApplicationState.UpToDate, manager.CurrentState);
            Assert.Equal("4", manager.CurrentVersion);
        }

        [Fact]
        public async Task AnAnswerWithoutAVersionEndsInError()
        {
            Serve(0, ("UniversePlayer.exe", "program"));
            using var server = UpdateServer.Start(_port, _served);
            var manager = NewManager();

            await manager.CheckServerVersion();

            Assert.Equal(ApplicationState.Error, manager.CurrentState);
            Assert.Equal("", manager.LatestVersion);
        }

        [Fact]
        public async Task AFailedDownloadEndsInErrorAndKeepsTheInstalledVersion()
        {
            InstallByHand(2, "game.dat");
            Serve(3, ("UniversePlayer.exe", "program"));
            using var server = UpdateServer.Start(_port, _served);
            var manager = NewManager();
            await manager.CheckServerVersion();
            // After the check succeeds, deleting the package makes the download return 404.
            // EnsureSuccessStatusCode then throws before the install folder is deleted, so version
            // 2 and game.dat remain.
            File.Delete(Path.Combine(_served, "player", "package.zip"));

            await manager.Update();

            Assert.Equal(ApplicationState.Error, manager.CurrentState);
            Assert.False(manager.IsProcessing);
            Assert.Equal("2", File.ReadAllText(Path.Combine(_installDir, "version.txt")));
            Assert.True(File.Exists(Path.Combine(_installDir, "game.dat")));
        }
    }
}
