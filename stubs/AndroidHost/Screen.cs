// Console stand-in for the Android phone: the screen as text and the finger (tap, type, pick, ...).
// Everything here runs on the UI thread.
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace AndroidHost;

public sealed class Screen(Phone phone)
{
    Dictionary<Element, string> _names = new();

    /// <summary>The pages from the window (or top modal) down to the page on screen.</summary>
    public List<Page> Chain()
    {
        var root = phone.Window?.Page;
        var list = new List<Page>();
        for (Page p = root?.Navigation.ModalStack.LastOrDefault() ?? root; p != null;)
        {
            list.Add(p);
            p = p switch { NavigationPage n => n.CurrentPage, MultiPage<Page> m => m.CurrentPage, FlyoutPage f => f.Detail, Shell s => s.CurrentPage, _ => null };
        }
        return list;
    }

    public Page Top => Chain().LastOrDefault();

    public string Where()
    {
        var top = Top;
        int modal = phone.Window?.Page?.Navigation.ModalStack.Count ?? 0;
        return top == null ? "(no page)" : $"{Title()} ({top.GetType().Name}){(modal > 0 ? " modal " + modal : "")}";
    }

    string Title() => string.Join(" / ", Chain().Where(p => p is not NavigationPage && !string.IsNullOrEmpty(p.Title)).Select(p => p.Title));

    /// <summary>x:Name or code field name of each control, from the fields of the pages on screen.</summary>
    void Name()
    {
        _names = new();
        foreach (var page in Chain())
            for (var t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(page) is Element e) _names.TryAdd(e, f.Name);
    }

    string NameOf(Element e) => _names.TryGetValue(e, out var n) ? n : e.StyleId ?? e.AutomationId;

    static IEnumerable<Element> Visible(Element e)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        yield return e;
        if (e is ItemsView or ListView) yield break;
        foreach (var c in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
            foreach (var d in Visible(c)) yield return d;
    }

    IEnumerable<Element> OnScreen()
    {
        Name();
        var chain = Chain();
        return chain.SelectMany(p => p.ToolbarItems).Cast<Element>()
            .Concat(chain.OfType<TabbedPage>().SelectMany(t => t.Children))
            .Concat(chain.Count > 0 ? Visible(chain[^1]).Skip(1) : []);
    }

    static TapGestureRecognizer Tapper(Element e) => (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

    static string Text(Element e) => e switch
    {
        Label l => l.FormattedText?.ToString() ?? l.Text,
        Button b => b.Text, MenuItem m => m.Text, ImageButton ib => (ib.Source as FileImageSource)?.File, Page p => p.Title, RadioButton r => r.Content?.ToString(), ItemsView or ListView => "list",
        _ => null,
    };

    static bool Is(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The control named by the longest leading words of args (name, then label text), and the words left.</summary>
    (T, string) Take<T>(string args, Func<T, string> label = null, IEnumerable<Element> among = null) where T : Element
    {
        var all = (among ?? OnScreen()).OfType<T>().ToList();
        var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int k = words.Length; k > 0; k--)
        {
            var key = string.Join(' ', words[..k]);
            if ((all.FirstOrDefault(e => Is(NameOf(e), key)) ?? all.FirstOrDefault(e => Is(label?.Invoke(e) ?? Text(e), key))) is { } hit)
                return (hit, string.Join(' ', words[k..]));
        }
        throw new HostError($"no {typeof(T).Name} named '{args}' on screen");
    }

    public string Do(string verb, string rest)
    {
        switch (verb)
        {
            case "show": return Show();
            case "tap": return Tap(rest);
            case "back":
                var top = phone.Window.Page.Navigation.ModalStack.LastOrDefault() ?? phone.Window.Page;
                if (!top.SendBackButtonPressed())
                {
                    if (top != phone.Window.Page) _ = phone.Window.Page.Navigation.PopModalAsync();
                    else return "back: at the first page (Android would leave the app)";
                }
                return null;
            case "type":
                var (input, text) = Take<InputView>(rest, e => e.Placeholder);
                return Type(input, text);
            case "pick":
                var (picker, item) = Take<Picker>(rest, p => p.Title);
                var idx = picker.Items.ToList().FindIndex(x => Is(x, item));
                if (idx < 0) return $"pick: no item '{item}' in {{{string.Join(" | ", picker.Items)}}}";
                // A phone opens the picker's items in a dialog and the finger chooses there. This
                // host opens no dialog: it sets SelectedIndex directly, and only when the item
                // text matches one of the picker's items.
                picker.SelectedIndex = idx;
                return null;
            case "check":
                var (box, onOff) = Take<View>(rest);
                var on = Is(onOff, "on");
                switch (box)
                {
                    case CheckBox c: c.IsChecked = on; break;
                    case Switch s: s.IsToggled = on; break;
                    case RadioButton r: r.IsChecked = on; break;
                    default: return "check: not a check box";
                }
                return null;
            case "date":
                var (dp, value) = Take<View>(rest);
                switch (dp)
                {
                    case DatePicker d: d.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                    case TimePicker t: t.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); break;
                    default: return "date: not a date picker";
                }
                return null;
            case "touch": return Touch(rest);
            case "row":
            case "rowtap":
            case "rowtype": return Row(rest, verb);
            case "scan":
                var cam = OnScreen().FirstOrDefault(e => e.GetType().GetMethod("SimulateDetection") != null)
                    ?? throw new HostError("no barcode camera on screen");
                var m = cam.GetType().GetMethod("SimulateDetection");
                var r2 = m.Invoke(cam, m.GetParameters().Select((p, n) => n == 0 ? rest : p.DefaultValue).ToArray());
                return r2 is false ? "scan: the camera is not detecting" : null;
            default: return "unknown command: " + verb;
        }
    }

