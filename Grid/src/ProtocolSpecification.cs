/*
 * An immutable pair of two strings, a protocol and its specification, assigned by the constructor
 * and exposed through properties with private setters.
 */
namespace Grid
{
    /// <summary>
    /// Специфика использования какой-либо информации в определенном протоколе
    /// </summary>
    public class ProtocolSpecification : IProtocolSpecification
    {
        public string Protocol { get; private set; }
        public string Specification { get; private set; }

        public ProtocolSpecification(string protocol, string specification)
        {
            this.Protocol = protocol;
            this.Specification = specification;
        }
    }
}
