// Stand-in for Mono.Android: the Android OS that hosts the app, reduced to the members the app calls.
// The "device" is a folder: $ANDROID_DEVICE_DIR, else ~/.android-device. The app's manifest is read from
// AndroidManifest.xml beside the app's assembly. What Android's framework calls on an activity, a service
// and a print service has public entry points (Attach, Perform*, Dispatch*) for the launcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) => Name = name;
        public string Name { get; }
        public string Resource { get; set; }
    }

    public class Application : Context
    {
        private static Application _context;

        /// <summary>The application context of the running app.</summary>
        public static Context Context => _context ??= new Application();

        public Application() => _context ??= this;
    }

    public class Activity : Context
    {
        public Application Application { get; private set; }
        public Views.Window Window { get; } = new Views.Window();
        public bool IsTaskRoot { get; private set; } = true;
        public bool IsFinishing { get; private set; }

        /// <summary>Framework entry: binds the activity to its application and task.</summary>
        public void Attach(Application application, bool isTaskRoot = true)
        {
            Application = application;
            IsTaskRoot = isTaskRoot;
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformDestroy() => OnDestroy();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
        /// <summary>
        /// Finish only sets IsFinishing in this stub, whereas Android then goes on to pause and
        /// destroy the activity, calling OnDestroy.
        /// </summary>
        public void Finish() => IsFinishing = true;
    }

    public class Service : Context
    {
        public void PerformCreate() => OnCreate();
        public void PerformDestroy() => OnDestroy();

        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>A dialog on the stand-in screen: Show puts it on top, where the launcher finds it.</summary>
    public class AlertDialog
    {
        public static AlertDialog Showing { get; private set; }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public Views.View View { get; private set; }
        public string PositiveButton { get; private set; }

        public void Dismiss() => Showing = Showing == this ? null : Showing;

        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context) { }
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetView(Views.View view) { _dialog.View = view; return this; }
            /// <summary>
            /// The click handler is dropped here, so tapping the button runs nothing, whereas
            /// Android calls the handler when the positive button is pressed.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<Content.DialogClickEventArgs> handler) { _dialog.PositiveButton = text; return this; }

            public AlertDialog Show()
            {
                Showing = _dialog;
                return _dialog;
            }
        }
    }
}

namespace Android.Content
{
    using Android.Content.PM;

    public class DialogClickEventArgs : EventArgs { }

