// The phone stand-in (the program that plays Android's part): draws the screen as text. The page
// on top of the navigation stack with its control-template chrome, then the open popups, then the
// alerts, dialogs and toasts; every element a finger can use gets a number. Runs on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Overlay = Android.Overlay;

namespace GalvaTia.PhoneHost
{
    /// <summary>A numbered thing on the screen: an element, a list row, a toolbar item or an overlay button.</summary>
    public sealed class Target
    {
        public Element Element;
        public ListView List;
        public int Group;
        public int Row;
        public Overlay Overlay;
        public int Button;

        /// <summary>For a list row: the view in the cell that takes the long press.</summary>
        public View Hold;
    }

    public sealed class ScreenText
    {
        readonly StringBuilder text = new StringBuilder();
        readonly List<Target> targets = new List<Target>();
        readonly List<Overlay> toasts = new List<Overlay>();
        bool live;
        View merged;

        public string Text => text.ToString();

        /// <summary>Target of number N is Targets[N - 1].</summary>
        public IReadOnlyList<Target> Targets => targets;

        /// <summary>The toasts this drawing shows.</summary>
        public IReadOnlyList<Overlay> Toasts => toasts;

        /// <summary>Draws the phone's screen; call on the UI thread.</summary>
        public static ScreenText Draw()
        {
            var s = new ScreenText();
            var top = Android.Phone.Activities.LastOrDefault();
            if (top != null && top.State != Android.App.ActivityState.Resumed)
            {
                s.Line(0, "(the screen is off: resume)");
                return s;
            }
            var overlays = Android.Phone.Overlays.ToList();
            var popups = PopupNavigation.Instance.PopupStack;
            var blocking = overlays.LastOrDefault(o => o.Kind != "toast");
            var page = Application.Current?.MainPage;
            if (page != null)
            {
                s.live = blocking == null && popups.Count == 0;
                s.Page(page);
            }
            for (int i = 0; i < popups.Count; i++)
            {
                s.live = blocking == null && i == popups.Count - 1;
                s.Line(0, "== popup " + Name(popups[i]) + " ==");
                s.Children(popups[i], 1);
            }
            foreach (var o in overlays)
            {
                s.live = o == blocking || blocking == null;
                s.Overlay(o);
            }
            if (s.text.Length == 0)
                s.Line(0, "(nothing on the screen)");
            return s;
        }

        static string Name(Page page)
        {
            var title = string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title;
            return page.GetType().Name + title;
        }

        void Line(int depth, string line) => text.Append(' ', depth * 2).Append(line).Append('\n');

        string Number(Target target, bool enabled = true)
        {
            if (!live)
                return "[-] ";
            targets.Add(target);
            return "[" + targets.Count + "] " + (enabled ? "" : "(disabled) ");
        }

        void Page(Page page)
        {
            NavigationPage nav = null;
            while (true)
            {
                if (page.Navigation.ModalStack.Count > 0 && page.Navigation.ModalStack.Last() is Page modal && modal != page)
                    page = modal;
                else if (page is NavigationPage np && np.CurrentPage != null)
                {
                    nav = np;
                    page = np.CurrentPage;
                }
                else if (page is FlyoutPage fp && fp.Detail != null)
                    page = fp.Detail;
                else if (page is TabbedPage tp && tp.CurrentPage != null)
                    page = tp.CurrentPage;
                else
                    break;
            }
            Line(0, "== " + Name(page) + " ==");
            if (nav != null && NavigationPage.GetHasNavigationBar(page))
            {
                Line(1, "< " + page.Title + " >");
                foreach (var item in page.ToolbarItems)
                    Line(1, Number(new Target { Element = item }, item.IsEnabled) + (item.Text ?? ImageName(item.IconImageSource)));
            }
            Children(page, 1);
        }

        void Children(Element element, int depth)
        {
            IEnumerable<Element> children = element is Page page ? page.InternalChildren : (IEnumerable<Element>)element.LogicalChildren;
            foreach (var child in children.ToList())
                Walk(child, depth, false);
        }

