/*
 * Declares the operations of an IKP: opening it with a password, sending and reading files by
 * number or by name, running text or byte commands, cancelling, and raising connection state
 * changes through OnStateChange.
 */
namespace Melnoro.Channel.OPC
{
    using System;

    public interface IKP
    {
        event EventHandler<StateChangeEventArgs> OnStateChange;

        bool Connected { get; }

        int ChannelID { get; }

        /// <summary>
        /// Nine members return bool with an out ErrMsg string; CancelFile returns bool without
        /// error text, Close returns nothing and GetFileNumber returns an int.
        /// </summary>
        bool Cancel(out string ErrMsg);

        bool CancelFile();
        void Close();
        bool ExecuteCommand(string Command, bool NeedResult, out string ExecCommandResult, out string ErrMsg);
        bool ExecuteCommand(byte[] Command, bool NeedResult, out byte[] ExecCommandResult, out string ErrMsg);
        int GetFileNumber(string FileName, int DefaultFileNumber, out string ErrMsg);
        bool Open(string Password, out string ErrMsg);
        bool ReadFile(int FileNumber, out byte[] FileData, out string ErrMsg);
        bool ReadFile(string FileName, out byte[] FileData, out string CommandResult, out string ErrMsg);
        bool SendFile(int FileNumber, byte[] FileData, out string ErrMsg);
        bool SendFile(string FileName, byte[] FileData, out string CommandResult, out string ErrMsg);
        bool SendPassword(string Password, out string ErrMsg, out bool IsCanceled);
    }
}
