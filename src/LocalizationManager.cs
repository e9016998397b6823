/*
 * Keeps the launcher's current interface language and turns text ids into Turkish or English
 * strings from a fixed in-memory table. The static constructor builds the settings path and reads
 * any saved choice before any member is used. After that, assigning CurrentAppLanguage writes the
 * new value to disk and then raises AppLanguageChanged so subscribers can re-read their texts. Get
 * looks an id up for the current language and falls back to the id itself; its params overload
 * passes the result to string.Format. All state is static and shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UniLauncher
{
    // GENEL UYGULAMA DİLİ (AppLanguage) - Tüm sistemin genel dilidir
    public static class LocalizationManager
    {
        /// <summary>
        /// Starts as Turkish, and the static constructor's Load may replace it with the saved
        /// value. Load assigns this field directly rather than through the property, so reading the
        /// file at startup neither writes it again nor raises AppLanguageChanged.
        /// </summary>
        private static AppLanguage _currentAppLanguage = AppLanguage.Turkish;
        /// <summary>
        /// Full path of the one-line settings file under the user's application-data folder.
        /// Because it is readonly, only the static constructor can set it, and both Save and Load
        /// depend on that having happened before they run.
        /// </summary>
        private static readonly string _settingsPath;

        /// <summary>
        /// Decides which translation every Get call returns. Reading it costs nothing, but
        /// assigning a different value triggers a file write and an event dispatch.
        /// </summary>
        public static AppLanguage CurrentAppLanguage
        {
            get => _currentAppLanguage;
            // The setter is the only place that writes to disk and raises the event. Code in this
            // class that assigns _currentAppLanguage directly, as Load does, skips both.
            set
            {
                // Assigning the language that is already active does nothing: there is no file
                // write and no event, so handlers never fire for a repeated selection.
                if (_currentAppLanguage != value)
                {
                    // The field is updated first so that Save writes the new name and handlers
                    // reading CurrentAppLanguage see the new value.
                    _currentAppLanguage = value;
                    // The value is saved before handlers are notified, so the file already holds
                    // the new choice when they run. Save swallows its own errors, so a failed
                    // write never prevents the event below.
                    Save();
                    // Handlers run synchronously on the thread that set the property, in the order
                    // they subscribed. The null-conditional call skips the invoke when there are
                    // no subscribers. If a handler throws, the exception reaches the code that
                    // assigned the property and later handlers are skipped, but the new value and
                    // file write are already in place.
                    AppLanguageChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Carries no arguments, so subscribers read CurrentAppLanguage or call Get again to pick
        /// up the new texts. Because the event is static, it holds references to its handlers until
        /// they unsubscribe.
        /// </summary>
        public static event Action AppLanguageChanged;

        /// <summary>
        /// Runs once, before the first use of any member of the class. All static field
        /// initializers run before this body, including the _strings table declared below, so the
        /// table is ready even though it appears later in the class.
        /// </summary>
        static LocalizationManager()
        {
            // Only builds the per-user folder path and creates nothing; Save creates the folder
            // the first time it writes.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UniLauncher");
            // Save and Load both use this single file, which holds just the enum name.
            _settingsPath = Path.Combine(appData, "language.txt");
            // Load catches every exception, and that matters here. An exception escaping a static
            // constructor would make the whole class unusable, and every later access would throw
            // TypeInitializationException.
            Load();
        }

        /// <summary>
        /// The outer key is the text id and the inner key is the language. Ids are compared
        /// ordinally and case-sensitively, so "launch" does not find "Launch". The collection
        /// initializer calls Add, so a duplicate id would throw while the type initializes. Entries
        /// containing {0}, {1} or {2} are format strings meant for the params overload of Get.
        /// Callers pass their arguments once whichever language is active, so both translations of
        /// an id must use the same placeholder numbers.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<AppLanguage, string>> _strings = new()
        {
            // ============ ANA PENCERE ============
            { "WindowTitle", new() { { AppLanguage.Turkish, "Universe Launcher" }, { AppLanguage.English, "Universe Launcher" } } },
            { "SelectApp", new() { { AppLanguage.Turkish, "Lütfen bir uygulama seçiniz" }, { AppLanguage.English, "Please select an application" } } },
            { "DevPlatform", new() { { AppLanguage.Turkish, "Geliştirici Platformu" }, { AppLanguage.English, "Developer Platform" } } },
            { "PlayerPlatform", new() { { AppLanguage.Turkish, "Oyuncu Platformu" }, { AppLanguage.English, "Player Platform" } } },
            { "OpenStudio", new() { { AppLanguage.Turkish, "Studio'yu Aç" }, { AppLanguage.English, "Open Studio" } } },
            { "OpenPlayer", new() { { AppLanguage.Turkish, "Player'ı Aç" }, { AppLanguage.English, "Open Player" } } },
            { "BackToMain", new() { { AppLanguage.Turkish, "Ana Menü" }, { AppLanguage.English, "Main Menu" } } },
            { "Checking", new() { { AppLanguage.Turkish, "Durum kontrol ediliyor..." }, { AppLanguage.English, "Checking status..." } } },
            { "VersionCheck", new() { { AppLanguage.Turkish, "Versiyon Kontrolü" }, { AppLanguage.English, "Version Check" } } },
            { "Wait", new() { { AppLanguage.Turkish, "Bekleyiniz..." }, { AppLanguage.English, "Please wait..." } } },
            { "CheckingProgress", new() { { AppLanguage.Turkish, "Kontrol ediliyor..." }, { AppLanguage.English, "Checking..." } } },
            
            // ============ DURUM MESAJLARI ============
            { "NotInstalled", new() { { AppLanguage.Turkish, "{0} kurulu değil. Kurulum gerekiyor." }, { AppLanguage.English, "{0} is not installed. Installation required." } } },
            { "InstallRequired", new() { { AppLanguage.Turkish, "Kurulum Gerekiyor" }, { AppLanguage.English, "Installation Required" } } },
            { "Install", new() { { AppLanguage.Turkish, "Kur" }, { AppLanguage.English, "Install" } } },
            { "Installing", new() { { AppLanguage.Turkish, "{0} kuruluyor..." }, { AppLanguage.English, "Installing {0}..." } } },
            { "InstallingAction", new() { { AppLanguage.Turkish, "Kurulum Yapılıyor" }, { AppLanguage.English, "Installing" } } },
            { "InstallingBtn", new() { { AppLanguage.Turkish, "Kuruluyor..." }, { AppLanguage.English, "Installing..." } } },
            
            { "UpdateAvailable", new() { { AppLanguage.Turkish, "{0}'nun yeni sürümü mevcut. ({1})" }, { AppLanguage.English, "New version of {0} available. ({1})" } } },
            { "UpdateRequired", new() { { AppLanguage.Turkish, "Güncelleme Gerekiyor" }, { AppLanguage.English, "Update Required" } } },
            { "Update", new() { { AppLanguage.Turkish, "Güncelle" }, { AppLanguage.English, "Update" } } },
            { "Updating", new() { { AppLanguage.Turkish, "{0} güncelleniyor..." }, { AppLanguage.English, "Updating {0}..." } } },
            { "UpdatingAction", new() { { AppLanguage.Turkish, "Güncelleme Yapılıyor" }, { AppLanguage.English, "Updating" } } },
            { "UpdatingBtn", new() { { AppLanguage.Turkish, "Güncelleniyor..." }, { AppLanguage.English, "Updating..." } } },
            
            { "UpToDate", new() { { AppLanguage.Turkish, "{0} güncel. Başlatabilirsiniz." }, { AppLanguage.English, "{0} is up to date. Ready to launch." } } },
            { "ReadyToLaunch", new() { { AppLanguage.Turkish, "Başlatmaya Hazır" }, { AppLanguage.English, "Ready to Launch" } } },
            { "Launch", new() { { AppLanguage.Turkish, "Başlat" }, { AppLanguage.English, "Launch" } } },
            { "UpToDateProgress", new() { { AppLanguage.Turkish, "Güncel" }, { AppLanguage.English, "Up to Date" } } },
            { "VersionInfo", new() { { AppLanguage.Turkish, "Mevcut: {0} | Son: {1}" }, { AppLanguage.English, "Current: {0} | Latest: {1}" } } },
            
            { "ErrorOccurred", new() { { AppLanguage.Turkish, "İşlem sırasında bir hata oluştu. Yeniden deneyin." }, { AppLanguage.English, "An error occurred. Please try again." } } },
            { "ErrorAction", new() { { AppLanguage.Turkish, "Hata Oluştu" }, { AppLanguage.English, "Error" } } },
            { "Retry", new() { { AppLanguage.Turkish, "Yeniden Dene" }, { AppLanguage.English, "Retry" } } },
            { "ErrorProgress", new() { { AppLanguage.Turkish, "Hata" }, { AppLanguage.English, "Error" } } },
            { "Preparing", new() { { AppLanguage.Turkish, "Hazırlanıyor..." }, { AppLanguage.English, "Preparing..." } } },
            
            { "ShowLogs", new() { { AppLanguage.Turkish, "Logları Göster" }, { AppLanguage.English, "Show Logs" } } },
            { "HideLogs", new() { { AppLanguage.Turkish, "Logları Gizle" }, { AppLanguage.English, "Hide Logs" } } },
            { "Recheck", new() { { AppLanguage.Turkish, "Yeniden Kontrol Et" }, { AppLanguage.English, "Recheck" } } },
            
            { "ProcessingWarning", new() { { AppLanguage.Turkish, "İşlem devam ediyor. Lütfen tamamlanmasını bekleyin." }, { AppLanguage.English, "Operation in progress. Please wait for it to complete." } } },
            { "Warning", new() { { AppLanguage.Turkish, "Uyarı" }, { AppLanguage.English, "Warning" } } },
            { "ChooseApp", new() { { AppLanguage.Turkish, "Bir uygulama seçin..." }, { AppLanguage.English, "Choose an app..." } } },
            { "PreparingLauncher", new() { { AppLanguage.Turkish, "Hazırlanıyor..." }, { AppLanguage.English, "Preparing the launcher..." } } },
            
            { "LastUpdate", new() { { AppLanguage.Turkish, "SON GÜNCELLEME" }, { AppLanguage.English, "LAST UPDATE" } } },
            { "ReadyToLaunch2", new() { { AppLanguage.Turkish, "BAŞLATMAYA HAZIR!" }, { AppLanguage.English, "READY TO LAUNCH!" } } },
            { "ShowDebugLog", new() { { AppLanguage.Turkish, "Debug Loglarını Göster" }, { AppLanguage.English, "Show Debug Log" } } },
            { "HideDebugLog", new() { { AppLanguage.Turkish, "Debug Loglarını Gizle" }, { AppLanguage.English, "Hide Debug Log" } } },

            // ============ EARLY ACCESS ============
            { "EarlyAccessDesc", new() { { AppLanguage.Turkish, "The Universe Studio şu an erken erişim aşamasındadır. Devam etmek için erişim anahtarınızı girin." }, { AppLanguage.English, "The Universe Studio is currently in early access. Enter your access key to continue." } } },
            { "EarlyAccessApply", new() { { AppLanguage.Turkish, "Anahtarın yok mu? Erken Erişim için başvur" }, { AppLanguage.English, "Don't have a key? Apply for Early Access" } } },
            { "EarlyAccessConfirm", new() { { AppLanguage.Turkish, "Onayla" }, { AppLanguage.English, "Confirm" } } },
            { "EarlyAccessChangeKey", new() { { AppLanguage.Turkish, "Anahtarı Değiştir" }, { AppLanguage.English, "Change Key" } } },
            { "EarlyAccessInvalidKey", new() { { AppLanguage.Turkish, "Geçersiz anahtar. Lütfen tekrar deneyin." }, { AppLanguage.English, "Invalid key. Please try again." } } },
            { "EarlyAccessAlreadyUsed", new() { { AppLanguage.Turkish, "Bu anahtar zaten kullanılmış." }, { AppLanguage.English, "This key has already been used." } } },
            { "EarlyAccessServerError", new() { { AppLanguage.Turkish, "Sunucuya bağlanılamadı. Lütfen tekrar deneyin." }, { AppLanguage.English, "Could not connect to server. Please try again." } } },
            { "EarlyAccessChecking", new() { { AppLanguage.Turkish, "Doğrulanıyor..." }, { AppLanguage.English, "Verifying..." } } },

            // ============ APP.XAML.CS ============
            { "AppUnhandledError", new() { { AppLanguage.Turkish, "Beklenmeyen bir hata oluştu: {0}" }, { AppLanguage.English, "An unexpected error occurred: {0}" } } },
            { "AppDispatcherError", new() { { AppLanguage.Turkish, "Uygulama hatası: {0}" }, { AppLanguage.English, "Application error: {0}" } } },
            { "AppErrorTitle", new() { { AppLanguage.Turkish, "Hata" }, { AppLanguage.English, "Error" } } },
            { "InitStarting", new() { { AppLanguage.Turkish, "Universe {0} başlatılıyor..." }, { AppLanguage.English, "Starting Universe {0}..." } } },
            { "LauncherVersion", new() { { AppLanguage.Turkish, "Launcher Versiyonu: {0}" }, { AppLanguage.English, "Launcher Version: {0}" } } },
            { "AutoCheckStarting", new() { { AppLanguage.Turkish, "Otomatik kontrol başlatılıyor..." }, { AppLanguage.English, "Starting automatic check..." } } },
            { "NotFoundAutoInstall", new() { { AppLanguage.Turkish, "Universe {0} bulunamadı. Otomatik kurulum başlatılıyor..." }, { AppLanguage.English, "Universe {0} not found. Starting automatic installation..." } } },
            { "UpdateAutoStarting", new() { { AppLanguage.Turkish, "Güncelleme mevcut. Otomatik güncelleme başlatılıyor..." }, { AppLanguage.English, "Update available. Starting automatic update..." } } },
            { "AutoCheckError", new() { { AppLanguage.Turkish, "Otomatik kontrol sırasında hata: {0}" }, { AppLanguage.English, "Error during automatic check: {0}" } } },
            { "ErrorDetail", new() { { AppLanguage.Turkish, "Hata detayı: {0}" }, { AppLanguage.English, "Error detail: {0}" } } },

            // ============ VERSION CHECK ============
            { "SearchingApp", new() { { AppLanguage.Turkish, "Bilgisayarda {0} aranıyor..." }, { AppLanguage.English, "Searching for {0} on computer..." } } },
            { "ExistingInstallFound", new() { { AppLanguage.Turkish, "Mevcut Universe {0} kurulumu bulundu: {1}" }, { AppLanguage.English, "Existing Universe {0} installation found: {1}" } } },
            { "AppFound", new() { { AppLanguage.Turkish, "{0} bulundu: {1}" }, { AppLanguage.English, "{0} found: {1}" } } },
            { "AppNotFound", new() { { AppLanguage.Turkish, "{0} bulunamadı. Varsayılan kurulum konumu kullanılacak." }, { AppLanguage.English, "{0} not found. Default installation location will be used." } } },
            { "RegistryError", new() { { AppLanguage.Turkish, "Registry kontrolü sırasında hata: {0}" }, { AppLanguage.English, "Error during registry check: {0}" } } },
            { "LocationCheckError", new() { { AppLanguage.Turkish, "Konum kontrolü hatası ({0}): {1}" }, { AppLanguage.English, "Location check error ({0}): {1}" } } },
            { "CheckingServerVersion", new() { { AppLanguage.Turkish, "Sunucudaki son {0} sürümü kontrol ediliyor..." }, { AppLanguage.English, "Checking latest {0} version on server..." } } },
            { "ConnectingServer", new() { { AppLanguage.Turkish, "Sunucu ile iletişim kuruluyor..." }, { AppLanguage.English, "Connecting to server..." } } },
            { "ConnectionUrl", new() { { AppLanguage.Turkish, "Bağlantı URL: {0}" }, { AppLanguage.English, "Connection URL: {0}" } } },
            { "VersionInfoReceived", new() { { AppLanguage.Turkish, "Versiyon bilgisi alındı" }, { AppLanguage.English, "Version info received" } } },
            { "LatestServerVersion", new() { { AppLanguage.Turkish, "Sunucudaki son {0} sürümü: {1}" }, { AppLanguage.English, "Latest {0} version on server: {1}" } } },
            { "CurrentVersionIs", new() { { AppLanguage.Turkish, "Mevcut {0} sürümü: {1}" }, { AppLanguage.English, "Current {0} version: {1}" } } },
            { "UpdateAvailableLog", new() { { AppLanguage.Turkish, "{0} için güncelleme mevcut." }, { AppLanguage.English, "Update available for {0}." } } },
            { "AppUpToDateLog", new() { { AppLanguage.Turkish, "{0} güncel." }, { AppLanguage.English, "{0} is up to date." } } },
            { "AppNotInstalledLog", new() { { AppLanguage.Turkish, "{0} kurulu değil." }, { AppLanguage.English, "{0} is not installed." } } },
            { "ServerCommError", new() { { AppLanguage.Turkish, "Sunucu ile iletişim hatası: {0} - {1}" }, { AppLanguage.English, "Server communication error: {0} - {1}" } } },
            { "CheckCompleted", new() { { AppLanguage.Turkish, "Kontrol tamamlandı" }, { AppLanguage.English, "Check completed" } } },
            { "ServerTimeout", new() { { AppLanguage.Turkish, "Sunucu yanıt vermedi (timeout). İnternet bağlantınızı kontrol edin." }, { AppLanguage.English, "Server not responding (timeout). Please check your internet connection." } } },
            { "NetworkError", new() { { AppLanguage.Turkish, "Ağ hatası: {0}" }, { AppLanguage.English, "Network error: {0}" } } },
            { "VersionCheckError", new() { { AppLanguage.Turkish, "Versiyon kontrolü sırasında hata: {0}" }, { AppLanguage.English, "Error during version check: {0}" } } },

            // ============ UPDATE & INSTALL ============
            { "UpdateStarting", new() { { AppLanguage.Turkish, "Güncelleme başlatılıyor..." }, { AppLanguage.English, "Starting update..." } } },
            { "ConnectingToServer", new() { { AppLanguage.Turkish, "Sunucuya bağlanılıyor..." }, { AppLanguage.English, "Connecting to server..." } } },
            { "DownloadUrl", new() { { AppLanguage.Turkish, "İndirme URL: {0}" }, { AppLanguage.English, "Download URL: {0}" } } },
            { "DownloadingUpdatePackage", new() { { AppLanguage.Turkish, "Güncelleme paketi indiriliyor..." }, { AppLanguage.English, "Downloading update package..." } } },
            { "DownloadedFileHash", new() { { AppLanguage.Turkish, "İndirilen dosya hash: {0}" }, { AppLanguage.English, "Downloaded file hash: {0}" } } },
            { "BackingUp", new() { { AppLanguage.Turkish, "Yedekleme yapılıyor..." }, { AppLanguage.English, "Backing up..." } } },
            { "CheckingAppState", new() { { AppLanguage.Turkish, "Uygulama durumu kontrol ediliyor..." }, { AppLanguage.English, "Checking application state..." } } },
            { "PreparingUpdateFiles", new() { { AppLanguage.Turkish, "Güncelleme dosyaları hazırlanıyor..." }, { AppLanguage.English, "Preparing update files..." } } },
            { "ExtractingFiles", new() { { AppLanguage.Turkish, "Dosyalar çıkartılıyor..." }, { AppLanguage.English, "Extracting files..." } } },
            { "VersionUpdated", new() { { AppLanguage.Turkish, "Versiyon güncellendi: {0}" }, { AppLanguage.English, "Version updated: {0}" } } },
            { "InstalledFileSize", new() { { AppLanguage.Turkish, "Kurulan {0} boyutu: {1} KB, Son değişiklik: {2}" }, { AppLanguage.English, "Installed {0} size: {1} KB, Last modified: {2}" } } },
            { "FileNotInstalled", new() { { AppLanguage.Turkish, "HATA: {0} dosyası kurulamadı!" }, { AppLanguage.English, "ERROR: {0} file could not be installed!" } } },
            { "CleaningTempFiles", new() { { AppLanguage.Turkish, "Geçici dosyalar temizleniyor..." }, { AppLanguage.English, "Cleaning temporary files..." } } },
            { "UpdateCompleted", new() { { AppLanguage.Turkish, "Güncelleme tamamlandı" }, { AppLanguage.English, "Update completed" } } },
            { "UpdateSuccess", new() { { AppLanguage.Turkish, "Universe {0} güncellemesi başarıyla tamamlandı." }, { AppLanguage.English, "Universe {0} update completed successfully." } } },
            { "UpdateError", new() { { AppLanguage.Turkish, "Güncelleme sırasında hata: {0}" }, { AppLanguage.English, "Error during update: {0}" } } },
            { "UpdateProcessError", new() { { AppLanguage.Turkish, "Güncelleme işlemi sırasında hata: {0}" }, { AppLanguage.English, "Error during update process: {0}" } } },
            { "CheckingVersion", new() { { AppLanguage.Turkish, "Versiyon kontrol ediliyor..." }, { AppLanguage.English, "Checking version..." } } },
            { "ServerUnreachable", new() { { AppLanguage.Turkish, "Sunucuya ulaşılamadı, devam ediliyor..." }, { AppLanguage.English, "Server unreachable, continuing..." } } },
            { "LauncherVersionInfo", new() { { AppLanguage.Turkish, "Yerel: v{0}  →  Sunucu: v{1}" }, { AppLanguage.English, "Local: v{0}  →  Server: v{1}" } } },
            { "LauncherUpToDate", new() { { AppLanguage.Turkish, "Launcher güncel." }, { AppLanguage.English, "Launcher is up to date." } } },
            { "LauncherUpdateFound", new() { { AppLanguage.Turkish, "Güncelleme bulundu! v{0} → v{1}" }, { AppLanguage.English, "Update found! v{0} → v{1}" } } },
            { "LauncherConnecting", new() { { AppLanguage.Turkish, "Sunucuya bağlanılıyor..." }, { AppLanguage.English, "Connecting to server..." } } },
            { "LauncherDownloading", new() { { AppLanguage.Turkish, "{0} indiriliyor..." }, { AppLanguage.English, "Downloading {0}..." } } },
            { "LauncherUpdateStarting", new() { { AppLanguage.Turkish, "Güncelleme başlatılıyor..." }, { AppLanguage.English, "Starting update..." } } },
            { "LauncherRestarting", new() { { AppLanguage.Turkish, "Yeniden başlatılıyor..." }, { AppLanguage.English, "Restarting..." } } },
            { "LauncherVersionDisplay", new() { { AppLanguage.Turkish, "Version {0} (Sunucu: v{1})" }, { AppLanguage.English, "Version {0} (Server: v{1})" } } },
            { "InstallStarting", new() { { AppLanguage.Turkish, "Kurulum başlatılıyor..." }, { AppLanguage.English, "Starting installation..." } } },
            { "DownloadingInstallPackage", new() { { AppLanguage.Turkish, "Universe {0} kurulum paketi indiriliyor..." }, { AppLanguage.English, "Downloading Universe {0} installation package..." } } },
            { "PreparingInstallFiles", new() { { AppLanguage.Turkish, "Kurulum dosyaları hazırlanıyor..." }, { AppLanguage.English, "Preparing installation files..." } } },
            { "InstallCompleted", new() { { AppLanguage.Turkish, "Kurulum tamamlandı" }, { AppLanguage.English, "Installation completed" } } },
            { "InstallSuccess", new() { { AppLanguage.Turkish, "Universe {0} kurulumu başarıyla tamamlandı." }, { AppLanguage.English, "Universe {0} installation completed successfully." } } },
            { "VersionInstalled", new() { { AppLanguage.Turkish, "Universe {0} sürüm {1} kuruldu" }, { AppLanguage.English, "Universe {0} version {1} installed" } } },
            { "InstallError", new() { { AppLanguage.Turkish, "Kurulum sırasında hata: {0}" }, { AppLanguage.English, "Error during installation: {0}" } } },
            { "InstallProcessError", new() { { AppLanguage.Turkish, "Kurulum işlemi sırasında hata: {0}" }, { AppLanguage.English, "Error during installation process: {0}" } } },
            { "AppLaunched", new() { { AppLanguage.Turkish, "Universe {0} başlatıldı." }, { AppLanguage.English, "Universe {0} launched." } } },
            { "AppNotFoundError", new() { { AppLanguage.Turkish, "Universe {0} uygulaması bulunamadı." }, { AppLanguage.English, "Universe {0} application not found." } } },
            { "LaunchError", new() { { AppLanguage.Turkish, "Uygulama başlatma hatası: {0}" }, { AppLanguage.English, "Application launch error: {0}" } } },
            { "LaunchErrorMsg", new() { { AppLanguage.Turkish, "Universe {0} başlatılırken hata oluştu: {1}" }, { AppLanguage.English, "Error while launching Universe {0}: {1}" } } },
            { "ErrorTitle", new() { { AppLanguage.Turkish, "Hata" }, { AppLanguage.English, "Error" } } },
            { "LaunchErrorTitle", new() { { AppLanguage.Turkish, "Başlatma Hatası" }, { AppLanguage.English, "Launch Error" } } },
            { "AppAlreadyRunning", new() { { AppLanguage.Turkish, "Universe {0} zaten çalışıyor." }, { AppLanguage.English, "Universe {0} is already running." } } },
            { "AppAlreadyRunningTitle", new() { { AppLanguage.Turkish, "Zaten Çalışıyor" }, { AppLanguage.English, "Already Running" } } },
            { "LauncherAlreadyRunning", new() { { AppLanguage.Turkish, "Universe Launcher zaten çalışıyor." }, { AppLanguage.English, "Universe Launcher is already running." } } },
            { "BackingUpUserData", new() { { AppLanguage.Turkish, "Kullanıcı verileri yedekleniyor..." }, { AppLanguage.English, "Backing up user data..." } } },
            { "BackupCompleted", new() { { AppLanguage.Turkish, "Yedekleme tamamlandı: {0}" }, { AppLanguage.English, "Backup completed: {0}" } } },
            { "BackupError", new() { { AppLanguage.Turkish, "Yedekleme sırasında hata: {0} - İşleme devam ediliyor." }, { AppLanguage.English, "Error during backup: {0} - Continuing process." } } },
            { "AppRunningLog", new() { { AppLanguage.Turkish, "Universe {0} şu an çalışıyor. Güncelleme için kapatılması gerekiyor." }, { AppLanguage.English, "Universe {0} is currently running. It needs to be closed for the update." } } },
            { "AppRunningMsg", new() { { AppLanguage.Turkish, "Universe {0} şu an çalışıyor. Güncelleme için kapatılması gerekiyor. Devam etmek istiyor musunuz?" }, { AppLanguage.English, "Universe {0} is currently running. It needs to be closed for the update. Do you want to continue?" } } },
            { "AppRunningTitle", new() { { AppLanguage.Turkish, "Uygulama Çalışıyor" }, { AppLanguage.English, "Application Running" } } },
            { "AppClosed", new() { { AppLanguage.Turkish, "Universe {0} kapatıldı." }, { AppLanguage.English, "Universe {0} closed." } } },
            { "UserCancelled", new() { { AppLanguage.Turkish, "Kullanıcı güncellemeyi iptal etti." }, { AppLanguage.English, "User cancelled the update." } } },
            { "AppCloseError", new() { { AppLanguage.Turkish, "Uygulama kapatma hatası: {0}" }, { AppLanguage.English, "Application close error: {0}" } } },
            { "DownloadCompleted", new() { { AppLanguage.Turkish, "İndirme tamamlandı: {0} - {1}s" }, { AppLanguage.English, "Download completed: {0} - {1}s" } } },
            { "TimeSeconds", new() { { AppLanguage.Turkish, "{0} saniye" }, { AppLanguage.English, "{0} seconds" } } },
            { "TimeMinutes", new() { { AppLanguage.Turkish, "{0} dk {1} sn" }, { AppLanguage.English, "{0} min {1} sec" } } },
            { "TimeHours", new() { { AppLanguage.Turkish, "{0} sa {1} dk" }, { AppLanguage.English, "{0} hr {1} min" } } }
        };

        // Tüm sistem için metin alma (Uygulama/UI metinleri)
        public static string Get(string key)
        {
            // Two lookups: first the id, then the text for the current language. For example, with
            // Turkish selected, Get("Install") finds the inner map for "Install" and returns
            // "Kur".
            if (_strings.TryGetValue(key, out var trans) && trans.TryGetValue(_currentAppLanguage, out var val))
                return val;
            // Falls back to the id itself when the id is unknown or has no text for the current
            // language, so a missing entry shows up as its raw id in the interface instead of
            // throwing. A null key still throws ArgumentNullException from TryGetValue.
            return key;
        }

        /// <summary>
        /// A call with only a key, such as Get("Installing"), binds to the overload above rather
        /// than to this one with an empty array. The text therefore comes back with its {0} still
        /// in place, unformatted.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Formats the looked-up text with the current culture. For example, with English
            // active, Get("VersionInfo", "1.2", "1.3") gives "Current: 1.2 | Latest: 1.3". Extra
            // arguments are ignored, and a placeholder with no matching argument throws
            // FormatException. An unknown id is used as the format string itself.
            return string.Format(Get(key), args);
        }



        /// <summary>
        /// Writes the enum name of the current language, such as "English", as the whole content of
        /// the settings file. It is private, and only the property setter calls it.
        /// </summary>
        private static void Save()
        {
            // Any failure, such as a read-only folder, is swallowed by the empty catch below. The
            // language still changes in memory for this run but will not be remembered at the next
            // start.
            try
            {
                // The path is always built with Path.Combine from a folder and a file name, so its
                // directory part is present; the ! only silences the nullable warning.
                string dir = Path.GetDirectoryName(_settingsPath)!;
                // Creates the per-user folder on the first save, because the static constructor
                // never creates it.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                // WriteAllText replaces any earlier content, so the file only ever holds a single
                // value and no history.
                File.WriteAllText(_settingsPath, _currentAppLanguage.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Reads the saved choice once, during type initialization. A missing file, an unreadable
        /// file or unrecognized text all leave the Turkish default in place.
        /// </summary>
        private static void Load()
        {
            // The empty catch keeps a read failure from escaping the static constructor; the
            // language then simply stays at its default.
            try
            {
                // When the file is absent, as on a first run or after every save has failed,
                // nothing is read and the field keeps Turkish.
                if (File.Exists(_settingsPath))
                {
                    // Trim drops surrounding whitespace and line breaks, so a hand-edited file
                    // containing "English" followed by a newline still parses.
                    string content = File.ReadAllText(_settingsPath).Trim();
                    // Enum.TryParse without the ignoreCase flag is case-sensitive, so "english"
                    // fails and the default stays. The name written by Save through ToString
                    // round-trips for any named language value.
                    if (Enum.TryParse<AppLanguage>(content, out var lang))
                        _currentAppLanguage = lang;
                }
            }
            catch { }
        }
    }
}
