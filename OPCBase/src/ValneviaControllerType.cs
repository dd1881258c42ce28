namespace OPCBase
{
    /// <summary>
    /// Members before Kpr take 0 to 7 in order, and Kpr is fixed at 10.
    /// </summary>
    public enum ValneviaControllerType
    {
        Unknown = -1,
        Ark = 0,
        Ark2,
        Ark2Uso,
        Ark2Optim,
        CP2OldStructure,
        CP2NewStructure,
        Mp2_4,
        Mp1_3,
        Kpr = 10,
        /// <summary>
        /// A test controller run on Windows.
        /// </summary>
        WinTest = 11
    }
}
