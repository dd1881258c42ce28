using System;
using Grid;
using Melnoro.IKPBasis.KP;
using Thread.Utils;

namespace Melnoro.Model.KP.Controllers
{
    /// <summary>
    /// Конфигурация задачи ТМ(РТУ): источник конфигурации и сборка ТМИ ИУ, хранятся на объекте контроллера.
    /// </summary>
    public class TMIUConfig
    {
        private readonly IObjectBase _object;

        public TMIUConfig(Controller controller)
        {
            _object = controller.Object;
        }

        public event EventHandler PropertiesChanged;

        private void SetPropertiesChangedEvent()
        {
            if (PropertiesChanged != null)
            {
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }

        /// <summary> Источник конфигурации </summary>
        public KP_ConfigurationSource ConfigurationSource => (KP_ConfigurationSource)ConfigurationSourceValue;

        /// <summary> Источник конфигурации, числом (KP_ConfigurationSource) </summary>
        public int ConfigurationSourceValue
        {
            get => _object[PropertyType.ConfigurationSource].Get(0);
            set
            {
                _object[PropertyType.ConfigurationSource].Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary> Параметры источника конфигурации </summary>
        public string ConfigurationSourceOptions
        {
            get => _object[PropertyType.ConfigurationSourceOptions].Get(string.Empty);
            set
            {
                _object[PropertyType.ConfigurationSourceOptions].Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary> Сборка ТМИ ИУ </summary>
        public bool CollectionOfTM_IU
        {
            get => _object[PropertyType.СollectionOfTM_IU].Get(false);
            set
            {
                _object[PropertyType.СollectionOfTM_IU].Set(value);
                SetPropertiesChangedEvent();
            }
        }
    }
}
