/*
 * Runs one round trip through a generated binary serializer: the factory is set up, Initialize
 * builds serializers for this assembly's marked types, and the one for Order writes an instance to
 * bytes and reads them back into a new object.
 */
using System;
using Serialization;

namespace Example
{
    public enum Status : byte
    {
        Open = 1,
        Shipped = 2
    }

    [SerializableObject]
    public class Order
    {
        [SerializableElement]
        public int Id { get; set; }
        [SerializableElement]
        public Status Status { get; set; }
        [SerializableElement(FixedLength = 6)]
        public string Code { get; set; }
        [SerializableElement(DynamicLength = true)]
        public string Customer { get; set; }
    }

    public class Note
    {
        public string Text { get; set; }
    }

    class Program
    {
        static void Main()
        {
            var factory = new SerializerFactory(Language.Binary, "ExampleSerializers", typeof(Order).Assembly);
            factory.DumpFiles = true;
            factory.Initialize();

            BinarySerializer<Order> serializer = factory.GetBinarySerializer<Order>();
            // Following the layout the tests check, this gives 2A-00-00-00, then 02 for the
            // byte-sized enum, then AB12 zero-padded to six bytes, then 0C and the twelve bytes of
            // the customer name.
            byte[] bytes = serializer.Serialize(new Order { Id = 42, Status = Status.Shipped, Code = "AB12", Customer = "Ada Lovelace" });
            Console.WriteLine("Serialized: " + BitConverter.ToString(bytes));

            var order = new Order();
            serializer.Deserialize(order, bytes);
            Console.WriteLine("Read back:  Id={0} Status={1} Code={2} Customer={3}", order.Id, order.Status, order.Code, order.Customer);

            // Note has no SerializableObject attribute, so no serializer is built for it and this
            // prints null.
            Console.WriteLine("Serializer for an unmarked type: " + (factory.GetBinarySerializer<Note>() == null ? "null" : "found"));
        }
    }
}
