// Stands in for a MAUI platform head: opens the app's window and lets a person (the host) or a test drive its UI with commands.
using System.Globalization;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Mopups.Services;

namespace Microsoft.Maui.StandIn
{
    /// <summary>What a platform does with a MauiApp: create the Application, its window, show it and close it.</summary>
    public static class Head
    {
        public static Window Window { get; private set; }

        /// <summary>On the UI loop: builds the MauiApp, creates its Application and window (App.CreateWindow) and shows it (Loaded).</summary>
        public static Window Open(Func<MauiApp> createMauiApp) => UiLoop.Run(() =>
        {
            var app = (IApplication)new DataTemplate(createMauiApp().ApplicationType).CreateContent();
            Window = app.CreateWindow(null);
            Window.Open();
            return Window;
        });

        /// <summary>Closes the window: its pages and then the Shell raise Unloaded.</summary>
        public static void Close() => UiLoop.Run(() =>
        {
            Window?.Close();
            Window = null;
        });
    }

    /// <summary>
    /// The host's commands, also for tests. A target T is an x:Name (or StyleId), text=... (a Label, Button or RadioButton by its text),
    /// class=... (ClassId) or type=... (type name), with #N for the N-th match (from 1); it is looked up in the top popup,
    /// else the current page. Every action runs on the UI loop; errors are thrown.
    /// </summary>
    public static class Driver
    {
        const string Usage = "commands: show | tap T [TAPS] [X Y] | set T VALUE | answer [TEXT] | point T pressed|moved|released X Y"
            + " | pan T started|running|completed DX DY | pinch T started|running|completed SCALE | back | wait MS | quit";

        /// <summary>Runs one command line; returns what it prints ("" for most).</summary>
        public static string Execute(string line)
        {
            var (command, rest) = Split(line.Trim());
            string target;
            switch (command)
            {
                case "": return "";
                case "show": return Show();
                case "answer": UiLoop.Run(() => Dialogs.Answer(rest.Length == 0 ? null : rest)); return "";
                case "back": Back(); return "";
                case "wait": UiLoop.RunFor(int.Parse(rest, CultureInfo.InvariantCulture)); return "";
                case "quit": Head.Close(); return "";
                case "set":
                    (target, rest) = Split(rest);
                    Set(target, rest);
                    return "";
                case "tap":
                    (target, rest) = Split(rest);
                    var n = Numbers(rest);
                    if (n.Length > 3) throw new ArgumentException(Usage);
                    Tap(target, n.Length is 1 or 3 ? (int)n[0] : 1, n.Length >= 2 ? new Point(n[^2], n[^1]) : null);
                    return "";
                case "point" or "pan" or "pinch":
                    (target, rest) = Split(rest);
                    var (action, args) = Split(rest);
                    var v = Numbers(args);
                    if (v.Length != (command == "pinch" ? 1 : 2)) throw new ArgumentException(Usage);
                    if (command == "point") Pointer(target, action, v[0], v[1]);
                    else if (command == "pan") Pan(target, Status(action), v[0], v[1]);
                    else Pinch(target, Status(action), v[0]);
                    return "";
                default: throw new ArgumentException($"unknown command '{command}'; {Usage}");
            }
        }

        /// <summary>The top popup, else the Shell's current page, else the application's main page.</summary>
        public static Page Root => UiLoop.Run(() => MopupService.Instance.PopupStack.LastOrDefault()
            ?? Shell.Current?.CurrentPage ?? Application.Current?.MainPage ?? throw new InvalidOperationException("no page is shown"));

