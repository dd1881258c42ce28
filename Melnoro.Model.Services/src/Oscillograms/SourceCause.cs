/*
 * Holds an oscillogram start source, cause and CAN address, and renders them as text through
 * OscillogramExtensions.OscStartCauses.
 */
using lib60870;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.RAY;
using Melnoro.Model.Services.IEC60870;
using System.Windows;


namespace Melnoro.Model.Services.Oscillograms
{
        public struct SourceCause
        {
            public SourceCause(byte source, byte cause, byte addrCAN)
            {
                mSource = source;
                mCause = cause;
                AddrCAN = addrCAN;
            }
            /// <summary>
            /// The text comes entirely from OscStartCauses applied to the three stored bytes.
            /// </summary>
            public string ToString()
            {
                return OscillogramExtensions.OscStartCauses(mSource, mCause, AddrCAN);
            }

            private byte mSource { get; set; }
            private byte mCause { get; set; }
            private byte AddrCAN { get; set; }
        }
}
