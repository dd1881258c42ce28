using System;
using Grid;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Interfaces
{
    public class InterfaceRS232 : InterfaceRS
    {
        internal InterfaceRS232(Controller controller, KP_Interface ident) : base(controller, ident)
        {
            // Writes the fixed name into the underlying object as well, so other readers of the
            // object see it too.
            Object.Name = NameConst();
        }

        /// <summary>
        /// В новом МОД-е имя интерфейса будет <b>RS-232</b> для любых протоколов
        /// <para/> У контроллера МИ-1 384X это имя будет стоять для всех интерфейсов: RS-1, RS-2 и RS-3
        /// </summary>
        public override string Name
        {
            get => NameConst();
            // Renaming is ignored; the name is always derived.
            set { }
        }

        /// <summary>
        /// Определение имени интерфейса для серверных контроллеров МИ-1 384X
        /// </summary>
        /// <returns></returns>
        private string NameConst()
        {
            // Only controllers of this group get the fixed name; all others keep the definition
            // name.
            if (Controller.ModificationType.GroupOnly() != Melnoro.IKPBasis.KP.KP_Group.KP_GROUP_MYTRANZIT_1)
                return Object.Definition.Name;//Имя определяется стандартным способом

            return "RS232";
        }
    }
}
