/*
 * Helpers that interpret IPP results for the service layer. One tells authorization failures apart
 * from other errors, and the other turns the first printer group into a Printer.
 */
using System.Collections.Generic;
using System.Linq;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Value;

namespace Evritro.Mobile.ServiceProxy.Extensions
{
    public static class IppExtensions
    {
        /// <summary>
        /// True only for 0x0402 and 0x0403. Other client errors, such as forbidden (0x0401), give
        /// false.
        /// </summary>
        public static bool IsUnAuthorizedException(this IppResponseException exception) =>
            exception.StatusCode is IppStatusCode.ClientErrorNotAuthenticated or IppStatusCode.ClientErrorNotAuthorized;

        /// <summary>The first printer of a CUPS-Get-Printers answer, or null when it lists none.</summary>
        public static Printer ToPrinter(this IEnumerable<IppAttributeCollection> printers)
        {
            // A null or empty input gives null. A missing attribute leaves its property null.
            var attributes = printers?.FirstOrDefault();
            return attributes == null
                ? null
                : new Printer
                {
                    PrinterUri = attributes["printer-uri-supported"]?.GetSingleValue<StringValue>()?.Value,
                    PrinterInfo = attributes["printer-info"]?.GetSingleValue<StringValue>()?.Value,
                };
        }
    }
}
