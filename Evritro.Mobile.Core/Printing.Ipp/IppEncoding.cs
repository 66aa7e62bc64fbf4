/*
 * Turns IPP messages into bytes and back. EncodeRequest writes a fixed header, then attributes
 * grouped under delimiter tags, then the end tag. DecodeResponse walks a forward-only Reader over
 * the bytes. A tag below 0x10 closes the current group, and a value with an empty name adds to the
 * attribute before it. Collections are read recursively through ReadValue and ReadCollection.
 * Every multi-byte number is big-endian, and every name and value is preceded by a two-byte
 * length.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;

namespace Evritro.Printing.Ipp
{
    /// <summary>An IPP answer: its status and its attribute groups in order.</summary>
    public class IppResponse
    {
        public IppStatusCode StatusCode { get; init; }

        /// <summary>
        /// Holds one entry per group delimiter in the answer, in wire order, so the same group tag
        /// can appear several times.
        /// </summary>
        public List<(IppAttributeTag Tag, IppAttributeCollection Attributes)> Groups { get; } = new();
    }

    /// <summary>The binary encoding of IPP/1.1 messages (RFC 8010).</summary>
    public static class IppEncoding
    {
        /// <summary>Encodes a request; the attributes go out grouped by their group tag, in the order given within a group.</summary>
        public static byte[] EncodeRequest(IppOperation operation, int requestId, IEnumerable<IppAttribute> attributes)
        {
            var stream = new MemoryStream();
            // The version-number is 1.1, written as major byte 1 and minor byte 1.
            stream.Write(new byte[] { 1, 1 });
            // The operation-id is two bytes, high byte first; GetPrinterAttributes (0x000B) writes
            // 00 0B.
            WriteInt16(stream, (ushort)operation);
            WriteInt32(stream, requestId);

            IppAttributeTag? group = null;
            // OrderBy is stable, so attributes keep the caller's order within a group. Groups go
            // out in ascending tag value: operation 0x01, then job 0x02, then printer 0x04.
            foreach (var attribute in attributes.OrderBy(attribute => attribute.GroupTag))
            {
                // A delimiter is written only when the group changes, so after sorting each group
                // tag appears once.
                if (attribute.GroupTag != group)
                {
                    group = attribute.GroupTag;
                    stream.WriteByte((byte)attribute.GroupTag);
                }

                for (var index = 0; index < attribute.Values.Length; index++)
                {
                    // Only the first value carries the name. Later values use an empty name, which
                    // DecodeResponse folds back into the same attribute. An attribute with no
                    // values writes no bytes of its own.
                    WriteValue(stream, index == 0 ? attribute.Name : "", attribute.Values[index]);
                }
            }

            // The end-of-attributes tag 0x03 closes the last group.
            stream.WriteByte((byte)IppAttributeTag.End);
            return stream.ToArray();
        }

        public static IppResponse DecodeResponse(byte[] data)
        {
            var reader = new Reader(data);
            reader.Take(2); // version-number
            // The status is read as an unsigned 16-bit number and cast, so a code missing from
            // IppStatusCode is still kept as its number.
            var response = new IppResponse { StatusCode = (IppStatusCode)reader.Int16() };
            reader.Int32(); // request-id

            // Holds the current group's attributes and stays null until the first delimiter tag.
            List<(string Name, List<IIppAttributeValue> Values)> attributes = null;
            IppAttributeTag groupTag = 0;
            while (true)
            {
                var tag = (IppAttributeTag)reader.Byte();
                // Tags 0x00 to 0x0F are delimiters. Every value tag is 0x10 or higher.
                if ((byte)tag < 0x10)
                {
                    if (attributes != null)
                    {
                        var group = groupTag;
                        // The collection's constructor calls ToList, so the group's attributes are
                        // built here, before groupTag or the list changes.
                        response.Groups.Add((group, new IppAttributeCollection(attributes.Select(a => new IppAttribute(group, a.Name, a.Values.ToArray())))));
                    }

                    // The end tag returns only after the last group has been flushed. A message
                    // with no end tag runs out of bytes, and Reader throws InvalidDataException.
                    if (tag == IppAttributeTag.End)
                    {
                        return response;
                    }

                    // Any other delimiter starts a new group, such as a further printer group
                    // after the first.
                    groupTag = tag;
                    attributes = new();
                    continue;
                }

                var name = reader.String();
                var value = ReadValue(reader, tag, groupTag);
                // An empty name marks an additional value of the attribute that came just before.
                if (name.Length == 0)
                {
                    attributes[^1].Values.Add(value);
                }
                else
                {
                    attributes.Add((name, new List<IIppAttributeValue> { value }));
                }
            }
        }

        private static IIppAttributeValue ReadValue(Reader reader, IppAttributeTag tag, IppAttributeTag groupTag)
        {
            // The length-prefixed value is consumed for every tag, so the cursor moves past
            // out-of-band values even though their bytes are not used.
            var value = reader.Take(reader.Int16());
            switch (tag)
            {
                case IppAttributeTag.UnsupportedValue or IppAttributeTag.Unknown or IppAttributeTag.NoValue:
                    return new OutOfBand(tag);
                case IppAttributeTag.Integer or IppAttributeTag.Enum:
                    // Integer and enum values are four bytes. The tag is kept so an enum stays an
                    // enum if it is encoded again.
                    return new Integer(BinaryPrimitives.ReadInt32BigEndian(value), tag);
                case IppAttributeTag.Boolean:
                    // Any nonzero byte is read as true.
                    return new BooleanValue(value[0] != 0);
                case IppAttributeTag.OctetString:
                    return new OctetString(value);
                case IppAttributeTag.DateTime:
                    // The 11-byte date holds year (2 bytes), month, day, hour, minute, second,
                    // deci-second, a '+' or '-' sign, then hours and minutes from UTC. For
                    // example, sign '-' with hours 5 and minutes 0 gives -05:00, and deci-second 7
                    // becomes 700 ms.
                    var offset = new TimeSpan(value[9], value[10], 0) * (value[8] == '-' ? -1 : 1);
                    return new DateTimeValue(new DateTimeOffset(BinaryPrimitives.ReadUInt16BigEndian(value), value[2], value[3],
                        value[4], value[5], value[6], value[7] * 100, offset));
                case IppAttributeTag.Resolution:
                    // Resolution is nine bytes: cross-feed (4), feed (4), then the units byte.
                    return new Resolution(BinaryPrimitives.ReadInt32BigEndian(value), BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(4)), value[8]);
                case IppAttributeTag.RangeOfInteger:
                    return new RangeOfInteger(BinaryPrimitives.ReadInt32BigEndian(value), BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(4)));
                case IppAttributeTag.TextWithLanguage or IppAttributeTag.NameWithLanguage:
                    // A with-language value nests two length-prefixed strings, language first then
                    // text. The inner Reader sees only these value bytes.
                    var inner = new Reader(value);
                    var language = inner.String();
                    return new StringValue(tag, inner.String(), language);
                case IppAttributeTag.Keyword:
                    return new Keyword(Encoding.UTF8.GetString(value));
                case IppAttributeTag.BegCollection:
                    // The begCollection value read above is discarded. Members follow as separate
                    // tags in the outer stream, so the outer reader is passed on.
                    return ReadCollection(reader, groupTag);
                default:
                    // Any other tag, including one missing from the enum, becomes a UTF-8
                    // StringValue that keeps its raw tag.
                    return new StringValue(tag, Encoding.UTF8.GetString(value));
            }
        }

        private static CollectionValue ReadCollection(Reader reader, IppAttributeTag groupTag)
        {
            var members = new List<(string Name, List<IIppAttributeValue> Values)>();
            while (true)
            {
                var tag = (IppAttributeTag)reader.Byte();
                reader.String(); // members have an empty name
                if (tag == IppAttributeTag.EndCollection)
                {
                    // The endCollection tag's value is skipped so the cursor lands on the next
                    // attribute.
                    reader.Take(reader.Int16());
                    // Members take the group tag of the attribute that holds the collection.
                    return new CollectionValue(members.Select(m => new MemberName(groupTag, m.Name, m.Values.ToArray())).ToArray());
                }

                if (tag == IppAttributeTag.MemberAttrName)
                {
                    // The value of a memberAttrName is the member's name. Value tags that follow
                    // add to that member until the next memberAttrName.
                    members.Add((reader.String(), new List<IIppAttributeValue>()));
                }
                else
                {
                    // A nested begCollection here recurses through ReadValue into ReadCollection.
                    members[^1].Values.Add(ReadValue(reader, tag, groupTag));
                }
            }
        }

        private static void WriteValue(Stream stream, string name, IIppAttributeValue value)
        {
            stream.WriteByte((byte)value.Tag);
            WriteBytes(stream, Encoding.UTF8.GetBytes(name));
            if (value is CollectionValue collection)
            {
                // The begCollection value is empty (length 0), which is what ReadCollection's
                // caller skips.
                WriteInt16(stream, 0);
                foreach (var member in collection.Members)
                {
                    // Each member's name goes out as a memberAttrName value with an empty
                    // attribute name, matching what ReadCollection expects.
                    WriteValue(stream, "", new StringValue(IppAttributeTag.MemberAttrName, member.Name));
                    foreach (var memberValue in member.Values)
                    {
                        WriteValue(stream, "", memberValue);
                    }
                }

                // The five bytes are the endCollection tag, a zero name length and a zero value
                // length.
                stream.Write(new byte[] { (byte)IppAttributeTag.EndCollection, 0, 0, 0, 0 });
                return;
            }

            WriteBytes(stream, Payload(value));
        }

        private static byte[] Payload(IIppAttributeValue value)
        {
            var stream = new MemoryStream();
            switch (value)
            {
                case Integer number:
                    WriteInt32(stream, number.Value);
                    break;
                case BooleanValue flag:
                    stream.WriteByte(flag.Value ? (byte)1 : (byte)0);
                    break;
                // The with-language form nests two length-prefixed strings, and WriteValue then
                // prefixes their total length. For example, "en" and "Hi" give 00 02 e n 00 02 H
                // i, and the whole is prefixed with 00 08.
                case StringValue { Language: not null } text:
                    WriteBytes(stream, Encoding.UTF8.GetBytes(text.Language));
                    WriteBytes(stream, Encoding.UTF8.GetBytes(text.Value));
                    break;
                // A Keyword is a StringValue, so keywords match this case.
                case StringValue text:
                    stream.Write(Encoding.UTF8.GetBytes(text.Value));
                    break;
                case OctetString octets:
                    stream.Write(octets.Value);
                    break;
                case DateTimeValue date:
                    var d = date.Value;
                    WriteInt16(stream, (ushort)d.Year);
                    // Dividing milliseconds by 100 truncates to deci-seconds, so 750 ms is written
                    // as 7. The offset goes out as a sign byte followed by absolute hours and
                    // minutes.
                    stream.Write(new[] { (byte)d.Month, (byte)d.Day, (byte)d.Hour, (byte)d.Minute, (byte)d.Second, (byte)(d.Millisecond / 100),
                        (byte)(d.Offset < TimeSpan.Zero ? '-' : '+'), (byte)Math.Abs(d.Offset.Hours), (byte)Math.Abs(d.Offset.Minutes) });
                    break;
                case Resolution resolution:
                    WriteInt32(stream, resolution.CrossFeedResolution);
                    WriteInt32(stream, resolution.FeedResolution);
                    stream.WriteByte(resolution.Units);
                    break;
                case RangeOfInteger range:
                    WriteInt32(stream, range.Lower);
                    WriteInt32(stream, range.Upper);
                    break;
                // Out-of-band values carry an empty payload.
                case OutOfBand:
                    break;
                default:
                    // Any other value type is rejected, such as a MemberName used outside a
                    // collection.
                    throw new ArgumentException($"No IPP encoding of {value.GetType().Name}.", nameof(value));
            }

            return stream.ToArray();
        }

        private static void WriteBytes(Stream stream, byte[] bytes)
        {
            // Writes a two-byte big-endian length, then the bytes.
            WriteInt16(stream, (ushort)bytes.Length);
            stream.Write(bytes);
        }

        /// <summary>
        /// Writes the high byte first, so 0x1234 becomes 12 34.
        /// </summary>
        private static void WriteInt16(Stream stream, ushort value) => stream.Write(new[] { (byte)(value >> 8), (byte)value });

        private static void WriteInt32(Stream stream, int value)
        {
            // The high half goes out first, so -1 becomes FF FF FF FF.
            WriteInt16(stream, (ushort)(value >> 16));
            WriteInt16(stream, (ushort)value);
        }

        /// <summary>
        /// A forward-only cursor over a byte array. Every read goes through Take, which checks the
        /// bounds.
        /// </summary>
        private class Reader
        {
            private readonly byte[] _data;
            private int _position;

            public Reader(byte[] data) => _data = data;

            public byte[] Take(int count)
            {
                if (_position + count > _data.Length)
                {
                    throw new InvalidDataException("The IPP message ends early.");
                }

                // Copies the bytes, so a returned array does not share storage with the message.
                var bytes = _data.AsSpan(_position, count).ToArray();
                _position += count;
                return bytes;
            }

            public byte Byte() => Take(1)[0];

            public ushort Int16() => BinaryPrimitives.ReadUInt16BigEndian(Take(2));

            public int Int32() => BinaryPrimitives.ReadInt32BigEndian(Take(4));

            /// <summary>
            /// Reads a two-byte length, then that many bytes as UTF-8.
            /// </summary>
            public string String() => Encoding.UTF8.GetString(Take(Int16()));
        }
    }
}
