/*
 * Defines the contract for an IEC 60870-5-101 serial or 60870-5-104 TCP client built on lib60870
 * types, along with enums naming the link type and the last failure. A caller configures one
 * transport, connects, and then exchanges files, time, single parameters and interrogation
 * results. Most operations report success as a bool, with the detail read through ErrorCode and
 * reset by ClearErrors.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using lib60870;
using lib60870.CS101;
using lib60870.CS104;

namespace Melnoro.IecLibrary
{
    public enum ConnectionType
    {
        Iec101,
        Iec104
    }

    public enum ErrorCode
    {
        None,
        Protocol,
        Connection,
        ConnectionTerminatedByServer,
        TimeoutT0,
        TimeoutT1,
        TimeoutT2,
        TimeoutT3,
        IdleTimeout
    }

    public interface IIec10X
    {
        bool Configure(int addr, string portname, int baudRate, Parity parity, int timeoutAnswerMs, out string err, ApplicationLayerParameters alParameters, LogParameters logParameters, ProtocolParameters protocolParameters);
        /// <summary>
        /// TCP variant; unlike the serial overload, it has no error text output.
        /// </summary>
        bool Configure(int addr, string hostname, int tcpPort, APCIParameters parameters, LogParameters logParameters, ProtocolParameters protocolParameters);
        
        ErrorCode ErrorCode();
        void ClearErrors();
        void SwitchIOASize();

        void Cancel();
        void Disconnect();
        bool IsConnected();
        bool IsConnectedAndTryConnect(out bool wasDisconnected);
        bool TryConnect(string hostname, int tcpPort);
        bool Ping(string hostname);

        bool WriteFile(int file_num, byte[] data);
        /// <summary>
        /// Results are returned through the ref arguments.
        /// </summary>
        bool ReadFile(int file_num, ref byte[] data);
        bool WriteTime(DateTime dateTime);
        bool WriteParam(int ioa, ParamVariant value, bool useConnLostException=false);
        bool ReadParam(int ioa, ref ParamVariant value);
        bool CounterInterrogation(byte qoi, ref Dictionary<int, ParamVariant> values);
        bool Interrogation(byte qoi, ref Dictionary<int, ParamVariant> values);
    }
}
