/*
 * Owns the current-data caches and the data collectors, each split into nine slots indexed by
 * center number plus one. GetCache lazily creates one cache per controller and slot. The
 * center-number overload of StartCollecting lazily creates one collector per agent and slot and
 * hands it the cache of the agent's physical controller. StopCollecting removes that collector and
 * disposes it, while SuspendCollecting and ResumeCollecting stop or restart an agent's collectors
 * in every slot without removing them.
 */
using System;
using System.Collections.Generic;
using Grid;
using Grid.Commands;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Data
{
  public class CurrentDataService
  {
    #region  [ Fields ]

    /// <summary>
    /// Serialises access to every slot dictionary. StartCollecting calls GetCache while already
    /// holding this lock, which relies on the lock being re-entrant for the same thread.
    /// </summary>
    private readonly object                            _guard;
    private readonly Dictionary<Controller, CurrentDataCache>[]       _dataCaches;
    private readonly Dictionary<AgentController, CurrentDataCollector>[] _dataCollectors;

    private CurrentDataCollector _paramDataCollector;

    private readonly IAddressSpace _addressSpace;
    private readonly ICommandManager     _commandManager;

    #endregion

    #region  [ Constructors and Destructor ]
    
    public CurrentDataService(IAddressSpace addressSpace, ICommandManager commandManager)
    {
      if (addressSpace == null)
        throw new ArgumentNullException("addressSpace");
      if (commandManager == null)
        throw new ArgumentNullException("commandManager");
      
      _guard = new object();
      // Slot 0 holds center number -1, and slots 1 to 8 hold center numbers 0 to 7.
      _dataCaches = new Dictionary<Controller, CurrentDataCache>[9];
      _dataCollectors = new Dictionary<AgentController, CurrentDataCollector>[9];
      for (int channel = 0; channel < 9; channel++)
      {
        _dataCaches[channel] = new Dictionary<Controller, CurrentDataCache>();
        _dataCollectors[channel] = new Dictionary<AgentController, CurrentDataCollector>();
      }

      _addressSpace = addressSpace;
      _commandManager = commandManager;
    }

    #endregion

    #region  [ Properties ]


    #endregion

    #region  [ Methods ]

    public void SuspendCollecting(AgentController kp)
    {
      lock (_guard)
      {
        // Every slot is checked because the same agent may have a collector in several of them.
        foreach (var collectors in _dataCollectors)
        {
          CurrentDataCollector collector;
          if(collectors.TryGetValue(kp, out collector))
            collector.Stop();
        }
      }
    }

    public void ResumeCollecting(AgentController kp)
    {
      lock (_guard)
      {
        foreach (var collectors in _dataCollectors)
        {
          CurrentDataCollector collector;
          if (collectors.TryGetValue(kp, out collector))
            collector.Start();
        }
      }
    }

    public CurrentDataCollector StartCollecting(AgentController controllerAgent, InterrogationChannel channel,
                                                InterrogationQualifier qualifier)
    {
      if (controllerAgent == null)
        throw new ArgumentNullException("controllerAgent");

      // Each call builds a new collector and replaces the one held in _paramDataCollector. That
      // collector is not stored in the slot dictionaries, so SuspendCollecting, ResumeCollecting
      // and StopCollecting do not reach it.
      _paramDataCollector = new CurrentDataCollector(controllerAgent, channel, GetCache(controllerAgent.Physical, channel),
                                                     _addressSpace, qualifier, false);
      return _paramDataCollector;
    }

    public CurrentDataCollector StartCollecting(AgentController controllerAgent, int centerNumber)
    {
      if (controllerAgent == null)
        throw new ArgumentNullException("controllerAgent");
      // The accepted range is -1 to 7. For example, 7 maps to slot 8, while 8 is rejected here
      // because it would index past the nine slots.
      if (centerNumber < -1 || centerNumber >= 8)
        throw new ArgumentOutOfRangeException("centerNumber");

      lock (_guard)
      {
        int channel = centerNumber + 1;
        CurrentDataCollector collector;
        // Starting again for the same agent and center returns the existing collector instead of
        // creating a second one.
        if (_dataCollectors[channel].TryGetValue(controllerAgent, out collector))
          return collector;
        _dataCollectors[channel][controllerAgent] = collector 
          = new CurrentDataCollector(controllerAgent, centerNumber, GetCache(controllerAgent.Physical, centerNumber),
                                     _addressSpace, _commandManager, KP_HotReserveType.MainController, false);
        return collector;
      }
    }

    public void StopCollecting(AgentController controllerAgent, int centerNumber)
    {
      if (controllerAgent == null)
        throw new ArgumentNullException("controllerAgent");
      if (centerNumber < -1 || centerNumber >= 8)
        throw new ArgumentOutOfRangeException("centerNumber");

      lock (_guard)
      {
        int channel = centerNumber + 1;
        CurrentDataCollector collector;
        if (!_dataCollectors[channel].TryGetValue(controllerAgent, out collector))
          return;
        // The entry is removed before disposal, so a later StartCollecting with the same arguments
        // builds a fresh collector.
        _dataCollectors[channel].Remove(controllerAgent);
        collector.Dispose();
      }
    }

    public CurrentDataCache GetCache(Controller controller, InterrogationChannel channel)
    {
      // The enum's numeric value is used directly as the center number, so it must fall between -1
      // and 7 or the called overload throws.
      return GetCache(controller, (int)channel);
    }

    public CurrentDataCache GetCache(Controller controller, int centerNumber)
    {
      if (controller == null)
        throw new ArgumentNullException("controller");
      if (centerNumber < -1 || centerNumber >= 8)
        throw new ArgumentOutOfRangeException("centerNumber");

      lock (_guard)
      {
        int channel = centerNumber + 1;
        CurrentDataCache cache;
        if (_dataCaches[channel].TryGetValue(controller, out cache))
          return cache;
        // Nothing here removes caches, so a controller keeps the same cache in each slot for the
        // life of the service.
        _dataCaches[channel][controller] = cache = new CurrentDataCache(controller);
        return cache;
      }
    }

    #endregion
  }
}
