// Stand-in for the phone platform (the Android head: MainActivity, Forms.Init, LoadApplication) and
// its renderers: starts the real App, prints each screen as text and takes a user's commands:
//   tap T | type T TEXT | pick T N | map LAT LON | scan CODE | quit
// T is a control's x:Name or a button's text; T@ROW is that control in list row ROW, LIST@ROW the row.
using System.Globalization;
using Jaldatra.CydeTro;
using Jaldatra.CydeTro.Dependency_Services;
using Jaldatra.CydeTro.Views.CustomViews;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using ZXing.Net.Mobile.Forms;

namespace CydeTroHost;

static class Program
{
    static NavigationPage navigation;

    static void Main()
    {
        var mainThread = new MainThread();
        SynchronizationContext.SetSynchronizationContext(mainThread);
        // The host fixes the invariant culture for every thread, where a phone keeps the user's
        // culture, so here number text such as a typed quantity always parses with a dot.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Device.PlatformServices = new PlatformServices(mainThread);
        Device.Info = new Screen();
        DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        DependencyService.Register<INetworkConnection, NetworkConnection>();
        DependencyService.Register<IPhotoPickerService, Gallery>();
        App.ScreenWidth = 360;
        App.ScreenHeight = 640;

        var alerts = new object();
        // Unlike a phone, which shows the alert and waits for the user, this answers at once. It
        // accepts whenever the alert has an accept button, so a yes/no question always goes ahead,
        // and a one-button alert gives false as if dismissed.
        MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
        {
            Console.WriteLine($"! {alert.Title}: {alert.Message}");
            alert.SetResult(alert.Accept != null);
        });
        PopupNavigation.Pushed += popup => Console.WriteLine("(popup) " + string.Join(" | ", Describe(popup.Content)));
        mainThread.Idle = EnablePages;

