/*
 * Record types for the factory tests. They cover both selection modes (attribute-only and all
 * public properties), enums of several widths, fixed and length-prefixed slots, a record-wide
 * string encoding and per-slot custom converters.
 */
using System.Linq;
using System.Text;
using Serialization;

namespace Serialization.Tests
{
    public enum Kind : short
    {
        A = 1,
        /// <summary>
        /// 0x0203 in a two-byte enum is written little-endian as 03-02.
        /// </summary>
        B = 0x0203
    }

    public enum Size
    {
        S = 1,
        /// <summary>
        /// 300 needs more than a byte, so the int-sized slot shows 2C-01-00-00.
        /// </summary>
        L = 300
    }

    [SerializableObject]
    public class Order
    {
        [SerializableElement]
        public int Id { get; set; }
        [SerializableElement]
        public Kind Kind { get; set; }
        [SerializableElement]
        public bool Paid { get; set; }
        /// <summary>
        /// This property is marked but ignored, and Unmarked below has no attribute. In
        /// attribute-only mode neither is written, and deserializing leaves both as they were.
        /// </summary>
        [SerializableElement(SerializeAction = SerializeAction.Ignore)]
        public int Skipped { get; set; }
        public int Unmarked { get; set; }
        [SerializableElement(DynamicLength = true)]
        public string Note { get; set; }
        [SerializableElement(DynamicLength = true)]
        public byte[] Data { get; set; }
        [SerializableElement(FixedLength = 3)]
        public byte[] Tag { get; set; }
        [SerializableElement(FixedLength = 8)]
        public string Code { get; set; }
    }

    [SerializableObject(SerializedElements.All)]
    public class Reading
    {
        public int Sensor { get; set; }
        public bool Ok { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// In All mode an attribute still sets the slot's options, while unmarked strings and
        /// arrays such as Label and Raw get a length prefix.
        /// </summary>
        [SerializableElement(FixedLength = 4)]
        public string Unit { get; set; }
        [SerializableElement(SerializeAction = SerializeAction.Ignore)]
        public int Skipped { get; set; }
        public byte[] Raw { get; set; }
    }

    [SerializableObject(SerializedElements.All)]
    public class Stock
    {
        public Size Size { get; set; }
        public int Count { get; set; }
    }

    [SerializableObject(EncodingName = "utf-16")]
    public class Message
    {
        [SerializableElement(DynamicLength = true)]
        public string Text { get; set; }
        [SerializableElement]
        public int N { get; set; }
    }

    [SerializableObject]
    public class Custom
    {
        /// <summary>
        /// Upper's output is cut to four bytes, so "abcdef" is stored as ABCD and read back as
        /// abcd.
        /// </summary>
        [SerializableElement(FixedLength = 4, CustomSerializerType = typeof(Upper))]
        public string Short { get; set; }
        [SerializableElement(DynamicLength = true, CustomSerializerType = typeof(Reverse))]
        public byte[] Data { get; set; }
        /// <summary>
        /// The converter runs before padding: { 7, 8 } becomes 08-07-00, and reversing the whole
        /// slot on read gives { 0, 7, 8 }.
        /// </summary>
        [SerializableElement(FixedLength = 3, CustomSerializerType = typeof(Reverse))]
        public byte[] Fixed { get; set; }
    }

    public class Unmarked
    {
        public int Id { get; set; }
    }

    public static class Upper
    {
        /// <summary>
        /// This always uses ASCII, whatever encoding the record names.
        /// </summary>
        public static byte[] Serialize(string s)
        {
            return Encoding.ASCII.GetBytes(s.ToUpperInvariant());
        }

        public static string Deserialize(byte[] b)
        {
            return Encoding.ASCII.GetString(b).ToLowerInvariant();
        }
    }

    public static class Reverse
    {
        public static byte[] Serialize(byte[] b)
        {
            return b.Reverse().ToArray();
        }

        public static byte[] Deserialize(byte[] b)
        {
            return b.Reverse().ToArray();
        }
    }
}
