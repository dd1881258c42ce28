/*
 * Declares a typed facade over IEC 60870 reads and writes addressed by ioa, plus a mode switch
 * between QNX and KPR behaviour. Direct reads and reads from an interrogation group share the same
 * value types. Reads return nullable values or references, so callers must handle null.
 */
using System;
using System.Collections.Generic;
using lib60870;

namespace Melnoro.Model.Iec870
{
    /// <summary>
    /// Для определения режима работы
    /// </summary>
    public enum EIec870Mode
    {
        /// <summary>
        /// Работа как QNX
        /// </summary>
        QNX,

        /// <summary>
        /// Работа как КПР
        /// </summary>
        KPR
    }

    public interface IIec870Facade
    {
        bool IsSafetyConnection();
        void SetSafetyConnection(bool isSafety);

        bool? ReadBool(int ioa);
        ushort? ReadUInt16(int ioa);
        uint? ReadUInt32(int ioa);
        float? ReadFloat(int ioa);
        string ReadString(int ioa);
        byte[] ReadBytes(int ioa);

        IDictionary<int, ParamVariant> InterrogationGroup(byte qoi);
        bool? ReadBoolFromInterrogationGroup(byte qoi, int ioa);
        ushort? ReadUInt16FromInterrogationGroup(byte qoi, int ioa);
        uint? ReadUInt32FromInterrogationGroup(byte qoi, int ioa);
        float? ReadFloatFromInterrogationGroup(byte qoi, int ioa);
        string ReadStringFromInterrogationGroup(byte qoi, int ioa);
        byte[] ReadBytesFromInterrogationGroup(byte qoi, int ioa);

        /// <summary>
        /// Overload choice follows C# conversions: a constant 5 binds to the ushort overload, while
        /// a non-constant int variable binds to the float one, so cast explicitly to pick the value
        /// type sent.
        /// </summary>
        bool WriteIec(int ioa, bool value);
        bool WriteIec(int ioa, ushort value);
        bool WriteIec(int ioa, uint value);
        bool WriteIec(int ioa, float value);
        bool WriteTime(DateTime dateTime);

        bool QueryProfilesForInterval(int ioa, DateTime begin, DateTime end);
        string ExecuteSystemCommand(string cmd);
        bool Shutdown();

        void SetupMode(EIec870Mode mode);
    }
}
