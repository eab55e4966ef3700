namespace Silver.BusinessEntities
{
    /// <summary>
    /// The OLE DB database types
    /// </summary>
    public static class OLEDBTYPES
    {
        public const string MSSQLSERVER = "MSSQLSERVER";
    }
}
