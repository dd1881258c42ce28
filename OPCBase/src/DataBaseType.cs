namespace OPCBase
{
    /// <summary>
    /// Kind of database an address space is stored in: Jet (.mdb), SQL Server Compact (.sdf) or
    /// SQL Server. OpcAddressSpaceBase picks it from the connection string.
    /// </summary>
    public enum DataBaseType
    {
        dbJet,
        dbSqlCe,
        dbSql
    }
}