        public static Element Find(string target) => UiLoop.Run(() =>
        {
            int nth = 1;
            var hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target[(hash + 1)..], out var k)) { nth = k; target = target[..hash]; }
            Func<Element, bool> match =
                target.StartsWith("text=") ? e => TextOf(e) == target[5..]
                : target.StartsWith("class=") ? e => e.ClassId == target[6..]
                : target.StartsWith("type=") ? e => e.GetType().Name == target[5..]
                : e => e.XName == target || e.StyleId == target;
            return Root.SelfAndDescendants().Where(match).Skip(nth - 1).FirstOrDefault()
                ?? throw new ArgumentException($"no element {target}" + (nth > 1 ? $" #{nth}" : ""));
        });

        /// <summary>The shown page as an indented tree of what a person reads.</summary>
        public static string Show() => UiLoop.Run(() =>
        {
            var sb = new StringBuilder();
            Describe(Root, 0, sb);
            return sb.ToString();
        });

        /// <summary>A Button clicks, a CheckBox toggles, a RadioButton checks; else the tap goes to the nearest
        /// view with a tap recognizer for that many taps (at the given position, else the view's middle).</summary>
        public static void Tap(string target, int taps = 1, Point? at = null) => UiLoop.Run(() =>
        {
            var e = Reachable(Find(target));
            if (e is Button b && taps == 1) { b.SendClicked(); return; }
            if (e is CheckBox c && taps == 1) { c.IsChecked = !c.IsChecked; return; }
            if (e is RadioButton r && taps == 1) { r.IsChecked = true; return; }
            var (view, recognizers) = Nearest<TapGestureRecognizer>(e, g => g.NumberOfTapsRequired == taps, $"nothing to tap {taps}x at {target}");
            foreach (var g in recognizers) g.SendTapped(view, at ?? Middle(view));
        });

        /// <summary>What a person enters: a Slider's value, an Entry's text (cut to MaxLength), a Picker's index or item text, a CheckBox's or RadioButton's true/false.</summary>
        public static void Set(string target, string value) => UiLoop.Run(() =>
        {
            switch (Reachable(Find(target)))
            {
                case Slider s: s.Value = double.Parse(value, CultureInfo.InvariantCulture); break;
                case Entry en: en.Text = value.Length > en.MaxLength ? value[..en.MaxLength] : value; break;
                case CheckBox c: c.IsChecked = bool.Parse(value); break;
                case RadioButton r: r.IsChecked = bool.Parse(value); break;
                case Picker p:
                    var i = int.TryParse(value, out var idx) ? idx : p.Items.IndexOf(value);
                    if (i < 0 || i >= p.Items.Count) throw new ArgumentException($"{target} has no item {value}");
                    p.SelectedIndex = i;
                    break;
                case var other: throw new ArgumentException($"cannot set a {other.GetType().Name}");
            }
        });

        /// <summary>A pointer action (pressed, moved, released) at X,Y in the nearest view with a pointer recognizer.</summary>
        public static void Pointer(string target, string action, double x, double y) => UiLoop.Run(() =>
        {
            var (view, recognizers) = Nearest<PointerGestureRecognizer>(Reachable(Find(target)), _ => true, $"no pointer recognizer at {target}");
            (view as GraphicsView)?.SendInteraction(action, new Point(x, y));
            foreach (var g in recognizers) g.SendPointer(view, action, new Point(x, y));
        });

        public static void Pan(string target, GestureStatus status, double totalX, double totalY) => UiLoop.Run(() =>
        {
            var (view, recognizers) = Nearest<PanGestureRecognizer>(Reachable(Find(target)), _ => true, $"no pan recognizer at {target}");
            foreach (var g in recognizers) g.SendPan(view, status, totalX, totalY);
        });

        public static void Pinch(string target, GestureStatus status, double scale) => UiLoop.Run(() =>
        {
            var (view, recognizers) = Nearest<PinchGestureRecognizer>(Reachable(Find(target)), _ => true, $"no pinch recognizer at {target}");
            foreach (var g in recognizers) g.SendPinch(view, status, scale);
        });

        /// <summary>The back button: closes the top popup, else goes back one page.</summary>
        public static void Back() => UiLoop.Run(() =>
        {
            if (MopupService.Instance.PopupStack.Count > 0) MopupService.Instance.PopAsync();
            else if (Shell.Current is { CanGoBack: true } shell) shell.GoToAsync("..");
            else throw new InvalidOperationException("this is the first page: there is no page to go back to");
        });

        static string TextOf(Element e) => e switch
        {
            Label l => l.Text,
            Button b => b.Text,
            RadioButton r => r.Content?.ToString(),
            _ => null,
        };

        /// <summary>A person can only reach what is shown and enabled, with everything around it.</summary>
        static Element Reachable(Element e)
        {
            for (var p = e; p != null; p = p.Parent)
                if (p is VisualElement v && (!v.IsVisible || !v.IsEnabled))
                    throw new InvalidOperationException($"{Name(e)} cannot be reached: {Name(p)} is {(v.IsVisible ? "disabled" : "hidden")}");
            return e;
        }

        /// <summary>The view that takes a gesture at e: e itself, else what lies on top of it inside it, else its nearest ancestor.</summary>
        static (View, List<T>) Nearest<T>(Element e, Func<T, bool> wants, string error)
        {
            foreach (var candidate in Under(e).Concat(Ancestors(e)))
                if (candidate is View v && v.GestureRecognizers.OfType<T>().Where(wants).ToList() is { Count: > 0 } found)
                    return (v, found);
            throw new InvalidOperationException(error);
        }

        static IEnumerable<Element> Under(Element e)
        {
            if (e is VisualElement { IsVisible: false } or VisualElement { IsEnabled: false }) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren.Reverse())
                foreach (var d in Under(c)) yield return d;
        }

        static IEnumerable<Element> Ancestors(Element e)
        {
            for (var p = e.Parent; p != null; p = p.Parent) yield return p;
        }

        static Point Middle(VisualElement v) => new(v.DrawSize.Width / 2, v.DrawSize.Height / 2);

        static GestureStatus Status(string word) => Enum.Parse<GestureStatus>(word, ignoreCase: true);

        static double[] Numbers(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>First word (double quotes keep spaces in it and are dropped) and the rest of the line.</summary>
        static (string, string) Split(string s)
        {
            s = s.TrimStart();
            var word = new StringBuilder();
            bool quoted = false;
            int i = 0;
            for (; i < s.Length && (quoted || !char.IsWhiteSpace(s[i])); i++)
                if (s[i] == '"') quoted = !quoted;
                else word.Append(s[i]);
            return (word.ToString(), s[i..].Trim());
        }

        static string Name(Element e) => e.GetType().Name + ((e.XName ?? e.StyleId) is { } n ? " " + n : "") + (e.ClassId != null ? $" class={e.ClassId}" : "");

        static void Describe(Element e, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(Name(e));
            string F(double d) => d.ToString(CultureInfo.InvariantCulture);
            switch (e)
            {
                case Page p when p.Title != null: sb.Append($" \"{p.Title}\""); break;
                case Label or Button or RadioButton when TextOf(e) != null: sb.Append($" \"{TextOf(e)}\""); break;
                case Entry en: sb.Append($" \"{en.Text}\""); break;
                case Slider s: sb.Append($" value={F(s.Value)} ({F(s.Minimum)}..{F(s.Maximum)})"); break;
                case Picker p: sb.Append($" index={p.SelectedIndex}" + (p.SelectedIndex >= 0 ? $" \"{p.Items[p.SelectedIndex]}\"" : "")); break;
                case ActivityIndicator a when a.IsRunning: sb.Append(" running"); break;
            }
            if (e is CheckBox c) sb.Append($" checked={c.IsChecked}");
            if (e is RadioButton r) sb.Append($" checked={r.IsChecked}");
            if (e is VisualElement { IsEnabled: false }) sb.Append(" IsEnabled=false");
            if (e is VisualElement { IsVisible: false })
            {
                sb.AppendLine(" IsVisible=false");
                return;
            }
            sb.AppendLine();
            foreach (var child in e.LogicalChildren) Describe(child, depth + 1, sb);
        }
    }
}
