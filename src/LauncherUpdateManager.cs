using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;

namespace UniLauncher;

/// <summary>
/// Находит и скачивает обновление для самого лаунчера.
/// </summary>
public class LauncherUpdateManager
{
    // ── Эндпоинты ────────────────────────────────────────────────────
    private const string VersionUrl  = "https://updates.example/publish/launcher/win/getversion";
    private const string DownloadUrl = "https://updates.example/publish/launcher/win/download";

    private readonly HttpClient _httpClient;
    private readonly string     _launcherDir;
    private readonly string     _launcherExeName;

    // ── Публичные свойства ───────────────────────────────────────────

    /// <summary>Текущая версия лаунчера, прочитанная из файла при старте.</summary>
    public int LocalVersion { get; private set; }

    /// <summary>Версия с сервера. Заполнено только после вызова <see cref="CheckAsync"/>.</summary>
    public int RemoteVersion { get; private set; }

    /// <summary>True, если на сервере версия выше локальной — можно обновиться.</summary>
    public bool UpdateAvailable => RemoteVersion > LocalVersion;

    // ── Инициализация ────────────────────────────────────────────────

    public LauncherUpdateManager()
    {
        _launcherDir = AppDomain.CurrentDomain.BaseDirectory;

        // Имя exe берём из текущей сборки: UniLauncher.exe
        string entryAssemblyPath = Assembly.GetEntryAssembly()!.Location;
        // The entry assembly may be a .dll, so the extension is replaced to get the exe name.
        _launcherExeName = Path.GetFileNameWithoutExtension(entryAssemblyPath) + ".exe";

        _httpClient = new HttpClient
        {
            // Таймаут 15 с достаточно для получения числа версии
            Timeout = TimeSpan.FromSeconds(15)
        };
        // Обязательные заголовки чтобы не получить кэшированный ответ от прокси/CDN
        _httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };

