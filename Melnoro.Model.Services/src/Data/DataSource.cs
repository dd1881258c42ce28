/*
 * Holds the latest sample of one information object: its value, timestamp, summer flag,
 * device-time flag, quality and transfer reason. It raises Changed only when an incoming sample
 * differs from the stored one in at least one of these.
 */
using System;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.ObjId;
using Thread.Utils;

namespace Melnoro.Model.Services.Data
{
  public class DataSource : IDataSource
  {
    #region  [ Events ]

    public event EventHandler<DataSourceEventArgs> Changed;

    #endregion

    #region  [ Constructors and Destructor ]

    public DataSource(TOI id)
    {
      Id = id;
    }

    #endregion

    #region  [ Properties ]

    public TOI  Id{ get; private set; }

    public object    Value{ get; private set; }

    public DateTime   Timestamp{ get; private set; }

    public bool      Summer{ get; private set; }

    public bool      IsDeviceTime{ get; private set; }

    public Qualities Quality{ get; private set; }

    public TransferReason Reason{ get; private set; }

    #endregion

    #region  [ Methods ]

    internal void Set(object value, DateTime timestamp, bool summer, bool isDeviceTime, Qualities quality, TransferReason reason)
    {
      // A holder with no value yet counts as changed, even when the new value is also null.
      // Otherwise Equals decides, so a boxed 5 followed by another boxed 5 with identical metadata
      // raises no event.
      bool changed = Value == null || !Value.Equals(value);
      Value        = value;

      bool timestampChanged = !Timestamp.Equals(timestamp);
      if(timestampChanged)
        changed = true;
      Timestamp    = timestamp;

      changed |= Summer != summer;
      Summer       = summer;

      changed |= IsDeviceTime != isDeviceTime;
      IsDeviceTime = isDeviceTime;

      changed |= Quality != quality;
      Quality      = quality;

      changed |= Reason != reason;
      Reason = reason;

      // Every property is stored before the event fires, so handlers that read the source see the
      // complete new sample.
      if (changed && Changed != null)
        new DataSourceEventArgs(this).Raise(this, ref Changed);
    }

    #endregion
  }
}
