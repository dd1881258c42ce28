/*
 * Keeps one value holder per information object of a single controller, and one per integer
 * parameter address. Each holder is created on its first request and the same instance is returned
 * for that key from then on. Readers get a holder through Get and subscribe to it. Writers push
 * samples through Set or SetParam, which find or create the holder under the shared lock and
 * update it only after the lock is released.
 */
using System;
using System.Collections.Generic;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Data
{
  public class CurrentDataCache
  {
    #region  [ Fields ]

    /// <summary>
    /// One lock covers both dictionaries. Set and SetParam take it and then call methods that take
    /// it again, which is allowed because a thread can re-enter a lock it already holds.
    /// </summary>
    private readonly object _guard;
    private readonly Controller _controller;
    private readonly Dictionary<TOI, DataSource> _cache;
    private readonly Dictionary<int, ParamDataSource> _cacheParams;

    #endregion

    #region  [ Constructors and Destructor ]

    public CurrentDataCache(Controller controller)
    {
      _controller = controller;
      _cache      = new Dictionary<TOI, DataSource>();
      _cacheParams = new Dictionary<int, ParamDataSource>();
      _guard      = new object();
    }

    #endregion

    #region  [ Properties ]

    public Controller Controller
    {
      get { return _controller; }
    }

    #endregion

    #region  [ Methods ]

    public IDataSource Get(TOI toi)
    {
      return GetEx(toi);
    }

    private DataSource GetEx(TOI toi)
    {
      lock (_guard)
      {
        // A null TOI gives null instead of a cache entry, so Set drops samples for it through its
        // null-conditional call.
        if (toi == null) return null;
        DataSource result;
        if (_cache.TryGetValue(toi, out result))
          return result;
        _cache[toi] = result = new DataSource(toi); 
        return result;
      }
    }

    private ParamDataSource GetParam(int address)
    {
      lock (_guard)
      {
        ParamDataSource result;
        if (_cacheParams.TryGetValue(address, out result))
          return result;
        _cacheParams[address] = result = new ParamDataSource(address);
        return result;
      }
    }

    public void SetParam(int address, object value, DateTime timestamp)
    {
      ParamDataSource dataSource = null;
      lock (_guard)
      {
        dataSource = GetParam(address);
      }

      // The update runs outside _guard, so any Changed handlers on the holder run without holding
      // the cache lock.
      dataSource.Set(value, timestamp);
    }

    public void Set(TOI toi, object value, DateTime timestamp, bool summer, bool isDeviceTime, Qualities quality, TransferReason reason)
    {
      DataSource dataSource = null;
      lock (_guard)
      {
        dataSource = GetEx(toi);
      }
      dataSource?.Set(value, timestamp, summer, isDeviceTime, quality, reason);
    }

    #endregion
  }
}