        // This is read once. A later install does not refresh it in this instance.
        LocalVersion = ReadLocalVersion();
    }

    private static readonly string VersionFilePath =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "UniLauncher", "launcher_version.txt");

    /// <summary>Читает версию из %AppData%\UniLauncher\launcher_version.txt.</summary>
    private static int ReadLocalVersion()
    {
        // A missing file or unparsable content both give 0, so any positive server version counts
        // as newer.
        if (File.Exists(VersionFilePath) &&
            int.TryParse(File.ReadAllText(VersionFilePath).Trim(), out int v))
            return v;

        // Файла нет — первый запуск, версии нет
        return 0;
    }

    // ── Проверка обновления ──────────────────────────────────────────

    /// <summary>
    /// Запрашивает версию с сервера.
    /// Возвращает true при успехе, false если нет связи с сервером.
    /// Поле <see cref="UpdateAvailable"/> отражает результат сравнения версий.
    /// </summary>
    public async Task<bool> CheckAsync()
    {
        try
        {
            HttpResponseMessage response = await _httpClient.GetAsync(VersionUrl);
            if (!response.IsSuccessStatusCode) return false;

            // Ответ: {"version": 30001}
            string body = await response.Content.ReadAsStringAsync();
            dynamic? json = JsonConvert.DeserializeObject(body);

            // A missing or null version becomes 0 and is rejected. A non-numeric value throws and
            // lands in the catch.
            int serverVersion = (int)(json?.version ?? 0);
            if (serverVersion == 0) return false; // поле отсутствует — некорректный ответ

            RemoteVersion = serverVersion;
            return true;
        }
        catch
        {
            // Any failure, including timeout or bad JSON, returns false and leaves RemoteVersion
            // unchanged. On a first failed check it stays 0, so UpdateAvailable is false.
            return false;
        }
    }

    // ── Загрузка и установка ─────────────────────────────────────────

    /// <summary>
    /// Скачивает MSI-установщик во временную папку, запускает скрипт установки, закрывает лаунчер.
    /// После установки скрипт запускает лаунчер заново.
    /// </summary>
    public async Task ApplyUpdateAsync(Action<double, string> onProgress)
    {
        // The fixed name means File.Create overwrites a leftover from an earlier run.
        string tempMsi = Path.Combine(Path.GetTempPath(), "unilauncher_update.msi");

        onProgress(5, LocalizationManager.Get("LauncherConnecting"));

        HttpResponseMessage response = await _httpClient.GetAsync(
            DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
        // Unlike CheckAsync, errors here are not caught and reach the caller.
        response.EnsureSuccessStatusCode();

        long? total = response.Content.Headers.ContentLength;
        await using Stream    stream = await response.Content.ReadAsStreamAsync();
        await using FileStream file  = File.Create(tempMsi);

        // 81920 bytes stays below the 85000-byte large object heap threshold.
        byte[] buffer   = new byte[81920];
        long   received = 0;
        int    bytesRead;

        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await file.WriteAsync(buffer, 0, bytesRead);
            received += bytesRead;

            // If the length is unknown or zero, progress stays at 50 and only the received bytes
            // are shown.
            if (total.HasValue && total.Value > 0)
            {
                // 5% на подключение, 90% на скачивание, 5% на запуск
                double p = 5 + 90.0 * received / total.Value;
                // For example, 5 MB of 10 MB gives 5 + 90 * 0.5 = 50.
                onProgress(p, $"{FormatBytes(received)} / {FormatBytes(total.Value)}");
            }
            else
            {
                onProgress(50, LocalizationManager.Get("LauncherDownloading", FormatBytes(received)));
            }
        }

        onProgress(97, LocalizationManager.Get("LauncherUpdateStarting"));

        string launcherExe = Path.Combine(_launcherDir, _launcherExeName);

        // The script sleeps 2 seconds so this process can exit before msiexec runs. It removes any
        // installed product named UniLauncher, then installs the MSI. The version file is written
        // only on exit code 0 or 3010, which is success with a restart pending. The MSI is deleted
        // and the launcher restarted whatever the install result.
        string script = $@"
Start-Sleep -Seconds 2
$uninstallKey = Get-ChildItem 'HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall' | Where-Object {{ $_.GetValue('DisplayName') -eq 'UniLauncher' }}
if ($uninstallKey) {{
    $guid = $uninstallKey.PSChildName
    Start-Process msiexec.exe -ArgumentList ""/x $guid /quiet /norestart"" -Wait
}}
$install = Start-Process msiexec.exe -ArgumentList '/i ""{PsLiteral(tempMsi)}"" /quiet /norestart' -Wait -PassThru
$versionDir = Split-Path '{PsLiteral(VersionFilePath)}'
if (-not (Test-Path $versionDir)) {{ New-Item -ItemType Directory -Path $versionDir -Force | Out-Null }}
if ($install.ExitCode -in 0, 3010) {{ [System.IO.File]::WriteAllText('{PsLiteral(VersionFilePath)}', '{RemoteVersion}') }}
Remove-Item '{PsLiteral(tempMsi)}' -ErrorAction SilentlyContinue
Start-Process '{PsLiteral(launcherExe)}'
";
        string scriptPath = Path.Combine(Path.GetTempPath(), "unilauncher_update.ps1");
        File.WriteAllText(scriptPath, script);

        // The process is not awaited and keeps running after this launcher shuts down.
        // CreateNoWindow takes effect only because UseShellExecute is false.
        Process.Start(new ProcessStartInfo
        {
            FileName               = "powershell.exe",
            Arguments              = $"-NonInteractive -WindowStyle Hidden -ExecutionPolicy Bypass -File \"{scriptPath}\"",
            UseShellExecute        = false,
            CreateNoWindow         = true
        });

        // Закрываем лаунчер — PS-скрипт установит обновление и запустит лаунчер заново
        onProgress(100, LocalizationManager.Get("LauncherRestarting"));
        // This short pause lets the 100% message render before shutdown.
        await Task.Delay(300);
        // Shutdown is marshalled to the UI thread.
        Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
    }

    // Экранирование для строки PowerShell в одинарных кавычках
    private static string PsLiteral(string value) => value.Replace("'", "''");

    // ── Форматирование ───────────────────────────────────────────────

    private static string FormatBytes(long bytes) =>
        bytes >= 1_073_741_824 ? $"{bytes / 1_073_741_824.0:0.##} GB" :
        bytes >= 1_048_576     ? $"{bytes / 1_048_576.0:0.##} MB" :
        bytes >= 1_024         ? $"{bytes / 1_024.0:0.#} KB" :
                                 $"{bytes} B";
}