        /// <summary>Prints an element and what it holds; with onlyControls, only the numbered ones.</summary>
        void Walk(Element e, int depth, bool onlyControls)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            bool enabled = !(e is VisualElement v) || v.IsEnabled;
            switch (e)
            {
                case Button b:
                    Line(depth, Number(new Target { Element = b }, enabled) + b.Text?.Trim());
                    return;
                case ImageButton ib:
                    Line(depth, Number(new Target { Element = ib }, enabled) + "(" + ImageName(ib.Source) + ")");
                    return;
                case Entry en:
                    Line(depth, Number(new Target { Element = en }, enabled && !en.IsReadOnly) + Field(en.Placeholder, en.Text, en.IsPassword));
                    return;
                case Editor ed:
                    Line(depth, Number(new Target { Element = ed }, enabled && !ed.IsReadOnly) + Field(ed.Placeholder, ed.Text, false));
                    return;
                case CheckBox cb:
                    Line(depth, Number(new Target { Element = cb }, enabled) + (cb.IsChecked ? "[x]" : "[ ]"));
                    return;
                case Switch sw:
                    Line(depth, Number(new Target { Element = sw }, enabled) + (sw.IsToggled ? "(on)" : "(off)"));
                    return;
                case Picker p:
                    var chosen = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-";
                    var title = string.IsNullOrEmpty(p.Title) ? "" : "<" + p.Title + "> ";
                    Line(depth, Number(new Target { Element = p }, enabled) + title + chosen + " {" + string.Join(" | ", p.Items.Select((x, i) => i + ":" + x)) + "}");
                    return;
                case SignaturePadView pad:
                    Line(depth, Number(new Target { Element = pad }, enabled) + "(signature pad, " + pad.Strokes.Count() + " strokes)");
                    return;
                case ListView list:
                    List(list, depth, onlyControls);
                    return;
            }
            if (e is View view && view != merged && (Tappable(view) || Holdable(view)))
            {
                var how = Tappable(view) ? (Holdable(view) ? "(tap/hold) " : "") : "(hold) ";
                Line(depth, Number(new Target { Element = view }, enabled) + how + Summary(view));
                foreach (var child in view.LogicalChildren.ToList())
                    Walk(child, depth + 1, true);
                return;
            }
            if (!onlyControls)
            {
                var shown = Shown(e);
                if (shown != null)
                    Line(depth, shown);
            }
            // Plain texts side by side (a horizontal stack, the cells of a grid row) share a line.
            var children = e.LogicalChildren.ToList();
            if (e is StackLayout sl && sl.Orientation == StackOrientation.Horizontal)
                children = new List<Element> { e };
            foreach (var row in children.GroupBy(c => e is Grid ? Grid.GetRow(c) : children.IndexOf(c)))
            {
                var cells = row.ToList();
                if (cells.Count > 1 || cells[0] == e)
                {
                    if (!cells.Any(HasControls))
                    {
                        if (!onlyControls)
                        {
                            var joined = string.Join(" ", cells.Select(c => Summary(c, " ")).Where(x => x.Length > 0));
                            if (joined.Length > 0)
                                Line(depth, joined);
                        }
                        continue;
                    }
                    if (cells[0] == e)
                        cells = e.LogicalChildren.ToList();
                }
                foreach (var child in cells)
                    Walk(child, depth, onlyControls);
            }
        }

        /// <summary>Whether a finger can use anything in the element (something that gets a number).</summary>
        static bool HasControls(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return false;
            if (e is Button || e is ImageButton || e is InputView || e is CheckBox || e is Switch || e is Picker
                || e is SignaturePadView || e is ListView || e is View v && (Tappable(v) || Holdable(v)))
                return true;
            return e.LogicalChildren.Any(HasControls);
        }

