// Stand-in for Xamarin.Forms' Android platform part (Xamarin.Forms.Platform.Android): Forms.Init,
// FormsApplicationActivity, the platform services and the modal navigation. Pages get Appearing
// and Disappearing as Android sends them; alerts are shown and their first button pressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Ignores both arguments and only sets the platform services, idiom and resources;
        /// Xamarin.Forms' Init also prepares the renderers and other services for the activity.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity, INavigation
    {
        readonly List<Page> _modals = new List<Page>();
        Application _application;
        bool _started;

        /// <summary>The alerts shown so far, newest last.</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The page on the screen: the top modal page, else the main page.</summary>
        public Page CurrentPage => _modals.Count > 0 ? _modals[_modals.Count - 1] : _application?.MainPage;

        public void LoadApplication(Application application)
        {
            _application = application;
            // The application's own navigation hands its modal pages to this platform.
            ((NavigationProxy)((NavigationProxy)application.MainPage.Navigation).Inner).Inner = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                if (AndroidSystem.Current.Activity != this)
                    return;
                Alerts.Add(string.Join(" ", new[] { alert.Title, alert.Message, "[" + (alert.Accept ?? alert.Cancel) + "]" }.Where(s => !string.IsNullOrEmpty(s))));
                // Answers at once: true when an accept button exists, false with only a cancel
                // button; Xamarin.Forms waits for the user's tap.
                alert.SetResult(alert.Accept != null);
            });
        }

        /// <summary>The first start sends Appearing to the main page once the screen is laid out.</summary>
        protected internal override void OnStart()
        {
            base.OnStart();
            if (_started || _application == null)
                return;
            _started = true;
            Looper.MainLooper.Post(() => Appear(CurrentPage, true));
        }

        /// <summary>Sends Appearing or Disappearing to a page and the pages it shows.</summary>
        static void Appear(Page page, bool appear)
        {
            // A page shown on the screen has its renderer, so its alerts can be shown.
            page.IsPlatformEnabled = true;
            if (appear)
                page.SendAppearing();
            else
                page.SendDisappearing();
            if (page is NavigationPage navigation)
                Appear(navigation.CurrentPage, appear);
            if (page is MasterDetailPage masterDetail)
            {
                Appear(masterDetail.Master, appear);
                Appear(masterDetail.Detail, appear);
            }
        }

        public IReadOnlyList<Page> ModalStack => _modals;

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, unlike
        /// Xamarin.Forms, which animates the push when asked.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            Appear(CurrentPage, false);
            _modals.Add(page);
            ((NavigationProxy)page.Navigation).Inner = this;
            Appear(page, true);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = _modals.Last();
            Appear(page, false);
            _modals.Remove(page);
            Appear(CurrentPage, true);
            return Task.FromResult(page);
        }

        const string NotGlobal = "this is not supported globally on Android, please use a NavigationPage.";

        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(NotGlobal);

        public Task<Page> PopAsync() => throw new InvalidOperationException(NotGlobal);

        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(NotGlobal);

        public Task PopToRootAsync() => throw new InvalidOperationException(NotGlobal);

        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(NotGlobal);

        public Task PushAsync(Page page) => throw new InvalidOperationException(NotGlobal);

        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException(NotGlobal);

        public void RemovePage(Page page) => throw new InvalidOperationException(NotGlobal);
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public string RuntimePlatform => Device.Android;

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Opens the address in the browser, an activity of another app.</summary>
        public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>Android's sizes in layout units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /// <summary>
        /// Always Light here; Xamarin.Forms reports the device's light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// An empty size here; Xamarin.Forms measures the native view within the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Ticker CreateTicker() => throw new NotSupportedException("No animations on the stand-in device.");

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Device.StartTimer throws here; Xamarin.Forms runs the callback on the main thread after
        /// each interval until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }
}