    public class Context
    {
        private static readonly Lazy<XElement> Manifest = new(() =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")));

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public string PackageName => (string)Manifest.Value.Attribute("package");

        public PackageManager PackageManager => new PackageManager(Manifest.Value, AndroidNs);

        public ApplicationInfo ApplicationInfo => new ApplicationInfo
        {
            NonLocalizedLabel = (string)Manifest.Value.Element("application")?.Attribute(AndroidNs + "label"),
            DataDir = Path.Combine(DeviceDirectory, "data", PackageName),
        };

        /// <summary>The folder that holds the stand-in device's storage.</summary>
        public static string DeviceDirectory => Environment.GetEnvironmentVariable("ANDROID_DEVICE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-device");
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class ApplicationInfo
    {
        public string NonLocalizedLabel { get; set; }
        public string DataDir { get; set; }
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        private readonly System.Xml.Linq.XElement _manifest;
        private readonly System.Xml.Linq.XNamespace _android;

        internal PackageManager(System.Xml.Linq.XElement manifest, System.Xml.Linq.XNamespace android)
        {
            _manifest = manifest;
            _android = android;
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The flags are ignored in this stub, and an unknown package throws ArgumentException,
            // whereas Android throws PackageManager.NameNotFoundException.
            if (packageName != (string)_manifest.Attribute("package"))
            {
                throw new ArgumentException($"Package {packageName} not installed", nameof(packageName));
            }

            return new PackageInfo { VersionName = (string)_manifest.Attribute(_android + "versionName") };
        }
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public class Resources
    {
        /// <summary>The stand-in device's screen.</summary>
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// The screen is fixed at 1080 by 2340 pixels in this stub, whereas Android reports the
        /// real device's display.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340 };
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
        public static readonly Bundle Empty = new Bundle();
    }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23, N = 24, Tiramisu = 33 }

    public static class Build
    {
        /// <summary>The stand-in device runs Android 13.</summary>
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public class ParcelFileDescriptor
    {
        private readonly FileStream _stream;

        /// <summary>Framework entry: a read-only descriptor of a file.</summary>
        public ParcelFileDescriptor(string path) => _stream = File.OpenRead(path);

        public void Close() => _stream.Dispose();

        public class AutoCloseInputStream : Java.IO.InputStream
        {
            private readonly ParcelFileDescriptor _fd;

            public AutoCloseInputStream(ParcelFileDescriptor fd) => _fd = fd;

            public override int Read(byte[] buffer, int offset, int count) => _fd._stream.Read(buffer, offset, count);
            public override void Close() => _fd.Close();
        }
    }
}

namespace Java.IO
{
    public abstract class InputStream
    {
        public abstract int Read(byte[] buffer, int offset, int count);
        public virtual void Close() { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Ids are the designer's constants on the stand-in: nothing to update.</summary>
        public static void UpdateIdValues() { }
    }

    /// <summary>A .NET stream over a Java input stream.</summary>
    public class InputStreamInvoker : Stream
    {
        private readonly Java.IO.InputStream _input;

        public InputStreamInvoker(Java.IO.InputStream input) => _input = input;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => _input.Read(buffer, offset, count);
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _input.Close();
            }

            base.Dispose(disposing);
        }
    }
}

namespace Android.Print
{
    public enum PrinterStatus { Idle = 1, Busy = 2, Unavailable = 3 }

    [Flags]
    public enum PrintColorMode { Monochrome = 1, Color = 2 }

    [Flags]
    public enum DuplexMode { None = 1, LongEdge = 2, ShortEdge = 4 }

    public sealed class PrinterId
    {
        public PrinterId(string localId) => LocalId = localId;

        public string LocalId { get; }

        public override bool Equals(object obj) => obj is PrinterId other && other.LocalId == LocalId;
        public override int GetHashCode() => LocalId?.GetHashCode() ?? 0;
        public override string ToString() => LocalId;
    }

    public sealed class PrintJobId
    {
        private readonly string _id = Guid.NewGuid().ToString("N");

        public override bool Equals(object obj) => obj is PrintJobId other && other._id == _id;
        public override int GetHashCode() => _id.GetHashCode();
        public override string ToString() => _id;
    }

    public sealed class PrinterInfo
    {
        private PrinterInfo() { }

        public PrinterId Id { get; private set; }
        public string Name { get; private set; }
        public PrinterStatus Status { get; private set; }
        public int IconResourceId { get; private set; }
        public bool HasCustomPrinterIcon { get; private set; }
        public PrinterCapabilitiesInfo Capabilities { get; private set; }

        public sealed class Builder
        {
            private readonly PrinterInfo _info;

            public Builder(PrinterId printerId, string name, PrinterStatus status) =>
                _info = new PrinterInfo { Id = printerId, Name = name, Status = status };

            public Builder(PrinterInfo other) => _info = (PrinterInfo)other.MemberwiseClone();

            public Builder SetIconResourceId(int iconResourceId) { _info.IconResourceId = iconResourceId; return this; }
            public Builder SetHasCustomPrinterIcon(bool hasCustomPrinterIcon) { _info.HasCustomPrinterIcon = hasCustomPrinterIcon; return this; }
            public Builder SetCapabilities(PrinterCapabilitiesInfo capabilities) { _info.Capabilities = capabilities; return this; }
            public PrinterInfo Build() => (PrinterInfo)_info.MemberwiseClone();
        }
    }

