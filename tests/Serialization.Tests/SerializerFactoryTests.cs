/*
 * Exercises the generated binary serializers end to end. A factory compiled once from this
 * assembly's marked records supplies per-type serializers, and each is round-tripped against exact
 * byte layouts covering field order, enum widths, fixed and length-prefixed slots, encodings and
 * custom converters. Other tests check the compiled dll and dumped sources, the fallback when the
 * dump folder cannot be made, and the error for an unsupported attribute use.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Xunit;

namespace Serialization.Tests
{
    public class SerializerFactoryTests
    {
        // Every factory compiles all marked types of this assembly, so one is shared.
        static SerializerFactory s_Factory = CreateFactory();

        static SerializerFactory CreateFactory()
        {
            var factory = new SerializerFactory(Language.Binary, "TestSerializers", typeof(Order).Assembly);
            factory.DumpFiles = true;
            factory.Initialize();
            return factory;
        }

        /// <summary>
        /// Parses dash-separated hex pairs, the format BitConverter.ToString prints, so expected
        /// layouts read like printed output.
        /// </summary>
        static byte[] Bytes(string hex)
        {
            return hex.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        [Fact]
        public void Initialize_CompilesOneSerializerClassPerMarkedTypeIntoResultDll()
        {
            BinarySerializer<Order> serializer = s_Factory.GetBinarySerializer<Order>();

            Assert.True(File.Exists("TestSerializers.dll"));
            // Serialize and Deserialize are delegates whose methods live in the generated class
            // named after the record type.
            Assert.Equal("Order_Serializer", serializer.Serialize.Method.DeclaringType.Name);
            Assert.Equal("Order_Serializer", serializer.Deserialize.Method.DeclaringType.Name);
        }

        [Fact]
        public void AttributeOnly_WritesMarkedSlotsInOrderAndLeavesTheRestAsTheyWere()
        {
            var serializer = s_Factory.GetBinarySerializer<Order>();
            var order = new Order { Id = 1, Kind = Kind.B, Paid = true, Skipped = 9, Unmarked = 9, Note = "hi", Data = new byte[] { 1, 2 }, Tag = new byte[] { 7 }, Code = "AB" };

            byte[] bytes = serializer.Serialize(order);
            // Skipped and Unmarked are preset to values the serializer must leave alone.
            var read = new Order { Skipped = 5, Unmarked = 6 };
            serializer.Deserialize(read, bytes);

            // The enum is a short; the record ends with the 8-byte Code slot, zero-padded.
            Assert.Equal(Bytes("01-00-00-00-03-02-01-02-68-69-02-01-02-07-00-00-41-42-00-00-00-00-00-00"), bytes);
            Assert.Equal(1, read.Id);
            Assert.Equal(Kind.B, read.Kind);
            Assert.True(read.Paid);
            Assert.Equal("hi", read.Note);
            Assert.Equal(new byte[] { 1, 2 }, read.Data);
            Assert.Equal(5, read.Skipped);
            Assert.Equal(6, read.Unmarked);
        }

        [Fact]
        public void FixedSlot_PadsShorterAndCutsLongerValues()
        {
            var serializer = s_Factory.GetBinarySerializer<Order>();
            var read = new Order();

            serializer.Deserialize(read, serializer.Serialize(new Order { Note = "", Data = new byte[0], Tag = new byte[] { 7 }, Code = "AB" }));
            // A byte array keeps its padding zeros on read, while the zero-padded Code string
            // comes back as "AB".
            Assert.Equal(new byte[] { 7, 0, 0 }, read.Tag);
            Assert.Equal("AB", read.Code);

            byte[] bytes = serializer.Serialize(new Order { Note = "", Data = new byte[0], Tag = new byte[] { 1, 2, 3, 4, 5 }, Code = "ABCDEFGHIJ" });
            serializer.Deserialize(read, bytes);
            // 4 (Id) + 2 (Kind) + 1 (Paid) + 1 + 1 (zero-length prefixes of Note and Data) + 3
            // (Tag) + 8 (Code) = 20, so the overlong values were cut to their slot widths.
            Assert.Equal(20, bytes.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Tag);
            Assert.Equal("ABCDEFGH", read.Code);
        }

        /// <summary>
        /// The widths step up at 128 and 16384, which matches seven length bits per prefix byte.
        /// 3000000 is above three bytes' limit of 2097151, so it needs four.
        /// </summary>
        [Theory]
        [InlineData(127, 1)]
        [InlineData(128, 2)]
        [InlineData(16384, 3)]
        [InlineData(3000000, 4)]
        public void LengthPrefix_TakesAsManyBytesAsTheLengthNeeds(int length, int prefixWidth)
        {
            var serializer = s_Factory.GetBinarySerializer<Order>();
            // The cast wraps values above 255, so data of any length can be built.
            byte[] data = Enumerable.Range(0, length).Select(i => (byte)i).ToArray();
            var order = new Order { Note = "", Data = data, Tag = new byte[0], Code = "" };

            byte[] bytes = serializer.Serialize(order);
            var read = new Order();
            serializer.Deserialize(read, bytes);

            // 7 is Id, Kind and Paid, 1 is the empty Note's prefix, and 3 and 8 are the empty Tag
            // and Code padded out. For 128 this is 7 + 1 + 2 + 128 + 3 + 8 = 149.
            Assert.Equal(7 + 1 + prefixWidth + length + 3 + 8, bytes.Length);
            Assert.Equal(data, read.Data);
        }

        [Fact]
        public void All_MapsEveryPublicPropertyUnlessIgnored()
        {
            var serializer = s_Factory.GetBinarySerializer<Reading>();
            var reading = new Reading { Sensor = 7, Ok = true, Label = "x", Unit = "kg", Skipped = 9, Raw = new byte[] { 5 } };

            byte[] bytes = serializer.Serialize(reading);
            var read = new Reading { Skipped = 3 };
            serializer.Deserialize(read, bytes);

            // The bytes are Sensor 07-00-00-00, Ok 01, Label 01-78, Unit 6B-67 padded to four, and
            // Raw 01-05. Skipped has no slot.
            Assert.Equal(Bytes("07-00-00-00-01-01-78-6B-67-00-00-01-05"), bytes);
            Assert.Equal(7, read.Sensor);
            Assert.True(read.Ok);
            Assert.Equal("x", read.Label);
            Assert.Equal("kg", read.Unit);
            Assert.Equal(new byte[] { 5 }, read.Raw);
            Assert.Equal(3, read.Skipped);
        }

        [Fact]
        public void All_SizesAnEnumByItsUnderlyingType()
        {
            var serializer = s_Factory.GetBinarySerializer<Stock>();

            byte[] bytes = serializer.Serialize(new Stock { Size = Size.L, Count = 2 });
            var read = new Stock();
            serializer.Deserialize(read, bytes);

            // Size.L is 300, or 0x12C, written as a four-byte int.
            Assert.Equal(Bytes("2C-01-00-00-02-00-00-00"), bytes);
            Assert.Equal(Size.L, read.Size);
            Assert.Equal(2, read.Count);
        }

        [Fact]
        public void EncodingName_EncodesTheStrings()
        {
            var serializer = s_Factory.GetBinarySerializer<Message>();

            byte[] bytes = serializer.Serialize(new Message { Text = "h\u00e9", N = 1 });
            var read = new Message();
            serializer.Deserialize(read, bytes);

            // The prefix 04 counts bytes, not characters, because UTF-16 gives two little-endian
            // bytes per character.
            Assert.Equal(Bytes("04-68-00-E9-00-01-00-00-00"), bytes);
            Assert.Equal("h\u00e9", read.Text);
            Assert.Equal(1, read.N);
        }

        [Fact]
        public void CustomSerializer_WritesAndReadsStringsAndArraysThroughIt()
        {
            var serializer = s_Factory.GetBinarySerializer<Custom>();

            byte[] bytes = serializer.Serialize(new Custom { Short = "abcdef", Data = new byte[] { 1, 2, 3 }, Fixed = new byte[] { 7, 8 } });
            var read = new Custom();
            serializer.Deserialize(read, bytes);

            // ABCD is Upper's output cut to four bytes, 03-03-02-01 is the length followed by the
            // reversed Data, and 08-07-00 is the reversed Fixed padded to three.
            Assert.Equal(Bytes("41-42-43-44-03-03-02-01-08-07-00"), bytes);
            Assert.Equal("abcd", read.Short);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
            Assert.Equal(new byte[] { 0, 7, 8 }, read.Fixed);
        }

        [Fact]
        public void GetBinarySerializer_ForAnUnmarkedType_ReturnsNull()
        {
            Assert.Null(s_Factory.GetBinarySerializer<Unmarked>());
        }

        [Fact]
        public void DumpFiles_WritesUtilAndOneFilePerType()
        {
            // Dumped sources go to a folder in the current directory named after the serializer
            // assembly.
            string folder = Path.Combine(Environment.CurrentDirectory, "TestSerializers");

            Assert.True(s_Factory.DumpFiles);
            Assert.True(File.Exists(Path.Combine(folder, "Util.cs")));
            Assert.Contains("class Order_Serializer", File.ReadAllText(Path.Combine(folder, "Order.cs")));
        }

        [Fact]
        public void DumpFiles_WhenTheFolderCannotBeMade_IsTurnedOff()
        {
            // A file that already has the dump folder's name makes creating that folder fail.
            File.WriteAllText("BlockedDump", "");
            var factory = new SerializerFactory(Language.Binary, "BlockedDump", typeof(Order).Assembly);
            factory.DumpFiles = true;

            factory.Initialize();

            // Initialize switches dumping off instead of failing and still builds the serializers.
            Assert.False(factory.DumpFiles);
            Assert.NotNull(factory.GetBinarySerializer<Stock>());
        }

        [Fact]
        public void DynamicLength_OnAnInt_ThrowsNamingTheProperty()
        {
            // Compiles a one-class assembly at run time against the serialization library, so the
            // invalid record stays out of this assembly and out of the shared factory.
            var parameters = new CompilerParameters(new[] { typeof(SerializerFactory).Assembly.Location }, "DynamicIntRecord.dll");
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[Serialization.SerializableObject] public class Counter { [Serialization.SerializableElement(DynamicLength = true)] public int Count { get; set; } }");
            var factory = new SerializerFactory(Language.Binary, "DynamicIntSerializers", results.CompiledAssembly);

            var exception = Assert.Throws<NotSupportedException>(() => factory.Initialize());

            // DynamicLength on an int is rejected during Initialize, and the message names the
            // property.
            Assert.Contains("Count", exception.Message);
        }
    }
}
