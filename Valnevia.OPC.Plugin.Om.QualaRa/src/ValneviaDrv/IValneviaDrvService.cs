using System;
using System.ServiceModel;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;

namespace Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ValneviaDrv.IValneviaDrvService", CallbackContract = typeof(IValneviaDrvServiceCallback), SessionMode = SessionMode.Required)]
    public interface IValneviaDrvService
    {
        /// <summary>
        /// Доступные актуальные свойства - указываются в dic - файле - списка доступных свойств объекта дополнительно
        /// Посылает на сервер описание объекта
        /// </summary>
        /// <param name="properties">Описание объекта</param>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/SetDicProperties", ReplyAction = "http://tempuri.org/IValneviaDrvService/SetDicPropertiesResponse")]
        void SetDicProperties(DicProperty[] properties);

        /// <summary>
        /// Устанавливает пространство имен объект - свойство - состояние
        /// </summary>
        /// <param name="objects">Список объектов</param>
        /// <param name="properties">Свойства объектов</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="idHost">константа всех объектов, в покетах данных - своя</param>
        /// <param name="formulasInHost">формулы выполняются хостом максимально правильно - ура</param>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/SetSpace", ReplyAction = "http://tempuri.org/IValneviaDrvService/SetSpaceResponse")]
        int[] SetSpace(ObjectDescriptor[] objects, PropertyDescriptor[] properties, DateTime startTime, int idHost, bool formulasInHost);

        /// <summary>
        /// Проверка "жизни" хоста
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/KeepAlive", ReplyAction = "http://tempuri.org/IValneviaDrvService/KeepAliveResponse")]
        void KeepAlive();

        /// <summary>
        /// Подписка хоста на получение обратных вызовов
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/Subscribe", ReplyAction = "http://tempuri.org/IValneviaDrvService/SubscribeResponse")]
        void Subscribe();

        /// <summary>
        /// Завершение конфигурирования
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/Run", ReplyAction = "http://tempuri.org/IValneviaDrvService/RunResponse")]
        void Run();

        /// <summary>
        /// Установка свойств, которые надо вычислять
        /// </summary>
        /// <param name="properties">Индексы свойств</param>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/Prepare", ReplyAction = "http://tempuri.org/IValneviaDrvService/PrepareResponse")]
        void Prepare(int[] properties);

        /// <summary>
        /// Установка свойств объектов
        /// </summary>
        /// <param name="properties">Список свойств для записи</param>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/SetProperties", ReplyAction = "http://tempuri.org/IValneviaDrvService/SetPropertiesResponse")]
        int[] SetProperties(SetPropertyData[] properties);

        /// <summary>
        /// Перевод в неактивное состояние
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/BeforeStop", ReplyAction = "http://tempuri.org/IValneviaDrvService/BeforeStopResponse")]
        void BeforeStop();


        /// <summary>
        /// Завершение работы хоста
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/Stop", ReplyAction = "http://tempuri.org/IValneviaDrvService/StopResponse")]
        void Stop();

        /// <summary>
        /// Перевод в неактивное состояние
        /// </summary>
        [OperationContract(IsTerminating = true, Action = "http://tempuri.org/IValneviaDrvService/Disconnect", ReplyAction = "http://tempuri.org/IValneviaDrvService/DisconnectResponse")]
        void Disconnect();

        /// <summary>
        /// Получить идентификатор процесса хоста
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/GetProcessId", ReplyAction = "http://tempuri.org/IValneviaDrvService/GetProcessIdResponse")]
        int GetProcessId();

    }
}
