// Stand-in for the phone's platform (Xamarin.Forms' Android platform and renderers), which does
// not run here. It starts the app, runs one main thread for what the app hands it
// (BeginInvokeOnMainThread, StartTimer, awaits), registers the platform services the app asks
// DependencyService for (files, version, secure storage), sends Appearing and Disappearing as a
// renderer does, and prints its screen: each page that appears and the text of each dialog that
// opens.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BelbeTro.Mobile;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelbeTro.Stubs.Host
{
    public class PhoneHost : IPlatformServices, IDisposable
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly List<Timer> _timers = new List<Timer>();
        readonly Thread _mainThread;

        public App App { get; private set; }

        public PhoneHost(string folder)
        {
            Device.PlatformServices = this;
            Device.Info = new ScreenInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IFileHelperService>(new FileHelperService(folder));
            DependencyService.RegisterSingleton<IAppVersion>(new AppVersion());
            DependencyService.RegisterSingleton<ISecureStorage>(new SecureStorage());
            _mainThread = new Thread(MainLoop) { Name = "main", IsBackground = true };
            _mainThread.Start();
        }

        /// <summary>
        /// Creates the app on the main thread, shows its page and starts it.
        /// </summary>
        public void Start(string whitelabel) => Invoke(() =>
        {
            App = new App(whitelabel);
            App.PageAppearing += (sender, page) =>
            {
                Console.WriteLine(page is PopupPage ? "dialog: " + string.Join(" | ", Texts(page)) : "page: " + page.GetType().Name);
                (page as FlyoutPage)?.Detail.SendAppearing();
            };
            App.PageDisappearing += (sender, page) => (page as FlyoutPage)?.Detail.SendDisappearing();
            App.PropertyChanging += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) App.MainPage?.SendDisappearing(); };
            App.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) App.MainPage?.SendAppearing(); };
            App.MainPage.SendAppearing();
            App.SendStart();
        });

        /// <summary>
        /// Runs func on the main thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (!IsInvokeRequired)
                return func();
            var result = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        public void WaitUntilStopped() => _mainThread.Join();

        /// <summary>
        /// Closes the app's page and its dialogs, and stops the main loop and the timers.
        /// </summary>
        public void Dispose()
        {
            Invoke(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAsync();
                App?.MainPage?.SendDisappearing();
            });
            lock (_timers)
                _timers.ForEach(timer => timer.Dispose());
            _queue.CompleteAdding();
            _mainThread.Join();
        }

        void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        static IEnumerable<string> Texts(Element element)
        {
            var own = element is Label label ? new[] { label.Text } : element is Button button ? new[] { "[" + button.Text + "]" } : new string[0];
            return own.Concat(((IElementController)element).LogicalChildren.SelectMany(Texts));
        }

        class MainThreadContext : SynchronizationContext
        {
            readonly PhoneHost _host;

            public MainThreadContext(PhoneHost host) => _host = host;

            public override void Post(SendOrPostCallback d, object state) => _host.BeginInvokeOnMainThread(() => d(state));
        }

        #region IPlatformServices
        public bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(state => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
            lock (_timers)
                _timers.Add(timer);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// In this stub, every size is 22 for Large and 14 otherwise. Xamarin.Forms on Android
        /// gives a different size for each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// This stub returns an empty SizeRequest without measuring, while the Android platform
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// The URI is only printed here, whereas Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        /// <summary>
        /// This stub only ends the main loop, while Android finishes the app's activity.
        /// </summary>
        public void QuitApplication() => _queue.CompleteAdding();

        /// <summary>
        /// This stub throws where the Android platform gives a working ticker, so anything that
        /// needs a ticker fails here.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        #endregion
    }
}
