using System.ServiceModel;
using Valnevia.OPC.Core;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using OPCBase;

namespace Valnevia.OPC.Plugin.Om.QualaRa.ValneviaDrv
{
    /// <summary>
    /// Интерфейс обратных вызовов сервера
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IValneviaDrvServiceCallback
    {
        /// <summary>
        /// Получить данные
        /// </summary>
        /// <param name="data">сериализованные данные</param>
        /// <param name="id">идентификатор объекта данных</param>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/OnReadObjectData", ReplyAction = "http://tempuri.org/IValneviaDrvService/OnReadObjectDataResponse")]
        int OnReadObjectData(out byte[] data, int id);

        /// <summary>
        /// Записать данные
        /// </summary>
        /// <param name="id">идентификатор объекта данных</param>
        /// <param name="data">сериализованные данные</param>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/OnWriteObjectData", ReplyAction = "http://tempuri.org/IValneviaDrvService/OnWriteObjectDataResponse")]
        int OnWriteObjectData(int id, byte[] data);

        /// <summary>
        /// Отправка на сервер изменений в значениях свойств - параметров объектов данных
        /// </summary>
        /// <param name="callbackPackets">сериализованные данные</param>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/OnPropertiesChanged", ReplyAction = "http://tempuri.org/IValneviaDrvService/OnPropertiesChangedResponse")]
        void OnPropertiesChanged(PropertyCallback[] callbackPackets);

        /// <summary>
        /// Отправка на сервер изменений в состоянии объектов данных
        /// </summary>
        /// <param name="callbacks">сериализованные данные</param>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/OnObjectsChanged", ReplyAction = "http://tempuri.org/IValneviaDrvService/OnObjectsChangedResponse")]
        void OnObjectsChanged(ObjectCallback[] callbacks);

        /// <summary>
        /// Событие возникновения ошибки - для например оповещения от хоста для экранного сообщения оператору
        /// </summary>
        /// <param name="datad">данные самодиагностики</param>
        [OperationContract(Action = "http://tempuri.org/IValneviaDrvService/OnDiagnosticEvent", ReplyAction = "http://tempuri.org/IValneviaDrvService/OnDiagnosticEventResponse")]
        [ServiceKnownType(typeof(DicProperty[]))]
        [ServiceKnownType(typeof(DicProperty))]
        [ServiceKnownType(typeof(ObjectDescriptor[]))]
        [ServiceKnownType(typeof(ObjectDescriptor))]
        [ServiceKnownType(typeof(PropertyDescriptor[]))]
        [ServiceKnownType(typeof(PropertyDescriptor))]
        [ServiceKnownType(typeof(SetPropertyData[]))]
        [ServiceKnownType(typeof(SetPropertyData))]
        [ServiceKnownType(typeof(PropertyCallback[]))]
        [ServiceKnownType(typeof(PropertyCallback))]
        [ServiceKnownType(typeof(ObjectCallback[]))]
        [ServiceKnownType(typeof(ObjectCallback))]
        [ServiceKnownType(typeof(CallbackFlags))]
        [ServiceKnownType(typeof (ObjectType))]
        [ServiceKnownType(typeof (SeasonType))]
        [ServiceKnownType(typeof(int[]))]
        [ServiceKnownType(typeof(TSelfDiagnosticCode))]
        void OnDiagnosticEvent(SelfDiagnosticData datad);

    }
}
