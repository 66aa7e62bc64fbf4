/*
 * Translates between IPP attribute data and the Android print framework. A Get-Printer-Attributes
 * response goes through ToPrinterAttributes into a PrinterAttributes object, whose color and
 * duplex bit masks are normalized so they are not empty. That object then goes through
 * ToCapabilitiesInfo into a PrinterCapabilitiesInfo, which ToPrinterInfo can attach to a
 * PrinterInfo. In the other direction, GetPrintJobAttributes turns a PrintJobInfo's media,
 * margins, copies, color mode and sides into IPP job attributes, and PrinterUri builds the printer
 * URI from the PrinterId's local id. Media keywords are parsed by a suffix regex into sizes in
 * mils, and that same keyword becomes the MediaSize Id that is later sent back as media-size-name.
 */
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Webkit;
using Evritro.Mobile.ServiceProxy.Extensions;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Standard.Operation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evritro.Mobile.SppMobile.Droid.Common.Extensions
{
    /// <summary>
    /// Extension methods for Print Service
    /// </summary>
    public static class CupServicesExtensions
    {
        /// <summary>
        /// The number of thousandths of an inch per millimeter.
        /// </summary>
        private const double MM_IN_MILS = 39.3700787;

        /// <summary>
        /// The regex for media size strings.
        /// </summary>
        private static readonly Regex MediaSizeRegex = new Regex(@"_((\d*\.?\d+)x(\d*\.?\d+)([a-z]+))$", RegexOptions.Compiled);

        /// <summary>
        /// Gets the URI of a <see cref="PrintJobInfo"/>'s <see cref="PrinterId"/>.
        /// </summary>
        /// <param name="printJobInfo">The <see cref="PrintJobInfo"/>.</param>
        /// <returns>The <see cref="Uri"/>.</returns>
        public static Uri PrinterUri(this PrintJobInfo printJobInfo) => new(printJobInfo.PrinterId.LocalId!);

        /// <summary>
        /// Converts a <see cref="PrinterId"/> to <see cref="PrinterInfo"/>.
        /// </summary>
        /// <param name="printerId">The <see cref="PrinterId"/>.</param>
        /// <param name="name">The printer name.</param>
        /// <param name="capabilitiesInfo">The <see cref="PrinterCapabilitiesInfo"/>.</param>
        /// <returns>The <see cref="PrinterInfo"/>.</returns>
        public static PrinterInfo ToPrinterInfo(this PrinterId printerId, string? name, PrinterCapabilitiesInfo? capabilitiesInfo = null)
        {
            // Trimming comes before the emptiness check, so a name made only of whitespace also
            // falls back to the default below.
            name = name?.Trim();

            if (string.IsNullOrEmpty(name))
            {
                // A null, empty or whitespace-only name is replaced by this fixed display name.
                name = "Secure Printer";
            }

#pragma warning disable CA1416
            // The printer is always reported as idle here, whatever its real state; CA1416 is
            // suppressed because these print APIs are platform-versioned.
            var printerInfo = new PrinterInfo.Builder(printerId, name, PrinterStatus.Idle);

            // The custom icon setters are only called on Android N and later, so older devices get
            // the framework's default printer icon.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                printerInfo.SetIconResourceId(Resource.Drawable.printer).SetHasCustomPrinterIcon(true);
            }

            // With no capabilities the builder is left without them, so this method can also
            // describe a printer whose attributes have not been fetched.
            if (capabilitiesInfo is not null)
            {
                printerInfo.SetCapabilities(capabilitiesInfo);
            }

            // Build() is treated as non-null with the null-forgiving operator.
            return printerInfo.Build()!;
#pragma warning restore CA1416
        }

        /// <summary>
        /// Converts an <see cref="IppAttributeCollection"/> from GetPrinterAttributes to a <see cref="PrinterAttributes"/> object.
        /// </summary>
        /// <param name="printerAttributes">The <see cref="IppAttributeCollection"/>.</param>
        /// <returns>The <see cref="PrinterAttributes"/>.</returns>
        public static PrinterAttributes? ToPrinterAttributes(this IppAttributeCollection printerAttributes)
        {
            // An extension method can be called on a null reference, so this null check is
            // reachable and makes the method return null instead of throwing.
            if (printerAttributes is null)
            {
                return null;
            }
            else
            {
                // Properties that no matching attribute sets keep their initial values; the checks
                // after the loop replace empty color and duplex masks with defaults.
                var attributes = new PrinterAttributes();

                foreach (var attribute in printerAttributes)
                {
                    // Each attribute is matched by its exact, case-sensitive name; any other name
                    // goes to the default branch and is ignored.
                    switch (attribute.Name)
                    {
                        case "media-default":
                            // If the attribute has no keyword value, MediaDefault becomes null,
                            // and ToCapabilitiesInfo then falls back to ISO A4.
                            attributes.MediaDefault = attribute.GetSingleValue<Keyword>()?.Value;
                            break;

                        case "media-supported":
                            // The array keeps the printer's order and may contain null entries;
                            // ToCapabilitiesInfo skips those because they fail to parse.
                            attributes.MediaSupported = attribute.GetValues<Keyword>().Select(x => x?.Value).ToArray();
                            break;

                        case "media-left-margin-supported":
                            // Each margin becomes the smallest value the printer lists, converted
                            // to mils by DetermineMarginFromAttribute.
                            attributes.MediaLeftMarginSupported = DetermineMarginFromAttribute(attribute);
                            break;

                        case "media-right-margin-supported":
                            attributes.MediaRightMarginSupported = DetermineMarginFromAttribute(attribute);
                            break;

                        case "media-top-margin-supported":
                            attributes.MediaTopMarginSupported = DetermineMarginFromAttribute(attribute);
                            break;

                        case "media-bottom-margin-supported":
                            attributes.MediaBottomMarginSupported = DetermineMarginFromAttribute(attribute);
                            break;

                        case "printer-resolution-default":
                            // Only the cross-feed resolution is kept. ToCapabilitiesInfo uses that
                            // one number for both axes, so a 600x1200 default is shown as 600x600
                            // dpi.
                            attributes.DefaultDpi = attribute.GetSingleValue<Resolution>()?.CrossFeedResolution;
                            break;

                        case "printer-resolution-supported":
                            // As with the default, each supported resolution is reduced to its
                            // cross-feed value.
                            attributes.DpiSupported = attribute.GetValues<Resolution>().Select(x => x.CrossFeedResolution).ToArray();
                            break;

                        case "print-color-mode-supported":
                            // Flags are ORed, so several keywords add up. For example, "color"
                            // plus "monochrome" gives Color (2) | Monochrome (1) = 3.
                            foreach (var keyword in attribute.GetValues<Keyword>())
                            {
                                if (string.Equals("color", keyword.Value, StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    attributes.ColorModeSupported |= (int)PrintColorMode.Color;
#pragma warning restore CA1416
                                }
                                else if (string.Equals("auto", keyword.Value, StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    // "auto" is counted as color support, exactly like "color".
                                    attributes.ColorModeSupported |= (int)PrintColorMode.Color;
#pragma warning restore CA1416
                                }
                                else if (keyword.Value.EndsWith("monochrome", StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    // EndsWith matches "monochrome" and any keyword ending in it,
                                    // such as "process-monochrome"; keywords matching none of the
                                    // three branches add nothing.
                                    attributes.ColorModeSupported |= (int)PrintColorMode.Monochrome;
#pragma warning restore CA1416
                                }
                            }

                            break;

                        case "print-color-mode-default":
                            var colorModeDefaultStr = attribute.GetSingleValue<Keyword>()?.Value;

                            // This comparison is ordinal and case-sensitive, unlike the
                            // supported-modes loop. Only an exact "color" selects Color; "auto",
                            // other casings and a missing value all give Monochrome.
                            if (string.Equals("color", colorModeDefaultStr))
                            {
#pragma warning disable CA1416
                                attributes.ColorModeDefault = (int)PrintColorMode.Color;
#pragma warning restore CA1416
                            }
                            else
                            {
#pragma warning disable CA1416
                                attributes.ColorModeDefault = (int)PrintColorMode.Monochrome;
#pragma warning restore CA1416
                            }

                            break;

                        case "sides-default":
                            var duplexModeDefaultStr = attribute.GetSingleValue<Keyword>()?.Value;

                            // Sides keywords map onto Android duplex modes; matching ignores case.
                            if (string.Equals("one-sided", duplexModeDefaultStr, StringComparison.OrdinalIgnoreCase))
                            {
#pragma warning disable CA1416
                                attributes.DuplexModeDefault = (int)DuplexMode.None;
#pragma warning restore CA1416
                            }
                            else if (string.Equals("two-sided-long-edge", duplexModeDefaultStr, StringComparison.OrdinalIgnoreCase))
                            {
#pragma warning disable CA1416
                                attributes.DuplexModeDefault = (int)DuplexMode.LongEdge;
#pragma warning restore CA1416
                            }
                            else if (string.Equals("two-sided-short-edge", duplexModeDefaultStr, StringComparison.OrdinalIgnoreCase))
                            {
#pragma warning disable CA1416
                                attributes.DuplexModeDefault = (int)DuplexMode.ShortEdge;
#pragma warning restore CA1416
                            }
                            else
                            {
#pragma warning disable CA1416
                                // Any unrecognized or missing sides-default value is treated as
                                // one-sided.
                                attributes.DuplexModeDefault = (int)DuplexMode.None;
#pragma warning restore CA1416
                            }

                            break;

                        case "sides-supported":
                            // Supported sides are ORed into a mask. For example, "one-sided" and
                            // "two-sided-long-edge" give None (1) | LongEdge (2) = 3; unknown
                            // keywords add nothing.
                            foreach (var keyword in attribute.GetValues<Keyword>())
                            {
                                if (string.Equals("one-sided", keyword.Value, StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    attributes.DuplexModeSupported |= (int)DuplexMode.None;
#pragma warning restore CA1416
                                }
                                else if (string.Equals("two-sided-long-edge", keyword.Value, StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    attributes.DuplexModeSupported |= (int)DuplexMode.LongEdge;
#pragma warning restore CA1416
                                }
                                else if (string.Equals("two-sided-short-edge", keyword.Value, StringComparison.OrdinalIgnoreCase))
                                {
#pragma warning disable CA1416
                                    attributes.DuplexModeSupported |= (int)DuplexMode.ShortEdge;
#pragma warning restore CA1416
                                }
                            }

                            break;

                        default:
                            // Here continue and break both move on to the next attribute, because
                            // no code follows the switch inside the loop.
                            continue;
                    }
                }

#pragma warning disable CA1416
                // On KitKat only, a printer that reports nothing but monochrome is widened to
                // Color | Monochrome.
                if (Build.VERSION.SdkInt == BuildVersionCodes.Kitkat && attributes.ColorModeSupported == (int)PrintColorMode.Monochrome)
                {
                    attributes.ColorModeSupported = (int)(PrintColorMode.Color | PrintColorMode.Monochrome);
                }

                // If no recognized color keyword was seen, the mask is still 0, so monochrome is
                // set as the only supported mode.
                if ((attributes.ColorModeSupported & (int)(PrintColorMode.Color | PrintColorMode.Monochrome)) == 0)
                {
                    attributes.ColorModeSupported = (int)PrintColorMode.Monochrome;
                }

                // The default is 0 when print-color-mode-default was absent, and it becomes
                // Monochrome.
                if ((attributes.ColorModeDefault & (int)(PrintColorMode.Color | PrintColorMode.Monochrome)) == 0)
                {
                    attributes.ColorModeDefault = (int)PrintColorMode.Monochrome;
                }

                // Android's DuplexMode.None is 1, so a mask with none of the three bits means
                // sides-supported was missing or unrecognized; one-sided is then assumed.
                if ((attributes.DuplexModeSupported & (int)(DuplexMode.None | DuplexMode.LongEdge | DuplexMode.ShortEdge)) == 0)
                {
                    attributes.DuplexModeSupported = (int)DuplexMode.None;
                }

                if ((attributes.DuplexModeDefault & (int)(DuplexMode.None | DuplexMode.LongEdge | DuplexMode.ShortEdge)) == 0)
                {
                    // A default of 0 means sides-default was never seen, and it becomes None.
                    attributes.DuplexModeDefault = (int)DuplexMode.None;
                }
#pragma warning restore CA1416

                return attributes;
            }
        }

        /// <summary>
        /// Converts a <see cref="PrinterAttributes"/> object to <see cref="PrinterCapabilitiesInfo"/>.
        /// </summary>
        /// <param name="printerAttributes">The <see cref="PrinterAttributes"/>.</param>
        /// <param name="printerId">The <see cref="PrinterId"/>.</param>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <returns>The <see cref="PrinterCapabilitiesInfo"/>.</returns>
#pragma warning disable CA1416
        public static PrinterCapabilitiesInfo? ToCapabilitiesInfo(this PrinterAttributes printerAttributes, PrinterId? printerId, Context? context)
        {
            // This null check mirrors ToPrinterAttributes, so a null result from that method can
            // be passed straight through.
            if (printerAttributes is null)
            {
                return null;
            }
            else
            {
                // The builder is tied to the printer id. Media, resolutions, color modes, duplex
                // modes and margins are added before Build.
                var capabilitiesInfo = new PrinterCapabilitiesInfo.Builder(printerId);

                // If there is no default media keyword, or it does not parse into a size, ISO A4
                // becomes the default.
                var defaultMediaSize = GetMediaSizeFromAttributeValue(printerAttributes.MediaDefault, context) ?? PrintAttributes.MediaSize.IsoA4;

                // The default size is added first and flagged as default; the loop then adds the
                // remaining sizes as non-default.
                capabilitiesInfo.AddMediaSize(defaultMediaSize, true);

                foreach (var mediaSupported in printerAttributes.MediaSupported)
                {
                    var mediaSize = GetMediaSizeFromAttributeValue(mediaSupported, context);

                    // Keywords that fail to parse are dropped. A size whose Id equals the
                    // default's Id is skipped, so the default is not added twice.
                    if (mediaSize is not null && mediaSize.Id != defaultMediaSize?.Id)
                    {
                        capabilitiesInfo.AddMediaSize(mediaSize, false);
                    }
                }

                // If the printer gave no default resolution, 30 dpi is used.
                var defaultDpi = printerAttributes.DefaultDpi ?? 30;

                // The label repeats the single value on both axes; for example, 600 gives "600x600
                // dpi" with id "0".
                capabilitiesInfo.AddResolution(new PrintAttributes.Resolution("0", $"{defaultDpi}x{defaultDpi} dpi", defaultDpi, defaultDpi), true);

                for (var index = 0; index < printerAttributes.DpiSupported!.Length; index++)
                {
                    var dpi = printerAttributes.DpiSupported[index];

                    // Supported resolutions use their array position as the id string, so the
                    // first one also gets "0".
                    capabilitiesInfo.AddResolution(new PrintAttributes.Resolution(index.ToString(), $"{dpi}x{dpi} dpi", dpi, dpi), false);
                }

                // The masks normalized in ToPrinterAttributes are passed straight to the builder.
                capabilitiesInfo.SetColorModes(printerAttributes.ColorModeSupported, printerAttributes.ColorModeDefault);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    // Duplex modes are only set on Android M and later. The int masks are cast
                    // back to DuplexMode, so a combined mask such as 3 is passed as one flags
                    // value.
                    capabilitiesInfo.SetDuplexModes((DuplexMode)printerAttributes.DuplexModeSupported!, (DuplexMode)printerAttributes.DuplexModeDefault!);
                }

                // Android's Margins constructor takes left, top, right, bottom, so the four IPP
                // margins are reordered to match. All values are already in mils.
                capabilitiesInfo.SetMinMargins(new PrintAttributes.Margins(printerAttributes.MediaLeftMarginSupported!, printerAttributes.MediaTopMarginSupported!, printerAttributes.MediaRightMarginSupported!, printerAttributes.MediaBottomMarginSupported!));

                return capabilitiesInfo.Build();
            }
        }
#pragma warning restore CA1416

        /// <summary>
        /// Gets the print job attributes needed for a print request.
        /// </summary>
        /// <param name="printJobInfo">The <see cref="PrintJobInfo"/>.</param>
        /// <param name="jobName">The job name.</param>
        /// <returns>An <see cref="IList{T}"/> of <see cref="IppAttribute"/>s.</returns>
#pragma warning disable CA1416
        public static IList<IppAttribute> GetPrintJobAttributes(this PrintJobInfo printJobInfo, string jobName)
        {
            // The job's PrintAttributes. The null-conditional reads below allow it to be null, but
            // the media-col block asserts it is non-null.
            var attributes = printJobInfo.Attributes;
            // Path.GetExtension returns "" when the name has no extension. For example,
            // "report.pdf" gives "pdf" after the leading dot is trimmed.
            var extension = Path.GetExtension(jobName)?.TrimStart('.') ?? "";
            // Android's MimeTypeMap maps the extension to a MIME type and returns null for unknown
            // or empty extensions.
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            // Every duplex mode other than LongEdge or ShortEdge, including None and an unset
            // value, is sent as "one-sided".
            var duplex = "one-sided";

            if (attributes?.DuplexMode == DuplexMode.LongEdge)
            {
                duplex = "two-sided-long-edge";
            }
            else if (attributes?.DuplexMode == DuplexMode.ShortEdge)
            {
                duplex = "two-sided-short-edge";
            }

            // The media-col collection carries the size name and the four margins. The size name
            // is the MediaSize Id, which for sizes built by GetMediaSizeFromAttributeValue is the
            // printer's own keyword. Margins go from mils back to hundredths of a millimeter: 250
            // mils * 100 / 39.3700787 = 635.
            var mediaCol = new IIppAttributeValue[]
            {
                new MemberName(IppAttributeTag.Job, "media-size-name", new Keyword(attributes!.GetMediaSize()!.Id!)),
                new MemberName(IppAttributeTag.Job, "media-right-margin", new Integer((int)Math.Round(attributes.MinMargins!.RightMils * 100 / MM_IN_MILS))),
                new MemberName(IppAttributeTag.Job, "media-left-margin", new Integer((int)Math.Round(attributes.MinMargins!.LeftMils * 100 / MM_IN_MILS))),
                new MemberName(IppAttributeTag.Job, "media-top-margin", new Integer((int)Math.Round(attributes.MinMargins!.TopMils * 100 / MM_IN_MILS))),
                new MemberName(IppAttributeTag.Job, "media-bottom-margin", new Integer((int)Math.Round(attributes.MinMargins!.BottomMils * 100 / MM_IN_MILS))),
            };

            // The user name is a fixed string. The color mode is the enum name lowercased, so
            // Color gives "color" and Monochrome gives "monochrome". The copy count comes from
            // PrintJobInfo.Copies.
            var requestAttributes = new List<IppAttribute>
            {
                new RequestingUserName("PrintUser"),
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "job-name", jobName),
                new Collection(IppAttributeTag.Job, "media-col", mediaCol),
                new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Integer, "copies", printJobInfo.Copies),
                new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Keyword, "print-color-mode", attributes.ColorMode.ToString().ToLower()),
                new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Keyword, "sides", duplex),
            };

            // document-format is added only when the extension mapped to a MIME type. It is
            // appended after the job attributes; otherwise it is left out and the printer decides
            // the format itself.
            if (!string.IsNullOrEmpty(mimeType))
            {
                requestAttributes.Add(new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.MimeType, "document-format", mimeType));
            }

            // The caller receives a new mutable list and can append further attributes.
            return requestAttributes;
        }
