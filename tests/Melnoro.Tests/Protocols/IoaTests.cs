using System.Collections.Generic;
using System.Reflection;
using Melnoro.IKPBasis.CEE;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Logic.KP;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KPR;
using Melnoro.Model.Iec870.USPD;
using Melnoro.Model.Iec870.Uchet;
using Xunit;

namespace Melnoro.Tests.Protocols
{
    /// <summary>
    /// IEC addresses (IOA) of inputs, modules, subblocks and meters (Melnoro.Model.Iec870).
    /// </summary>
    public class IoaTests
    {
        [Theory]
        [InlineData(1000, 600)]
        [InlineData(6870, 6598)]
        [InlineData(11000, 10600)]
        public void KprAddressesShiftAndComeBack(int address, int shifted)
        {
            Assert.Equal(shifted, IoaCommonLinux.ToShifted(address));
            Assert.Equal(address, IoaCommonLinux.FromShifted(shifted));
        }

        [Fact]
        public void AddressesBelowTheShiftedRangeHaveNoShiftedForm()
        {
            Assert.Equal(0, IoaCommonLinux.ToShifted(399));
            Assert.Equal(7500, IoaCommonLinux.ToShifted(7500));
        }

        [Fact]
        public void InputsAndModulesGetTheirTableAddresses()
        {
            // LT pins of the common table start at 8232, TU pins at 9712
            Assert.Equal(8237, IoaConverter.GetIoaByTypeAddressing(new TOI(EModule.module_lt, 5), DefaultProtoAddresing.Common));
            Assert.Equal(9715, IoaConverter.GetIoaByTypeAddressing(new TOI(EModule.ModuleTU, 3), DefaultProtoAddresing.Common));
            // an MP module's TS data: 24 addresses a device
            var ts = new TOI(EModule.ModuleUSO, 1, ETypePin.InputTS, 3);
            Assert.Equal((int)IoaUspd.ModuleUSO_TS + 24 + 3, IoaConverter.GetIoa(ts, DefaultProtoAddresing.Uspd));
            // its error state: 8 addresses a device
            var err = new TOI(EModule.ModuleUSO, 2, ETypePin.FailTM, 1);
            Assert.Equal((int)IoaUspd.ModuleUSO_State + 16 + 1, IoaConverter.GetIoa(err, DefaultProtoAddresing.Uspd));
            Assert.Equal(0, IoaConverter.GetIoa(null, DefaultProtoAddresing.Kpr));
        }

        /// <summary>
        /// A module pin comes back from its USPD address: TS data from 4096, TU data from 19200 and TIT data from
        /// 20480 (IoaAllocatorModulesTm.PinnumByIoa, internal).
        /// </summary>
        [Fact]
        public void ModulePinsComeBackFromTheirAddresses()
        {
            var pinnumByIoa = typeof(IoaConverter).Assembly.GetType("Melnoro.Model.Iec870.USPD.IoaAllocatorModulesTm")
                .GetMethod("PinnumByIoa", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var toi in new[] { new TOI(EModule.ModuleTS, 0, ETypePin.InputTS, 0), new TOI(EModule.ModuleUSO, 1, ETypePin.OutputTU, 5), new TOI(EModule.ModuleTIT, 2, ETypePin.InputTIT, 3) })
                Assert.Equal(toi.Pinnum, (int)pinnumByIoa.Invoke(null, new object[] { IoaConverter.GetIoa(toi, DefaultProtoAddresing.Uspd) }));
        }

        /// <summary>
        /// The DOS TII area (from 32272) is a TII range of the DOS layout; in the basic layout the same addresses
        /// belong to meter 46, whose pin comes back by the meter rule.
        /// </summary>
        [Fact]
        public void OnlyTheDosLayoutHasTheDosTiiArea()
        {
            var dos = new HelperUchet { uchetSpace = UchetSpace.DOS };
            Assert.True(dos.HasUchetRangeTii(dos.UchetIoaTiiById(1, PinnumUchet.Profile1_Am)));
            var basic = new HelperUchet { uchetSpace = UchetSpace.Basic };
            var ioa = basic.UchetIoaCeeById(46, (PinnumUchet)15);
            Assert.False(basic.HasUchetRangeTii(ioa));
            Assert.Equal(15, basic.UchetPinnumByIoa(ioa));
        }

        [Fact]
        public void MetersGetBlocksOf80AndFreeNumbers()
        {
            Assert.Equal((int)IoaCommon.UchetCeeId97 + 3 * 80 + 5, IoaAllocatorUchet.IoaCeeById(100, false, (PinnumUchet)5));
            Assert.Equal(4, IoaAllocatorUchet.AllocateNumber(3, new List<int> { 1, 2, 3 }));
            Assert.Equal(3, IoaAllocatorUchet.AllocateNumber(2, new List<int> { 1, 2, 4 }));
        }

        [Fact]
        public void RangesEndExclusively()
        {
            Assert.True(IoaCommonLinux.IsUniversalAddressForAllAddressingType(9983));
            Assert.False(IoaCommonLinux.IsUniversalAddressForAllAddressingType(10000));
            Assert.True(IoaCommonLinux.InRanges(5, new[] { new RangeIecAddresses(1, 6) }));
            Assert.False(IoaCommonLinux.InRanges(6, new[] { new RangeIecAddresses(1, 6) }));
        }

        [Fact]
        public void SpecialDataPointsComeBackFromTheirAddress()
        {
            // special data pins 320.. take the KPR addresses from 0x25f0
            var oid = OID.FromToi(new TOI(EModule.SpecData, 330));
            Assert.Equal(0x25f0 + 10, oid.Ioa());
            Assert.Equal(new TOI(EModule.SpecData, 330), oid.ToToi());
        }
    }
}
