/*
 * Runs a launcher window that fades in, checks whether the launcher itself needs an update, then
 * moves from a loading panel to a home panel of product cards. Choosing a card opens a detail
 * panel backed by a new ProductManager, which reports log lines, progress and state through
 * callbacks that this window applies on the UI thread; the action button then acts according to
 * the manager's current state. The Studio card is gated by an access key that is stored in the
 * user's application data folder and checked against a server through one shared HttpClient. Every
 * screen change goes through NavigateTo, which fades panels and records _currentView; language
 * changes and the back button read that field to decide what to refresh or where to return.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UniLauncher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created fresh on each ShowDetail and set to null when going back home; null means no
        /// product is open, which the refresh, action, back and language handlers all check before
        /// using it.
        /// </summary>
        private ProductManager? _productManager;
        /// <summary>
        /// Product shown in the detail panel; UpdateClientTitleImages reads it, so it must be set
        /// before that call.
        /// </summary>
        private ProductType _currentProduct;
        /// <summary>
        /// Only NavigateTo writes this; ApplyLanguage and BackButton_Click branch on it.
        /// </summary>
        private AppView _currentView = AppView.Loading;
        private const string CommunityUrl = "https://community.example/invite";
        private const string EarlyAccessFormUrl = "https://portal.example/developerForm";
        private const string CheckAccessCodeUrl = "https://api.portal.example:4104/user/checkaccesscode";
        /// <summary>
        /// Set once an update has been found and is being applied; while true, MainWindow_Loaded
        /// does not move on to Home. The catch in CheckLauncherUpdate clears it again.
        /// </summary>
        private bool _launcherUpdating;
        private readonly LauncherUpdateManager _launcherUpdater = new();

        // ── Local key persistence ─────────────────────────────────────────────
        private static readonly string KeyFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "UniLauncher", "studio_key.txt");

        // Shared HttpClient — created once to avoid socket exhaustion
        private static readonly HttpClient _httpClient = new()
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        // ─────────────────────────────────────────────────────────────────────

        public MainWindow()
        {
            // Must run first so the named XAML elements used below and in the Loaded handler
            // exist.
            InitializeComponent();
            // The window starts fully transparent and MainWindow_Loaded fades it in.
            Opacity = 0;
            Loaded += MainWindow_Loaded;
            // ApplyLanguage re-runs on every application language change so texts and images
            // follow the new language.
            LocalizationManager.AppLanguageChanged += ApplyLanguage;
        }

        // ── LAUNCH ────────────────────────────────────────────────────────────
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Fades opacity from 0 to 1 over 350 ms, matching the transparent start set in the
            // constructor.
            FadeElement(this, 0, 1, 350);

            // Show version text
            var loaderVer = Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = loaderVer != null
                ? $"Version {loaderVer.Major}.{loaderVer.Minor}.{loaderVer.Build}"
                : "Version 1.0.0";

            // Runs before the update check so LoadingText starts with the "preparing" text, which
            // CheckLauncherUpdate then overwrites with its own progress.
            ApplyLanguage();
            NavigateTo(AppView.Loading);
            // Awaited so the home panel cannot appear before the update check has either finished
            // or started an update.
            await CheckLauncherUpdate();
            if (!_launcherUpdating)
            {
                // Pause so the last loading message stays readable before the home panel replaces
                // it.
                await Task.Delay(1400);
                NavigateTo(AppView.Home);
            }
        }

        private async Task CheckLauncherUpdate()
        {
            // Any exception here, including one from ApplyUpdateAsync, lands in the catch, which
            // clears _launcherUpdating so the window still continues to Home.
            try
            {
                LoadingText.Text = LocalizationManager.Get("CheckingVersion");
                bool reachable = await _launcherUpdater.CheckAsync();
                // An unreachable server is not an error: the message is shown and
                // _launcherUpdating stays false, so loading goes on to Home.
                if (!reachable) { LoadingText.Text = LocalizationManager.Get("ServerUnreachable"); return; }

                LoadingText.Text = LocalizationManager.Get("LauncherVersionInfo",
                    _launcherUpdater.LocalVersion,
                    _launcherUpdater.RemoteVersion);
                // Pause so the version comparison stays on screen before the next message.
                await Task.Delay(1200);
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                string loaderLocalVer = ver != null ? $"{ver.Major}.{ver.Minor}.{ver.Build}" : "1.0.0";
                VersionText.Text = LocalizationManager.Get("LauncherVersionDisplay", loaderLocalVer,
                    _launcherUpdater.RemoteVersion);

                // With no update, _launcherUpdating stays false and the caller goes on to Home.
                if (!_launcherUpdater.UpdateAvailable) { LoadingText.Text = LocalizationManager.Get("LauncherUpToDate"); return; }

                // Set before the update starts, so MainWindow_Loaded does not navigate to Home
                // after ApplyUpdateAsync returns.
                _launcherUpdating = true;
                LoadingText.Text = LocalizationManager.Get("LauncherUpdateFound",
                    _launcherUpdater.LocalVersion,
                    _launcherUpdater.RemoteVersion);
                await Task.Delay(800);

                // The progress callback wraps its UI changes in Dispatcher.Invoke, so it works
                // whichever thread ApplyUpdateAsync reports from.
                await _launcherUpdater.ApplyUpdateAsync(delegate(double pct, string msg)
                {
                    Dispatcher.Invoke(delegate
                    {
                        SetProgressBar(pct);
                        // Each message gets a version prefix, e.g. "[v1.0.0→v1.1.0] " followed by
                        // the reported text.
                        LoadingText.Text = $"[v{_launcherUpdater.LocalVersion}→v{_launcherUpdater.RemoteVersion}] {msg}";
                    });
                });
            }
            catch
            {
                _launcherUpdating = false;
                LoadingText.Text = LocalizationManager.Get("Preparing");
            }
        }

        // ── Animation helpers ─────────────────────────────────────────────────
        private static void FadeElement(UIElement el, double from, double to, int ms,
            EventHandler? onComplete = null)
        {
            // Both start and end values are given, so the fade always begins at from, whatever
            // opacity the element had before.
            var anim = new DoubleAnimation(from, to, TimeSpan.FromMilliseconds(ms))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            // The completion handler is attached before the animation starts so it cannot be
            // missed.
            if (onComplete != null) anim.Completed += onComplete;
            // Starting a new opacity animation replaces any one already running on the element, so
            // quick navigation does not stack fades.
            el.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// No From value is set, so each scale animation starts at the current scale; if the mouse
        /// leaves mid-grow, the card shrinks back smoothly from where it is.
        /// </summary>
        private static void AnimateScale(ScaleTransform t, double to, int ms = 160)
        {
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
            t.BeginAnimation(ScaleTransform.ScaleXProperty,
                new DoubleAnimation(to, TimeSpan.FromMilliseconds(ms)) { EasingFunction = ease });
            t.BeginAnimation(ScaleTransform.ScaleYProperty,
                new DoubleAnimation(to, TimeSpan.FromMilliseconds(ms)) { EasingFunction = ease });
        }

        private void StartLoadingRotation()
        {
            // One full turn every 2.2 seconds at constant speed, repeating until it is replaced.
            var anim = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(2.2))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = null
            };
            // Called each time the loading view is shown; the new animation replaces the old one
            // on the same property.
            BufferRotation.BeginAnimation(RotateTransform.AngleProperty, anim);
        }
        // ── Navigation ────────────────────────────────────────────────────────
        private void NavigateTo(AppView view)
        {
            // Recorded first, so any later reader of _currentView already sees the new view.
            _currentView = view;
            // Kept in parallel with views: panels[i] belongs to views[i], so a new view needs an
            // entry at the same index in both arrays.
            var panels = new[] { LoadingPanel, HomePanel, EarlyAccessPanel, DetailPanel, DebugLogPanel };
            var views = new[] { AppView.Loading, AppView.Home, AppView.EarlyAccess, AppView.Detail, AppView.DebugLog };

            for (int i = 0; i < panels.Length; i++)
            {
                if (views[i] == view)
                {
                    // Opacity is set to 0 before the panel becomes visible so it does not flash at
                    // full opacity before the fade starts.
                    panels[i].Opacity = 0;
                    panels[i].Visibility = Visibility.Visible;
                    FadeElement(panels[i], 0, 1, 250);
                }
                else if (panels[i].Visibility == Visibility.Visible)
                {
                    // Copied to a local because the lambda would otherwise capture the shared loop
                    // variable i and collapse the wrong panel when the fade ends.
                    var panel = panels[i];
                    // The panel is collapsed only after its 180 ms fade-out; panels that are
                    // already hidden are left alone.
                    FadeElement(panel, 1, 0, 180, (_, _) => panel.Visibility = Visibility.Collapsed);
                }
            }

            // The back button only appears on the sub-views; BackButton_Click decides where each
            // of them returns to.
            BackButton.Visibility = (view == AppView.EarlyAccess || view == AppView.Detail || view == AppView.DebugLog)
                ? Visibility.Visible : Visibility.Collapsed;

            if (view == AppView.Loading) StartLoadingRotation();
        }

        // ── Detail panel ──────────────────────────────────────────────────────
        private async void ShowDetail(ProductType productType)
        {
            // Must be set before UpdateClientTitleImages, which picks the title image from it.
            _currentProduct = productType;
            NavigateTo(AppView.Detail);
            UpdateClientTitleImages();
            // Clears everything left from a previous product so stale status, progress and log
            // text are not shown while the new check runs.
            ActionButton.IsEnabled = false;
            ActionButton.Content = LocalizationManager.Get("Wait");
            ActionStatusText.Text = "";
            SizeStatusText.Text = "";
            SpeedText.Text = "";
            StatusTextBlock.Text = "";
            LastUpdateText.Text = "—";
            // Set without animation so the bar jumps to empty instead of sliding down from the
            // previous product's value.
            SetProgressBar(0, animate: false);
            LogTextBox.Text = "";

            // The three callbacks connect the manager to this window: Log appends to the debug
            // log, UpdateProgress moves the bar, and SetApplicationState drives the action button.
            _productManager = new ProductManager(
                productType,
                Log,
                UpdateProgress,
                SetApplicationState);

            // Until a state arrives through SetApplicationState, the action button stays disabled
            // with the wait text set above.
            await _productManager.AutomaticCheck();
        }

        private void UpdateClientTitleImages()
        {
            // Turkish maps to the TR assets; every other language uses the EN assets.
            string lang = LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish ? "TR" : "EN";
            string prod = _currentProduct == ProductType.Studio ? "TheStudio" : "ThePlayer";
            // The same image object is set on both the detail panel and the debug log panel so
            // their titles stay identical.
            var img = new BitmapImage(new Uri($"pack://application:,,,/Assets/ClientTitle-{prod}{lang}.png"));
            ClientTitleImage.Source = img;
            DebugClientTitleImage.Source = img;
        }

        // ── Language ──────────────────────────────────────────────────────────
        private void UpdateHomeCardImages()
        {
            string lang = LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish ? "TR" : "EN";
            // Always the Normal variants; the hover handlers switch one card to its Active variant
            // and back.
            PlayerCardImg.Source = MakeImage($"Card-ThePlayer-Normal{lang}");
            StudioCardImg.Source = MakeImage($"Card-TheStudio-Normal{lang}");
            CommunityCardImg.Source = MakeImage($"Card-TheCommunity-Normal{lang}");
        }

        /// <summary>
        /// Builds a pack URI to a PNG under Assets, e.g. "Card-ThePlayer-NormalEN" becomes
        /// Assets/Card-ThePlayer-NormalEN.png.
        /// </summary>
        private static BitmapImage MakeImage(string assetName)
            => new(new Uri($"pack://application:,,,/Assets/{assetName}.png"));

        /// <summary>
        /// Switches between Turkish and English; the constructor subscribed ApplyLanguage to
        /// AppLanguageChanged for the texts.
        /// </summary>
        private void LanguageButton_Click(object sender, RoutedEventArgs e)
            => LocalizationManager.CurrentAppLanguage =
                LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish
                    ? AppLanguage.English : AppLanguage.Turkish;

        private void ApplyLanguage()
        {
            LoadingText.Text = LocalizationManager.Get("PreparingLauncher");
            ChooseAppText.Text = LocalizationManager.Get("ChooseApp");
            LastUpdateLabel.Text = LocalizationManager.Get("LastUpdate");
            BackButtonText.Text = LocalizationManager.Get("BackToMain");
            DebugLogButtonText.Text = LocalizationManager.Get("ShowDebugLog");
            HideDebugLogText.Text = LocalizationManager.Get("HideDebugLog");

            UpdateHomeCardImages();

            string lang = LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish ? "TR" : "EN";
            EarlyAccessDescText.Text = LocalizationManager.Get("EarlyAccessDesc");
            GetAccessText.Text = LocalizationManager.Get("EarlyAccessApply");
            ConfirmKeyButton.Content = LocalizationManager.Get("EarlyAccessConfirm");
            // The early-access title is only refreshed while that view is visible; ShowEarlyAccess
            // sets it each time the view opens.
            if (_currentView == AppView.EarlyAccess)
                EarlyAccessStudioTitle.Source = MakeImage($"ClientTitle-TheStudio{lang}");

            if (_currentView == AppView.Detail || _currentView == AppView.DebugLog)
            {
                UpdateClientTitleImages();
                // Re-applying the current state rewrites the status and button texts in the new
                // language.
                if (_productManager != null)
                    SetApplicationState(_productManager.CurrentState);
            }
        }

        // ── Early Access key validation ───────────────────────────────────────

        /// <summary>
        /// Validates the locally stored key with the server.
        /// Returns true when the key is valid or already used.
        /// </summary>
        private async Task<bool> IsStudioKeyValidAsync()
        {
            // Any failure reading the file counts as "not unlocked", so the early-access screen is
            // shown.
            try
            {
                if (!File.Exists(KeyFilePath)) return false;
                string key = File.ReadAllText(KeyFilePath).Trim();
                // A missing, empty or whitespace-only file means no key has been saved.
                if (string.IsNullOrEmpty(key)) return false;

                var result = await ValidateKeyWithServerAsync(key);
                // A stored key still unlocks after the server reports it used, while
                // TrySubmitKeyAsync rejects a newly typed used key; a ServerError returns false
                // and sends the user to the early-access screen.
                return result == KeyValidationResult.Valid ||
                       result == KeyValidationResult.AlreadyUsed;
            }
            catch { return false; }
        }

        enum KeyValidationResult { Valid, AlreadyUsed, Invalid, ServerError }

        private async Task<KeyValidationResult> ValidateKeyWithServerAsync(string key)
        {
            try
            {
                // Sends a JSON body with a single accessCode field containing the trimmed key.
                var json = JsonConvert.SerializeObject(new { accessCode = key.Trim() });
                using var content = new StringContent(json, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(CheckAccessCodeUrl, content);
                var raw = await response.Content.ReadAsStringAsync();
                var body = JsonConvert.DeserializeObject<JObject>(raw);

                // A missing error field gives null, and null != 0 is true, so an absent error
                // field or an empty body is treated as Invalid.
                int? error = body?["error"]?.ToObject<int>();
                var data = body?["data"] as JObject;

                if (error != 0 || data == null)
                    return KeyValidationResult.Invalid;

                // Flags absent from data count as false.
                bool isValid = data["isValid"]?.ToObject<bool>() ?? false;
                bool isUsed = data["isUsed"]?.ToObject<bool>() ?? false;

                // Worked cases: isValid true and isUsed false gives Valid; isUsed true gives
                // AlreadyUsed whatever isValid is; both false gives Invalid.
                if (isValid && !isUsed) return KeyValidationResult.Valid;
                if (isUsed) return KeyValidationResult.AlreadyUsed;
                return KeyValidationResult.Invalid;
            }
            catch
            {
                // Network failures, the 15 second timeout, unparseable JSON and unexpected field
                // types all end here as ServerError.
                return KeyValidationResult.ServerError;
            }
        }

        private void SaveKey(string key)
        {
            try
            {
                // File.WriteAllText does not create folders, so the UniLauncher folder is created
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(KeyFilePath)!);
                File.WriteAllText(KeyFilePath, key.Trim());
            }
            catch { /* non-fatal — key will need to be entered again next run */ }
        }

        /// <summary>Shows the early-access entry screen.</summary>
        private void ShowEarlyAccess()
        {
            // Load the Studio title image for the early access view
            string lang = LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish ? "TR" : "EN";
            // Set here because ApplyLanguage only refreshes this image while the early-access view
            // is already current.
            EarlyAccessStudioTitle.Source = MakeImage($"ClientTitle-TheStudio{lang}");
            // The placeholder is made visible by hand in case clearing an already empty box does
            // not raise TextChanged.
            KeyInputBox.Text = "";
            KeyErrorText.Text = "";
            KeyErrorText.Visibility = Visibility.Collapsed;
            KeyPlaceholder.Visibility = Visibility.Visible;
            NavigateTo(AppView.EarlyAccess);
            // Focus goes to the box so the user can type or paste the key right away.
            KeyInputBox.Focus();
        }

        // ── Event handlers ────────────────────────────────────────────────────

        private async void ConfirmKeyButton_Click(object sender, RoutedEventArgs e)
            => await TrySubmitKeyAsync();

        private async void KeyInputBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits the same way as the confirm button.
            if (e.Key == Key.Enter)
                await TrySubmitKeyAsync();
        }

        private void KeyInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only while the box is empty; whitespace still counts as text
            // here.
            KeyPlaceholder.Visibility = string.IsNullOrEmpty(KeyInputBox.Text)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private async Task TrySubmitKeyAsync()
        {
            // Whitespace-only or null input is ignored without any message.
            var key = KeyInputBox.Text?.Trim();
            if (string.IsNullOrEmpty(key)) return;

            // The button is disabled while the request is in flight so a click cannot start a
            // second submission.
            ConfirmKeyButton.IsEnabled = false;
            KeyErrorText.Visibility = Visibility.Collapsed;

            // Show "checking" state
            KeyErrorText.Text = LocalizationManager.Get("EarlyAccessChecking");
            // The error text block doubles as the "checking" status line until the result replaces
            // it.
            KeyErrorText.Visibility = Visibility.Visible;

            var result = await ValidateKeyWithServerAsync(key);

            // Re-enabled before branching so it is usable again on both success and failure.
            ConfirmKeyButton.IsEnabled = true;

            if (result == KeyValidationResult.Valid)
            {
                // Only a Valid result is saved, which is what lets IsStudioKeyValidAsync unlock
                // the Studio card on later runs.
                SaveKey(key);
                KeyErrorText.Visibility = Visibility.Collapsed;
                // ShowDetail is async void and is not awaited; this method returns while the
                // product check continues.
                ShowDetail(ProductType.Studio);
            }
            else
            {
                // Any result other than AlreadyUsed and ServerError, in practice Invalid, shows
                // the invalid-key message.
                string errorMsg = result switch
                {
                    KeyValidationResult.AlreadyUsed => LocalizationManager.Get("EarlyAccessAlreadyUsed"),
                    KeyValidationResult.ServerError => LocalizationManager.Get("EarlyAccessServerError"),
                    _ => LocalizationManager.Get("EarlyAccessInvalidKey"),
                };
                KeyErrorText.Text = errorMsg;
                KeyErrorText.Visibility = Visibility.Visible;

                // Shake animation
                var shake = new DoubleAnimationUsingKeyFrames();
                // Horizontal offsets 0, -8, 8, -5, 5 and back to 0 pixels over 300 ms give a
                // damped shake that ends where it started.
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(-8, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(60))));
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(8, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(120))));
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(-5, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(180))));
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(5, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(240))));
                shake.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300))));

                var shakeTransform = new TranslateTransform();
                // A new transform is assigned on every failure, replacing the one from the
                // previous shake.
                ConfirmKeyButton.RenderTransform = shakeTransform;
                shakeTransform.BeginAnimation(TranslateTransform.XProperty, shake);
            }
        }

        private void GetAccessButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the URL in the default browser; any failure
                // is ignored.
                Process.Start(new ProcessStartInfo
                {
                    FileName = EarlyAccessFormUrl,
                    UseShellExecute = true
                });
            }
            catch { }
        }

        private void PlayerCard_Click(object sender, MouseButtonEventArgs e) => ShowDetail(ProductType.Player);

        private async void StudioCard_Click(object sender, MouseButtonEventArgs e)
        {
            // A server round trip happens on every click, even when a key was stored earlier.
            bool unlocked = await IsStudioKeyValidAsync();
            if (unlocked)
                ShowDetail(ProductType.Studio);
            else
                ShowEarlyAccess();
        }

        private void CommunityCard_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = CommunityUrl,
                    UseShellExecute = true
                });
            }
            catch { }
        }

        // ── Card hover (swap images + scale) ─────────────────────────────────
        private string Lang => LocalizationManager.CurrentAppLanguage == AppLanguage.Turkish
            ? "TR" : "EN";

        /// <summary>
        /// Hover grows the card by 4% and shows its Active image; Lang is read each time so the
        /// current language is used.
        /// </summary>
        private void PlayerCard_MouseEnter(object sender, MouseEventArgs e)
        {
            AnimateScale(PlayerCardScale, 1.04);
            PlayerCardImg.Source = MakeImage($"Card-ThePlayer-Active{Lang}");
        }
        private void PlayerCard_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateScale(PlayerCardScale, 1.0);
            PlayerCardImg.Source = MakeImage($"Card-ThePlayer-Normal{Lang}");
        }
        private void StudioCard_MouseEnter(object sender, MouseEventArgs e)
        {
            AnimateScale(StudioCardScale, 1.04);
            StudioCardImg.Source = MakeImage($"Card-TheStudio-Active{Lang}");
        }
        private void StudioCard_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateScale(StudioCardScale, 1.0);
            StudioCardImg.Source = MakeImage($"Card-TheStudio-Normal{Lang}");
        }
        private void CommunityCard_MouseEnter(object sender, MouseEventArgs e)
        {
            AnimateScale(CommunityCardScale, 1.04);
            CommunityCardImg.Source = MakeImage($"Card-TheCommunity-Active{Lang}");
        }
        private void CommunityCard_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateScale(CommunityCardScale, 1.0);
            CommunityCardImg.Source = MakeImage($"Card-TheCommunity-Normal{Lang}");
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Debug log returns to the detail panel and early access returns to home; only the
            // detail panel reaches the processing check below.
            if (_currentView == AppView.DebugLog) { NavigateTo(AppView.Detail); return; }
            if (_currentView == AppView.EarlyAccess) { NavigateTo(AppView.Home); return; }
            // Leaving is blocked while the manager is processing; the user is warned and stays on
            // the detail panel.
            if (_productManager != null && _productManager.IsProcessing)
            {
                MessageBox.Show(
                    LocalizationManager.Get("ProcessingWarning"),
                    LocalizationManager.Get("Warning"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            // Dropping the manager makes null checks elsewhere treat no product as open; the next
            // card click creates a fresh one.
            _productManager = null;
            NavigateTo(AppView.Home);
        }

        private void DebugLogButton_Click(object sender, RoutedEventArgs e) => NavigateTo(AppView.DebugLog);

        private void HideDebugLog_Click(object sender, RoutedEventArgs e) => NavigateTo(AppView.Detail);

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless title bar drag the window.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        // ── Social links (footer) ─────────────────────────────────────────────
        private void Social_Click(object sender, RoutedEventArgs e)
        {
            // Each social button carries its URL in Tag; a missing or non-string Tag does nothing.
            string? url = (sender as Button)?.Tag as string;
            if (!string.IsNullOrEmpty(url))
                try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
                catch { }
        }

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignored with no product open or while an install or update is running.
            if (_productManager == null || _productManager.IsProcessing) return;
            // Checking is set here before the call so the button is disabled and the bar reset
            // right away.
            SetApplicationState(ApplicationState.Checking);
            await _productManager.CheckServerVersion();
        }

        // ── Log / Progress / UI State ─────────────────────────────────────────
        private void Log(string message)
        {
            // Invoke runs synchronously on the UI thread, so callbacks from the manager may come
            // from any thread.
            Dispatcher.Invoke(() =>
            {
                // Each entry is one line, e.g. "[14:05:09] message", and the view scrolls to the
                // newest entry.
                LogTextBox.Text += $"[{DateTime.Now:HH:mm:ss}] {message}\n";
                LogScrollViewer.ScrollToEnd();
            });
        }

        private void UpdateProgress(double value, string message)
        {
            Dispatcher.Invoke(() =>
            {
                // The message goes into the speed text, separate from the status texts set by
                // SetApplicationState.
                SetProgressBar(value);
                SpeedText.Text = message;
            });
        }

        private void SetProgressBar(double percent, bool animate = true)
        {
            // Before layout ActualWidth is 0, so a fixed fallback width is used; with a 400-pixel
            // container, 25 percent gives a 100-pixel fill.
            double containerWidth = ProgressBarContainer.ActualWidth;
            if (containerWidth <= 0) containerWidth = 794;
            double targetWidth = containerWidth * (percent / 100.0);

            if (animate)
            {
                // Animates from the current Width to the target over 400 ms.
                var anim = new DoubleAnimation(ProgressFillBorder.Width, targetWidth, TimeSpan.FromMilliseconds(400))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                ProgressFillBorder.BeginAnimation(FrameworkElement.WidthProperty, anim);
            }
            else
            {
                // Removing the animation first is required, because a held animated value would
                // otherwise override the Width set on the next line.
                ProgressFillBorder.BeginAnimation(FrameworkElement.WidthProperty, null);
                ProgressFillBorder.Width = targetWidth;
            }
        }

        private void SetApplicationState(ApplicationState state)
        {
            // Invoked on the UI thread because ProductManager calls this as its state callback.
            Dispatcher.Invoke(() =>
            {
                switch (state)
                {
                    case ApplicationState.Checking:
                        ActionStatusText.Text = LocalizationManager.Get("VersionCheck");
                        SizeStatusText.Text = "";
                        ActionButton.Content = LocalizationManager.Get("Wait");
                        ActionButton.IsEnabled = false;
                        // Empties the bar while the version check runs.
                        SetProgressBar(0, animate: true);
                        break;

                    case ApplicationState.ReadyToInstall:
                        ActionStatusText.Text = LocalizationManager.Get("InstallRequired");
                        SizeStatusText.Text = "";
                        ActionButton.Content = LocalizationManager.Get("Install");
                        ActionButton.IsEnabled = true;
                        break;

                    // Installing and Updating leave SizeStatusText and the bar alone, so
                    // UpdateProgress keeps updating them.
                    case ApplicationState.Installing:
                        ActionStatusText.Text = LocalizationManager.Get("InstallingAction");
                        ActionButton.Content = LocalizationManager.Get("InstallingBtn");
                        ActionButton.IsEnabled = false;
                        break;

                    case ApplicationState.UpdateAvailable:
                        ActionStatusText.Text = LocalizationManager.Get("UpdateRequired");
                        SizeStatusText.Text = _productManager?.LatestVersion ?? "";
                        ActionButton.Content = LocalizationManager.Get("Update");
                        ActionButton.IsEnabled = true;
                        break;

                    case ApplicationState.Updating:
                        ActionStatusText.Text = LocalizationManager.Get("UpdatingAction");
                        ActionButton.Content = LocalizationManager.Get("UpdatingBtn");
                        ActionButton.IsEnabled = false;
                        break;

                    case ApplicationState.UpToDate:
                        ActionStatusText.Text = LocalizationManager.Get("ReadyToLaunch2");
                        SizeStatusText.Text = "";
                        ActionButton.Content = LocalizationManager.Get("Launch");
                        ActionButton.IsEnabled = true;
                        // Fills the bar to show completion.
                        SetProgressBar(100);
                        if (_productManager != null)
                            LastUpdateText.Text = $"{DateTime.Now:yyyy-MM-dd} V{_productManager.CurrentVersion}";
                        break;

                    case ApplicationState.Error:
                        ActionStatusText.Text = LocalizationManager.Get("ErrorAction");
                        SizeStatusText.Text = "";
                        ActionButton.Content = LocalizationManager.Get("Retry");
                        ActionButton.IsEnabled = true;
                        SetProgressBar(0);
                        break;
                }
            });
        }

        private async void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as refresh: nothing happens with no product open or while work is
            // running.
            if (_productManager == null || _productManager.IsProcessing) return;

            // Checking, Installing and Updating have no case, so clicks in those states do
            // nothing; the button is disabled in them anyway.
            switch (_productManager.CurrentState)
            {
                case ApplicationState.ReadyToInstall:
                    await _productManager.Install();
                    break;
                case ApplicationState.UpdateAvailable:
                    await _productManager.Update();
                    break;
                case ApplicationState.UpToDate:
                    // Launch is not awaited, unlike the other actions.
                    _productManager.Launch();
                    break;
                case ApplicationState.Error:
                    // In the Error state the button says Retry and runs the version check again.
                    await _productManager.CheckServerVersion();
                    break;
            }
        }
    }
}
