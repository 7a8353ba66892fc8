// The stand-in phone (a console device) that installs and launches the app: its screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.StandIn;
using Xamarin.Forms;

static class Screen
{
    /// <summary>The page shown: the navigation's current page, and in tabs the current tab.</summary>
    public static Page Shown(out TabbedPage tabs)
    {
        Page page = Application.Current?.MainPage;
        if (page is NavigationPage nav) page = nav.CurrentPage;
        tabs = page as TabbedPage;
        return tabs?.CurrentPage ?? page;
    }

    /// <summary>The x:Names: the page's or cell's own instance fields that hold elements.</summary>
    public static Dictionary<Element, string> Names(object owner)
    {
        var names = new Dictionary<Element, string>();
        for (var t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (f.GetValue(owner) is Element e && !names.ContainsKey(e))
                    names[e] = f.Name;
        return names;
    }

    public static Element Find(string name) => Shown(out _) is Page page ? Names(page).FirstOrDefault(p => p.Value == name).Key : null;

    public static List<Image> Images(Grid grid) => grid.Children.OfType<Image>().ToList();

    public static string Render()
    {
        var s = new StringBuilder(new string('-', 60)).AppendLine();
        var page = Shown(out var tabs);
        if (tabs != null)
            s.AppendLine("Tabs: " + string.Join("  ", tabs.Children.Select((c, i) => (c == tabs.CurrentPage ? "*" : "") + (i + 1) + " " + c.Title)));
        if (page != null)
        {
            s.AppendLine("== " + page.Title + " (" + page.GetType().Name + ")");
            if (page is ContentPage cp && cp.Content != null)
                View(s, cp.Content, Names(page), 1);
        }
        var a = Phone.Alert;
        if (a != null)
            s.AppendLine(("ALERT: " + a.Title + " — " + a.Message + (a.Accept != null ? " [" + a.Accept + "]" : "") + (a.Cancel != null ? " [" + a.Cancel + "]" : "")).ReplaceLineEndings(" "));
        return s.ToString();
    }

    static void Line(StringBuilder s, int depth, string text) => s.Append(' ', depth * 2).AppendLine(text);

    static void View(StringBuilder s, View v, Dictionary<Element, string> names, int depth, string prefix = "")
    {
        if (v == null || !v.IsVisible) return;
        names.TryGetValue(v, out var name);
        var head = prefix + v.GetType().Name + (name != null ? " " + name : "");
        IEnumerable<View> children = v is Layout<View> l ? l.Children : v is ScrollView sv ? new[] { sv.Content } : v is ContentView cv ? new[] { cv.Content } : null;
        if (children != null)
        {
            if (name != null) Line(s, depth++, head);
            var images = v is Grid g ? Images(g) : null;
            foreach (var c in children)
                View(s, c, names, depth, images != null && c is Image im ? images.IndexOf(im) + 1 + ". " : "");
            return;
        }
        if (v is ListView list)
        {
            Line(s, depth, head);
            Rows(s, list, depth + 1);
            if (list.Footer is View footer) View(s, footer, names, depth + 1);
            return;
        }
        Line(s, depth, head + Value(v));
    }

    static string Value(View v)
    {
        return v switch
        {
            Label l => ": " + l.Text,
            Button b => ": " + b.Text,
            InputView i => ": " + (string.IsNullOrEmpty(i.Text) ? "[" + i.Placeholder + "]" : i.Text),
            Picker p => ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)") + "  {" + string.Join(", ", p.Items.Select((o, i) => i + " " + o)) + "}",
            DatePicker d => ": " + d.Date.ToString("yyyy-MM-dd"),
            Switch w => ": " + (w.IsToggled ? "on" : "off"),
            ActivityIndicator a => ": " + (a.IsRunning ? "running" : "stopped"),
            Image im => ": " + (im.Source is FileImageSource f ? f.File : im.Source is UriImageSource u ? u.Uri?.ToString() : im.Source?.ToString()),
            _ => "",
        };
    }

    /// <summary>Each item through its cell, as Forms makes it.</summary>
    static void Rows(StringBuilder s, ListView list, int depth)
    {
        var n = 0;
        // A fresh cell is built for every item each time the screen is drawn, whereas an Android
        // ListView creates cells only for the rows in view.
        foreach (var item in list.ItemsSource ?? new object[0])
        {
            Line(s, depth, ++n + ".");
            try
            {
                var template = list.ItemTemplate;
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, list);
                if (template?.CreateContent() is ViewCell cell)
                {
                    cell.Parent = list;
                    cell.BindingContext = item;
                    View(s, cell.View, Names(cell), depth + 1);
                }
                else Line(s, depth + 1, item?.ToString());
            }
            catch (Exception e)
            {
                Line(s, depth + 1, "(cell failed: " + (e.InnerException ?? e).Message + ")");
            }
        }
    }
}