    public sealed class PrinterCapabilitiesInfo
    {
        private PrinterCapabilitiesInfo() { }

        public List<PrintAttributes.MediaSize> MediaSizes { get; } = new();
        public List<PrintAttributes.Resolution> Resolutions { get; } = new();
        public PrintAttributes.MediaSize DefaultMediaSize { get; private set; }
        public PrintAttributes.Resolution DefaultResolution { get; private set; }
        public int ColorModes { get; private set; }
        public int DefaultColorMode { get; private set; }
        public DuplexMode DuplexModes { get; private set; } = DuplexMode.None;
        public DuplexMode DefaultDuplexMode { get; private set; } = DuplexMode.None;
        public PrintAttributes.Margins MinMargins { get; private set; }

        public sealed class Builder
        {
            private readonly PrinterCapabilitiesInfo _info = new();

            /// <summary>
            /// The printer id is ignored by this stub's builder.
            /// </summary>
            public Builder(PrinterId printerId) { }

            public Builder AddMediaSize(PrintAttributes.MediaSize mediaSize, bool isDefault)
            {
                _info.MediaSizes.Add(mediaSize);
                if (isDefault)
                {
                    _info.DefaultMediaSize = _info.DefaultMediaSize == null ? mediaSize : throw new InvalidOperationException("Default media size already specified.");
                }

                return this;
            }

            public Builder AddResolution(PrintAttributes.Resolution resolution, bool isDefault)
            {
                _info.Resolutions.Add(resolution);
                if (isDefault)
                {
                    _info.DefaultResolution = _info.DefaultResolution == null ? resolution : throw new InvalidOperationException("Default resolution already specified.");
                }

                return this;
            }

            public Builder SetColorModes(int colorModes, int defaultColorMode)
            {
                _info.ColorModes = colorModes;
                _info.DefaultColorMode = defaultColorMode;
                return this;
            }

            public Builder SetDuplexModes(DuplexMode duplexModes, DuplexMode defaultDuplexMode)
            {
                _info.DuplexModes = duplexModes;
                _info.DefaultDuplexMode = defaultDuplexMode;
                return this;
            }

            public Builder SetMinMargins(PrintAttributes.Margins margins) { _info.MinMargins = margins; return this; }

            public PrinterCapabilitiesInfo Build()
            {
                if (_info.DefaultMediaSize == null || _info.DefaultResolution == null || _info.ColorModes == 0 || _info.MinMargins == null)
                {
                    throw new InvalidOperationException("A default media size, a default resolution, color modes and margins are required.");
                }

                return _info;
            }
        }
    }

    public sealed class PrintJobInfo
    {
        public const int StateQueued = 2, StateStarted = 3, StateCompleted = 5, StateFailed = 6, StateCanceled = 7;

        public PrintJobId Id { get; init; } = new PrintJobId();
        public string Label { get; init; }
        public PrinterId PrinterId { get; init; }
        public PrintAttributes Attributes { get; init; }
        public int Copies { get; init; } = 1;
        public int State { get; internal set; } = StateQueued;
        public string StateReason { get; internal set; }
    }

    public sealed class PrintDocumentInfo
    {
        public PrintDocumentInfo(string name) => Name = name;

        public string Name { get; }
    }

    public sealed class PrintAttributes
    {
        private readonly MediaSize _mediaSize;

        public PrintAttributes(MediaSize mediaSize, Margins minMargins, PrintColorMode colorMode, DuplexMode duplexMode)
        {
            _mediaSize = mediaSize;
            MinMargins = minMargins;
            ColorMode = colorMode;
            DuplexMode = duplexMode;
        }

        public Margins MinMargins { get; }
        public PrintColorMode ColorMode { get; }
        public DuplexMode DuplexMode { get; }

        public MediaSize GetMediaSize() => _mediaSize;

