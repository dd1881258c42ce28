using CommonServiceLocator;

namespace Melnoro.Model.Services
{
    public class CommonServiceBase : CancelableServiceBase
    {
        public CommonServiceBase(IServiceLocator services, int stagesCount) : base(services, stagesCount)
        {

        }

        /// <summary>
        /// Для установки TmProxy в TCP-клиенте. 
        /// Вызывается в ЛОКАЛЬНОМ потоке для конкретного сервиса. 
        /// В этом потоке непосредственно выполняются его действия
        /// </summary>
        protected virtual bool TryConnect()
        {
            // Base class has no connection; subclasses override this to connect.
            return (false);
        }

        protected virtual void Disconnect()
        {
        }

        protected virtual string GetErrorMessageFromConnection(string message)
        {
            return message;
        }

        /// <summary>
        /// Subclasses can rewrite the text by overriding GetErrorMessageFromConnection; with
        /// notifyOnFail false the error is dropped.
        /// </summary>
        protected virtual void HandleErrorWithConnection(string message, bool notifyOnFail = true)
        {
            string msg = GetErrorMessageFromConnection(message);
            if (notifyOnFail)
                NotifyFail(msg);
        }

    }
}
