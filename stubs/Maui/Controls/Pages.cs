// Stands in for MAUI (Microsoft.Maui.Controls): Application, Window, pages, Shell with its routes, and alerts/prompts.
using System.Collections.Concurrent;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.StandIn;

namespace Microsoft.Maui.Controls
{
    public class Application : Element, IApplication
    {
        readonly List<Window> windows = new();
        ResourceDictionary resources;
        Page mainPage;

        public Application() => Current = this;

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }
        internal override ResourceDictionary OwnResources => resources;

        public AppTheme UserAppTheme { get; set; }

        /// <summary>The first window's page (the Shell once the window is open).</summary>
        public Page MainPage
        {
            get => windows.Count > 0 ? windows[0].Page : mainPage;
            set { if (windows.Count > 0) windows[0].Page = value; else mainPage = value; }
        }

        public IReadOnlyList<Window> Windows => windows;

        internal override IEnumerable<Element> LogicalChildren => windows;

        protected virtual Window CreateWindow(IActivationState activationState)
            => new(mainPage ?? throw new NotImplementedException("Either set MainPage or override CreateWindow."));

        Window IApplication.CreateWindow(IActivationState activationState)
        {
            var window = CreateWindow(activationState);
            window.Parent = this;
            windows.Add(window);
            return window;
        }
    }

    public class Window : Element
    {
        Page page;

        public Window(Page page) => Page = page;

        public Page Page
        {
            get => page;
            set
            {
                if (page?.Parent == this) page.Parent = null;
                page = value;
                if (value != null) value.Parent = this;
            }
        }

        internal override IEnumerable<Element> LogicalChildren => page is null ? Array.Empty<Element>() : new Element[] { page };

        /// <summary>The platform shows the window: its page (a Shell: with its first page) raises Loaded.</summary>
        internal void Open()
        {
            if (page is Shell shell) shell.Show();
            else page?.SendLoaded();
        }

        /// <summary>The window closes: its pages raise Unloaded, the Shell last.</summary>
        internal void Close()
        {
            if (page is Shell shell) shell.Close();
            else page?.SendUnloaded();
        }
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }

        /// <summary>
        /// No platform dialog appears: the task stays pending in Dialogs until Dialogs.Answer is
        /// called, whereas MAUI shows an alert that the user closes.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Dialogs.Open<bool>(new Dialog(false, title, message, accept, cancel));

        public Task DisplayAlert(string title, string message, string cancel)
            => Dialogs.Open<bool>(new Dialog(false, title, message, null, cancel));

        /// <summary>Completes with the typed text, or null when cancelled.</summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
            => Dialogs.Open<string>(new Dialog(true, title, message, accept, cancel) { Placeholder = placeholder, MaxLength = maxLength, InitialValue = initialValue });
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = SingleContent.Create(typeof(ContentPage));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        internal override IEnumerable<Element> LogicalChildren => Content is { } c ? new Element[] { c } : Array.Empty<Element>();
    }

    public static class Routing
    {
        static readonly ConcurrentDictionary<string, Type> routes = new();
        public static void RegisterRoute(string route, Type type) => routes[route] = type;
        internal static Type Find(string route) => routes.TryGetValue(route, out var t) ? t : null;
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location) => Location = new Uri(location, UriKind.RelativeOrAbsolute);
        public Uri Location { get; }
        public static implicit operator ShellNavigationState(string location) => new(location);
    }

    public class BaseShellItem : Element
    {
        public string Title { get; set; }
        public string Route { get; set; }
        public ImageSource Icon { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class ShellContent : BaseShellItem
    {
        public object Content { get; set; }
        public DataTemplate ContentTemplate { get; set; }

        internal Page CreatePage()
        {
            var page = Content as Page ?? ContentTemplate?.CreateContent() as Page
                ?? throw new InvalidOperationException($"ShellContent '{Route}' has no page");
            page.Parent = this;
            return page;
        }
    }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem
    {
        public ShellSection() => Items = new ElementCollection<ShellContent>(this);
        public IList<ShellContent> Items { get; }
        internal override IEnumerable<Element> LogicalChildren => Items;
    }

    public class Tab : ShellSection { }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        public ShellItem() => Items = new ElementCollection<ShellSection>(this);
        public IList<ShellSection> Items { get; }
        internal override IEnumerable<Element> LogicalChildren => Items;
    }

    public class TabBar : ShellItem { }

    /// <summary>
    /// The first ShellContent's page is the root; GoToAsync("Route") pushes a new page of the registered type
    /// (it raises Loaded), GoToAsync("..") pops the top page (it raises Unloaded).
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public static readonly BindableProperty FlyoutBehaviorProperty =
            BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);

        readonly List<Page> stack = new();

        public Shell() => Items = new ElementCollection<ShellItem>(this);

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }
        public Page CurrentPage => stack.Count > 0 ? stack[^1] : null;
        public Color FlyoutBackgroundColor { get; set; }
        public FlyoutBehavior FlyoutBehavior { get => GetFlyoutBehavior(this); set => SetFlyoutBehavior(this, value); }

        public static FlyoutBehavior GetFlyoutBehavior(BindableObject obj) => (FlyoutBehavior)obj.GetValue(FlyoutBehaviorProperty);
        public static void SetFlyoutBehavior(BindableObject obj, FlyoutBehavior value) => obj.SetValue(FlyoutBehaviorProperty, value);

        internal override IEnumerable<Element> LogicalChildren => Items;

        internal bool CanGoBack => stack.Count > 1;

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);

        /// <summary>
        /// animate is ignored and the task is already complete on return. Only ".." or a single
        /// registered route name works; MAUI also takes absolute "//" routes, paths of several
        /// segments and query strings, which here go whole to Routing.Find and throw unless
        /// registered under that exact text.
        /// </summary>
        public Task GoToAsync(ShellNavigationState state, bool animate)
        {
            var route = state.Location.OriginalString;
            if (route == "..")
            {
                if (stack.Count < 2) return Task.CompletedTask;
                var top = stack[^1];
                stack.RemoveAt(stack.Count - 1);
                top.SendUnloaded();
                top.Parent = null;
                return Task.CompletedTask;
            }
            var type = Routing.Find(route) ?? throw new ArgumentException($"unable to figure out route for: {route}", nameof(state));
            var page = (Page)new DataTemplate(type).CreateContent();
            page.Parent = this;
            stack.Add(page);
            page.SendLoaded();
            return Task.CompletedTask;
        }

        internal void Show()
        {
            if (stack.Count == 0)
            {
                var content = Items.SelectMany(i => i.Items).SelectMany(s => s.Items).FirstOrDefault()
                    ?? throw new InvalidOperationException("The Shell has no ShellContent");
                stack.Add(content.CreatePage());
            }
            SendLoaded();
            CurrentPage.SendLoaded();
        }

        internal void Close()
        {
            for (int i = stack.Count - 1; i >= 0; i--) stack[i].SendUnloaded();
            SendUnloaded();
        }
    }
}