        public sealed class Resolution
        {
            public Resolution(string id, string label, int horizontalDpi, int verticalDpi)
            {
                Id = id;
                Label = label;
                HorizontalDpi = horizontalDpi;
                VerticalDpi = verticalDpi;
            }

            public string Id { get; }
            public string Label { get; }
            public int HorizontalDpi { get; }
            public int VerticalDpi { get; }
        }

        public sealed class Margins
        {
            public Margins(int leftMils, int topMils, int rightMils, int bottomMils)
            {
                LeftMils = leftMils;
                TopMils = topMils;
                RightMils = rightMils;
                BottomMils = bottomMils;
            }

            public int LeftMils { get; }
            public int TopMils { get; }
            public int RightMils { get; }
            public int BottomMils { get; }
        }

        public sealed class MediaSize
        {
            private readonly string _label;

            public MediaSize(string id, string label, int widthMils, int heightMils)
            {
                Id = id;
                _label = label;
                WidthMils = widthMils;
                HeightMils = heightMils;
            }

            public string Id { get; }
            public int WidthMils { get; }
            public int HeightMils { get; }

            /// <summary>
            /// The package manager is ignored here, and the label is the id with underscores turned
            /// to spaces, whereas Android uses the package manager to load a localized label.
            /// </summary>
            public string GetLabel(Content.PM.PackageManager packageManager) => _label;

            // Predefined sizes: ISO 216, JIS P 0138 and ANSI sizes, given in millimetres or inches.
            private static MediaSize Mm(string id, double width, double height) =>
                new(id, id.Replace('_', ' '), (int)Math.Round(width * 1000 / 25.4), (int)Math.Round(height * 1000 / 25.4));

            private static MediaSize In(string id, double width, double height) =>
                new(id, id.Replace('_', ' '), (int)Math.Round(width * 1000), (int)Math.Round(height * 1000));

