// Stand-in for the phone's screen: draws the page on top as text (one visible view a line, indented by nesting) and
// finds the view a command names (by x:Name, else by the text it shows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using PanCardView;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.TextPhone
{
    public partial class TextPhone
    {
        class Hit
        {
            public View View;
            public ToolbarItem Item;
            public List<View> Path;
            public View List;
            public int ItemIndex = -1;
            public string Name;
            public List<string> Texts = new List<string>();
            public bool Enabled = true;
        }

        class Walk
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<Hit> Hits = new List<Hit>();
            public readonly Dictionary<object, string> Names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        }

        /// <summary>The screen as printed after each command.</summary>
        public string Screen()
        {
            return string.Join(Environment.NewLine, Draw().Lines);
        }

        void PrintScreen()
        {
            // Work on other threads may change a list while it is drawn: draw again.
            for (int i = 0; ; i++)
            {
                try
                {
                    foreach (var line in Draw().Lines)
                    {
                        Print(line);
                    }
                    return;
                }
                catch (Exception e)
                {
                    if (i == 2)
                    {
                        Print("! exception: " + Describe(e));
                        return;
                    }
                }
            }
        }

        /// <summary>The page a person sees: the top popup, else the main page (through navigation
        /// pages and the selected tab). <paramref name="tabs"/> is the tabbed page passed on the way, if any.</summary>
        public Page TopPage(out TabbedPage tabs)
        {
            tabs = null;
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups[popups.Count - 1];
            }
            var page = App == null ? null : App.MainPage;
            while (page != null)
            {
                if (page is NavigationPage)
                {
                    page = ((NavigationPage)page).CurrentPage;
                }
                else if (page is TabbedPage)
                {
                    tabs = (TabbedPage)page;
                    page = tabs.CurrentPage;
                }
                else
                {
                    break;
                }
            }
            return page;
        }

        static string TabTitle(Page page)
        {
            if (string.IsNullOrEmpty(page.Title) && page is NavigationPage && ((NavigationPage)page).CurrentPage != null)
            {
                return ((NavigationPage)page).CurrentPage.Title ?? "";
            }
            return page.Title ?? "";
        }

        Walk Draw()
        {
            var w = new Walk();
            TabbedPage tabs;
            var page = TopPage(out tabs);
            if (page == null)
            {
                w.Lines.Add("== (no page) ==");
                return w;
            }
            var popup = PopupNavigation.Instance.PopupStack.Count > 0;
            w.Lines.Add("== " + (popup ? "popup " : "") + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ==");
            if (tabs != null)
            {
                w.Lines.Add("tabs: " + string.Join(" ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + TabTitle(p) + "]" : TabTitle(p))));
            }
            var tools = page.ToolbarItems.ToList();
            if (tools.Count > 0)
            {
                w.Lines.Add("toolbar: " + string.Join(" ", tools.Select(t => "[" + t.Text + "]")));
                foreach (var t in tools)
                {
                    var hit = new Hit { Item = t, Path = new List<View>(), Enabled = t.IsEnabled };
                    hit.Texts.Add(t.Text);
                    w.Hits.Add(hit);
                }
            }
            Collect(page, w);
            foreach (var child in page.LogicalChildren)
            {
                if (child is View)
                {
                    Visit(child, 1, w, new List<View>(), null, -1, true);
                }
            }
            lock (gate)
            {
                foreach (var r in requests)
                {
                    w.Lines.Add("open: " + r);
                }
            }
            return w;
        }

        static void Collect(Element e, Walk w)
        {
            if (e.NameScope != null)
            {
                foreach (var pair in e.NameScope)
                {
                    if (pair.Value != null && !w.Names.ContainsKey(pair.Value))
                    {
                        w.Names[pair.Value] = pair.Key;
                    }
                }
            }
        }

        void Visit(Element e, int depth, Walk w, List<View> path, View list, int index, bool enabled)
        {
            Collect(e, w);
            var v = e as View;
            if (v == null)
            {
                // A cell: its view (ViewCell) or its text (TextCell).
                if (e is TextCell)
                {
                    var cell = (TextCell)e;
                    var hit = new Hit { Path = path, List = list, ItemIndex = index, Enabled = enabled };
                    hit.Texts.Add(cell.Text);
                    w.Hits.Add(hit);
                    w.Lines.Add(new string(' ', depth * 2) + "TextCell " + Quote(cell.Text) + (string.IsNullOrEmpty(cell.Detail) ? "" : " " + Quote(cell.Detail)));
                }
                foreach (var child in e.LogicalChildren)
                {
                    Visit(child, depth, w, path, list, index, enabled);
                }
                return;
            }
            // A view whose IsVisible is false is left out, together with everything inside it.
            // Size, clipping and opacity are not checked, so a view that a real screen would hide
            // that way is still drawn and can still be tapped.
            if (!v.IsVisible)
            {
                return;
            }
            enabled = enabled && v.IsEnabled;
            path = new List<View>(path) { v };
            string name;
            if (!w.Names.TryGetValue(v, out name))
            {
                name = string.IsNullOrEmpty(v.StyleId) ? null : v.StyleId;
            }
            var tappable = v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            var plain = (v is Layout || v is BoxView || v is PanCardView.Controls.IndicatorsControl) && name == null && !tappable;
            if (!plain)
            {
                var hit = new Hit { View = v, Path = path, List = list, ItemIndex = index, Name = name, Enabled = enabled };
                var shows = Shows(v, hit.Texts);
                w.Hits.Add(hit);
                w.Lines.Add(new string(' ', depth * 2) + Kind(v) + (name == null ? "" : " " + name) + (shows == "" ? "" : " " + shows)
                    + (tappable ? " [tap]" : "") + (enabled ? "" : " (disabled)"));
                depth++;
            }
            IReadOnlyList<Element> items = null;
            var selected = -1;
            if (v is ListView)
            {
                items = ((ListView)v).TemplatedItems;
            }
            else if (v is CardsView)
            {
                items = ((CardsView)v).ItemViews;
                selected = ((CardsView)v).SelectedIndex;
            }
            if (items == null)
            {
                foreach (var child in v.LogicalChildren.ToArray())
                {
                    Visit(child, depth, w, path, list, index, enabled);
                }
                return;
            }
            // Every item of a ListView or CardsView is drawn and can be named, numbered from 0,
            // whether or not a real screen would have it scrolled into view. A real CardsView
            // shows one card at a time; here every card is drawn, and the one at SelectedIndex is
            // marked (shown).
            for (int i = 0; i < items.Count; i++)
            {
                w.Lines.Add(new string(' ', depth * 2) + "#" + i + (i == selected ? " (shown)" : ""));
                Visit(items[i], depth + 1, w, path, v, i, enabled);
            }
        }

        static string Kind(View v)
        {
            var name = v.GetType().Name;
            var tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }

        static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        /// <summary>What a person sees of one view (texts collects what `tap`/`type` may name it by).</summary>
        static string Shows(View v, List<string> texts)
        {
            if (v is Label)
            {
                var label = (Label)v;
                var text = label.Text;
                texts.Add(text);
                return Quote(text);
            }
            if (v is Button)
            {
                var b = (Button)v;
                texts.Add(b.Text);
                return string.IsNullOrEmpty(b.Text) && b.ImageSource != null ? "image " + b.ImageSource : Quote(b.Text);
            }
            if (v is InputView)
            {
                var input = (InputView)v;
                texts.Add(input.Text);
                texts.Add(input.Placeholder);
                var text = input.Text ?? "";
                if (v is Entry && ((Entry)v).IsPassword)
                {
                    text = new string('*', text.Length);
                }
                return text.Length == 0 && !string.IsNullOrEmpty(input.Placeholder) ? "(" + input.Placeholder + ")" : Quote(text);
            }
            if (v is Switch)
            {
                return ((Switch)v).IsToggled ? "on" : "off";
            }
            if (v is Picker)
            {
                var p = (Picker)v;
                texts.Add(p.Title);
                var choice = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Quote(p.Items[p.SelectedIndex]) : "(" + (p.Title ?? "none") + ")";
                return choice + " choices: " + string.Join(" | ", p.Items.Select((item, i) => i + " " + item));
            }
            if (v is Image)
            {
                return "" + ((Image)v).Source;
            }
            if (v is CachedImage)
            {
                return "" + ((CachedImage)v).Source;
            }
            if (v is WebView)
            {
                var source = ((WebView)v).Source;
                if (source is HtmlWebViewSource)
                {
                    var html = ((HtmlWebViewSource)source).Html ?? "";
                    // a page whose form sends itself shows where it goes
                    var form = Regex.Match(html, "<form method=\"(\\w+)\" action=\"([^\"]*)\"");
                    if (form.Success)
                    {
                        return "form " + form.Groups[1].Value + " " + System.Net.WebUtility.HtmlDecode(form.Groups[2].Value);
                    }
                    // The HTML is not rendered and no script runs. Tags become spaces, runs of
                    // white space become one space, and text past 300 characters is cut. For
                    // example, "<p>Hi</p>\n<p>there</p>" shows as html "Hi there".
                    var text = Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim();
                    return "html " + Quote(text.Length > 300 ? text.Substring(0, 300) + "..." : text);
                }
                return "" + source;
            }
            if (v is Plugin.InputKit.Shared.Controls.CheckBox)
            {
                var c = (Plugin.InputKit.Shared.Controls.CheckBox)v;
                texts.Add(c.Text);
                return (c.IsChecked ? "[x]" : "[ ]") + (string.IsNullOrEmpty(c.Text) ? "" : " " + Quote(c.Text));
            }
            if (v is ZXing.Net.Mobile.Forms.ZXingBarcodeImageView)
            {
                return ((ZXing.Net.Mobile.Forms.ZXingBarcodeImageView)v).Description;
            }
            if (v is ProgressBar)
            {
                return Math.Round(((ProgressBar)v).Progress * 100) + "%";
            }
            if (v is ActivityIndicator)
            {
                return ((ActivityIndicator)v).IsRunning ? "running" : "stopped";
            }
            if (v is ListView)
            {
                return ((ListView)v).TemplatedItems.Count + " items";
            }
            if (v is CardsView)
            {
                return ((CardsView)v).ItemViews.Count + " items";
            }
            return "";
        }

        static int ItemCount(View v)
        {
            return v is ListView ? ((ListView)v).TemplatedItems.Count : ((CardsView)v).ItemViews.Count;
        }

        /// <summary>Finds the view a command names: by x:Name (exact, then ignoring case), else by the text it shows (exact, then
        /// ignoring case, then a part of it).</summary>
        Hit Find(string key, Func<View, bool> kind)
        {
            key = (key ?? "").Trim();
            var hits = Draw().Hits.Where(h => kind == null || (h.View != null && kind(h.View))).ToList();
            // On a real screen a person picks a view by where it is; here the first match in
            // drawing order wins at each step. So two buttons showing the same text can be told
            // apart only by x:Name. A part match, such as "save" for "Save address", is tried last
            // and never for an empty key.
            var hit = hits.FirstOrDefault(h => h.Name == key)
                ?? hits.FirstOrDefault(h => string.Equals(h.Name, key, StringComparison.OrdinalIgnoreCase))
                ?? hits.FirstOrDefault(h => h.Texts.Any(t => t != null && t.Trim() == key))
                ?? hits.FirstOrDefault(h => h.Texts.Any(t => string.Equals(t?.Trim(), key, StringComparison.OrdinalIgnoreCase)))
                ?? (key.Length == 0 ? null : hits.FirstOrDefault(h => h.Texts.Any(t => t != null && t.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)));
            if (hit == null)
            {
                Print("! no " + (key.Length == 0 ? "name given" : key) + " on this screen");
            }
            return hit;
        }
    }
}