        /// <summary>What a plain element shows: a label's text, an image's file, a busy indicator, a map's centre and pins.</summary>
        static string Shown(Element e)
        {
            switch (e)
            {
                case Label l:
                    var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(x => x.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(t) ? null : t.Trim();
                case Image img:
                    var name = ImageName(img.Source);
                    return name == null ? null : "(" + name + ")";
                case ActivityIndicator ai:
                    return ai.IsRunning ? "(busy...)" : null;
                case Xamarin.Forms.Maps.Map map:
                    var region = map.VisibleRegion == null ? "" : " " + map.VisibleRegion.Center.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + map.VisibleRegion.Center.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return "(map" + region + string.Concat(map.Pins.Select(p => " | pin " + p.Label + ", " + p.Address)) + ")";
                default:
                    return null;
            }
        }

        static string Summary(Element e, string separator = " | ")
        {
            var parts = new List<string>();
            void Collect(Element x)
            {
                if (x is VisualElement xv && !xv.IsVisible)
                    return;
                var shown = Shown(x);
                if (shown != null)
                    parts.Add(shown);
                foreach (var c in x.LogicalChildren)
                    Collect(c);
            }
            Collect(e);
            return string.Join(separator, parts);
        }

        static string Field(string placeholder, string value, bool password)
        {
            var shown = string.IsNullOrEmpty(value) ? "" : " " + (password ? new string('*', value.Length) : value);
            return "<" + placeholder + ">" + shown;
        }

        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f:
                    return f.File;
                case UriImageSource u:
                    return u.Uri?.ToString();
                case FontImageSource g:
                    return g.Glyph;
                case null:
                    return null;
                default:
                    return "image";
            }
        }

        public static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        public static bool Holdable(View v) => LongPressedEffect.GetCommand(v) != null;

        void List(ListView list, int depth, bool onlyControls)
        {
            if (list.Header is Element header)
                Walk(header, depth, onlyControls);
            if (list.IsRefreshing)
                Line(depth, "(refreshing...)");
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var head = group.HeaderContent;
                    if (head != null)
                        Cell(head, depth, onlyControls, null);
                    for (int r = 0; r < group.Count; r++)
                        Cell(group[r], depth + 1, onlyControls, new Target { List = list, Group = g, Row = r });
                }
            }
            else
            {
                for (int r = 0; r < items.Count; r++)
                    Cell(items[r], depth, onlyControls, new Target { List = list, Group = 0, Row = r });
            }
            if (list.Footer is Element footer)
                Walk(footer, depth, onlyControls);
        }

        void Cell(Cell cell, int depth, bool onlyControls, Target row)
        {
            string shown;
            View view = null;
            switch (cell)
            {
                case ViewCell vc:
                    view = vc.View;
                    shown = view == null || !view.IsVisible ? "" : Summary(view);
                    break;
                case TextCell tc:
                    shown = string.IsNullOrEmpty(tc.Detail) ? tc.Text : tc.Text + " | " + tc.Detail;
                    break;
                default:
                    shown = cell.GetType().Name;
                    break;
            }
            if (row == null)
            {
                if (!onlyControls)
                    Line(depth, "-- " + shown + " --");
            }
            else
            {
                // A card that fills the row and takes a long press is held through the row.
                var card = view;
                while (card != null && !(!Tappable(card) && Holdable(card)) && card.LogicalChildren.Count == 1)
                    card = card.LogicalChildren[0] as View;
                row.Element = cell;
                row.Hold = card != null && !Tappable(card) && Holdable(card) ? card : null;
                Line(depth, Number(row, cell.IsEnabled) + (row.Hold != null ? "(tap/hold) " : "") + shown);
            }
            merged = row?.Hold;
            if (view != null)
                Walk(view, depth + 1, true);
            merged = null;
        }

        void Overlay(Overlay o)
        {
            var head = string.IsNullOrEmpty(o.Title) ? o.Kind : o.Kind + ": " + o.Title;
            if (o.Kind == "toast")
            {
                toasts.Add(o);
                Line(0, "== toast: " + (o.Message ?? o.Title) + " ==");
                return;
            }
            Line(0, "== " + head + " ==");
            if (!string.IsNullOrEmpty(o.Message))
                foreach (var line in o.Message.Split('\n'))
                    Line(1, line.TrimEnd('\r'));
            for (int i = 0; i < o.Buttons.Count; i++)
                Line(1, Number(new Target { Overlay = o, Button = i }) + o.Buttons[i].Key);
        }
    }
}
