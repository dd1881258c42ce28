namespace Grid
{
    /// <summary>
    /// A flags-style enum: ReadWrite is Read | Write, so test for a single right with a bitwise
    /// AND.
    /// </summary>
    public enum AccessRight
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write,
        /// <summary>
        /// 4 stands apart from Read and Write: the value may only be overridden, not edited.
        /// </summary>
        OverrideOnly = 4
    }
}