            public static readonly MediaSize IsoA0 = Mm("ISO_A0", 841, 1189), IsoA1 = Mm("ISO_A1", 594, 841),
                IsoA2 = Mm("ISO_A2", 420, 594), IsoA3 = Mm("ISO_A3", 297, 420), IsoA4 = Mm("ISO_A4", 210, 297),
                IsoA5 = Mm("ISO_A5", 148, 210), IsoA6 = Mm("ISO_A6", 105, 148), IsoA7 = Mm("ISO_A7", 74, 105),
                IsoA8 = Mm("ISO_A8", 52, 74), IsoA9 = Mm("ISO_A9", 37, 52), IsoA10 = Mm("ISO_A10", 26, 37),
                IsoB0 = Mm("ISO_B0", 1000, 1414), IsoB1 = Mm("ISO_B1", 707, 1000), IsoB2 = Mm("ISO_B2", 500, 707),
                IsoB3 = Mm("ISO_B3", 353, 500), IsoB4 = Mm("ISO_B4", 250, 353), IsoB5 = Mm("ISO_B5", 176, 250),
                IsoB6 = Mm("ISO_B6", 125, 176), IsoB7 = Mm("ISO_B7", 88, 125), IsoB8 = Mm("ISO_B8", 62, 88),
                IsoB9 = Mm("ISO_B9", 44, 62), IsoB10 = Mm("ISO_B10", 31, 44),
                IsoC0 = Mm("ISO_C0", 917, 1297), IsoC1 = Mm("ISO_C1", 648, 917), IsoC2 = Mm("ISO_C2", 458, 648),
                IsoC3 = Mm("ISO_C3", 324, 458), IsoC4 = Mm("ISO_C4", 229, 324), IsoC5 = Mm("ISO_C5", 162, 229),
                IsoC6 = Mm("ISO_C6", 114, 162), IsoC7 = Mm("ISO_C7", 81, 114), IsoC8 = Mm("ISO_C8", 57, 81),
                IsoC9 = Mm("ISO_C9", 40, 57), IsoC10 = Mm("ISO_C10", 28, 40),
                JisB0 = Mm("JIS_B0", 1030, 1456), JisB1 = Mm("JIS_B1", 728, 1030), JisB2 = Mm("JIS_B2", 515, 728),
                JisB3 = Mm("JIS_B3", 364, 515), JisB4 = Mm("JIS_B4", 257, 364), JisB5 = Mm("JIS_B5", 182, 257),
                JisB6 = Mm("JIS_B6", 128, 182), JisB7 = Mm("JIS_B7", 91, 128), JisB8 = Mm("JIS_B8", 64, 91),
                JisB9 = Mm("JIS_B9", 45, 64), JisB10 = Mm("JIS_B10", 32, 45), JisExec = Mm("JIS_EXEC", 216, 330),
                JpnChou2 = Mm("JPN_CHOU2", 111.1, 146), JpnChou3 = Mm("JPN_CHOU3", 120, 235), JpnChou4 = Mm("JPN_CHOU4", 90, 205),
                JpnHagaki = Mm("JPN_HAGAKI", 100, 148), JpnKahu = Mm("JPN_KAHU", 240, 322.1), JpnKaku2 = Mm("JPN_KAKU2", 240, 332),
                JpnOufuku = Mm("JPN_OUFUKU", 148, 200), JpnYou4 = Mm("JPN_YOU4", 105, 235),
                NaFoolscap = In("NA_FOOLSCAP", 8, 13), NaGovtLetter = In("NA_GOVT_LETTER", 8, 10.5),
                NaIndex3x5 = In("NA_INDEX_3X5", 3, 5), NaIndex4x6 = In("NA_INDEX_4X6", 4, 6), NaIndex5x8 = In("NA_INDEX_5X8", 5, 8),
                NaJuniorLegal = In("NA_JUNIOR_LEGAL", 8, 5), NaLedger = In("NA_LEDGER", 17, 11), NaLegal = In("NA_LEGAL", 8.5, 14),
                NaLetter = In("NA_LETTER", 8.5, 11), NaMonarch = In("NA_MONARCH", 7.25, 10.5), NaQuarto = In("NA_QUARTO", 8, 10),
                NaTabloid = In("NA_TABLOID", 11, 17),
                OmDaiPaKai = Mm("OM_DAI_PA_KAI", 275, 395), OmJuuroKuKai = Mm("OM_JUURO_KU_KAI", 198, 275), OmPaKai = Mm("OM_PA_KAI", 267, 389),
                Prc1 = Mm("PRC_1", 102, 165), Prc2 = Mm("PRC_2", 102, 176), Prc3 = Mm("PRC_3", 125, 176), Prc4 = Mm("PRC_4", 110, 208),
                Prc5 = Mm("PRC_5", 110, 220), Prc6 = Mm("PRC_6", 120, 320), Prc7 = Mm("PRC_7", 160, 230), Prc8 = Mm("PRC_8", 120, 309),
                Prc9 = Mm("PRC_9", 229, 324), Prc10 = Mm("PRC_10", 324, 458), Prc16k = Mm("PRC_16K", 146, 215),
                Roc16k = In("ROC_16K", 7.75, 10.75), Roc8k = In("ROC_8K", 10.75, 15.5),
                UnknownLandscape = new("UNKNOWN_LANDSCAPE", "UNKNOWN LANDSCAPE", int.MaxValue, 1),
                UnknownPortrait = new("UNKNOWN_PORTRAIT", "UNKNOWN PORTRAIT", 1, int.MaxValue);
        }
    }
}

namespace Android.PrintServices
{
    using Android.OS;
    using Android.Print;

    public sealed class PrintDocument
    {
        public PrintDocument(PrintDocumentInfo info, ParcelFileDescriptor data)
        {
            Info = info;
            Data = data;
        }

        public PrintDocumentInfo Info { get; }
        public ParcelFileDescriptor Data { get; }
    }