namespace Microsoft.Maui.StandIn
{
    using Microsoft.Maui.Controls;

    /// <summary>An open alert or prompt, waiting for Dialogs.Answer.</summary>
    public sealed class Dialog
    {
        internal readonly TaskCompletionSource<object> Done = new(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Dialog(bool isPrompt, string title, string message, string accept, string cancel)
        {
            IsPrompt = isPrompt; Title = title; Message = message; Accept = accept; Cancel = cancel;
        }

        public bool IsPrompt { get; }
        public string Title { get; }
        public string Message { get; }
        /// <summary>The accept button; null for an alert with one button (Cancel).</summary>
        public string Accept { get; }
        public string Cancel { get; }
        public string Placeholder { get; init; }
        public int MaxLength { get; init; } = -1;
        public string InitialValue { get; init; }

        public override string ToString() => IsPrompt
            ? $"prompt \"{Title}\": {Message} [{Accept}/{Cancel}]" + (string.IsNullOrEmpty(InitialValue) ? "" : $" initial \"{InitialValue}\"")
            : $"alert \"{Title}\": {Message} [{(Accept == null ? Cancel : Accept + "/" + Cancel)}]";
    }

    /// <summary>Alerts and prompts that pages open; the host (a person) or a test answers them.</summary>
    public static class Dialogs
    {
        static readonly List<Dialog> open = new();

        /// <summary>Raised (on the UI loop) when a page opens an alert or a prompt.</summary>
        public static event Action<Dialog> Opened;

        /// <summary>The oldest unanswered alert or prompt, or null.</summary>
        public static Dialog Current { get { lock (open) return open.FirstOrDefault(); } }

        /// <summary>
        /// Answers the current dialog. An alert: its Accept or Cancel text (any case) gives true or false; null cancels.
        /// A prompt: the text (cut to MaxLength), null cancels.
        /// </summary>
        public static void Answer(string text)
        {
            Dialog d;
            lock (open)
            {
                d = open.FirstOrDefault() ?? throw new InvalidOperationException("no alert or prompt is open");
                object result;
                if (d.IsPrompt) result = text != null && d.MaxLength >= 0 && text.Length > d.MaxLength ? text[..d.MaxLength] : text;
                else if (text == null || string.Equals(text, d.Cancel, StringComparison.OrdinalIgnoreCase)) result = false;
                else if (string.Equals(text, d.Accept, StringComparison.OrdinalIgnoreCase)) result = true;
                else throw new ArgumentException($"answer {(d.Accept == null ? d.Cancel : d.Accept + " or " + d.Cancel)}");
                open.Remove(d);
                d.Done.SetResult(result);
            }
        }

        internal static async Task<T> Open<T>(Dialog d)
        {
            lock (open) open.Add(d);
            Opened?.Invoke(d);
            return (T)await d.Done.Task.ConfigureAwait(false);
        }
    }
}
