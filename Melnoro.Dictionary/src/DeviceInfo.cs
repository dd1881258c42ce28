/*
 * Plain data holder with public fields for one device: file and template names, naming text, type,
 * an integer modification, protocol, location and capabilities.
 */
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.Dictionary {
    public class DeviceInfo {
        public String Filename;
        public String TemplateCsv;

        public String Name;
        public String NameExtra;
        public String NameGroup;
        public String CompanyName;

        public TypeIU TypeBmrz;
        public Int32 Modification;

        public ProtocolMeter Protocol;
        public String Location;
        public IU_Capabilities Capabilities;
    }
}
