namespace Grid
{
    /// <summary>
    /// Ids of the service enumerations of the dictionary (DicEnums): Empty is the enumeration of a
    /// property that has none, Count the one of properties that hold a count. Neither is a real
    /// list of values.
    /// </summary>
    public static class EnumID
    {
        public const int Empty = 0;
        public const int Count = 1;
    }
}
