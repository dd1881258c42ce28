/*
 * An OID whose ToString prints the numeric form. FromToi fills one from a TOI, or returns null
 * when the conversion reports failure.
 */
namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Объект OID с числовым методом ToString.
    /// </summary>
    public class OIDNumeric: OID
    {
        public static OIDNumeric FromToi(TOI toi)
        {
            OIDNumeric oid = new OIDNumeric();
            return oid.ConvertFromToi(toi) != true ? null : oid;
        }

        public override string ToString()
        {
            return this.ToStringNumeric();
        }
    }
}
