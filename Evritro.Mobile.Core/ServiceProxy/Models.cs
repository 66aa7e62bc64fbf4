namespace Evritro.Mobile.ServiceProxy.Models
{
    /// <summary>The secure printer as Android's print service shows it.</summary>
    public class AndroidPrinterInfo
    {
        public string PrinterUrl { get; set; }

        public string PrinterName { get; set; }
    }

    /// <summary>A printer that the IPP server lists.</summary>
    public class Printer
    {
        public string PrinterUri { get; set; }

        public string PrinterInfo { get; set; }

        public AndroidPrinterInfo AndroidPrinterInfo() => new AndroidPrinterInfo { PrinterUrl = PrinterUri, PrinterName = PrinterInfo };
    }

    /// <summary>What the print service needs of a printer's IPP attributes; margins in mils.</summary>
    public class PrinterAttributes
    {
        public string MediaDefault { get; set; }

        public string[] MediaSupported { get; set; }

        public int MediaLeftMarginSupported { get; set; }

        public int MediaRightMarginSupported { get; set; }

        public int MediaTopMarginSupported { get; set; }

        public int MediaBottomMarginSupported { get; set; }

        public int? DefaultDpi { get; set; }

        public int[] DpiSupported { get; set; }

        public int ColorModeSupported { get; set; }

        public int ColorModeDefault { get; set; }

        public int DuplexModeSupported { get; set; }

        public int DuplexModeDefault { get; set; }
    }

    public class PrintJobResponse
    {
        public int JobId { get; set; }
    }
}
