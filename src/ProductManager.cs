/*
 * Keeps one product's local install in step with an update server. CheckServerVersion compares the
 * number in version.txt, under the per-user local application-data folder, with the number the
 * server returns from /publish/NAME/win/getversion. Install and Update share Deploy. Deploy
 * streams /publish/NAME/win/download into a temporary zip, replaces the install folder with its
 * contents and writes LatestVersion as the new version.txt, so a successful check has to come
 * before either call. AutomaticCheck runs the check and then whichever of the two it calls for.
 * State changes, log lines and progress values go out only through the three constructor
 * callbacks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UniLauncher
{
    /// <summary>
    /// Checks, installs, updates and launches one product. It holds no WPF types: it reports only
    /// through the callbacks MainWindow hands it, and MainWindow puts their effects on the UI
    /// thread itself.
    /// </summary>
    public class ProductManager
    {
        private const string DefaultServerUrl = "https://updates.example";
        // Names another base address for the update server, for example a stand-in on this machine.
        private const string ServerVariable = "UNILAUNCHER_SERVER";

        /// <summary>
        /// Every ProductManager shares this client, and the 15-second timeout covers each request.
        /// An expiry surfaces as TaskCanceledException, which CheckServerVersion reports as a
        /// server timeout and Deploy as an install or update error.
        /// </summary>
        private static readonly HttpClient _httpClient = new()
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        private readonly ProductType _product;
        private readonly Action<string> _log;
        private readonly Action<double, string> _progress;
        private readonly Action<ApplicationState> _setState;
        private readonly string _serverUrl;
        private readonly string _installDir;
        private ApplicationState _currentState = ApplicationState.Checking;

        public ProductManager(ProductType product, Action<string> log, Action<double, string> progress,
            Action<ApplicationState> setState)
        {
            _product = product;
            _log = log;
            _progress = progress;
            _setState = setState;
            _serverUrl = (Environment.GetEnvironmentVariable(ServerVariable) ?? DefaultServerUrl).TrimEnd('/');
            // For example "~/.local/share/UniLauncher/Player", or "%LocalAppData%\UniLauncher\Player".
            _installDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "UniLauncher", product.ToString());
        }

        /// <summary>Each change is also reported through the setState callback.</summary>
        public ApplicationState CurrentState
        {
            get => _currentState;
            // Every assignment is reported, even one that repeats the current value, so a second
            // check reports Checking again. The tests compare the exact sequence of reported
            // states.
            private set
            {
                _currentState = value;
                _setState(value);
            }
        }

        /// <summary>True while a check, an install or an update runs.</summary>
        public bool IsProcessing { get; private set; }

        /// <summary>The installed version, empty when nothing is installed.</summary>
        public string CurrentVersion { get; private set; } = "";

        /// <summary>The server's version, empty until a check has received it.</summary>
        public string LatestVersion { get; private set; } = "";

        /// <summary>
        /// Player gives "player" for the server paths and the temporary package name. ProgramPath
        /// gives "UniversePlayer.exe" or "UniverseStudio.exe".
        /// </summary>
        private string ServerName => _product.ToString().ToLowerInvariant();
        private string VersionFilePath => Path.Combine(_installDir, "version.txt");
        private string ProgramPath => Path.Combine(_installDir, $"Universe{_product}.exe");

        /// <summary>
        /// Checks the versions, then installs at once when nothing is installed and updates at
        /// once when the server has a newer version.
        /// </summary>
        public async Task AutomaticCheck()
        {
            _log(LocalizationManager.Get("AutoCheckStarting"));
            await CheckServerVersion();

            // Error and UpToDate stop here. Install and Update depend on the LatestVersion the
            // check has just set.
            if (CurrentState == ApplicationState.ReadyToInstall)
            {
                _log(LocalizationManager.Get("NotFoundAutoInstall", _product));
                await Install();
            }
            else if (CurrentState == ApplicationState.UpdateAvailable)
            {
                _log(LocalizationManager.Get("UpdateAutoStarting"));
                await Update();
            }
        }

        /// <summary>
        /// Reads the installed version and asks the update server for the latest. Ends in
        /// ReadyToInstall, UpdateAvailable or UpToDate; a timeout, a network error or an answer
        /// without a version ends in Error.
        /// </summary>
        public async Task CheckServerVersion()
        {
            // This is set before the try, so the finally clears it on every exit, including the
            // early return for a missing version.
            IsProcessing = true;
            CurrentState = ApplicationState.Checking;
            try
            {
                _log(LocalizationManager.Get("SearchingApp", _product));
                // A missing or unreadable version.txt means the product is not installed.
                string installedText = File.Exists(VersionFilePath) ? File.ReadAllText(VersionFilePath).Trim() : "";
                // "30001" gives installed version 30001. An absent file, empty text or a
                // non-number all count as not installed, while "0" parses and counts as installed.
                // A file that exists but cannot be read throws and ends in Error through the last
                // catch.
                bool installed = int.TryParse(installedText, out int installedVersion);
                CurrentVersion = installed ? installedText : "";
                if (installed)
                {
                    _log(LocalizationManager.Get("ExistingInstallFound", _product, _installDir));
                    _log(LocalizationManager.Get("CurrentVersionIs", _product, CurrentVersion));
                }
                else
                {
                    _log(LocalizationManager.Get("AppNotFound", _product));
                }

                _log(LocalizationManager.Get("CheckingServerVersion", _product));
                string url = $"{_serverUrl}/publish/{ServerName}/win/getversion";
                _log(LocalizationManager.Get("ConnectionUrl", url));

                // Answer: {"version": 30001}
                string body = await _httpClient.GetStringAsync(url);
                // A missing "version" key or a JSON null leaves 0 through the ?? chain. Malformed
                // JSON, or a value that cannot convert to int, throws into the last catch.
                // GetStringAsync throws HttpRequestException for a non-success status such as 404.
                int serverVersion = JsonConvert.DeserializeObject<JObject>(body)?["version"]?.ToObject<int>() ?? 0;
                // Zero and negative numbers count as no version. LatestVersion keeps its previous
                // value, and the raw body is logged.
                if (serverVersion <= 0)
                {
                    _log(LocalizationManager.Get("VersionCheckError", body));
                    CurrentState = ApplicationState.Error;
                    return;
                }

                _log(LocalizationManager.Get("VersionInfoReceived"));
                LatestVersion = serverVersion.ToString();
                _log(LocalizationManager.Get("LatestServerVersion", _product, LatestVersion));

                // The comparison is numeric. Installed 3 against server 5 offers an update.
                // Installed 4 against server 4, or against a lower server number, counts as up to
                // date.
                if (!installed)
                {
                    _log(LocalizationManager.Get("AppNotInstalledLog", _product));
                    CurrentState = ApplicationState.ReadyToInstall;
                }
                else if (serverVersion > installedVersion)
                {
                    _log(LocalizationManager.Get("UpdateAvailableLog", _product));
                    CurrentState = ApplicationState.UpdateAvailable;
                }
                else
                {
                    _log(LocalizationManager.Get("AppUpToDateLog", _product));
                    CurrentState = ApplicationState.UpToDate;
                }
                _log(LocalizationManager.Get("CheckCompleted"));
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException, so this catch must
                // come before the general one. A refused connection or an error status arrives as
                // HttpRequestException instead.
                _log(LocalizationManager.Get("ServerTimeout"));
                CurrentState = ApplicationState.Error;
            }
            catch (HttpRequestException ex)
            {
                _log(LocalizationManager.Get("NetworkError", ex.Message));
                CurrentState = ApplicationState.Error;
            }
            catch (Exception ex)
            {
                _log(LocalizationManager.Get("VersionCheckError", ex.Message));
                CurrentState = ApplicationState.Error;
            }
            finally
            {
                IsProcessing = false;
            }
        }

        public Task Install() => Deploy(ApplicationState.Installing);

        public Task Update() => Deploy(ApplicationState.Updating);

        /// <summary>
        /// Downloads the product's package, unpacks it into the install folder in place of what
        /// is there, and records the new version. Any failure ends in Error.
        /// </summary>
        private async Task Deploy(ApplicationState workingState)
        {
            bool update = workingState == ApplicationState.Updating;
            // The name is fixed per product, for example unilauncher_player.zip, so each run
            // overwrites the file from the previous one.
            string packagePath = Path.Combine(Path.GetTempPath(), $"unilauncher_{ServerName}.zip");
            IsProcessing = true;
            CurrentState = workingState;
            try
            {
                _log(LocalizationManager.Get(update ? "UpdateStarting" : "InstallStarting"));
                _progress(0, LocalizationManager.Get("ConnectingToServer"));
                string url = $"{_serverUrl}/publish/{ServerName}/win/download";
                _log(LocalizationManager.Get("DownloadUrl", url));
                _log(update
                    ? LocalizationManager.Get("DownloadingUpdatePackage")
                    : LocalizationManager.Get("DownloadingInstallPackage", _product));

                var watch = Stopwatch.StartNew();
                using HttpResponseMessage response =
                    await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                // A missing package (404) throws here, before the install folder is touched, so
                // the existing install and its version.txt survive.
                response.EnsureSuccessStatusCode();
                // This is null when the server sends no Content-Length. In that case the loop
                // reports no download progress, and the bar jumps from 0 to 92.
                long? total = response.Content.Headers.ContentLength;
                long received = 0;
                string downloading = LocalizationManager.Get(update ? "Updating" : "Installing", _product);

                await using (Stream stream = await response.Content.ReadAsStreamAsync())
                await using (FileStream file = File.Create(packagePath))
                {
                    byte[] buffer = new byte[81920];
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, bytesRead);
                        // When received reaches 81,920 of a 400,000-byte package, the bar shows 90
                        // × 81,920 / 400,000 ≈ 18.4.
                        received += bytesRead;
                        // 90% of the bar for the download, the rest for unpacking.
                        if (total.HasValue && total.Value > 0)
                            _progress(90.0 * received / total.Value, downloading);
                    }
                }
                // Both values are truncated: 400,000 bytes taking 1.7 s is logged as "390 KB" and
                // 1 second.
                _log(LocalizationManager.Get("DownloadCompleted", $"{received / 1024} KB",
                    (int)watch.Elapsed.TotalSeconds));

                _progress(92, LocalizationManager.Get("ExtractingFiles"));
                _log(LocalizationManager.Get("ExtractingFiles"));
                // The whole folder is deleted, so files the new package lacks, such as stale.dat
                // in the tests, do not survive an update. Deleting it also gives
                // ExtractToDirectory an empty target, which this overload needs because it throws
                // on an existing file.
                if (Directory.Exists(_installDir)) Directory.Delete(_installDir, recursive: true);
                ZipFile.ExtractToDirectory(packagePath, _installDir);

                // This writes the LatestVersion from the last check and replaces any version.txt
                // the package held. Without a prior successful check the value is empty, and the
                // next check then finds no install.
                File.WriteAllText(VersionFilePath, LatestVersion);
                CurrentVersion = LatestVersion;
                _log(update
                    ? LocalizationManager.Get("VersionUpdated", CurrentVersion)
                    : LocalizationManager.Get("VersionInstalled", _product, CurrentVersion));
                _log(LocalizationManager.Get(update ? "UpdateSuccess" : "InstallSuccess", _product));
                _progress(100, LocalizationManager.Get(update ? "UpdateCompleted" : "InstallCompleted"));
                CurrentState = ApplicationState.UpToDate;
            }
            catch (Exception ex)
            {
                _log(LocalizationManager.Get(update ? "UpdateError" : "InstallError", ex.Message));
                CurrentState = ApplicationState.Error;
            }
            finally
            {
                IsProcessing = false;
                // File.Delete does not throw for an absent file. The empty catch stops any other
                // cleanup failure from escaping the finally.
                try { File.Delete(packagePath); } catch { }
            }
        }

        /// <summary>Starts the installed program; when it is missing, logs so and starts nothing.</summary>
        public void Launch()
        {
            if (!File.Exists(ProgramPath))
            {
                _log(LocalizationManager.Get("AppNotFoundError", _product));
                return;
            }

            try
            {
                // With UseShellExecute false the file runs directly rather than through the shell.
                // The working directory makes the program's relative paths resolve inside the
                // install folder. Launch neither waits for the started process nor keeps a
                // reference to it.
                Process.Start(new ProcessStartInfo
                {
                    FileName = ProgramPath,
                    WorkingDirectory = _installDir,
                    UseShellExecute = false
                });
                _log(LocalizationManager.Get("AppLaunched", _product));
            }
            catch (Exception ex)
            {
                _log(LocalizationManager.Get("LaunchError", ex.Message));
            }
        }
    }
}
