using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public class TaskModTM : Controller.Task
    {
        public int TimeOut
        {
            get
            {
                // Stored on the controller, with a default of 3.
                return Controller.Object.Get(PropertyType.TimeOut, 3);
            }
            set { Controller.Object.Set(PropertyType.TimeOut, value); }
        }

        public IEnumerable<AgentModule> GetAgents()
        {
            return Controller.Agents<AgentModule>();
        }
        // получаем список всех модулей
        public IEnumerable<ModuleBase> GetModules()
        {
            return Controller.devices.OfType<ModuleBase>();
        }
        // получаем модуль ТИТ по номеру
        public ModuleTIT ModuleTITbyDevnum(int devnum, bool createModule)
        {
            return ModuleByDevnum<ModuleTIT>(ObjectSubtype.Module_TIT, devnum, createModule);
        }
        // получаем модуль УСО по номеру
        public ModuleUSO ModuleUSObyDevnum(int devnum, bool createModule)
        {
            return ModuleByDevnum<ModuleUSO>(ObjectSubtype.Module_USO, devnum, createModule);
        }
        // получаем модуль ТС по номеру
        public ModuleTS ModuleTSbyDevnum(int devnum, bool createModule)
        {
            return ModuleByDevnum<ModuleTS>(ObjectSubtype.Module_TS, devnum, createModule);
        }
        // получаем модуль ТУ по номеру
        public ModuleTU ModuleTUbyDevnum(int devnum, bool createModule)
        {
            return ModuleByDevnum<ModuleTU>(ObjectSubtype.Module_TU, devnum, createModule);
        }


        // Добавление модуля в ТМ
        protected T AddModuleByType<T>(ObjectSubtype type, int number)
            where T : ModuleBase
        {
            // Returns null when adding fails or the new device is not of type T.
            return AddModuleByType(type, number)?.Device as T;
        }

        /// <summary>
        /// Добавление модуля ТМ
        /// </summary>
        /// <param name="type"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        AgentDevice AddModuleByType(ObjectSubtype type, int number)
        {
            // New modules are created on the first CAN line, the modules' bus; a reader that knows the
            // module's line (ComID of devs.0.csv) moves it there afterwards.
            return ExtensionsModel.Workspace().AddModuleByType<AgentDevice>(Controller, type, number, Melnoro.IKPBasis.KP.KP_Interface.CAN1);
        }

        // получить модуль устройства по заданному Номеру
        T ModuleByDevnum<T>(ObjectSubtype type, int devnum, bool createModule)
            where T : ModuleBase
        {
            // Добавляем Модуль если его не было
            T module = Controller.devices.FirstOrDefault(d => d is T && d.Devnum == devnum) as T;
            // Devnum is matched directly, but creation passes devnum + 1 as the module number.
            // Devnum 0 creates module number 1, which lines up with Devnum being derived from
            // Number.
            if (module == null && createModule)
                module = AddModuleByType<T>(type, devnum + 1);

            return module;
        }
    }
}
