// Stand-in for Xamarin.Forms' Android platform, run headless: platform services, the system
// resources, and a "renderer" that shows the current page and answers dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
        }
    }

    class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class HeadlessTicker : Ticker
    {
        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        // Main-thread calls run at once, on the caller's thread.
        public bool IsInvokeRequired => false;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[Android] open {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public string RuntimePlatform => Device.Android;

        public void QuitApplication() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The answers the user gives to dialogs, queued by a test or a try: bool for an alert,
    /// string for a prompt or an action sheet. With nothing queued an alert is accepted and a
    /// prompt or sheet cancelled.
    /// </summary>
    public static class Dialogs
    {
        public static Queue<object> Answers { get; } = new Queue<object>();

        public static List<string> Shown { get; } = new List<string>();

        static object Next(object otherwise) => Answers.Count > 0 ? Answers.Dequeue() : otherwise;

        static void Print(string kind, string title, string message)
        {
            var text = $"{kind}: {title}{(string.IsNullOrEmpty(title) ? "" : " / ")}{message}";
            Shown.Add(text);
            Console.WriteLine($"[Android] {text}");
        }

        static readonly object subscriber = new object();
        static bool subscribed;

        internal static void Subscribe()
        {
            if (subscribed)
                return;
            subscribed = true;
            var owner = subscriber;
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, args) =>
            {
                Print("Alert", args.Title, args.Message);
                args.SetResult(args.Cancel == null || (bool)Next(true));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(owner, Page.PromptSignalName, (page, args) =>
            {
                Print("Prompt", args.Title, args.Message);
                args.SetResult((string)Next(null));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, args) =>
            {
                Print("ActionSheet", args.Title, string.Join(", ", args.Buttons));
                args.SetResult((string)Next(args.Cancel));
            });
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        Page _shown;

        /// <summary>
        /// The page on screen.
        /// </summary>
        public Page CurrentPage => _shown;

        protected void LoadApplication(Application application)
        {
            Dialogs.Subscribe();
            var main = application.MainPage;
            main.IsPlatformEnabled = true;
            if (main is Shell shell)
            {
                // The Shell raises Navigated only after the new page appears, so its state and
                // the pages added to it or removed are followed as well.
                void Refresh() => Show(ShellPage(shell), Refresh);
                shell.Navigated += (s, e) => Refresh();
                shell.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == Shell.CurrentStateProperty.PropertyName)
                        Refresh();
                };
                shell.DescendantAdded += (s, e) => Refresh();
                shell.DescendantRemoved += (s, e) => Refresh();
                main.SendAppearing();
                Refresh();
            }
            else
            {
                Show(main, null);
            }
        }

        /// <summary>
        /// The page the Shell presents: the top modal page, else the current section's page; the
        /// current content's page is created on first use.
        /// </summary>
        static Page ShellPage(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null)
                return null;
            var modal = section.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                return modal;
            return ((IShellSectionController)section).PresentedPage ?? ((IShellContentController)section.CurrentItem)?.GetOrCreateContent();
        }

        /// <summary>
        /// Shows a page as a renderer would; then looks again, as the page's appearing may have
        /// navigated.
        /// </summary>
        void Show(Page page, Action lookAgain)
        {
            if (page == null || page == _shown)
                return;
            _shown?.SendDisappearing();
            _shown = page;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            lookAgain?.Invoke();
        }
    }
}
