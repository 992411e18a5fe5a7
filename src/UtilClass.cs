/*
 * Carries, as a string, the source of the Util class that is compiled with the generated
 * serializers to write and read 7-bit length prefixes.
 */
namespace Serialization
{
    class UtilClass
    {
        /// <summary>
        /// Prefixes hold seven bits per byte, low bits first, with the top bit set on all but the
        /// last byte. For 300, Get7BitEncodedSize gives 2 and the bytes are 0xAC, 0x02; reading
        /// adds 44 and 2 shifted by 7, giving 300. Negative values take 5 bytes, and
        /// Read7BitEncodedInt throws FormatException if no end byte comes within 5.
        /// </summary>
        public const string CLASS = @"
using System.IO;
using System;
public static class Util
{
    public const string NULL_ENCODING_NAME = ""null"";
    public const int FIVE_BYTES_ENCODED = 268435456;
    public const int FOUR_BYTES_ENCODED = 2097152;
    public const int THREE_BYTES_ENCODED = 16384;
    public const int TWO_BYTES_ENCODED = 128;

    public static int Get7BitEncodedSize(int length)
    {
        if (length < 0 || length >= FIVE_BYTES_ENCODED)
            return 5;
        if (length >= FOUR_BYTES_ENCODED)
            return 4;
        if (length >= THREE_BYTES_ENCODED)
            return 3;
        if (length >= TWO_BYTES_ENCODED)
            return 2;
        return 1;
    }

    public static byte[] Get7BitEncodedFromInt(int value)
    {
        uint remaining;
        byte[] buffer = new byte[Get7BitEncodedSize(value)];
        int index = 0;
        for (remaining = (uint)value; remaining >= 128u; remaining >>= 7)
        {
            buffer[index++] = (byte)(remaining | 128u);
        }
        buffer[index++] = (byte)remaining;
        return buffer;
    }

    public static int Read7BitEncodedInt(this BinaryReader br)
    {
        int value = 0;
        int shift = 0;
        while (shift != 35)
        {
            byte b = br.ReadByte();
            value |= (b & 127) << shift;
            shift += 7;
            if ((b & 128) == 0)
            {
                return value;
            }
        }
        throw new FormatException(""Can not read 7 Bit encoded int near offset "" + br.BaseStream.Position);
    }
}";
    }
}
