/*
 * Names result kinds, each pinned to an explicit code between 700002 and 700031.
 */
namespace Grid.Commands
{
    public enum ResultType
    {
        CommandState = 700002,
        NetMap = 700006,
        TU = 700009,
        RawData = 700019,
        CommandLineResult = 700028,
        SwiftResult = 700031
    }
}