    static string Type(InputView input, string text)
    {
        if (!input.IsEnabled || input.IsReadOnly) return "type: the entry is disabled";
        // A phone's keyboard changes the text key by key after the entry takes focus, and raises
        // Completed only when the return key is pressed. Here no focus events fire, the whole text
        // arrives in one change, and Completed (or the search button for a SearchBar) always
        // follows.
        input.Text = text;
        if (input is Entry entry) entry.SendCompleted();
        if (input is SearchBar sb) sb.OnSearchButtonPressed();
        return null;
    }

    string Tap(string key)
    {
        var all = OnScreen().ToList();
        bool Match(Element e) => Is(NameOf(e), key) || Is(Text(e), key);
        var hit = all.FirstOrDefault(e => e is Button or ImageButton or MenuItem && Match(e))
            ?? all.FirstOrDefault(e => e is Page { Parent: TabbedPage } && Match(e))
            ?? all.FirstOrDefault(e => Tapper(e) != null && (Match(e) || Visible(e).Any(c => Is(Text(c), key))))
            ?? throw new HostError($"nothing to tap named '{key}' on screen");
        if (hit is VisualElement { IsEnabled: false } || hit is MenuItem { IsEnabled: false }) return "tap: " + key + " is disabled";
        switch (hit)
        {
            // A finger on a phone button raises Pressed and Released before Clicked. SendClicked
            // here raises only the click and its command.
            case Button b: b.SendClicked(); break;
            case ImageButton ib: ib.SendClicked(); break;
            case MenuItem mi: ((IMenuItemController)mi).Activate(); break;
            case Page { Parent: TabbedPage tp } p: tp.CurrentPage = p; break;
            default: Tapped((View)hit); break;
        }
        return null;
    }

    // A finger drawn over the canvas on screen: pressed at the first point, moved through the others, released at the last.
    string Touch(string rest)
    {
        var canvas = OnScreen().OfType<View>().FirstOrDefault(e => e.GetType().GetMethod("SimulateTouch") != null) ?? throw new HostError("no drawing canvas on screen");
        var pts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToList();
        if (pts.Count == 0 || pts.Any(p => p.Length != 2)) return "touch: give the points as x,y x,y ...";
        var m = canvas.GetType().GetMethod("SimulateTouch");
        var action = m.GetParameters()[0].ParameterType;
        for (int i = 0; i <= pts.Count; i++)
            m.Invoke(canvas, [Enum.Parse(action, i == 0 ? "Pressed" : i < pts.Count ? "Moved" : "Released"), pts[Math.Min(i, pts.Count - 1)][0], pts[Math.Min(i, pts.Count - 1)][1]]);
        return null;
    }

