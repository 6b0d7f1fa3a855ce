/*
 * Keeps a process-wide registry of palette pages and service entries, and draws the service
 * entries as a clickable list. PalettePages holds every piece of its state in one dictionary
 * stored in AppDomain data: the page entries, the chosen page per section, the listener list and,
 * once AddService runs, a service list. Each change (Add, Select, a badge change, AddService) ends
 * by calling every listener outside the lock. ServicePage subscribes to these and to section, lock
 * and training-mode events, and queues a rebuild on its dispatcher instead of redrawing at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obvovio.Core.Support;

namespace Obvovio.Ui
{
    public static class PalettePages
    {
        private const string Slot = "OBVOVIO.PalettePages.v1";
        /// <summary>
        /// Builds the shared dictionary on first use and keeps it in AppDomain data, so every
        /// caller in the domain reads the same registry until ResetForStands clears it. The
        /// returned object is also the lock all members take; C# locks are re-entrant, so a member
        /// may call another locking member on the same thread.
        /// </summary>
        private static Dictionary<string, object> Store
        {
            get
            {
                var d = AppDomain.CurrentDomain;
                lock (typeof(AppDomain))
                {
                    if (d.GetData(global::App.Text.StringTable.Text846()) is Dictionary<string, object> s) return s;
                    s = new Dictionary<string, object> {
                        [global::App.Text.StringTable.Text847()] = new List<Dictionary<string, object>>(),
                        [global::App.Text.StringTable.Text848()] = new Dictionary<string, string>(),
                        [global::App.Text.StringTable.GetString39()] = new List<Action>() };
                    d.SetData(global::App.Text.StringTable.Text846(), s);
                    return s;
                }
            }
        }

        /// <summary>
        /// Page entries, each a dictionary of named values; the entry's id is stored under the key
        /// read through GetString299 and matched by every lookup.
        /// </summary>
        private static List<Dictionary<string, object>> List
        { get { return (List<Dictionary<string, object>>)Store[global::App.Text.StringTable.Text847()]; } }

        public static void Add(string id, string section, string caption, string icon, int order,
            Func<object> view, Action activate = null)
        {
            var d = new Dictionary<string, object> {
                [global::App.Text.StringTable.GetString299()] = id, [global::App.Text.StringTable.Text849()] = section ?? global::App.Text.StringTable.GetString30(), [global::App.Text.StringTable.Text850()] = caption, [global::App.Text.StringTable.GetString47()] = icon ?? global::App.Text.StringTable.GetString30(),
                [global::App.Text.StringTable.GetString302()] = order, [global::App.Text.StringTable.Text851()] = view, [global::App.Text.StringTable.Text852()] = activate ?? (() => { }) };
            // An id is unique: re-adding it removes the old entry, including any cached view, and
            // appends the new one at the end of the list.
            lock (Store) { List.RemoveAll(e => (string)e[global::App.Text.StringTable.GetString299()] == id); List.Add(d); }
            Change();
        }

        public static IReadOnlyList<string> Of(string section)
        {
            // OrderBy is stable, so pages with equal order keep list order; a page added again
            // moves behind its equal-order peers.
            lock (Store)
                return List.Where(e => (string)e[global::App.Text.StringTable.Text849()] == section)
                    .OrderBy(e => (int)e[global::App.Text.StringTable.GetString302()]).Select(e => (string)e[global::App.Text.StringTable.GetString299()]).ToList();
        }
        /// <summary>
        /// An unknown id gets its own id back as caption, while Icon and Section fall back to a
        /// fixed string from the table.
        /// </summary>
        public static string Caption(string id) { return A(id, global::App.Text.StringTable.Text850()) as string ?? id; }
        public static string Icon(string id) { return A(id, global::App.Text.StringTable.GetString47()) as string ?? global::App.Text.StringTable.GetString30(); }
        public static string Section(string id) { return A(id, global::App.Text.StringTable.Text849()) as string ?? global::App.Text.StringTable.GetString30(); }

        /// <summary>Создаёт или возвращает уже созданную плашку.</summary>
        public static object View(string id)
        {
            Dictionary<string, object> d;
            lock (Store) d = List.FirstOrDefault(e => (string)e[global::App.Text.StringTable.GetString299()] == id);
            if (d == null) return null;
            /* Плашку создают один раз и дальше отдают из кэша. */
            object cached;
            // The view is stored in the entry after the first successful factory call. A throwing
            // factory is reported and returns null without caching anything, so the next call
            // tries again.
            if (d.TryGetValue(global::App.Text.StringTable.Text853(), out cached)) return cached;
            try
            {
                // The factory is stored as Func<object>, so a null one makes this call throw; that
                // exception is caught and reported like any other.
                var v = (d[global::App.Text.StringTable.Text851()] as Func<object>)();
                lock (Store) d[global::App.Text.StringTable.Text853()] = v;
                return v;
            }
            catch (Exception e) { ErrorJournal.Report(global::App.Text.StringTable.Text854() + id, e); return null; }
        }
        public static void Activate(string id)
        {
            // An unknown id makes A return null, so nothing is invoked.
            try { (A(id, global::App.Text.StringTable.Text852()) as Action)?.Invoke(); }
            catch (Exception e) { ErrorJournal.Report(global::App.Text.StringTable.Text855() + id, e); }
        }

        public static string Selected(string section)
        {
            // Reads the ordered ids first, because the stored choice only counts while that id is
            // still registered in the section.
            var d = Of(section);
            // Example: if section S holds pages b (order 1) and a (order 2) and the stored choice
            // is x, which is no longer listed, the result is b; with no pages at all it is the
            // fallback string.
            lock (Store)
                return ((Store[global::App.Text.StringTable.Text848()] is Dictionary<string, string> m && m.TryGetValue(section, out var v) && d.Contains(v)) ? v : d.FirstOrDefault()) ?? global::App.Text.StringTable.GetString30();
        }
        public static void Select(string id)
        {
            // An unknown id resolves to the fallback section, so its id is stored there and
            // Selected later ignores it because it is not listed.
            var k = Section(id);
            // Besides the per-section choice, stores whether the chosen page's section is a
            // zero-length string; CommonShown reads that flag.
            lock (Store) { ((Dictionary<string, string>)Store[global::App.Text.StringTable.Text848()])[k] = id; Store[global::App.Text.StringTable.Text856()] = k.Length == 0; }
            // Activation and notification run after the lock is released, so their callbacks may
            // call back into the registry.
            Activate(id);
            Change();
        }

        public static void SetBadge(string id, string text)
        {
            lock (Store)
            {
                var d = List.FirstOrDefault(e => (string)e[global::App.Text.StringTable.GetString299()] == id);
                if (d == null) return;
                string t = text ?? global::App.Text.StringTable.GetString30();
                // Setting the same text again returns early and sends no change notice; a null
                // text is stored as the fallback string.
                if (d.TryGetValue(global::App.Text.StringTable.Text857(), out var o) && (string)o == t) return;
                d[global::App.Text.StringTable.Text857()] = t;
            }
            Change();
        }
        public static string Badge(string id) { return A(id, global::App.Text.StringTable.Text857()) as string ?? global::App.Text.StringTable.GetString30(); }

        public static void AddService(string id, string section, string group, string title, string note, int order,
            Action act, Func<bool> isOn = null)
        {
            var d = new Dictionary<string, object> {
                [global::App.Text.StringTable.GetString299()] = id, [global::App.Text.StringTable.Text849()] = section ?? global::App.Text.StringTable.GetString30(),
                [global::App.Text.StringTable.GetString41()] = group ?? global::App.Text.StringTable.GetString30(), [global::App.Text.StringTable.Ev()] = title,
                [global::App.Text.StringTable.EJ()] = note ?? global::App.Text.StringTable.GetString30(), [global::App.Text.StringTable.GetString302()] = order,
                [global::App.Text.StringTable.Text858()] = act };
            // The toggle function is optional; ServicePage draws a checkbox only for entries that
            // carry it.
            if (isOn != null) d[global::App.Text.StringTable.Text859()] = isOn;
            lock (Store)
            {
                // Services live in their own list, created on the first AddService, so Of, View
                // and Selected never see them.
                if (!Store.ContainsKey(global::App.Text.StringTable.Text860()))
                    Store[global::App.Text.StringTable.Text860()] = new List<Dictionary<string, object>>();
                var s = (List<Dictionary<string, object>>)Store[global::App.Text.StringTable.Text860()];
                s.RemoveAll(e => (string)e[global::App.Text.StringTable.GetString299()] == id);
                s.Add(d);
            }
            Change();
        }

        public static List<Dictionary<string, object>> Service(string section)
        {
            lock (Store)
            {
                if (!Store.TryGetValue(global::App.Text.StringTable.Text860(), out var o)) return new List<Dictionary<string, object>>();
                // Each entry is copied into a new dictionary, so callers can edit the results
                // without touching the registry; the stored delegates are shared.
                return ((List<Dictionary<string, object>>)o).Where(e => (string)e[global::App.Text.StringTable.Text849()] == section)
                    .OrderBy(e => (int)e[global::App.Text.StringTable.GetString302()]).Select(e => new Dictionary<string, object>(e)).ToList();
            }
        }

        /* Общая кнопка показывается, только когда выбрана плашка общего раздела
           и у общего раздела плашки есть. */
        public static bool CommonShown
        {
            get
            {
                // Both parts must hold: the flag set by the last Select, and at least one page in
                // the section named by the fallback string.
                lock (Store)
                    return Store.TryGetValue(global::App.Text.StringTable.Text856(), out var o) && o is bool b && b
                        && Of(global::App.Text.StringTable.GetString30()).Count > 0;
            }
        }
        /// <summary>
        /// There is no way to unsubscribe, and a listener added twice runs twice per change.
        /// </summary>
        public static void Subscribe(Action listener) { lock (Store) ((List<Action>)Store[global::App.Text.StringTable.GetString39()]).Add(listener); }

        private static void Change()
        {
            List<Action> l;
            // Takes a copy under the lock and calls the listeners outside it, so a listener can
            // subscribe or change the registry without disturbing the loop. Each failure is
            // reported, and the remaining listeners still run.
            lock (Store) l = new List<Action>((List<Action>)Store[global::App.Text.StringTable.GetString39()]);
            foreach (var f in l) try { f(); } catch (Exception e) { ErrorJournal.Report(global::App.Text.StringTable.Text861(), e); }
        }
        private static object A(string id, string key)
        {
            lock (Store)
            { var d = List.FirstOrDefault(e => (string)e[global::App.Text.StringTable.GetString299()] == id); return d != null && d.TryGetValue(key, out var v) ? v : null; }
        }

        /// <summary>Для изоляции стендов между собой.</summary>
        public static void ResetForStands()
        {
            // The next access to Store builds a fresh, empty registry; earlier subscribers are
            // dropped and no longer hear of changes.
            AppDomain.CurrentDomain.SetData(global::App.Text.StringTable.Text846(), null);
        }
    }

    /* ================= Плашка-служба ================= */

    /// <summary>Левая плашка. Ничего не выбирает — открывает своё окно или режим.</summary>
    public sealed class ServicePage : ScrollViewer
    {
        /// <summary>
        /// Single column whose children Refresh throws away and rebuilds in full.
        /// </summary>
        private readonly System.Windows.Controls.StackPanel _list;

        /* Плашка перестраивается с обращением к окну — вызывать её из фонового
           потока нельзя, а события разделов и лицензии приходят фоновыми. */
        private bool _pending;

        public ServicePage()
        {
            _list = new System.Windows.Controls.StackPanel { Margin = new Thickness(12, 10, 12, 12) };
            Content = _list;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            Focusable = false;
            // The value passed by Sections.Subscribe is ignored; every source just asks for a
            // deferred rebuild.
            Sections.Subscribe(n => RefreshLater());
            Sections.SubscribeLocks(RefreshLater);
            PalettePages.Subscribe(RefreshLater);
            TrainingMode.Changed += RefreshLater;
            // The first build runs at once, on the thread that creates the control.
            Refresh();
        }

        private void RefreshLater()
        {
            // Collapses a burst of events into one queued rebuild: while a rebuild is pending,
            // later requests are dropped.
            if (_pending) return;
            _pending = true;
            // The flag is cleared before Refresh runs, so an event raised during the rebuild
            // queues one more pass.
            Dispatcher.BeginInvoke(new Action(() => { _pending = false; Refresh(); }));
        }

        public void Refresh()
        {
            try
            {
                // The whole list is rebuilt each time, so row state such as checkbox values is
                // read fresh from the registry.
                _list.Children.Clear();
                _list.Children.Add(new System.Windows.Controls.TextBlock {
                    Text = global::App.Text.StringTable.GetString278(),
                    FontSize = 15, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });

                // Services of the common section come first, with group headers that carry no
                // section name.
                Group(PalettePages.Service(global::App.Text.StringTable.GetString30()), null);
                // Служебные плашки выбранного раздела идут ниже общих; если раздел
                // закрыт лицензией, вместо них показывают заголовок и пояснение.
                var prime = PaletteFrame.Primary();
                // A locked primary section shows only its title header and a note, never its
                // service rows; with no primary section only the common services remain.
                if (prime.Length > 0 && Sections.Locked(prime))
                {
                    var h = new System.Windows.Controls.TextBlock
                    {
                        Text = (Sections.Title(prime) + global::App.Text.StringTable.Text862()).ToUpperInvariant(),
                        FontSize = 10.5, Margin = new Thickness(0, 12, 0, 4), TextWrapping = TextWrapping.Wrap };
                    h.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, global::App.Text.StringTable.Text825());
                    _list.Children.Add(h);
                    var n = new System.Windows.Controls.TextBlock
                    {
                        Text = global::App.Text.StringTable.Text863(),
                        FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 0, 8, 0) };
                    n.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, global::App.Text.StringTable.Text772());
                    _list.Children.Add(n);
                }
                else if (prime.Length > 0)
                    Group(PalettePages.Service(prime), Sections.Title(prime));
            }
            catch (Exception e) { ErrorJournal.Report(global::App.Text.StringTable.Text864(), e); }
        }

        /* Заголовок выводится при каждой смене группы; у служебных плашек раздела
           перед названием группы стоит название раздела. */
        private void Group(List<Dictionary<string, object>> pages, string section)
        {
            // A header is written whenever an entry's group differs from the previous one. The
            // entries arrive sorted by order, not by group, so groups A, B, A produce three
            // headers.
            string last = global::App.Text.StringTable.Text865();
            foreach (var e in pages)
            {
                string g = (string)e[global::App.Text.StringTable.GetString41()];
                if (g != last)
                {
                    last = g;
                    // For a section's services the header is the section title, a separator string
                    // and the group name; common services show the group name alone.
                    string head = (section != null ? section + global::App.Text.StringTable.GetString313() : global::App.Text.StringTable.GetString30()) + g;
                    var h = new System.Windows.Controls.TextBlock
                    {
                        Text = head.ToUpperInvariant(), FontSize = 10.5,
                        Margin = new Thickness(0, 12, 0, 4), TextWrapping = TextWrapping.Wrap };
                    h.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, global::App.Text.StringTable.Text772());
                    _list.Children.Add(h);
                }
                _list.Children.Add(Row(e));
            }
        }

        private UIElement Row(Dictionary<string, object> p)
        {
            var title = new System.Windows.Controls.TextBlock { Text = (string)p[global::App.Text.StringTable.Ev()], TextWrapping = TextWrapping.Wrap };
            title.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, global::App.Text.StringTable.Text768());
            var note = new System.Windows.Controls.TextBlock
            {
                Text = (string)p[global::App.Text.StringTable.EJ()], FontSize = 11, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 1, 0, 0) };
            note.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, global::App.Text.StringTable.Text772());
            var col = new System.Windows.Controls.StackPanel();
            col.Children.Add(title);
            // An empty note adds no second line, so the row holds only the title.
            if (note.Text.Length > 0) col.Children.Add(note);

            /* Переключаемая плашка рисует флажок своего состояния. */
            UIElement inner = col;
            // A state function stored under any other type is ignored and the row gets no
            // checkbox.
            if (p.TryGetValue(global::App.Text.StringTable.Text859(), out var q) && q is Func<bool> isOn)
            {
                // A throwing state function draws the box unchecked instead of breaking the
                // rebuild.
                bool ison; try { ison = isOn(); } catch { ison = false; }
                // The checkbox only shows state: with hit testing off, clicks reach the border,
                // whose handler runs the action.
                var cb = new System.Windows.Controls.CheckBox { IsChecked = ison, IsHitTestVisible = false,
                    Focusable = false, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 8, 0) };
                var row = new DockPanel();
                DockPanel.SetDock(cb, Dock.Left);
                row.Children.Add(cb);
                row.Children.Add(col);
                inner = row;
            }

            var box = new System.Windows.Controls.Border
            {
                Child = inner,
                Padding = new Thickness(8, 6, 8, 6), CornerRadius = new CornerRadius(5), Margin = new Thickness(0, 0, 0, 2),
                Cursor = System.Windows.Input.Cursors.Hand };
            box.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, global::App.Text.StringTable.Text767());
            // Hover swaps the background between two resource keys, so the colours follow the
            // active theme resources.
            box.MouseEnter += (s, e2) => box.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, global::App.Text.StringTable.DAp());
            box.MouseLeave += (s, e2) => box.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, global::App.Text.StringTable.Text767());
            var act = p[global::App.Text.StringTable.Text858()] as Action;
            box.MouseLeftButtonUp += (s, e2) =>
            {
                // A throwing action is reported with the row title appended to a prefix string.
                try { act?.Invoke(); }
                catch (Exception ex) { ErrorJournal.Report(global::App.Text.StringTable.DAq() + (string)p[global::App.Text.StringTable.Ev()], ex); }
                // Rebuilds after every click, so a toggle's checkbox shows the state its action
                // just set, even when the action raised no event.
                RefreshLater();
            };
            return box;
        }
    }
}
