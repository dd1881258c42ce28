/*
 * Event argument types: one carries an InfoKP reported as added, the other a count of bytes
 * transferred.
 */
namespace Melnoro.UDPclient
{
    using System;

    using Melnoro.IKPBasis.KP;

    public class InfoKPAddedArgs : EventArgs
    {
        public InfoKP Infokp;

        public InfoKPAddedArgs(InfoKP kp)
        {
            this.Infokp = kp;
        }
    }

    public class BytesTransferedArgs : EventArgs
    {
        public readonly int BytesCount;

        public BytesTransferedArgs(int count)
        {
            this.BytesCount = count;
        }
    }
}