    // A phone lays a page out when it shows; this host has no layout pass, so a canvas gets its requested size then.
    public static void LayOut(Page page)
    {
        foreach (var canvas in Visible(page).OfType<View>().Where(e => e.GetType().GetMethod("SimulateTouch") != null))
            if (canvas.Width <= 0) ((IView)canvas).Frame = new Rect(0, 0, canvas.WidthRequest, canvas.HeightRequest);
    }

    static void Tapped(View v)
    {
        var g = Tapper(v);
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
            .Invoke(g, [v, null]);
    }

    // ---- lists: rows as their template shows them

    static IList Items(Element list)
    {
        var src = (list as ItemsView)?.ItemsSource ?? (list as ListView)?.ItemsSource;
        var items = src?.Cast<object>() ?? [];
        if (list is ListView { IsGroupingEnabled: true } or GroupableItemsView { IsGrouped: true }) items = items.SelectMany(g => ((IEnumerable)g).Cast<object>());
        return items.ToList();
    }

    // A phone keeps a row's view while its item stays in the list; it makes the view again when the list's
    // collection replaces or resets the item, and drops the views of items gone.
    readonly ConditionalWeakTable<Element, Tuple<object, Dictionary<object, Element>>> _rows = new();

    Element RowView(Element list, object item)
    {
        var src = (object)(list as ItemsView)?.ItemsSource ?? (list as ListView)?.ItemsSource;
        if (!_rows.TryGetValue(list, out var kept) || kept.Item1 != src)
        {
            var made = new Dictionary<object, Element>(ReferenceEqualityComparer.Instance);
            if (src is INotifyCollectionChanged cc)
                cc.CollectionChanged += (_, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) made.Clear(); foreach (var o in e.OldItems ?? Array.Empty<object>()) made.Remove(o); };
            _rows.AddOrUpdate(list, kept = Tuple.Create(src, made));
        }
        var rows = kept.Item2;
        foreach (var gone in rows.Keys.Except(Items(list).Cast<object>(), ReferenceEqualityComparer.Instance).ToList()) rows.Remove(gone);
        if (rows.TryGetValue(item, out var view)) return view;
        var tpl = (list as ItemsView)?.ItemTemplate ?? (list as ListView)?.ItemTemplate;
        if (tpl is DataTemplateSelector sel) tpl = sel.SelectTemplate(item, list);
        if (tpl == null) return null;
        var content = (Element)tpl.CreateContent();
        if (content is ViewCell vc) content = vc.View;
        content.Parent = list;
        ((BindableObject)content).BindingContext = item;
        return rows[item] = content;
    }

    string RowText(Element list, object item) => RowView(list, item) switch
    {
        null => item?.ToString(),
        TextCell tc => string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s))),
        var v => string.Join(" | ", Visible(v).Select(Line).Where(s => s != null && !s.StartsWith("tappable")).Select(s => s.Replace("\n", " "))),
    };

    string Row(string rest, string verb)
    {
        var (list, more) = Take<View>(rest);
        if (list is not (ItemsView or ListView)) return "row: not a list";
        var words = more.Split(' ', 2);
        var items = Items(list);
        if (!int.TryParse(words[0], out var n) || n < 1 || n > items.Count) return $"row: the list has {items.Count} rows";
        var item = items[n - 1];
        if (verb == "rowtype")
        {
            var (input, text) = Take<InputView>(words.Length > 1 ? words[1] : "", e => e.Placeholder, Visible(RowView(list, item)));
            return Type(input, text);
        }
        if (verb == "rowtap")
        {
            var key = words.Length > 1 ? words[1] : "";
            var b = Visible(RowView(list, item)).OfType<Button>().FirstOrDefault(x => Is(x.Text, key) || Is(x.StyleId, key))
                ?? throw new HostError($"no button '{key}' in row {n}");
            b.SendClicked();
            return null;
        }
        if (RowView(list, item) is View rv && Visible(rv).FirstOrDefault(e => Tapper(e) != null) is View tv) Tapped(tv);
        else if (list is ListView lv) lv.NotifyRowTapped(n - 1, null);
        else if (list is SelectableItemsView cv) cv.SelectedItem = item;
        return null;
    }

    // ---- show

    string Line(Element e) => e switch
    {
        Label l when !string.IsNullOrEmpty(Text(l)) => (Tapper(l) != null ? "link: " : "") + Text(l),
        Entry en => $"entry {NameOf(en) ?? en.Placeholder}: \"{en.Text}\"{(en.IsPassword ? " (password)" : "")}{Off(en)}",
        InputView iv => $"entry {NameOf(iv) ?? iv.Placeholder}: \"{iv.Text}\"{Off(iv)}",
        Picker p => $"picker {NameOf(p) ?? p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")} {{{string.Join(" | ", p.Items.Take(40))}{(p.Items.Count > 40 ? " | ..." : "")}}}{Off(p)}",
        Button b => $"button: {b.Text}{(NameOf(b) is { } n && n != b.Text ? " (" + n + ")" : "")}{Off(b)}",
        ImageButton ib => $"button: {NameOf(ib) ?? Text(ib) ?? "(image)"}{Off(ib)}",
        CheckBox c => $"check {NameOf(c)}: {(c.IsChecked ? "on" : "off")}{Off(c)}",
        Switch s => $"check {NameOf(s)}: {(s.IsToggled ? "on" : "off")}{Off(s)}",
        RadioButton r => $"check {NameOf(r) ?? Text(r)}: {(r.IsChecked ? "on" : "off")} {Text(r)}{Off(r)}",
        DatePicker d => $"date {NameOf(d)}: {d.Date:yyyy-MM-dd}{Off(d)}",
        TimePicker t => $"time {NameOf(t)}: {t.Time:hh\\:mm}{Off(t)}",
        View v when v.GetType().GetProperty("Pins")?.GetValue(v) is IEnumerable pins => $"map {NameOf(v)}: pins {{{string.Join(" | ", pins.Cast<object>().Select(Pin))}}}",
        ToolbarItem ti => $"toolbar: {ti.Text}",
        Page { Parent: TabbedPage tp } tab => $"tab: {tab.Title}{(tp.CurrentPage == tab ? " (current)" : "")}",
        View v when v.GetType().GetMethod("SimulateDetection") != null => "camera: " + (NameOf(v) ?? v.GetType().Name),
        View v when v.GetType().GetMethod("SimulateTouch") != null => "canvas: " + (NameOf(v) ?? v.GetType().Name),
        View v when v is not Label && Tapper(v) != null => "tappable: " + (NameOf(v) ?? Visible(v).Select(Text).FirstOrDefault(t => t != null)),
        _ => null,
    };

    static string Pin(object p) => $"{p.GetType().GetProperty("Label")?.GetValue(p)} @{(p.GetType().GetProperty("Location")?.GetValue(p) is Location l ? FormattableString.Invariant($"{l.Latitude},{l.Longitude}") : "-")}";

    static string Off(VisualElement v) => v.IsEnabled ? "" : " (disabled)";

    public string Show()
    {
        var sb = new StringBuilder("== " + Where() + "\n");
        foreach (var e in OnScreen())
        {
            if (e is ItemsView or ListView)
            {
                var items = Items(e);
                sb.AppendLine($"list {NameOf(e) ?? "list"}: {items.Count} rows");
                for (int i = 0; i < items.Count && i < 100; i++) sb.AppendLine($"  [{i + 1}] {RowText(e, items[i])}");
                if (items.Count > 100) sb.AppendLine("  ...");
            }
            else if (Line(e) is { } line) sb.AppendLine(line);
        }
        return sb.ToString();
    }
}

/// <summary>A command that does not fit the screen (no such control): printed as its message alone.</summary>
public sealed class HostError(string message) : Exception(message);