#pragma warning restore CA1416

        /// <summary>
        /// Determines the minimum margin from an <see cref="IppAttribute"/>.
        /// </summary>
        /// <param name="attribute">The <see cref="IppAttribute"/>.</param>
        /// <returns>The minimum margin or <c>0</c> if it could not be determined.</returns>
        private static int DetermineMarginFromAttribute(IppAttribute attribute)
        {
            // An attribute with no values gives a margin of 0.
            if (attribute.Values.Length < 1)
            {
                return 0;
            }
            else
            {
                // Starting at int.MaxValue lets the first value become the minimum.
                var result = int.MaxValue;

                // Values are in hundredths of millimeters; division by 100 gives millimeters, which are converted to mils
                foreach (var value in attribute.GetValues<Integer>())
                {
                    // The cast truncates rather than rounds. For example, 635 gives 39.3700787 *
                    // 635 / 100 = 250.0 mils, while 400 gives 157.48, truncated to 157. A null
                    // value counts as 0 and so becomes the minimum.
                    var newValue = (int)(MM_IN_MILS * (value?.Value ?? 0) / 100);

                    // Keeping the smallest value means the reported minimum margin is the tightest
                    // one the printer lists.
                    result = Math.Min(result, newValue);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a <see cref="PrintAttributes.MediaSize"/> from an <see cref="IppAttribute"/> value.
        /// </summary>
        /// <param name="value">The <see cref="IppAttribute"/> value.</param>
        /// <param name="context">The <see cref="Context"/>.</param>
        /// <returns>The <see cref="PrintAttributes.MediaSize"/> if it could be determined; otherwise, <c>null</c>.</returns>
        private static PrintAttributes.MediaSize? GetMediaSizeFromAttributeValue(string? value, Context? context)
        {
            // A null value becomes empty, which the regex cannot match, so null input returns
            // null.
            value = value?.Trim() ?? string.Empty;

            // The regex needs an "_<width>x<height><unit>" suffix at the end with a lowercase
            // unit. For "iso_a4_210x297mm", group 1 is "210x297mm", groups 2 and 3 are "210" and
            // "297", and group 4 is "mm".
            var match = MediaSizeRegex.Match(value);

            if (match.Success)
            {
#pragma warning disable CA1416
                // The label comes from Android's predefined size whose prefix matches, localized
                // through the PackageManager. This lookup runs outside the try block below.
                var label = GetPredefinedMediaSize(value)?.GetLabel(context!.PackageManager!);

                try
                {
                    // Invariant culture makes "8.5" parse with a dot on any device locale; a parse
                    // failure is caught below and returns null.
                    float width = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    float height = float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);

                    switch (match.Groups[4].Value)
                    {
                        // Millimeters are converted to inches, then to mils. For example, 210 x
                        // 297 mm gives 8267.7 x 11692.9, rounded to 8268 x 11693.
                        case "mm":
                            width /= 25.4f;
                            height /= 25.4f;
                            width *= 1000;
                            height *= 1000;
                            break;

                        case "in":
                            // Inches become mils directly; for example, "na_letter_8.5x11in" gives
                            // 8500 x 11000.
                            width *= 1000;
                            height *= 1000;
                            break;

                        default:
                            // Any unit other than "mm" or "in" gives null, so the caller drops
                            // that keyword.
                            return null;
                    }

                    if (string.IsNullOrEmpty(label))
                    {
                        // With no predefined match, the label is the dimension suffix, such as
                        // "210x297mm".
                        label = match.Groups[1].Value;
                    }

                    // The Id is the full trimmed keyword. That lets ToCapabilitiesInfo compare
                    // sizes by Id and lets GetPrintJobAttributes send the keyword back unchanged
                    // as media-size-name.
                    return new PrintAttributes.MediaSize(value, label, (int)Math.Round(width), (int)Math.Round(height));
                }
#pragma warning restore CA1416
                catch
                {
                    // Intentionally ignored
                }
            }

            // Null is returned for no regex match, an unknown unit or any exception in the try
            // block.
            return null;
        }

        /// <summary>
        /// Returns the appropriate <see cref="PrintAttributes.MediaSize"/> for a string value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="PrintAttributes.MediaSize"/> for the <paramref name="value"/> or <c>null</c> if it could not be determined.</returns>
#pragma warning disable CA1416
        private static PrintAttributes.MediaSize? GetPredefinedMediaSize(string value)
        {
            // Prefixes are compared case-insensitively and the first match wins. For example,
            // "iso_a4_210x297mm" matches "ISO_A4".
            if (value.StartsWith("ISO_A0", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA0;
            }
            else if (value.StartsWith("ISO_A1_", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA1;
            }
            else if (value.StartsWith("ISO_A10", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA10;
            }
            else if (value.StartsWith("ISO_A2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA2;
            }
            else if (value.StartsWith("ISO_A3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA3;
            }
            else if (value.StartsWith("ISO_A4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA4;
            }
            else if (value.StartsWith("ISO_A5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA5;
            }
            else if (value.StartsWith("ISO_A6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA6;
            }
            else if (value.StartsWith("ISO_A7", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA7;
            }
            else if (value.StartsWith("ISO_A8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA8;
            }
            else if (value.StartsWith("ISO_A9", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoA9;
            }
            else if (value.StartsWith("ISO_B0", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB0;
            }
            else if (value.StartsWith("ISO_B1_", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB1;
            }
            else if (value.StartsWith("ISO_B10", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB10;
            }
            else if (value.StartsWith("ISO_B2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB2;
            }
            else if (value.StartsWith("ISO_B3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB3;
            }
            else if (value.StartsWith("ISO_B4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB4;
            }
            else if (value.StartsWith("ISO_B5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB5;
            }
            else if (value.StartsWith("ISO_B6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB6;
            }
            else if (value.StartsWith("ISO_B7", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB7;
            }
            else if (value.StartsWith("ISO_B8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB8;
            }
            else if (value.StartsWith("ISO_B9", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoB9;
            }
            else if (value.StartsWith("ISO_C0", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC0;
            }
            else if (value.StartsWith("ISO_C1_", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC1;
            }
            else if (value.StartsWith("ISO_C10", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC10;
            }
            else if (value.StartsWith("ISO_C2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC2;
            }
            else if (value.StartsWith("ISO_C3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC3;
            }
            else if (value.StartsWith("ISO_C4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC4;
            }
            else if (value.StartsWith("ISO_C5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC5;
            }
            else if (value.StartsWith("ISO_C6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC6;
            }
            else if (value.StartsWith("ISO_C7", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC7;
            }
            else if (value.StartsWith("ISO_C8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC8;
            }
            else if (value.StartsWith("ISO_C9", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.IsoC9;
            }
            else if (value.StartsWith("JIS_B0", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB0;
            }
            else if (value.StartsWith("JIS_B1_", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB1;
            }
            else if (value.StartsWith("JIS_B10", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB10;
            }
            else if (value.StartsWith("JIS_B2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB2;
            }
            else if (value.StartsWith("JIS_B3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB3;
            }
            else if (value.StartsWith("JIS_B4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB4;
            }
            else if (value.StartsWith("JIS_B5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB5;
            }
            else if (value.StartsWith("JIS_B6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB6;
            }
            else if (value.StartsWith("JIS_B7", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB7;
            }
            else if (value.StartsWith("JIS_B8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB8;
            }
            else if (value.StartsWith("JIS_B9", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JisB9;
            }
            else if (value.StartsWith("JIS_EXEC", StringComparison.OrdinalIgnoreCase))
            {
                // The Japanese and North American names below are checked by prefix only, so any
                // dimension suffix after them is accepted.
                return PrintAttributes.MediaSize.JisExec;
            }
            else if (value.StartsWith("JPN_CHOU2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnChou2;
            }
            else if (value.StartsWith("JPN_CHOU3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnChou3;
            }
            else if (value.StartsWith("JPN_CHOU4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnChou4;
            }
            else if (value.StartsWith("JPN_HAGAKI", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnHagaki;
            }
            else if (value.StartsWith("JPN_KAHU", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnKahu;
            }
            else if (value.StartsWith("JPN_KAKU2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnKaku2;
            }
            else if (value.StartsWith("JPN_OUFUKU", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnOufuku;
            }
            else if (value.StartsWith("JPN_YOU4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.JpnYou4;
            }
            else if (value.StartsWith("NA_FOOLSCAP", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaFoolscap;
            }
            else if (value.StartsWith("NA_GOVT_LETTER", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaGovtLetter;
            }
            else if (value.StartsWith("NA_INDEX_3X5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaIndex3x5;
            }
            else if (value.StartsWith("NA_INDEX_4X6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaIndex4x6;
            }
            else if (value.StartsWith("NA_INDEX_5X8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaIndex5x8;
            }
            else if (value.StartsWith("NA_JUNIOR_LEGAL", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaJuniorLegal;
            }
            else if (value.StartsWith("NA_LEDGER", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaLedger;
            }
            else if (value.StartsWith("NA_LEGAL", StringComparison.OrdinalIgnoreCase))
            {
                // "NA_LEGAL" is checked before "NA_LETTER". The two prefixes differ after "NA_LE",
                // so their order does not change the result.
                return PrintAttributes.MediaSize.NaLegal;
            }
            else if (value.StartsWith("NA_LETTER", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaLetter;
            }
            else if (value.StartsWith("NA_MONARCH", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaMonarch;
            }
            else if (value.StartsWith("NA_QUARTO", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaQuarto;
            }
            else if (value.StartsWith("NA_TABLOID", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.NaTabloid;
            }
            else if (value.StartsWith("OM_DAI_PA_KAI", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.OmDaiPaKai;
            }
            else if (value.StartsWith("OM_JUURO_KU_KAI", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.OmJuuroKuKai;
            }
            else if (value.StartsWith("OM_PA_KAI", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.OmPaKai;
            }
            else if (value.StartsWith("PRC_1_", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc1;
            }
            else if (value.StartsWith("PRC_10", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc10;
            }
            else if (value.StartsWith("PRC_16K", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc16k;
            }
            else if (value.StartsWith("PRC_2", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc2;
            }
            else if (value.StartsWith("PRC_3", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc3;
            }
            else if (value.StartsWith("PRC_4", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc4;
            }
            else if (value.StartsWith("PRC_5", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc5;
            }
            else if (value.StartsWith("PRC_6", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc6;
            }
            else if (value.StartsWith("PRC_7", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc7;
            }
            else if (value.StartsWith("PRC_8", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc8;
            }
            else if (value.StartsWith("PRC_9", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Prc9;
            }
            else if (value.StartsWith("ROC_16K", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Roc16k;
            }
            else if (value.StartsWith("ROC_8K", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.Roc8k;
            }
            else if (value.StartsWith("UNKNOWN_LANDSCAPE", StringComparison.OrdinalIgnoreCase))
            {
                // The framework's unknown sizes can also supply a label when the keyword starts
                // with these names.
                return PrintAttributes.MediaSize.UnknownLandscape;
            }
            else if (value.StartsWith("UNKNOWN_PORTRAIT", StringComparison.OrdinalIgnoreCase))
            {
                return PrintAttributes.MediaSize.UnknownPortrait;
            }
            else
            {
                // Null means no predefined label, and GetMediaSizeFromAttributeValue then uses the
                // regex's dimension suffix as the label.
                return null;
            }
        }
#pragma warning restore CA1416
    }
}
