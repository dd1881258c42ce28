/*
 * Controller task that manages the subblocks attached to a controller and exposes the controller's
 * TIT and TII polling-period properties. The "byAdr" lookups search the controller's devices for a
 * subblock of the requested class at the given address. When none is found they create one, so a
 * lookup can add a device. Creation goes through the workspace with interface I41, sets the new
 * module's device address and returns its device cast to the requested subblock class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Task.TM.Subblocks
{
	public class TaskSubTM : Controller.Task
	{
		public IPropertyBase PollingPeriodTIT => Controller.Object[PropertyType.PollingPeriodSubTIT];

        public IPropertyBase PollingPeriodTII => Controller.Object[PropertyType.PollingPeriodSubTII];

        public IEnumerable<AgentModule> GetAgents()
		{
			return Controller.Agents<AgentModule>();
		}

		public IEnumerable<SubblocBase> GetSubblocs()
		{
			return Controller.devices.OfType<SubblocBase>();
		}

		public SubblocTIT SubblocTITbyAdr(int adr)
		{
			return ModuleByAdr<SubblocTIT>(ObjectSubtype.Module_TIT, adr);
		}

		public SubblocTII2 SubblocTII2byAdr(int adr)
		{
			return ModuleByAdr<SubblocTII2>(ObjectSubtype.Module_TII, adr);
		}

		public SubblocTI SubblocTIbyAdr(int adr)
		{
			return ModuleByAdr<SubblocTI>(ObjectSubtype.Module_TI, adr);
		}

		public SubblocTU SubblocTUbyAdr(int adr)
		{
			return ModuleByAdr<SubblocTU>(ObjectSubtype.Module_TU, adr);
		}

		public SubblocTS2 SubblocTS2byAdr(int adr)
		{
			return ModuleByAdr<SubblocTS2>(ObjectSubtype.Module_TS, adr);
		}

		public SubblocTS3 SubblocTS3byAdr(int adr)
		{
			return ModuleByAdr<SubblocTS3>(ObjectSubtype.Module_TS3, adr);
		}

		public SubblocTIT AddSubblocTIT(int adr)
		{
			return AddModuleByType<SubblocTIT>(ObjectSubtype.Module_TIT, adr);
		}

		public SubblocTII2 AddSubblocTII2(int adr)
		{
			return AddModuleByType<SubblocTII2>(ObjectSubtype.Module_TII, adr);
		}

		public SubblocTI AddSubblocTI(int adr)
		{
			return AddModuleByType<SubblocTI>(ObjectSubtype.Module_TI, adr);
		}

		public SubblocTU AddSubblocTU(int adr)
		{
			return AddModuleByType<SubblocTU>(ObjectSubtype.Module_TU, adr);
		}

		public SubblocTS2 AddSubblocTS2(int adr)
		{
			return AddModuleByType<SubblocTS2>(ObjectSubtype.Module_TS, adr);
		}

		public SubblocTS3 AddSubblocTS3(int adr)
		{
			return AddModuleByType<SubblocTS3>(ObjectSubtype.Module_TS3, adr);
		}

		private AgentDevice AddModuleByType(ObjectSubtype type, int adr)
		{
			// The address is passed to the workspace and also written to DeviceAddress afterwards.
			var module = ExtensionsModel.Workspace().AddModuleByType<AgentDevice>(Controller, type, adr, KP_Interface.I41);
			module.DeviceAddress.Set(adr);
			return module;
		}

		private T AddModuleByType<T>(ObjectSubtype type, int adr) where T : SubblocBase
		{
			var module = AddModuleByType(type, adr);
			// Returns null when creation yields no module or the created device is not of class T.
			return module?.Device as T;
		}

		private T ModuleByAdr<T>(ObjectSubtype type, int adr) where T : SubblocBase
		{
			// Only devices of class T are compared, so a device of another class at the same
			// address is skipped. When none matches, a new subblock is created at that address.
			var subblock = (Controller.devices.FirstOrDefault(d => (d as T)?.DeviceAddress == adr) as T);
			if (subblock == null)
			{
				subblock = AddModuleByType<T>(type, adr);
			}

			return subblock;
		}
	}
}
