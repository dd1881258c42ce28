/*
 * Computes IEC 60870 information object addresses for controller inputs and outputs. Each input or
 * output has a common TOI and may have a command TOI, and GetToiBy picks one of them by TOIType.
 * An address is taken first from TryGetIoaFromTaskIUDefault, which gives base plus pin for IU
 * measurements of a meter task on the IED module. Failing that, the TOI is looked up in an
 * addressing table, which is either given explicitly or derived from the controller type by
 * DefaultAddressing. On Linux controllers a channel's addressing setting can swap that table.
 * Module separately maps device classes to EModule values, and the class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.Uchet;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Works out IEC 60870 information object addresses for inputs and outputs under the different
    /// addressing schemes.
    /// </summary>
    public static class ExtensionsIoa
    {
        /// <summary>
        /// Order matters: the MP controller check comes first, and a type matching no branch gives
        /// UNKNOWN.
        /// </summary>
        public static EModule Module(this Device device)
        {
            if (device.IsMPControllerType()) return EModule.INTERNAL;
            if (device is ModuleUSO) return EModule.ModuleUSO;
            if (device is ModuleTS) return EModule.ModuleTS;
            if (device is ModuleTIT) return EModule.ModuleTIT;
            if (device is ModuleTU) return EModule.ModuleTU;
            // A ControllerCP2 maps to a subblock value, SubblocCP2, not to a module value.
            if (device is ControllerCP2) return EModule.SubblocCP2;
            if (device is SubblocTS2) return EModule.SubblocTS2;
            if (device is SubblocTU) return EModule.SubblocTU;
            if (device is SubblocTIT) return EModule.SubblocTIT;
            if (device is SubblocTII2) return EModule.SubblocTII2;
            if (device is SubblocTS3) return EModule.SubblocTS3;
            if (device is SubblocTI) return EModule.SubblocTI;
            // KPR01M controllers map to PV.
            if (device is ControllerKPR01M) return EModule.PV;
            // A device that matches none of the checks gives EModule.None.
            return EModule.None;
        }
        /// <summary>
        /// Begin aliases Common, so loops can run from Begin to End over Common and Command.
        /// </summary>
        public enum TOIType
        {
            Common,
            Begin = Common,
            Command,
            /// <summary>
            /// End is a loop bound, not a TOI kind, so GetToiBy returns null for it.
            /// </summary>
            End
        }

        /// <summary>
        /// True when toi equals either the common or the command TOI of io.
        /// </summary>
        public static bool ThisIsMy(this InputOutput io, TOI toi)
        {
            if (toi == null)
            {
                return false;
            }
            // Visits Common (Begin) and then Command, and stops at End.
            for (TOIType ioaType = TOIType.Begin;
                ioaType < TOIType.End;
                ioaType++)
            {
                // For Command this is the unique command TOI, which is null when the io has none.
                var toiByType = io.GetToiBy(ioaType);
                if (toiByType != null && toiByType.Equals(toi))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Anything that is not the unique command TOI, including null arguments, counts as Begin.
        /// </summary>
        public static TOIType GetToiTypeBy(this InputOutput io, TOI toi)
        {
            if (io == null || toi == null)
            {
                return TOIType.Begin;
            }

            // This is the same TOI that GetToiBy returns for Command, so a toi typed Command here
            // resolves back to it.
            var command = io.GetUniqueToiCommand();
            if (command != null && toi.Equals(command))
            {
                return TOIType.Command;
            }
            return TOIType.Begin;
        }

        public static TOI GetToiBy(this InputOutput io, ExtensionsIoa.TOIType type)
        {
            if (io == null)
            {
                return null;
            }

            // Begin and Common share one value, so a single case covers both, and End falls
            // through to null.
            switch (type)
            {
                case ExtensionsIoa.TOIType.Command:
                    return io.GetUniqueToiCommand();

                case ExtensionsIoa.TOIType.Begin:
                    return io.GetToi();
            }
            return null;
        }

        /// <summary>
        /// Only meter IU measurements on the IED module with IU support get a task-based address: base
        /// plus pin number.
        /// </summary>
        public static bool TryGetIoaFromTaskIUDefault(this InputOutput io, ExtensionsIoa.TOIType type, int indexCenter, out int ioa)
        {
            // ioa stays 0 on every false return.
            ioa = 0;
            int baseAddress = 0;
            var container = io.GetToiBy(type);
            // Requires an IU measurement, a TOI for the requested type, and that TOI sitting on
            // the IED module.
            if (!io.IsIUMeasurement() || container == null || container.Module != EModule.IED)
            {
                return false;
            }

            var meterTask = io.Parent as Meter;
            if (meterTask == null || !meterTask.SupportIU) return false;
            // A negative indexCenter means no channel, so timeStamp is false and the kind of
            // measurement alone picks the base.
            var channel = indexCenter < 0 ? null : io.Centers.OfType<ChannelPU>().FirstOrDefault(ch => ch.NumberSection == indexCenter);
            // A Client-type channel forces the TIT base whatever the measurement kind.
            var timeStamp = channel?.TypeServer == TypeServer.Client;
            if (!timeStamp && io.IsIUDiscreteMeasurement())
            {
                baseAddress = meterTask.IED.BaseAddressTS;
            }

            else if (!timeStamp && io.IsIUOutputTUMeasurement())
            {
                baseAddress = meterTask.IED.BaseAddressTU;
            }
            else if (!timeStamp && io.IsIUOutputDTUMeasurement())
            {
                // DTU outputs use a fixed base rather than a per-IED one.
                baseAddress = 0x1C00;
            }
            else if (io.IsIUMeasurement() || timeStamp)
            {
                // Reached for any other IU measurement, and for every IU io on a Client channel.
                baseAddress = meterTask.IED.BaseAddressTIT;
            }
            else
            {
                return false;
            }
            // Example: a discrete measurement with BaseAddressTS 100 and Pinnum 5 gives 105, and a
            // DTU output with Pinnum 3 gives 0x1C00 + 3.
            ioa = baseAddress + io.Pinnum;
            return true;
        }

        public static int GetIoaIec870ForRDU(this InputOutput io, ExtensionsIoa.TOIType type, int indexCenter)
        {
            // Only IuIODefCommon ios take the task and table path; all others read the address
            // stored for the channel number.
            if (io is IuIODefCommon)
            {
                var container = io.GetToiBy(type);
                int ioaByDefault;
                if (io.TryGetIoaFromTaskIUDefault(type, indexCenter, out ioaByDefault))
                {
                    return ioaByDefault;
                }
                // Falls back to Standart addressing when the task gives no address.
                return container.GetIoa(DefaultProtoAddresing.Standart);
            }
            // Passes 0 as the fallback value for the stored address.
            return io.AddressByNumber(indexCenter).Get(0);
        }
  
        public static int GetIoaCommonDefault(this InputOutput io, int indexCenter = -1)
        {
            // The default indexCenter of -1 means no channel, so no Client override or channel
            // swap applies.
            return io.GetIoaIec870Default(ExtensionsIoa.TOIType.Begin, indexCenter);
        }

        public static int GetIoaCommandDefault(this InputOutput io, int indexCenter = -1)
        {
            TOI command = io?.GetToiCommand();
            // TU and DTU outputs, and outputs whose command TOI is their common TOI, are addressed
            // through the common TOI.
            var type = io is IuOutputDTU || io is IuOutputTU || (command != null && command.Equals(io.GetToi())) ? TOIType.Begin : TOIType.Command;
            // Example: an IuOutputTU always resolves to Begin, so its command default equals its
            // common default for the same channel.
            return io.GetIoaIec870Default(type, indexCenter);
        }

        public static int GetIoaCommand(this InputOutput inputOutput)
        {
            // Returns the stored IoaCommand rather than a computed default, or 0 when there is no
            // TU command.
            if (inputOutput == null || inputOutput.CommandTu == null) return 0;
            return inputOutput.IoaCommand;
        }

        public static int GetIoaByDefaultAddressing(this InputOutput io, ExtensionsIoa.TOIType type)
        {
            var toi = io.GetToiBy(type);
            int baseAddresByDefault;
            // Passes -1 as the channel, so the Client-channel override never applies here.
            if (io.TryGetIoaFromTaskIUDefault(type, -1, out baseAddresByDefault))
            {
                return baseAddresByDefault;
            }
            // Otherwise looks the TOI up in the controller's default table, with no channel
            // adjustment.
            return toi.GetIoaByTypeAddressing(io.DefaultAddressing());
        }
 
        public static int GetIoaByTypeAddressing(this InputOutput io, ExtensionsIoa.TOIType type, KP_AddresingTable table)
        {
            // The table is converted first, and tables with no mapping become Unknown before the
            // lookup.
            return io.GetIoaByTypeAddressing(type, table.ToDefaultAddressing());
        }

        public static int GetIoaByTypeAddressing(this InputOutput io, ExtensionsIoa.TOIType type, DefaultProtoAddresing table)
        {
            // A zero result from the chosen table falls back to the controller's default
            // addressing.
            int ioa = io.GetToiBy(type).GetIoaByTypeAddressing(table);
            // Example: when the given table yields 0, the IU task address is tried next, then the
            // controller's default table.
            if (ioa == 0)
            {
                return io.GetIoaByDefaultAddressing(type);
            }
            return ioa;
        }

        /// <summary>
        /// Null entries are skipped; a null or empty sequence gives an empty dictionary.
        /// </summary>
        public static Dictionary<InputOutput, int> GetAllIoaIec870Default(this IEnumerable<InputOutput> ios, int indexCenter)
        {
            // A repeated io overwrites its earlier entry through the indexer instead of throwing.
            Dictionary<InputOutput, int> result = new Dictionary<InputOutput, int>();
            if (!ios.IsNullOrEmpty())
            {
                foreach (InputOutput inputOutput in ios)
                {
                    if (inputOutput != null)
                    {
                        // Each value is the common (Begin) address, and command addresses are not
                        // collected.
                        int commonIo = inputOutput.GetIoaCommonDefault(indexCenter);
                        result[inputOutput] = commonIo;
                    }
                }
            }
            return result;
        }

        public static DefaultProtoAddresing ToDefaultAddressing(this KP_AddresingTable table)
        {
            switch (table)
            {
                // Common maps to Standart, and the other listed tables map to values of the same
                // name.
                case KP_AddresingTable.Common: return DefaultProtoAddresing.Standart;
                case KP_AddresingTable.Iec870: return DefaultProtoAddresing.Iec870;
                case KP_AddresingTable.AdditionalDSA: return DefaultProtoAddresing.AdditionalDSA;
                case KP_AddresingTable.UspdIec104: return DefaultProtoAddresing.UspdIec104;
                default: return DefaultProtoAddresing.Unknown;
            }
        }

        public static int GetIoaIec870DefaultByTable(this InputOutput io, ExtensionsIoa.TOIType type, KP_AddresingTable addresing)
        {
            // The named argument leaves indexCenter at -1, so no channel is used.
            return io.GetIoaIec870Default(type, addresing: addresing.ToDefaultAddressing());
        }

        /// <summary>
        /// Priority order: task-based IU address, then an explicit table, then the controller
        /// default adjusted by the channel.
        /// </summary>
        public static int GetIoaIec870Default(this InputOutput io, ExtensionsIoa.TOIType type, int indexCenter = -1, DefaultProtoAddresing addresing = DefaultProtoAddresing.Unknown)
        {
            var toi = io.GetToiBy(type);
            if (toi == null)
            {
                // Example: asking for Command on an io without a command TOI gives 0.
                return 0;
            }
            int ioaByDefault;
            if (io.TryGetIoaFromTaskIUDefault(type, indexCenter, out ioaByDefault))
            {
                return ioaByDefault;
            }
            // An explicit table skips the controller default and the channel swap, but not the IU
            // task address checked above.
            if (addresing != DefaultProtoAddresing.Unknown)
            {
                return toi.GetIoaByTypeAddressing(addresing);
            }
            return io.GetIoaByControllerDefinition(type, indexCenter);
        }

        public static int GetIoaByDefaultAddressing(this AddressingUnit au)
        {
            // Uses the unit's unique TOI and its controller's default table, with no IU or channel
            // handling.
            var toi = au.UniqueTOI;
            var typeAddres = au.DefaultAddressing();
            return toi.GetIoaByTypeAddressing(typeAddres);
        }

        public static int GetIoaByDefaultAddressing(this InputOutput inputOutput, TOI toi, DefaultProtoAddresing table)
        {
            if (toi == null)
            {
                return 0;
            }
            // Only IED TOIs can take the meter path, and here no measurement-kind or channel check
            // is made, unlike in TryGetIoaFromTaskIUDefault.
            if (toi.Module == EModule.IED)
            {
                var meterTask = inputOutput.Parent as Meter;
                if (meterTask != null && meterTask.SupportIU)
                {
                    // Meter IU inputs take the TIT base plus pin number regardless of table.
                    return meterTask.IED.BaseAddressTIT + inputOutput.Pinnum;
                }
            }
            // Every other case uses the table passed in.
            return toi.GetIoaByTypeAddressing(table);
        }

        private static int GetIoaByControllerDefinition(this InputOutput io, ExtensionsIoa.TOIType type, int indexCenter)
        {
            var toi = io.GetToiBy(type);
            var kp = io.Controller;
            // A negative indexCenter gives no channel, so typeGlobalAddres stays Unknown and the
            // controller default is used unchanged.
            var chanel = indexCenter < 0 ? null : io.Centers.OfType<ChannelPU>().FirstOrDefault(ch => ch.NumberSection == indexCenter);
            var typeAddres = io.DefaultAddressing();
            // The channel's global addressing applies only on Linux controllers and only swaps
            // between Standart and Iec870; other combinations keep the controller default.
            var typeGlobalAddres = kp.OnLinux() && chanel != null ? chanel.AddressingTypeEValue : DefaultProtoAddresing.Unknown;
            // Example: on Linux, a controller default of Iec870 with a channel set to Standart
            // becomes Standart, while a VIC or Uspd default ignores the channel setting.
            switch (typeGlobalAddres)
            {
                case DefaultProtoAddresing.Standart:
                {
                    if (typeAddres == DefaultProtoAddresing.Iec870)
                    {
                        typeAddres = typeGlobalAddres;
                    }
                    break;
                }
                case DefaultProtoAddresing.Iec870:
                {
                    if (typeAddres == DefaultProtoAddresing.Standart)
                    {
                        typeAddres = typeGlobalAddres;
                    }
                    break;
                }
            }
            return toi.GetIoaByTypeAddressing(typeAddres);
        }

        private static DefaultProtoAddresing DefaultAddressing(this Controller kp)
        {
            // Checks run in order, so a CP2 gets VIC before any later test is reached.
            if (kp is ControllerCP2) return DefaultProtoAddresing.VIC;
            if (kp.IsKPRControllerType() || kp is ControllerIEC) return DefaultProtoAddresing.Standart;
            if (kp.IsMPControllerType()) return DefaultProtoAddresing.Iec870;
            if (kp is ControllerUSPD)
            {
                // A USPD accounting outside the KP space uses Iec870 addressing.
                if (kp.Accounting.UchetSpace != UchetSpace.KP)
                {
                    return DefaultProtoAddresing.Iec870;
                }
                return DefaultProtoAddresing.Uspd;
            }
            
            // Other controller types give Unknown, which is then passed on to the TOI lookup.
            return DefaultProtoAddresing.Unknown;
        }

        private static DefaultProtoAddresing DefaultAddressing(this AddressingUnit au)
        {
            // Both overloads below defer to the scheme of the owning controller.
            return au.Controller.DefaultAddressing();
        }

        private static DefaultProtoAddresing DefaultAddressing(this InputOutput io)
        {
            return io.Controller.DefaultAddressing();
        }
    }
}
