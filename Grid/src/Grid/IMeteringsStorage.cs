namespace Grid
{
    using System;
    using System.Collections.Generic;

    using Grid;

    /// <summary>
    /// PutMeterings reports success only as a bool, while RemoveMeterings returns the number of
    /// meterings removed.
    /// </summary>
    public interface IMeteringsStorage
    {
        /// <summary>
        /// Синхронный вариант StartGet.
        /// </summary>
        /// <param name="req">Параметры запроса измерений</param>
        /// <returns></returns>
        IEnumerable<Metering> GetMeterings(MeteringRequestParams req);

        /// <summary>
        /// Синхронный вариант StartGet.
        /// </summary>
        /// <param name="req">Параметры запроса измерений</param>
        /// <returns></returns>
        IEnumerable<Metering> GetMeterings3(MeteringsRequest3 req);

        IEnumerable<Metering> GetRawMeterings(MeteringRequestParams request);
        /// <summary>
        /// PUT запрос измерений.
        /// </summary>
        /// <param name="meterings"></param>
        /// <returns></returns>
        bool PutMeterings(IEnumerable<Metering> meterings);

        /// <summary>
        /// Удаление измерений.
        /// </summary>
        /// <param name="meterings">Список измерений для удаления.</param>
        /// <returns>Количество удалённых измерений</returns>
        int RemoveMeterings(IEnumerable<Metering> meterings);

        IEnumerable<MeteringHole> GetMeteringHoles(MeteringHolesRequestParams request);

        /// <summary>
        /// Each subscribed FollowingMetering recalculates its whole formula on every raise.
        /// Frequent small batches therefore mean frequent recalculations.
        /// </summary>
        event EventHandler<MeteringsAddedArgs> MeteringsAdded;
    }
}