    /// <summary>
    /// A print job as the print spooler hands it to a service: each callback may get a new object for the
    /// same job, so jobs are equal by id and keep their state in their <see cref="PrintJobInfo"/>.
    /// </summary>
    public sealed class PrintJob
    {
        public PrintJob(PrintJobInfo info, PrintDocument document)
        {
            Info = info;
            Document = document;
        }

        public PrintJobInfo Info { get; }
        public PrintDocument Document { get; }
        public PrintJobId Id => Info.Id;

        public bool IsQueued => Info.State == PrintJobInfo.StateQueued;
        public bool IsStarted => Info.State == PrintJobInfo.StateStarted;

        public bool Start() => SetState(PrintJobInfo.StateStarted, null, IsQueued);
        public bool Complete() => SetState(PrintJobInfo.StateCompleted, null, IsStarted);
        public bool Fail(string error) => SetState(PrintJobInfo.StateFailed, error, IsQueued || IsStarted);
        public bool Cancel() => SetState(PrintJobInfo.StateCanceled, null, IsQueued || IsStarted);

        private bool SetState(int state, string reason, bool allowed)
        {
            if (allowed)
            {
                Info.State = state;
                Info.StateReason = reason;
            }

            return allowed;
        }

        public override bool Equals(object obj) => obj is PrintJob other && Equals(other.Id, Id);
        public override int GetHashCode() => Id.GetHashCode();
    }

    public abstract class PrinterDiscoverySession
    {
        private readonly List<PrinterInfo> _printers = new();

        public IList<PrinterInfo> Printers
        {
            get { lock (_printers) { return _printers.ToList(); } }
        }

        public void AddPrinters(IList<PrinterInfo> printers)
        {
            lock (_printers)
            {
                foreach (var printer in printers)
                {
                    var index = _printers.FindIndex(p => p.Id.Equals(printer.Id));
                    if (index < 0) _printers.Add(printer); else _printers[index] = printer;
                }
            }
        }

        public void RemovePrinters(IList<PrinterId> printerIds)
        {
            lock (_printers)
            {
                _printers.RemoveAll(p => printerIds.Contains(p.Id));
            }
        }

        public abstract void OnStartPrinterDiscovery(IList<PrinterId> priorityList);
        public abstract void OnStopPrinterDiscovery();
        public abstract void OnValidatePrinters(IList<PrinterId> printerIds);
        public abstract void OnStartPrinterStateTracking(PrinterId printerId);
        public abstract void OnStopPrinterStateTracking(PrinterId printerId);
        public abstract void OnDestroy();
    }

    public abstract class PrintService : App.Service
    {
        /// <summary>
        /// Ids here hold only the local id, so two services that use the same local id give equal
        /// PrinterIds, whereas Android also puts the service's component name into the id and into
        /// equality.
        /// </summary>
        public PrinterId GeneratePrinterId(string localId) => new PrinterId(localId);

        /// <summary>Framework entries: what the print spooler calls on a bound print service.</summary>
        public PrinterDiscoverySession DispatchCreatePrinterDiscoverySession() => OnCreatePrinterDiscoverySession();
        public void DispatchPrintJobQueued(PrintJob printJob) => OnPrintJobQueued(printJob);
        public void DispatchRequestCancelPrintJob(PrintJob printJob) => OnRequestCancelPrintJob(printJob);

        protected abstract PrinterDiscoverySession OnCreatePrinterDiscoverySession();
        protected abstract void OnPrintJobQueued(PrintJob printJob);
        protected abstract void OnRequestCancelPrintJob(PrintJob printJob);
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int argb) => Argb = argb;

        public int Argb { get; }

        public static Color Transparent => new Color(0);

        public override string ToString() => $"#{Argb:X8}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; }

        public override string ToString() => $"ColorDrawable {Color}";
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }
        public Color? StrokeColor { get; private set; }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public override string ToString() => $"GradientDrawable stroke {StrokeWidth}px {StrokeColor}";
    }
}