        mainThread.Post(_ =>
        {
            var app = new App();
            navigation = (NavigationPage)app.MainPage;
            // Appearing and Disappearing are raised here by hand on push, pop and pop to root,
            // work that a phone's navigation renderer does itself.
            navigation.Pushed += (s, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1)
                    stack[stack.Count - 2].SendDisappearing();
                e.Page.SendAppearing();
            };
            navigation.Popped += (s, e) =>
            {
                e.Page.SendDisappearing();
                navigation.CurrentPage.SendAppearing();
            };
            navigation.PoppedToRoot += (s, e) =>
            {
                foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                    page.SendDisappearing();
                navigation.CurrentPage.SendAppearing();
            };
            EnablePages();
            navigation.SendAppearing();
        }, null);
        mainThread.RunUntilIdle();
        PrintScreen();

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "")
                continue;
            if (Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            if (line == "quit")
                break;
            mainThread.Post(_ => Command(line), null);
            mainThread.RunUntilIdle();
            PrintScreen();
        }
    }

    /// <summary>What a renderer does for every page it shows: lets DisplayAlert through.</summary>
    static void EnablePages()
    {
        // On a phone, a renderer enables only the pages it has rendered; here, every page on the
        // navigation and popup stacks is enabled after each round of queued work.
        if (navigation == null)
            return;
        foreach (var page in new Page[] { navigation }.Concat(navigation.Navigation.NavigationStack).Concat(PopupNavigation.PopupStack))
            if (!page.IsPlatformEnabled)
                page.IsPlatformEnabled = true;
    }

    static void PrintScreen()
    {
        var page = navigation?.CurrentPage;
        if (page == null)
            return;
        string title = page.GetType().GetProperty("TopBarLabelText")?.GetValue(page) as string;
        Console.WriteLine($"=== {page.GetType().Name}{(string.IsNullOrEmpty(title) ? "" : ": " + title)} ===");
        foreach (var part in Describe(page))
            Console.WriteLine("  " + part);
        foreach (var popup in PopupNavigation.PopupStack)
            Console.WriteLine("  (popup open) " + string.Join(" | ", Describe(popup.Content)));
        Console.WriteLine("---");
    }

    static IEnumerable<Element> Children(Element element) =>
        ((IElementController)element).LogicalChildren;

    static string Name(Element element, string row) => string.IsNullOrEmpty(element.StyleId) ? "" : $"[{element.StyleId}{row}] ";

    static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (read-only)";

    /// <summary>The visible elements in order, a line each; a list's row is one line.</summary>
    static List<string> Describe(Element element, string row = "")
    {
        var parts = new List<string>();
        if (element is VisualElement visual && !visual.IsVisible)
            return parts;
        string name = Name(element, row);
        switch (element)
        {
            case Checkbox box:
                parts.Add($"{name}[{(box.Checked ? "x" : " ")}] {box.Text}");
                break;
            case Button button:
                parts.Add($"{name}{button.Text}{Disabled(button)}");
                break;
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    parts.Add(label.Text);
                break;
            case InputView input when input is Entry || input is Editor:
                string placeholder = string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(input.Placeholder) ? $" ({input.Placeholder})" : "";
                parts.Add($"{name}{input.GetType().Name.ToLowerInvariant()}: \"{input.Text}\"{placeholder}{Disabled(input)}");
                break;
            case Picker picker:
                string selected = picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title ?? "";
                string items = string.Join(", ", picker.Items.Select((item, i) => $"{i + 1} {item}"));
                parts.Add($"{name}picker: {selected}{Disabled(picker)} <{items}>");
                break;
            case Image image:
                string source = Source(image.Source);
                if (source != null)
                    parts.Add($"{name}image: {source}");
                break;
            case Map map:
                string centre = map.VisibleRegion == null ? "none"
                    : $"{map.VisibleRegion.Center.Latitude:0.######} {map.VisibleRegion.Center.Longitude:0.######}";
                string pins = string.Join(", ", map.Pins.Select(p => $"{p.Position.Latitude:0.######} {p.Position.Longitude:0.######}"));
                parts.Add($"{name}map: centre {centre}; pins: {(pins == "" ? "none" : pins)}");
                break;
            case ZXingScannerView scanner:
                parts.Add($"scanner: {(scanner.IsScanning && scanner.IsAnalyzing ? "on" : "off")}");
                break;
            case ListView list:
                var cells = list.TemplatedItems;
                parts.Add($"{name}list: {cells.Count} rows");
                for (int i = 0; i < cells.Count; i++)
                {
                    var view = (cells[i] as ViewCell)?.View;
                    var rowParts = view == null ? new List<string> { cells[i].ToString() } : Describe(view, "@" + (i + 1));
                    parts.Add($"  {i + 1}: {string.Join(" | ", rowParts)}");
                }
                break;
            case ActivityIndicator:
                break;
            default:
                foreach (var child in Children(element))
                    parts.AddRange(Describe(child, row));
                break;
        }
        return parts;
    }

    static string Source(ImageSource source)
    {
        switch (source)
        {
            case FileImageSource file:
                return file.File;
            case UriImageSource uri:
                return uri.Uri?.ToString();
            case StreamImageSource stream:
                var content = stream.Stream(CancellationToken.None).Result;
                return content.CanSeek ? $"photo, {content.Length} bytes" : "photo";
            default:
                return null;
        }
    }

    static void Command(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string target = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "tap":
                Tap(line.Substring(4).Trim());
                break;
            case "type":
                if (Find(target) is InputView input && words.Length >= 2)
                {
                    if (input.IsEnabled)
                        input.Text = words.Length > 2 ? words[2] : "";
                    else
                        Console.WriteLine(target + " is read-only");
                }
                else
                    Console.WriteLine("no entry " + target + " on this screen");
                break;
            case "pick":
                if (Find(target) is Picker picker && words.Length == 3 && int.TryParse(words[2], out int n) && n >= 1 && n <= picker.Items.Count)
                {
                    if (picker.IsEnabled)
                        picker.SelectedIndex = n - 1;
                    else
                        Console.WriteLine(target + " is read-only");
                }
                else
                    Console.WriteLine("no picker " + target + " with that item on this screen");
                break;
            case "map":
                string[] position = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (All(navigation.CurrentPage).OfType<Map>().FirstOrDefault() is Map map && position.Length == 3
                    && double.TryParse(position[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                    && double.TryParse(position[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                    map.SendMapClicked(new Position(latitude, longitude));
                else
                    Console.WriteLine("no map on this screen, or not: map LAT LON");
                break;
            case "scan":
                var scanner = All(navigation.CurrentPage).OfType<ZXingScannerView>().FirstOrDefault();
                if (scanner == null || target == "")
                    Console.WriteLine("no scanner on this screen, or not: scan CODE");
                else if (!scanner.RaiseScanResult(new ZXing.Result(line.Substring(5).Trim(), null, null, ZXing.BarcodeFormat.QR_CODE)))
                    Console.WriteLine("the scanner is off");
                break;
            default:
                Console.WriteLine("commands: tap T | type T TEXT | pick T N | map LAT LON | scan CODE | quit");
                break;
        }
    }

    static void Tap(string target)
    {
        var element = Find(target);
        if (element == null)
        {
            Console.WriteLine("no control " + target + " on this screen");
        }
        else if (element is VisualElement visual && !visual.IsEnabled)
        {
            Console.WriteLine(target + " is disabled");
        }
        else if (element is Button button)
        {
            ((IButtonController)button).SendClicked();
        }
        else if (element is ListView list)
        {
            int row = int.Parse(target.Split('@')[1]) - 1;
            list.NotifyRowTapped(row, list.TemplatedItems[row]);
        }
        else if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
        {
            tap.SendTapped(view);
        }
        else
        {
            Console.WriteLine(target + " does not take a tap");
        }
    }

    /// <summary>The visible elements of a page or a list row, in order.</summary>
    static IEnumerable<Element> All(Element element)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            yield break;
        yield return element;
        if (element is ListView)
            yield break;
        foreach (var child in Children(element))
            foreach (var descendant in All(child))
                yield return descendant;
    }

    /// <summary>NAME, a button's text, NAME@ROW in a list row, or LIST@ROW for the row.</summary>
    static Element Find(string target)
    {
        var page = navigation.CurrentPage;
        string[] parts = target.Split('@');
        if (parts.Length == 2 && int.TryParse(parts[1], out int row))
        {
            foreach (var list in All(page).OfType<ListView>())
            {
                if (row < 1 || row > list.TemplatedItems.Count)
                    continue;
                if (list.StyleId == parts[0])
                    return list;
                if ((list.TemplatedItems[row - 1] as ViewCell)?.View is View view && Match(All(view), parts[0]) is Element found)
                    return found;
            }
            return null;
        }
        return Match(All(page), target);
    }

    static Element Match(IEnumerable<Element> elements, string target) =>
        elements.FirstOrDefault(e => e.StyleId == target) ?? elements.OfType<Button>().FirstOrDefault(b => b.Text == target);
}
