using Melnoro.IKPBasis.ICommand;
using Melnoro.IKPBasis.IKP;
using System;

namespace Melnoro.IKPBasis.IKPDispatcher
{
    /// <summary>
    /// Интерфейс для взаимодействия с диспетчерозм.
    /// </summary>
    public interface IKPDispatcher : IDisposable
    {
        /// <summary>
        /// Создание соединения с КП (IKP).
        /// </summary>
        /// <param name="kp_opc_id">Идентификатор окна.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="priority">Приоритет открытия IKP.</param>        
        /// <param name="state">Результат открытия ключа.</param>
        /// <param name="error_msg">Сообщение об ошибке.</param>
        /// <returns>IKP.</returns>
        IKP2 OpenKP(int kp_opc_id, string password, KPPriority priority, out KPCommandState state, out string error_msg);
    }
}