namespace Android.Views
{
    using Android.Graphics.Drawables;

    public enum WindowFeatures { ActionBar = 8 }

    public class Window
    {
        public HashSet<WindowFeatures> Features { get; } = new();

        public bool RequestFeature(WindowFeatures featureId) => Features.Add(featureId);
    }

    public class View
    {
        public View(Content.Context context) { }

        public Drawable Background { get; private set; }

        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Graphics.Color color) => Background = new ColorDrawable(color);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>Shown = its text is written to standard output, where the user of the stand-in sees it.</summary>
    public class Toast
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        /// <summary>
        /// The context and duration are ignored in this stub, whereas Android uses the duration to
        /// choose how long the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Console.WriteLine("Toast: " + _text);
    }

    public class TextView : Views.View
    {
        public TextView(Content.Context context) : base(context) { }

        public string Text { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Content.Context context) : base(context) { }
    }

    public class CompoundButton : TextView
    {
        private bool _checked;

        public CompoundButton(Content.Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        /// <summary>A tap toggles the button.</summary>
        public bool PerformClick()
        {
            Checked = !Checked;
            // This stub always returns true, whereas Android returns true only when an
            // OnClickListener was set and called.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Content.Context context) : base(context) { }
    }
}

namespace Android.Webkit
{
    /// <summary>Reads the system's mime.types (Debian's media-types), as Android reads its own MIME map.</summary>
    public class MimeTypeMap
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        private readonly Lazy<Dictionary<string, string>> _types = new(() =>
            File.ReadLines("/etc/mime.types")
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length > 1 && !parts[0].StartsWith('#'))
                .SelectMany(parts => parts.Skip(1).Select(ext => (ext, type: parts[0])))
                .GroupBy(x => x.ext, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().type, StringComparer.OrdinalIgnoreCase));

        public string GetMimeTypeFromExtension(string extension) =>
            extension != null && _types.Value.TryGetValue(extension, out var type) ? type : null;
    }
}

namespace Java.Lang
{
    /// <summary>Java system properties; http.agent is the runtime's as on Android.</summary>
    public static class JavaSystem
    {
        private static readonly Dictionary<string, string> Properties = new()
        {
            ["http.agent"] = $"Dalvik/2.1.0 (Linux; U; Android {Android.OS.Build.VERSION.Release})",
        };

        /// <summary>As Android sets the proxy properties from the device's http_proxy setting: $ANDROID_HTTP_PROXY (host:port).</summary>
        static JavaSystem()
        {
            var proxy = System.Environment.GetEnvironmentVariable("ANDROID_HTTP_PROXY");
            var colon = proxy?.LastIndexOf(':') ?? -1;
            if (colon > 0)
            {
                Properties["http.proxyHost"] = proxy[..colon];
                Properties["http.proxyPort"] = proxy[(colon + 1)..];
            }
        }

        public static string GetProperty(string key)
        {
            lock (Properties) { return Properties.TryGetValue(key, out var value) ? value : null; }
        }

        public static string SetProperty(string key, string value)
        {
            lock (Properties)
            {
                var old = GetProperty(key);
                // A null value removes the key in this stub, whereas Java's System.setProperty
                // throws NullPointerException for a null value.
                if (value == null) Properties.Remove(key); else Properties[key] = value;
                return old;
            }
        }
    }
}

namespace Java.Util
{
    /// <summary>The device locale, a setting of the device: $ANDROID_LOCALE (de_CH.UTF-8 gives de_CH), else en_US.</summary>
    public sealed class Locale
    {
        private readonly string _name;

        private Locale(string name) => _name = name;

        public static Locale Default
        {
            get
            {
                var locale = System.Environment.GetEnvironmentVariable("ANDROID_LOCALE")?.Split('.', '@')[0];
                return new Locale(string.IsNullOrEmpty(locale) ? "en_US" : locale);
            }
        }

        public override string ToString() => _name;
    }
}
