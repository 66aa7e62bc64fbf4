/*
 * Defines the IPP vocabulary: wire numbers for tags, status codes, job states and operations, and
 * the object model the encoder reads and writes. An IppAttribute is a name in a group with an
 * ordered array of values. An IppAttributeCollection looks attributes up by name. Each value class
 * reports the tag it is encoded under, and CollectionValue nests MemberName entries that each hold
 * their own values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evritro.Printing.Ipp.Attribute.Value;

namespace Evritro.Printing.Ipp
{
    /// <summary>Delimiter and value tags of RFC 8010, section 3.5.</summary>
    public enum IppAttributeTag : byte
    {
        /// <summary>
        /// Group delimiters lie below 0x10. DecodeResponse treats any byte in that range as a group
        /// start or the end, and EncodeRequest orders groups by these numbers.
        /// </summary>
        Operation = 0x01,
        Job = 0x02,
        End = 0x03,
        Printer = 0x04,
        Unsupported = 0x05,
        /// <summary>
        /// Out-of-band tags 0x10 to 0x1F carry no value bytes of meaning.
        /// </summary>
        UnsupportedValue = 0x10,
        Unknown = 0x12,
        NoValue = 0x13,
        /// <summary>
        /// The 0x2x tags are integer types, 0x3x are octet-string types and 0x4x are
        /// character-string types.
        /// </summary>
        Integer = 0x21,
        Boolean = 0x22,
        Enum = 0x23,
        OctetString = 0x30,
        DateTime = 0x31,
        Resolution = 0x32,
        RangeOfInteger = 0x33,
        BegCollection = 0x34,
        TextWithLanguage = 0x35,
        NameWithLanguage = 0x36,
        EndCollection = 0x37,
        TextWithoutLanguage = 0x41,
        NameWithoutLanguage = 0x42,
        Keyword = 0x44,
        Uri = 0x45,
        UriScheme = 0x46,
        Charset = 0x47,
        NaturalLanguage = 0x48,
        MimeType = 0x49,
        /// <summary>
        /// Used only inside collections, to introduce each member's name.
        /// </summary>
        MemberAttrName = 0x4A,
    }

    /// <summary>Status codes of RFC 8011, section 4.1.6, and RFC 3998.</summary>
    public enum IppStatusCode : ushort
    {
        /// <summary>
        /// Codes from 0x0000 are successes, from 0x0400 client errors and from 0x0500 server
        /// errors.
        /// </summary>
        SuccessfulOk = 0x0000,
        SuccessfulOkIgnoredOrSubstitutedAttributes = 0x0001,
        SuccessfulOkConflictingAttributes = 0x0002,
        ClientBadRequest = 0x0400,
        ClientErrorForbidden = 0x0401,
        ClientErrorNotAuthenticated = 0x0402,
        ClientErrorNotAuthorized = 0x0403,
        ClientErrorNotPossible = 0x0404,
        ClientErrorTimeout = 0x0405,
        ClientNotFound = 0x0406,
        ClientErrorGone = 0x0407,
        ClientErrorDocumentFormatNotSupported = 0x040A,
        ClientErrorAttributesOrValuesNotSupported = 0x040B,
        ServerErrorInternalError = 0x0500,
        ServerErrorOperationNotSupported = 0x0501,
        ServerErrorServiceUnavailable = 0x0502,
        ServerErrorNotAcceptingJobs = 0x0506,
        ServerErrorPrinterIsDeactivated = 0x050A,
    }

    /// <summary>Values of job-state, RFC 8011 section 5.3.7.</summary>
    public enum IppJobState
    {
        /// <summary>
        /// These numbers match the job-state enum values a printer returns.
        /// </summary>
        Pending = 3,
        PendingHeld = 4,
        Processing = 5,
        ProcessingStopped = 6,
        Canceled = 7,
        Aborted = 8,
        Completed = 9,
    }

    /// <summary>Operation ids of RFC 8011 and CUPS.</summary>
    public enum IppOperation : ushort
    {
        /// <summary>
        /// These numbers are written as the operation-id in the request header. Codes from 0x4000
        /// up are vendor operations, and CupsGetPrinters is the one CUPS defines.
        /// </summary>
        PrintJob = 0x0002,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetPrinterAttributes = 0x000B,
        CupsGetPrinters = 0x4002,
    }

    /// <summary>
    /// A named attribute within a group, with its values in order. The encoder writes the name only
    /// before the first value.
    /// </summary>
    public class IppAttribute
    {
        /// <summary>An attribute with one value, given as a CLR value (int, bool, string) or an <see cref="IIppAttributeValue"/>.</summary>
        public IppAttribute(IppAttributeTag groupTag, IppAttributeTag valueTag, string name, object value)
            : this(groupTag, name, ToValue(valueTag, value))
        {
        }

        /// <summary>
        /// The params array is kept as given.
        /// </summary>
        public IppAttribute(IppAttributeTag groupTag, string name, params IIppAttributeValue[] values)
        {
            GroupTag = groupTag;
            Name = name;
            Values = values;
        }

        public IppAttributeTag GroupTag { get; }

        public string Name { get; }

        public IIppAttributeValue[] Values { get; }

        /// <summary>
        /// Returns the first value of type T, or null when none matches. Keyword values are also
        /// StringValue, so GetSingleValue&lt;StringValue&gt; finds them.
        /// </summary>
        public T GetSingleValue<T>() where T : IIppAttributeValue => Values.OfType<T>().FirstOrDefault();

        public IEnumerable<T> GetValues<T>() where T : IIppAttributeValue => Values.OfType<T>();

        /// <summary>
        /// The valueTag matters only for int and string. For example, 3 with Enum gives Integer(3,
        /// Enum), and "a4" with Keyword gives a Keyword. Any other string tag gives a StringValue
        /// with that tag. A null or unsupported value throws ArgumentException.
        /// </summary>
        private static IIppAttributeValue ToValue(IppAttributeTag tag, object value) => value switch
        {
            IIppAttributeValue ippValue => ippValue,
            int number => new Integer(number, tag),
            bool flag => new BooleanValue(flag),
            string text when tag == IppAttributeTag.Keyword => new Keyword(text),
            string text => new StringValue(tag, text),
            _ => throw new ArgumentException($"No IPP encoding of {value?.GetType().Name} as {tag}.", nameof(value)),
        };
    }

    /// <summary>One group of attributes, such as a printer's or a job's.</summary>
    public class IppAttributeCollection : IEnumerable<IppAttribute>
    {
        /// <summary>
        /// Attributes are copied once from the constructor's sequence, and duplicate names are
        /// kept.
        /// </summary>
        private readonly List<IppAttribute> _attributes;

        public IppAttributeCollection(IEnumerable<IppAttribute> attributes)
        {
            _attributes = attributes.ToList();
        }

        /// <summary>
        /// Matches names exactly and returns the first match, or null when the name is absent.
        /// </summary>
        public IppAttribute this[string name] => _attributes.FirstOrDefault(attribute => attribute.Name == name);

        public IEnumerator<IppAttribute> GetEnumerator() => _attributes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An IPP answer with an error status (0x0400 and above), or an HTTP 401.</summary>
    public class IppResponseException : Exception
    {
        public IppResponseException(IppStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public IppStatusCode StatusCode { get; }
    }
}

namespace Evritro.Printing.Ipp.Attribute
{
    using Evritro.Printing.Ipp.Attribute.Value;

    /// <summary>An attribute whose one value is a collection of the given members.</summary>
    public class Collection : IppAttribute
    {
        /// <summary>
        /// Cast and ToArray run at construction, so a member that is not a MemberName throws
        /// InvalidCastException there.
        /// </summary>
        public Collection(IppAttributeTag groupTag, string name, IIppAttributeValue[] members)
            : base(groupTag, name, new CollectionValue(members.Cast<MemberName>().ToArray()))
        {
        }
    }

    /// <summary>A member of a collection value: its name and its values.</summary>
    public class MemberName : IIppAttributeValue
    {
        public MemberName(IppAttributeTag groupTag, string name, params IIppAttributeValue[] values)
        {
            GroupTag = groupTag;
            Name = name;
            Values = values;
        }

        /// <summary>
        /// The encoder writes a member's name under this tag, followed by its values.
        /// </summary>
        public IppAttributeTag Tag => IppAttributeTag.MemberAttrName;

        /// <summary>The group of the attribute that holds the collection.</summary>
        public IppAttributeTag GroupTag { get; }

        public string Name { get; }

        public IIppAttributeValue[] Values { get; }
    }
}

namespace Evritro.Printing.Ipp.Attribute.Value
{
    using Evritro.Printing.Ipp.Attribute;

    public interface IIppAttributeValue
    {
        IppAttributeTag Tag { get; }
    }

    /// <summary>An integer or enum value.</summary>
    public class Integer : IIppAttributeValue
    {
        /// <summary>
        /// The tag defaults to Integer. Pass Enum for enum-typed attributes; the tag is not checked
        /// against anything.
        /// </summary>
        public Integer(int value, IppAttributeTag tag = IppAttributeTag.Integer)
        {
            Value = value;
            Tag = tag;
        }

        public IppAttributeTag Tag { get; }

        public int Value { get; }
    }

    public class BooleanValue : IIppAttributeValue
    {
        public BooleanValue(bool value) => Value = value;

        public IppAttributeTag Tag => IppAttributeTag.Boolean;

        public bool Value { get; }
    }

    /// <summary>A text, name, keyword, uri, charset, language or MIME type value; texts and names may carry a language.</summary>
    public class StringValue : IIppAttributeValue
    {
        /// <summary>
        /// A null language selects the without-language encoding. Payload picks the nested form
        /// whenever Language is set.
        /// </summary>
        public StringValue(IppAttributeTag tag, string value, string language = null)
        {
            Tag = tag;
            Value = value;
            Language = language;
        }

        public IppAttributeTag Tag { get; }

        public string Value { get; }

        public string Language { get; }
    }

    /// <summary>
    /// A subclass, so DecodeResponse and ToValue can give keyword values their own type.
    /// </summary>
    public class Keyword : StringValue
    {
        public Keyword(string value) : base(IppAttributeTag.Keyword, value)
        {
        }
    }

    public class OctetString : IIppAttributeValue
    {
        public OctetString(byte[] value) => Value = value;

        public IppAttributeTag Tag => IppAttributeTag.OctetString;

        public byte[] Value { get; }
    }

    public class DateTimeValue : IIppAttributeValue
    {
        public DateTimeValue(DateTimeOffset value) => Value = value;

        public IppAttributeTag Tag => IppAttributeTag.DateTime;

        public DateTimeOffset Value { get; }
    }

    public class Resolution : IIppAttributeValue
    {
        public Resolution(int crossFeedResolution, int feedResolution, byte units)
        {
            CrossFeedResolution = crossFeedResolution;
            FeedResolution = feedResolution;
            Units = units;
        }

        public IppAttributeTag Tag => IppAttributeTag.Resolution;

        public int CrossFeedResolution { get; }

        public int FeedResolution { get; }

        /// <summary>3 for dots per inch, 4 for dots per centimetre.</summary>
        public byte Units { get; }
    }

    public class RangeOfInteger : IIppAttributeValue
    {
        public RangeOfInteger(int lower, int upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public IppAttributeTag Tag => IppAttributeTag.RangeOfInteger;

        public int Lower { get; }

        public int Upper { get; }
    }

    /// <summary>An out-of-band value: unsupported, unknown or no-value.</summary>
    public class OutOfBand : IIppAttributeValue
    {
        /// <summary>
        /// The tag says which kind of out-of-band value this is, such as NoValue. Its encoded
        /// payload is empty.
        /// </summary>
        public OutOfBand(IppAttributeTag tag) => Tag = tag;

        public IppAttributeTag Tag { get; }
    }

    public class CollectionValue : IIppAttributeValue
    {
        /// <summary>
        /// Encoded as begCollection, then each member's name and values in order, then
        /// endCollection.
        /// </summary>
        public CollectionValue(MemberName[] members) => Members = members;

        public IppAttributeTag Tag => IppAttributeTag.BegCollection;

        public MemberName[] Members { get; }
    }
}
