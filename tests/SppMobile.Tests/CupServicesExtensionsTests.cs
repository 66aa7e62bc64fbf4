/*
 * Checks the Android print-service mapping in both directions. A printer's IPP attributes become
 * PrinterAttributes and then capabilities, a blank printer name gets the default label and icon,
 * and a PrintJobInfo becomes the IPP attributes sent with Print-Job. The helpers build
 * printer-group attributes from keywords, integers or any values, and every case uses the same
 * PrinterId.
 */
using System.Linq;
using Android.Print;
using Evritro.Mobile.SppMobile.Droid;
using Evritro.Mobile.SppMobile.Droid.Common.Extensions;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Value;
using Xunit;

namespace SppMobile.Tests
{
    public class CupServicesExtensionsTests
    {
        private static readonly PrinterId Printer = new("ipp://printers.example/printers/secure");

        private static IppAttribute Attribute(string name, params IIppAttributeValue[] values) => new(IppAttributeTag.Printer, name, values);

        private static IppAttribute Keywords(string name, params string[] values) => Attribute(name, values.Select(v => new Keyword(v)).ToArray());

        private static IppAttribute Integers(string name, params int[] values) => Attribute(name, values.Select(v => new Integer(v)).ToArray());

        [Fact]
        public void PrinterAttributesBecomeCapabilities()
        {
            // printer-name lies outside the mapped set and must leave the result unchanged.
            var attributes = new IppAttributeCollection(new[]
            {
                Keywords("media-default", "iso_a5_148x210mm"),
                Keywords("media-supported", "iso_a4_210x297mm", "iso_a5_148x210mm", "na_letter_8.5x11in", "om_small-photo_100x150mm", "custom_10x10cm", "roll_max"),
                Integers("media-left-margin-supported", 423, 0),
                Integers("media-top-margin-supported", 635),
                Integers("media-right-margin-supported", 300),
                Integers("media-bottom-margin-supported", 1000),
                Attribute("printer-resolution-default", new Resolution(300, 300, 3)),
                Attribute("printer-resolution-supported", new Resolution(300, 300, 3), new Resolution(1200, 1200, 3)),
                Keywords("print-color-mode-supported", "auto", "monochrome"),
                Keywords("print-color-mode-default", "auto"),
                Keywords("sides-supported", "one-sided", "two-sided-short-edge"),
                Keywords("sides-default", "two-sided-short-edge"),
                Keywords("printer-name", "ignored"),
            });

            var caps = attributes.ToPrinterAttributes().ToCapabilitiesInfo(Printer, new Android.App.Application());

            Assert.Equal("iso_a5_148x210mm", caps.DefaultMediaSize.Id);
            // The default size leads the list and is not repeated, and the custom_ and roll_
            // entries are dropped.
            Assert.Equal(new[] { "iso_a5_148x210mm", "iso_a4_210x297mm", "na_letter_8.5x11in", "om_small-photo_100x150mm" }, caps.MediaSizes.Select(m => m.Id));
            // Sizes are turned into mils and rounded: 148 mm is 5826.8 mils and reads 5827, and
            // 297 mm is 11692.9 mils and reads 11693.
            Assert.Equal(new[] { (5827, 8268), (8268, 11693), (8500, 11000), (3937, 5906) }, caps.MediaSizes.Select(m => (m.WidthMils, m.HeightMils)));
            Assert.Equal(new[] { "ISO A5", "ISO A4", "NA LETTER", "100x150mm" }, caps.MediaSizes.Select(m => m.GetLabel(null)));
            // The default resolution is listed ahead of the supported ones even though it is among
            // them too, so 300x300 appears twice.
            Assert.Equal(new[] { "300x300 dpi", "300x300 dpi", "1200x1200 dpi" }, caps.Resolutions.Select(r => r.Label));
            Assert.Equal("300x300 dpi", caps.DefaultResolution.Label);
            // auto counts as both colour and monochrome in the supported set, yet an auto default
            // reads as monochrome.
            Assert.Equal((int)(PrintColorMode.Color | PrintColorMode.Monochrome), caps.ColorModes);
            Assert.Equal((int)PrintColorMode.Monochrome, caps.DefaultColorMode);
            Assert.Equal(DuplexMode.None | DuplexMode.ShortEdge, caps.DuplexModes);
            Assert.Equal(DuplexMode.ShortEdge, caps.DefaultDuplexMode);
            // Each margin takes the smallest value the printer lists, in hundredths of a
            // millimetre, given in mils: left 423 and 0 give 0, right 300 (3 mm, 118.1 mils) gives
            // 118, bottom 1000 gives 393.
            Assert.Equal((0, 249, 118, 393), (caps.MinMargins.LeftMils, caps.MinMargins.TopMils, caps.MinMargins.RightMils, caps.MinMargins.BottomMils));
        }

