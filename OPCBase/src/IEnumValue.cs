/*
 * One enumeration entry: an id, its integer OPC value and three string forms.
 */
namespace OPCBase
{
    public interface IEnumValue
    {
        int ID { get; }
        int OPCValue { get; }
        string Value { get; }
        string ValueDescription { get; }
        string ValueController { get; }
    }
}
