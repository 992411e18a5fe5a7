/*
 * Enums choosing which properties are serialized, skipping one, and the kind of generated type.
 */
namespace Serialization
{
    public enum SerializedElements
    {
        All,
        AttributeOnly
    }

    public enum SerializeAction
    {
        Serialize,
        Ignore
    }

    public enum Types
    {
        Struct,
        Interface,
        Enum,
        Class
    }
}
