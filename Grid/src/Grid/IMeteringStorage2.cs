using System;
using System.Collections.Generic;

namespace Grid
{
    /// <summary>
    /// Channel discovery is asynchronous: StartGetAvailableChannels returns at once and the answer
    /// arrives later through AvailableChannelsDetected, so subscribe before calling it. Portions of
    /// meterings come through NewGetMeteringPacket. GetMeterings is the blocking alternative to
    /// StartGet.
    /// </summary>
    public interface IMeteringStorage2
    {
        /// <summary>
        /// Делает запрос измерений.
        /// </summary>
        /// <param name="requestParams"></param>
        /// <returns></returns>
        StartGetResult StartGet3(MeteringsRequest3 requestParams);

        /// <summary>
        /// Делает запрос измерений.
        /// </summary>
        /// <param name="requestParams"></param>
        /// <returns></returns>
        StartGetResult StartGet(MeteringRequestParams2 requestParams);

        /// <summary>
        /// Остановка запроса измерений.
        /// </summary>
        /// <param name="requestId">Идентификатор запроса.</param>
        void CancelRequest(int requestId);

        /// <summary>
        /// Запрашивает доступные каналы.
        /// <para> Асинхронный метод. Вернётся управление сразу после поступления запроса, результат же будет возвращён потом, путём возникновения события AvailableChannelsDetected.</para>
        /// </summary>
        /// <param name="objects"></param>
        int StartGetAvailableChannels(IEnumerable<ObjectAggregation> objects);

        /// <summary>
        /// Возникает, когда устанавливается очередная порция измерений.
        /// </summary>
        event EventHandler<NewGetMeteringPacketArgs> NewGetMeteringPacket;

        /// <summary>
        /// Возникает при ответе на запрос каналов.
        /// </summary>
        event EventHandler<AvailableChannelsDetectedArgs> AvailableChannelsDetected;

        /// <summary>
        /// Синхронный вариант StartGet.
        /// </summary>
        /// <param name="request">Параметры запроса измерений</param>
        /// <returns></returns>
        IEnumerable<Metering2> GetMeterings(MeteringRequestParams2 request);
    }
}
