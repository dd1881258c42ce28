/*
 * Exposes three controller-level settings and four methods that add numbered modules to the
 * controller. Each setting reads and writes a typed property on the controller object and supplies
 * its own default. Each Add method passes a module subtype and a number to the inherited
 * AddModuleByType and returns the result typed as the matching module class.
 */
using System;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.TM;

namespace Melnoro.Model.KP.Task.TM.Modules
{
	public class DirectControlTaskModTM : TaskModTM
	{
		public bool StandardAddressTU
		{
			// Unlike the other two settings, this flag reads as true when the property has never
			// been set.
			get => Controller.Object.Get(PropertyType.StandardAddressTU, true);
			set => Controller.Object.Set(PropertyType.StandardAddressTU, value);
		}

		public bool UseRatioAllTIT
		{
			get => Controller.Object.Get(PropertyType.Use_ratio_all_Tit, false);
			set => Controller.Object.Set(PropertyType.Use_ratio_all_Tit, value);
		}

		public uint ModeReceiveSettTIT
		{
			get => Controller.Object.Get(PropertyType.AdditionalModeReceiveSettTIT, 0U);
			set => Controller.Object.Set(PropertyType.AdditionalModeReceiveSettTIT, value);
		}

		public ModuleTIT AddModuleTIT(int number)
		{
			return AddModuleByType<ModuleTIT>(ObjectSubtype.Module_TIT, number);
		}

		public ModuleUSO AddModuleUSO(int number)
		{
			return AddModuleByType<ModuleUSO>(ObjectSubtype.Module_USO, number);
		}

		public ModuleTS AddModuleTS(int number)
		{
			return AddModuleByType<ModuleTS>(ObjectSubtype.Module_TS, number);
		}

		public ModuleTU AddModuleTU(int number)
		{
			return AddModuleByType<ModuleTU>(ObjectSubtype.Module_TU, number);
		}
	}
}