        [Fact]
        public void MissingDefaultsFallBack()
        {
            var attributes = new IppAttributeCollection(new[]
            {
                Keywords("media-supported", "na_letter_8.5x11in"),
                Attribute("printer-resolution-supported", new Resolution(600, 600, 3)),
                Keywords("print-color-mode-supported", "process-monochrome"),
                Keywords("sides-default", "two-sided-sideways"),
            });

            var caps = attributes.ToPrinterAttributes().ToCapabilitiesInfo(Printer, new Android.App.Application());

            // Without media-default the default is ISO A4, put in front of the list under
            // Android's id ISO_A4 though the printer does not list it.
            Assert.Equal(PrintAttributes.MediaSize.IsoA4, caps.DefaultMediaSize);
            Assert.Equal(new[] { "ISO_A4", "na_letter_8.5x11in" }, caps.MediaSizes.Select(m => m.Id));
            Assert.Equal("30x30 dpi", caps.DefaultResolution.Label);
            // process-monochrome counts as monochrome, and with no print-color-mode-default the
            // default reads monochrome as well.
            Assert.Equal((int)PrintColorMode.Monochrome, caps.ColorModes);
            Assert.Equal((int)PrintColorMode.Monochrome, caps.DefaultColorMode);
            // With no sides-supported and a two-sided-sideways default, both the supported set and
            // the default come out as None.
            Assert.Equal((DuplexMode.None, DuplexMode.None), (caps.DuplexModes, caps.DefaultDuplexMode));
            // A null collection maps to null rather than throwing.
            Assert.Null(((IppAttributeCollection)null).ToPrinterAttributes());
        }

        [Fact]
        public void UnnamedPrinterGetsTheDefaultNameAndIcon()
        {
            // A name of only spaces counts as no name.
            var info = Printer.ToPrinterInfo("  ");

            Assert.Equal("Secure Printer", info.Name);
            Assert.Equal(Resource.Drawable.printer, info.IconResourceId);
            Assert.True(info.HasCustomPrinterIcon);
        }

        [Fact]
        public void PrintJobInfoBecomesJobAttributes()
        {
            var letter = new PrintAttributes.MediaSize("na_letter_8.5x11in", "Letter", 8500, 11000);
            var info = new PrintJobInfo
            {
                PrinterId = Printer,
                Copies = 3,
                Attributes = new PrintAttributes(letter, new PrintAttributes.Margins(10, 20, 30, 40), PrintColorMode.Monochrome, DuplexMode.LongEdge),
            };

            // The .pdf extension of the job name is what yields document-format application/pdf.
            var attributes = info.GetPrintJobAttributes("report.pdf");

            string Text(string name) => attributes.Single(a => a.Name == name).GetSingleValue<StringValue>().Value;
            // The user name is fixed as PrintUser rather than taken from the job.
            Assert.Equal("PrintUser", Text("requesting-user-name"));
            Assert.Equal("report.pdf", Text("job-name"));
            Assert.Equal("application/pdf", Text("document-format"));
            Assert.Equal("monochrome", Text("print-color-mode"));
            Assert.Equal("two-sided-long-edge", Text("sides"));
            Assert.Equal(3, attributes.Single(a => a.Name == "copies").GetSingleValue<Integer>().Value);
            // document-format is sent as an operation attribute, not as a job attribute.
            Assert.Equal(IppAttributeTag.Operation, attributes.Single(a => a.Name == "document-format").GroupTag);
            var members = attributes.Single(a => a.Name == "media-col").GetSingleValue<CollectionValue>().Members;
            // After the size name, the margins go inside media-col in the order right, left, top,
            // bottom.
            Assert.Equal(new[] { "media-size-name", "media-right-margin", "media-left-margin", "media-top-margin", "media-bottom-margin" }, members.Select(m => m.Name));
            Assert.Equal("na_letter_8.5x11in", ((Keyword)members[0].Values[0]).Value);
            // Android's margins are in mils, given as left, top, right, bottom: right 30 is 76.2
            // and reads 76, left 10 is 25.4 and reads 25, top 20 is 50.8 and reads 51, bottom 40
            // is 101.6 and reads 102.
            Assert.Equal(new[] { 76, 25, 51, 102 }, members.Skip(1).Select(m => ((Integer)m.Values[0]).Value)); // hundredths of a millimetre

            var other = new PrintJobInfo
            {
                PrinterId = Printer,
                Attributes = new PrintAttributes(letter, new PrintAttributes.Margins(0, 0, 0, 0), PrintColorMode.Color, DuplexMode.ShortEdge),
            }.GetPrintJobAttributes("notes.unknown-extension");
            Assert.Equal("two-sided-short-edge", other.Single(a => a.Name == "sides").GetSingleValue<Keyword>().Value);
            Assert.Equal("color", other.Single(a => a.Name == "print-color-mode").GetSingleValue<Keyword>().Value);
            // An extension with no known format leaves document-format out altogether.
            Assert.DoesNotContain(other, a => a.Name == "document-format");
        }
    }
}
