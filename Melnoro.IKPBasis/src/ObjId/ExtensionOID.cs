namespace Melnoro.IKPBasis.ObjId
{
    public static class ExtensionOID
    {
        /// <summary>
        /// Информация по записи с идентификатором OID в виде строки.
        /// </summary>
        /// <param name="oid">Значение идентификатора в виде маски.</param>
        /// <returns></returns>
        public static string ToStringToi(this OID oid)
        {
            // A null ToToi result gives an empty string instead of throwing.
            TOI toi = oid.ToToi();
            return toi != null ? toi.ToString() : string.Empty;
        }

        /// <summary>
        /// Получить номер и категорию записи.
        /// </summary>
        /// <param name="oid">идентификатор в виде битовой маски.</param>
        /// <returns></returns>
        public static string ToStringToiNumeric(this OID oid)
        {
            TOI toi = oid.ToToi();
            return toi != null ? toi.ToStringNumeric() : string.Empty;
        }
    }
}
