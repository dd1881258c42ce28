using System;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.Services.Data
{
  /// <summary>
  /// Источник текущего значения объекта информации (ТС, ТИ, ...) контроллера.
  /// </summary>
  public interface IDataSource
  {
    event EventHandler<DataSourceEventArgs> Changed;

    TOI Id { get; }

    object Value { get; }

    DateTime Timestamp { get; }

    bool Summer { get; }

    bool IsDeviceTime { get; }

    Qualities Quality { get; }

    TransferReason Reason { get; }
  }
}
