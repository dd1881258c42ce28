namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// Which indexed data a grid column maps to (a column named "ActivityAddressing[3]" gives
    /// ActivityAddressing, index 3); None for any other column.
    /// </summary>
    public enum DataAccessType
    {
        None = 0,
        ActivityAddressing
    }
}
