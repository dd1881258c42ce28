using System;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.Services.Data
{
    /// <summary>
    /// Источник текущего значения параметра контроллера по его адресу.
    /// </summary>
    public interface IParamDataSource
    {
        int Address { get; }

        TOI Id { get; }

        object Value { get; }

        DateTime Timestamp { get; }

        event EventHandler<ParamDataSourceEventArgs> Changed;
    }
}
