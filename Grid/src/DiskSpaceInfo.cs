/*
 * Holds disk and memory sizes in kilobytes as seven integer properties and tells listeners when
 * any of them changes. Every setter ignores a write of the value it already holds. Otherwise it
 * stores the value, raises PropertyChanged with the property's name, then raises Changed with null
 * event arguments. SetValues pushes another instance's numbers through these same setters, so one
 * call raises a pair of events for each property that actually differs.
 */
using System;
using System.ComponentModel;

namespace Grid
{
  /// <summary>
  /// Информация о используемом дисковом пространстве и памяти
  /// </summary>
  public class DiskSpaceInfo : INotifyPropertyChanged
  {
    /// <summary>
    /// Backing fields for the public properties; writing them directly raises neither event.
    /// </summary>
    private int _totalSizeKb;
    private int _freeSizeKb;
    private int _systemSizeKb;
    private int _applicationSizeKb;
    private int _estimatedSizeKb;
    private int _totalMemoryKb;
    private int _freeMemoryKb;

    /// <summary>
    /// Each setter below keeps the same order: equality check, store, PropertyChanged, then
    /// Changed, so handlers of either event already read the new value.
    /// </summary>
    public int SystemSizeKb
    {
      get { return _systemSizeKb; }
      set
      {
        if (_systemSizeKb == value) return ;
        _systemSizeKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("SystemSizeKb"));
        }
        if (Changed != null)
        {
          // Changed carries no arguments, so its handlers must read the properties themselves to
          // learn what changed.
          Changed(this, (EventArgs)null);
        }
      }
    }

    public int ApplicationSizeKb
    {
      get { return _applicationSizeKb; }
      set
      {
        if (_applicationSizeKb == value) return;
        _applicationSizeKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("ApplicationSizeKb"));
        }
        if (Changed != null)
        {
          Changed(this, (EventArgs)null);
        }
      }
    }

    public int TotalSizeKb {
      get { return _totalSizeKb; }
      set
      {
        if (_totalSizeKb == value) return ;
        _totalSizeKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("TotalSizeKb"));
        }
        if (Changed != null)
        {
          Changed(this, null);
        }
      }
    }

    public int FreeSizeKb {
      get { return _freeSizeKb; }
      set
      {
        if (_freeSizeKb == value) return ;
        _freeSizeKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("FreeSizeKb"));
        }
        if (Changed != null)
        {
          Changed(this, null);
        }
      }
    }

    public int EstimatedSizeKb {
      get { return _estimatedSizeKb; }
      set
      {
        if (_estimatedSizeKb == value) return ;
        _estimatedSizeKb = value;

        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("EstimatedSizeKb"));
        }
        if (Changed != null)
        {
          Changed(this, null);
        }
      }
    }

    public int TotalMemoryKb {
      get { return _totalMemoryKb; }
      set
      {
        if (_totalMemoryKb == value) return ;
        _totalMemoryKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("TotalMemoryKb"));
        }
        if (Changed != null)
        {
          Changed(this, null);
        }
      }
    }

    public int FreeMemoryKb {
      get { return _freeMemoryKb; }
      set
      {
        if (_freeMemoryKb == value) return ;
        _freeMemoryKb = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("FreeMemoryKb"));
        }
        if (Changed != null)
        {
          Changed(this, null);
        }
      }
    }

    /// <summary>
    /// Copies in a fixed order, disk total and free size first and system and application size
    /// last. A Changed handler that fires early in the copy therefore still sees old values in the
    /// later properties. Equal values raise nothing, so copying an identical instance raises no
    /// events.
    /// </summary>
    public void SetValues(DiskSpaceInfo di)
    {
      TotalSizeKb = di.TotalSizeKb;
      FreeSizeKb = di.FreeSizeKb;
      EstimatedSizeKb = di.EstimatedSizeKb;
      TotalMemoryKb = di.TotalMemoryKb;
      FreeMemoryKb = di.FreeMemoryKb;
      SystemSizeKb = di.SystemSizeKb;
      ApplicationSizeKb = di.ApplicationSizeKb;
    }

    #region INotifyPropertyChanged Members

    /// <summary>
    /// PropertyChanged names the changed property for data binding, and Changed fires right after
    /// it for the same change.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler Changed;

    #endregion
  }
}
