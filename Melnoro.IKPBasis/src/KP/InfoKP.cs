/*
 * Plain data holder for controller information.
 */
using Melnoro.IKPBasis.KP;
using System;

namespace Melnoro.IKPBasis.KP
{
    public class InfoKP
    {
        public string Name;
        public Guid Guid;
        public int UID;

        public int TotalRam;
        public int FreeRam;

        public int StructPO;

        public string TypeDisk;
        public int FreeDisk;
        public int TotalDisk;

        public string TypeController;

        public readonly SectParamIP[] ParamIP;

        public InfoKP()
        {
            // The constructor fills all three slots, so ParamIP never holds null entries.
            this.ParamIP = new SectParamIP[3];
            for (int i = 0; i < 3; i++)
            {
                this.ParamIP[i] = new SectParamIP();
            }
        }

        public bool IsTypeKPR()
        {
            // The check is a case-insensitive substring test, and TypeController must be set first
            // or the call throws.
            return (this.TypeController.ToLower().Contains("kpr"));
        }
    }
}
