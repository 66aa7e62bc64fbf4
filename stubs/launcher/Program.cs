// Stand-in for the Android system, one command a job: it finds the app's classes from their attributes as
// Android does from the manifest, creates them and calls their lifecycle and print callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Print;
using Android.PrintServices;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.SentryPrint.Droid.Common;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials.Implementation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

var app = Assembly.Load("Evritro.Mobile.SppMobile.Droid");
var application = new Application();

switch (args.FirstOrDefault())
{
    case "set" when args.Length == 3:
        new PreferencesImplementation().Set(args[1], args[2]);
        Console.WriteLine($"{args[1]} = {args[2]}");
        return 0;
    case "launch" when args.Length == 1:
        var activity = Launch();
        var container = activity.Container;
        var loaded = Xamarin.Forms.Application.Current;
        var display = container.GetRequiredService<IDisplayInfo>();
        Console.WriteLine($"Application: {loaded.GetType().FullName}");
        Console.WriteLine($"Brand: {container.GetRequiredService<IBranding>().ApplicationName}");
        Console.WriteLine($"Brand colours: {loaded.Resources.MergedDictionaries.Sum(d => d.Count(r => r.Value is Xamarin.Forms.Color))}");
        Console.WriteLine($"User agent: {container.GetRequiredService<IServerSettings>().UserAgent}");
        Console.WriteLine($"Display: {display.GetWidth()}x{display.GetHeight()}");
        Console.WriteLine($"Culture: {container.GetRequiredService<ILocalize>().GetCurrentCultureInfo().Name}");
        foreach (var element in new VisualElement[] { new Entry(), new Picker() })
        {
            var renderer = Platform.CreateRendererWithContext(element, activity);
            Console.WriteLine($"{element.GetType().Name} rendered by {renderer.GetType().Name}: background {renderer.View.Background}");
        }

        activity.PerformDestroy();
        return 0;
    case "settings" when args.Length == 1:
        var settingsActivity = Launch();
        var settings = settingsActivity.Container.GetRequiredService<IApplicationSettings>();
        settingsActivity.Container.GetRequiredService<ISettingsDialog>().Show();
        var dialog = AlertDialog.Showing;
        var adminModeSwitch = (Android.Widget.Switch)dialog.View;
        Console.WriteLine($"Dialog: {dialog.Title}\n{dialog.Message}\n[{adminModeSwitch.Text}]  [{dialog.PositiveButton}]");
        Console.WriteLine($"Admin mode before: {settings.AdminModeEnabled}");
        adminModeSwitch.PerformClick();
        Console.WriteLine($"Admin mode after: {settings.AdminModeEnabled}");
        dialog.Dismiss();
        settingsActivity.PerformDestroy();
        return 0;
    case "print" or "cancel" when args.Length >= 2:
        return Print(args[1], args[0] == "cancel", Options(args.Skip(2).ToArray()));
    default:
        Console.Error.WriteLine("usage: launcher set KEY VALUE | launch | settings\n"
            + "       launcher print FILE [--copies N] [--duplex none|long|short] [--color color|mono] [--media ID]\n"
            + "       launcher cancel FILE");
        return 2;
}

BaseMainActivity Launch()
{
    var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
    var activity = (BaseMainActivity)Activator.CreateInstance(type);
    activity.Attach(application);
    activity.PerformCreate(null);
    activity.PerformResume();
    return activity;
}

