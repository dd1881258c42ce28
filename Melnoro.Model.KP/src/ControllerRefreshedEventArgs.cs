using System;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Событие регенерации котроллера в модели
    /// </summary>
    public class ControllerRefreshedEventArgs : EventArgs
    {
        #region Поля

        /// <summary>
        /// Котроллер контроллер, который был регенерирован
        /// </summary>
        public readonly Controller Controller;

        #endregion Поля

        #region Конструкторы

        /// <summary>
        /// Событие регенерации котроллера в модели
        /// </summary>
        /// <param name="kp">Измененный контроллер</param>
        public ControllerRefreshedEventArgs(Controller kp)
        {
            // The controller is stored as given; a null argument is not rejected and reaches
            // subscribers as null.
            Controller = kp;
        }

        #endregion Конструкторы
    }
}
