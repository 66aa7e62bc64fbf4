/*
 * Round-trips IPP encoding. One Print-Job request holding every value kind, nested collections
 * included, is encoded and read back with DecodeResponse, and a message cut short is checked to be
 * rejected. Slice picks one attribute's raw bytes out of the encoded message.
 */
using System;
using System.IO;
using System.Linq;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Standard.Operation;
using Xunit;

namespace SppMobile.Tests
{
    public class IppEncodingTests
    {
        [Fact]
        public void EveryValueKindRoundTrips()
        {
            const IppAttributeTag job = IppAttributeTag.Job;
            // The offset with minutes and the 500 ms part check that the offset minutes and the
            // sub-second time survive the round trip.
            var date = new DateTimeOffset(2026, 12, 11, 8, 30, 15, 500, new TimeSpan(-5, -30, 0));
            var request = new IppAttribute[]
            {
                new(job, IppAttributeTag.Integer, "copies", 2),
                new RequestingUserName("alice"),
                new(IppAttributeTag.Operation, "requested-attributes", new Keyword("job-id"), new Keyword("job-state")),
                new(job, "job-state", new Integer(9, IppAttributeTag.Enum)),
                new(job, IppAttributeTag.Boolean, "flag", true),
                new(job, "resolution", new Resolution(600, 300, 3)),
                new(job, "range", new RangeOfInteger(1, 5)),
                new(job, "when", new DateTimeValue(date)),
                new(job, "blob", new OctetString(new byte[] { 1, 2, 3 })),
                new(job, "title", new StringValue(IppAttributeTag.TextWithLanguage, "Grüezi", "de-CH")),
                new(job, "none", new OutOfBand(IppAttributeTag.NoValue)),
                new Collection(job, "media-col", new IIppAttributeValue[]
                {
                    new MemberName(job, "media-size", new CollectionValue(new[]
                    {
                        new MemberName(job, "x-dimension", new Integer(21000)),
                        new MemberName(job, "y-dimension", new Integer(29700)),
                    })),
                    new MemberName(job, "media-type", new Keyword("stationery"), new Keyword("labels")),
                }),
            };

            var bytes = IppEncoding.EncodeRequest(IppOperation.PrintJob, 7, request);

            // The header is version 1.1, operation 0x0002 (Print-Job), request id 7 in four
            // big-endian bytes, then 0x01 opening the operation group, even though the first
            // attribute given is a job attribute.
            Assert.Equal(new byte[] { 1, 1, 0, 2, 0, 0, 0, 7, 1 }, bytes[..9]);
            // A single attribute on the wire: tag 0x21 (integer), a two-byte name length of 6, the
            // name, a two-byte value length of 4, then the value 2.
            Assert.Equal(new byte[] { 0x21, 0, 6, (byte)'c', (byte)'o', (byte)'p', (byte)'i', (byte)'e', (byte)'s', 0, 4, 0, 0, 0, 2 },
                Slice(bytes, "copies"));
            // DecodeResponse can read the request because the header has the same layout, with the
            // operation field read as a status code.
            var groups = IppEncoding.DecodeResponse(bytes).Groups;
            // copies was listed before the operation attributes, yet the operation group is
            // decoded first, so the encoder orders the groups.
            Assert.Equal(new[] { IppAttributeTag.Operation, IppAttributeTag.Job }, groups.Select(g => g.Tag));
            var operation = groups[0].Attributes;
            Assert.Equal("alice", operation["requesting-user-name"].GetSingleValue<StringValue>().Value);
            Assert.Equal(new[] { "job-id", "job-state" }, operation["requested-attributes"].GetValues<Keyword>().Select(k => k.Value));
            var decoded = groups[1].Attributes;
            // job-state keeps its enum tag on decoding instead of becoming a plain integer.
            Assert.Equal((9, IppAttributeTag.Enum), (decoded["job-state"].GetSingleValue<Integer>().Value, decoded["job-state"].Values[0].Tag));
            Assert.True(decoded["flag"].GetSingleValue<BooleanValue>().Value);
            var resolution = decoded["resolution"].GetSingleValue<Resolution>();
            Assert.Equal((600, 300, (byte)3), (resolution.CrossFeedResolution, resolution.FeedResolution, resolution.Units));
            var range = decoded["range"].GetSingleValue<RangeOfInteger>();
            Assert.Equal((1, 5), (range.Lower, range.Upper));
            Assert.Equal(date, decoded["when"].GetSingleValue<DateTimeValue>().Value);
            Assert.Equal(new byte[] { 1, 2, 3 }, decoded["blob"].GetSingleValue<OctetString>().Value);
            var title = decoded["title"].GetSingleValue<StringValue>();
            Assert.Equal(("Grüezi", "de-CH", IppAttributeTag.TextWithLanguage), (title.Value, title.Language, title.Tag));
            Assert.Equal(IppAttributeTag.NoValue, decoded["none"].GetSingleValue<OutOfBand>().Tag);
            var members = decoded["media-col"].GetSingleValue<CollectionValue>().Members;
            Assert.Equal(new[] { "media-size", "media-type" }, members.Select(m => m.Name));
            var size = ((CollectionValue)members[0].Values.Single()).Members;
            Assert.Equal(new[] { ("x-dimension", 21000), ("y-dimension", 29700) }, size.Select(m => (m.Name, ((Integer)m.Values.Single()).Value)));
            Assert.Equal(new[] { "stationery", "labels" }, members[1].Values.Cast<Keyword>().Select(k => k.Value));
        }

        [Fact]
        public void TruncatedAnswerIsRejected()
        {
            var bytes = IppEncoding.EncodeRequest(IppOperation.GetPrinterAttributes, 1, new[] { new RequestingUserName("alice") });

            // Dropping the last four bytes removes the end-of-attributes tag and cuts into the
            // user name's value.
            Assert.Throws<InvalidDataException>(() => IppEncoding.DecodeResponse(bytes[..^4]));
        }

        /// <summary>
        /// Finds the first position where the name begins three bytes later, after a tag byte and a
        /// two-byte length, and returns from the tag through a four-byte value: 1 + 2 + name + 2 +
        /// 4 bytes.
        /// </summary>
        private static byte[] Slice(byte[] bytes, string name)
        {
            var start = Enumerable.Range(0, bytes.Length).First(i => bytes.Skip(i + 3).Take(name.Length).SequenceEqual(name.Select(c => (byte)c)));
            return bytes[start..(start + 3 + name.Length + 6)];
        }
    }
}
