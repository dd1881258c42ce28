// Stand-in for the lib60870 fork: its parameter objects, errors, link layer types and helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace lib60870
{
    /// <summary>The fork's logging switches (raw frames to the debug output).</summary>
    public class LogParameters
    {
        public bool LogRawMessages { get; set; }
    }

    /// <summary>The fork's protocol switches.</summary>
    public class ProtocolParameters
    {
        /// <summary>Application layer field sizes used by the connection.</summary>
        public CS101.ApplicationLayerParameters ApplicationLayer { get; set; }
    }

    /// <summary>Events of an IEC 104 connection.</summary>
    public enum ConnectionEvent
    {
        OPENED,
        CLOSED,
        STARTDT_CON_RECEIVED,
        STOPDT_CON_RECEIVED,
    }

    /// <summary>Last error of a connection; the numbers are those of Melnoro.IecLibrary.ErrorCode.</summary>
    public enum ErrorCode
    {
        NO_ERROR,
        Protocol,
        Connection,
        ConnectionTerminatedByServer,
        T0,
        T1,
        T2,
        T3,
        Idle,
    }
}

namespace lib60870.Exceptions
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }

        public ConnectionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace lib60870.linklayer
{
    public enum LinkLayerMode
    {
        UNBALANCED,
        BALANCED,
    }

    public enum LinkLayerState
    {
        IDLE,
        ERROR,
        BUSY,
        AVAILABLE,
    }

    public class LinkLayerParameters
    {
        public int AddressLength { get; set; } = 1;
        public int TimeoutForAck { get; set; } = 1000;
        public int TimeoutRepeat { get; set; } = 1000;
    }
}

namespace lib60870.Extensions.EnumerableExtensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty(this IEnumerable<byte> source)
        {
            return source == null || !source.Any();
        }
    }
}
