/*
 * An RS interface with a port-type property; InterfaceRS finds the other instances through
 * Controller.Interfaces<InterfaceRS485>() when it clears meter route roles.
 */
using System;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces.Config;
using Thread.Utils;


namespace Melnoro.Model.KP.Interfaces
{
    public class InterfaceRS485 : InterfaceRS
    {
        internal InterfaceRS485(Controller controller, KP_Interface ident)
            : base(controller, ident)
        {
            // Replaces the TransparentMode object the base constructor already created.
            TransparentMode = new TransparentInterfaceModeConfig(this);
        }

        #region ADS
        /// <summary>
        /// Тип интерфейса: (RS-485, RS-422)
        /// </summary>
        public IPropertyBase TypeInterface
        {
            get => Object[IPrId.PORTTYPE_ID];
            set
            {
                // Сбрасываем текущее значение,дабы привести параметр в корректное состояние.
                TypeInterface.SetProp(value);

                // Notifies listeners only after SetProp has stored the new value.
                SetPropertiesChangedEvent();
            }
        }
        #endregion
    }
}
