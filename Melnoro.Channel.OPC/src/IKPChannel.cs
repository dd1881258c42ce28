/*
 * Declares an internal channel contract: open by numeric KPOPCID with a password and a Mode
 * (Normal or Priority), send and read files by number, run text commands, cancel, and raise state
 * changes.
 */
namespace Melnoro.Channel.OPC
{
    using System;

    internal interface IKPChannel
    {
        event EventHandler<StateChangeEventArgs> OnStateChange;

        bool Open(int KPOPCID, string Password, Mode mode, out string ErrMsg);

        bool SendFile(int FileNumber, byte[] FileData, out string ErrMsg);

        bool ReadFile(int FileNumber, out byte[] FileData, out string ErrMsg);

        bool ExecuteCommand(string Command, out string CommandResult, out string ErrMsg);

        bool Cancel(out string ErrMsg);
    }

    public enum Mode
    {
        Normal,
        Priority
    }
}
