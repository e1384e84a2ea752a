// Stand-in for Xamarin.Forms, the UI framework and its platform: the application, its pages, navigation and alerts.
// The platform's part (showing the page in front, answering alerts) is left to whoever drives the app: a test or the example.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        // Where Properties are kept between starts: the user's app data, unless a driver points it elsewhere.
        public static string PropertiesFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Xamarin.Forms.Properties.json");

        Page mainPage;
        readonly List<Page> modalStack = new List<Page>();

        public static Application Current { get; private set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public IReadOnlyList<Page> ModalStack { get { lock (modalStack) return modalStack.ToList(); } }

        public Application()
        {
            Current = this;
            // Properties are read from this JSON file when the app object is made, and each value
            // comes back as a string or a bool, so any other JSON value throws; Xamarin.Forms
            // keeps them in the platform's own store instead.
            if (!File.Exists(PropertiesFile)) return;
            foreach (var property in JsonDocument.Parse(File.ReadAllText(PropertiesFile)).RootElement.EnumerateObject())
                Properties[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : (object)property.Value.GetBoolean();
        }

        public Page MainPage
        {
            get => mainPage;
            set { mainPage = value; Adopt(value); }
        }

        // The page a user sees: the top modal page, else the main page, down through tabs and navigation stacks.
        public Page PageInFront
        {
            get
            {
                var page = ModalStack.LastOrDefault() ?? MainPage;
                while (page is IPageContainer container) page = container.CurrentPage;
                return page;
            }
        }

        // The platform starts the app: the main page appears.
        public void SendStart() => MainPage.SendAppearing();

        // Strings and bools live on into the next start; other values only for this run.
        public Task SavePropertiesAsync()
        {
            var kept = Properties.Where(p => p.Value is string || p.Value is bool).ToDictionary(p => p.Key, p => p.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(PropertiesFile));
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(kept));
            return Task.CompletedTask;
        }

        internal void PushModal(Page page)
        {
            lock (modalStack) modalStack.Add(page);
            Adopt(page);
            page.SendAppearing();
        }

        internal Page PopModal()
        {
            Page page;
            lock (modalStack)
            {
                page = modalStack.Last();
                modalStack.RemoveAt(modalStack.Count - 1);
            }
            (ModalStack.LastOrDefault() ?? MainPage).SendAppearing();
            return page;
        }
    }

    public interface IPageContainer
    {
        Page CurrentPage { get; }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    // A page's navigation: the stack of the NavigationPage that holds it, and the app's modal stack.
    sealed class PageNavigation : INavigation
    {
        readonly Page page;
        internal PageNavigation(Page page) { this.page = page; }

        NavigationPage Holder()
        {
            for (Element element = page; element != null; element = element.Parent)
                if (element is NavigationPage navigationPage) return navigationPage;
            throw new InvalidOperationException("PushAsync and PopAsync need the page to be in a NavigationPage.");
        }

        public Task PushAsync(Page next)
        {
            Holder().Push(next);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => Task.FromResult(Holder().Pop());

        public Task PushModalAsync(Page next)
        {
            Application.Current.PushModal(next);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => Task.FromResult(Application.Current.PopModal());
    }

    public sealed class Alert
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
    }

    public class Page : VisualElement
    {
        // Every alert shown, for the driver to read; an alert with two buttons gets its answer from Answer (no answer: Cancel).
        public static readonly ConcurrentQueue<Alert> Alerts = new ConcurrentQueue<Alert>();
        public static Func<Alert, bool> Answer = alert => false;

        bool isBusy;

        public Page() { Navigation = new PageNavigation(this); }

        public string Title { get; set; }
        public ImageSource Icon { get; set; }
        public Thickness Padding { get; set; }
        public INavigation Navigation { get; }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        /// <summary>
        /// Both DisplayAlert overloads complete at once in this stub; in Xamarin.Forms the task
        /// completes only when the user dismisses the alert.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Alerts.Enqueue(new Alert { Title = title, Message = message, Cancel = cancel });
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var alert = new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel };
            Alerts.Enqueue(alert);
            return Task.FromResult(Answer(alert));
        }

        internal virtual void SendAppearing() => OnAppearing();

        protected virtual void OnAppearing() { }
        /// <summary>
        /// Nothing in this stub ever calls OnDisappearing, whereas Xamarin.Forms calls it when a
        /// page leaves the screen, as when it is popped or covered by a new page.
        /// </summary>
        protected virtual void OnDisappearing() { }
    }

    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get => content;
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<BindableObject> ChildObjects() { if (content != null) yield return content; }
    }

    public class NavigationPage : Page, IPageContainer
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root) { Push(root, false); }

        internal IReadOnlyList<Page> Stack { get { lock (stack) return stack.ToList(); } }
        public Page CurrentPage { get { lock (stack) return stack.Last(); } }

        internal void Push(Page page, bool appear = true)
        {
            lock (stack) stack.Add(page);
            Adopt(page);
            if (appear) page.SendAppearing();
        }

        internal Page Pop()
        {
            Page page;
            lock (stack)
            {
                page = stack.Last();
                stack.RemoveAt(stack.Count - 1);
            }
            CurrentPage.SendAppearing();
            return page;
        }

        internal override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage.SendAppearing();
        }

        internal override IEnumerable<BindableObject> ChildObjects() => Stack;
    }

    public class TabbedPage : Page, IPageContainer
    {
        Page currentPage;

        public TabbedPage() { Children = new ElementList<Page>(this); }

        public IList<Page> Children { get; }

        // Choosing a tab brings it to the front.
        public Page CurrentPage
        {
            get => currentPage ?? Children.FirstOrDefault();
            set { currentPage = value; value.SendAppearing(); }
        }

        internal override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage.SendAppearing();
        }

        internal override IEnumerable<BindableObject> ChildObjects() => Children;
    }
}