int Print(string file, bool cancel, Dictionary<string, string> options)
{
    var type = app.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>()
        .Any(filter => filter.Actions.Contains("android.printservice.PrintService")));
    var service = (PrintService)Activator.CreateInstance(type);
    service.PerformCreate();
    var session = service.DispatchCreatePrinterDiscoverySession();
    // An empty priority list is passed, as when the system has no recently used printers to offer
    // first.
    session.OnStartPrinterDiscovery(new List<PrinterId>());
    var printer = Wait(() => session.Printers.FirstOrDefault(), 15);
    if (printer == null)
    {
        Console.WriteLine("No printer found.");
        return 1;
    }

    Console.WriteLine($"Printer: {printer.Name} ({printer.Id.LocalId})");
    session.OnStartPrinterStateTracking(printer.Id);
    var caps = Wait(() => session.Printers.FirstOrDefault(p => p.Id.Equals(printer.Id))?.Capabilities, 15);
    if (caps == null)
    {
        Console.WriteLine("The printer gave no capabilities.");
        return 1;
    }

    Console.WriteLine("Media: " + string.Join(", ", caps.MediaSizes.Select(m => $"{m.Id} {m.WidthMils}x{m.HeightMils} mils" + (m == caps.DefaultMediaSize ? " (default)" : ""))));
    Console.WriteLine("Resolutions: " + string.Join(", ", caps.Resolutions.Select(r => r.Label + (r == caps.DefaultResolution ? " (default)" : ""))));
    Console.WriteLine($"Colour modes: {(PrintColorMode)caps.ColorModes} (default {(PrintColorMode)caps.DefaultColorMode})");
    Console.WriteLine($"Duplex modes: {caps.DuplexModes} (default {caps.DefaultDuplexMode})");
    Console.WriteLine($"Minimum margins (mils): left {caps.MinMargins.LeftMils}, top {caps.MinMargins.TopMils}, right {caps.MinMargins.RightMils}, bottom {caps.MinMargins.BottomMils}");

    var media = options.TryGetValue("media", out var mediaId) ? caps.MediaSizes.Single(m => m.Id == mediaId) : caps.DefaultMediaSize;
    var color = options.TryGetValue("color", out var c) ? (c == "mono" ? PrintColorMode.Monochrome : PrintColorMode.Color) : (PrintColorMode)caps.DefaultColorMode;
    var duplex = options.TryGetValue("duplex", out var d)
        ? d switch { "long" => DuplexMode.LongEdge, "short" => DuplexMode.ShortEdge, _ => DuplexMode.None }
        : caps.DefaultDuplexMode;
    var info = new PrintJobInfo
    {
        Label = System.IO.Path.GetFileName(file),
        PrinterId = printer.Id,
        Copies = options.TryGetValue("copies", out var copies) ? int.Parse(copies) : 1,
        Attributes = new PrintAttributes(media, caps.MinMargins, color, duplex),
    };
    Console.WriteLine($"Queued {info.Label}: {info.Copies} copies, {media.Id}, {color}, duplex {duplex}");
    // The job goes straight to the service. In Android, the user first picks these options in the
    // print dialog, but here they come from the command line.
    service.DispatchPrintJobQueued(new PrintJob(info, new PrintDocument(new PrintDocumentInfo(info.Label), new ParcelFileDescriptor(file))));

    if (cancel)
    {
        // The user taps Cancel in the print notification once the job shows as printing.
        Wait(() => info.State == PrintJobInfo.StateStarted ? "started" : null, 15);
        Thread.Sleep(2000);
        Console.WriteLine("Cancel requested.");
        service.DispatchRequestCancelPrintJob(new PrintJob(info, null));
    }

    var ended = Wait(() => info.State is PrintJobInfo.StateCompleted or PrintJobInfo.StateFailed or PrintJobInfo.StateCanceled ? "ended" : null, 120);
    Console.WriteLine("Job " + (info.State switch
    {
        PrintJobInfo.StateCompleted => "completed",
        PrintJobInfo.StateFailed => "failed: " + info.StateReason,
        PrintJobInfo.StateCanceled => "cancelled",
        _ => "still running",
    }));
    session.OnStopPrinterStateTracking(printer.Id);
    session.OnStopPrinterDiscovery();
    session.OnDestroy();
    service.PerformDestroy();
    return ended != null && info.State != PrintJobInfo.StateFailed ? 0 : 1;
}

static T Wait<T>(Func<T> probe, int seconds) where T : class
{
    var deadline = DateTime.UtcNow.AddSeconds(seconds);
    T value;
    while ((value = probe()) == null && DateTime.UtcNow < deadline)
    {
        Thread.Sleep(100);
    }

    return value;
}

static Dictionary<string, string> Options(string[] args) =>
    Enumerable.Range(0, args.Length / 2).ToDictionary(i => args[2 * i].TrimStart('-'), i => args[2 * i + 1]);
