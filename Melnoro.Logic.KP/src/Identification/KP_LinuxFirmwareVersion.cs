using System;

namespace Melnoro.Logic.KP.Identification
{
  /// <summary> Работаем с версией ПО Linux </summary>
  public class KP_LinuxFirmwareVersion
  {
    private const int MajorShift = 4; // Старший двухбайтный регистр 
    private const int MajorMask = 0xff;
    private const int MinorHiShift = 12;// Младший двухбайтный регистр 
    private const int MinorHiLastShift = 4;
    private const int MinorHiMask = 0xfffff;
    private const int MinorLoMask = 0xf;
    private const int RevisionYearMask = 100; // Количество лет в Linux на момент начала
    private const int RevisionYearShift = 10000;
    private const int RevisionFullYearAdditional = 2000; // Полное количество лет в Linux
    private const int RevisionMonthShift = 100;
    private const int MinorWithFullYearRevision = 2;

    private uint _data;
    private uint _build;
    private DateTime _revision;
    public KP_LinuxFirmwareVersion(uint dataVersion, uint buildVersion, DateTime revision)
    {
      _data = dataVersion;
      _build = buildVersion;
      _revision = revision;
    }
    /// <summary>
    /// Major comes from bits 4–11 of the data word. Example: data 0x00012345 gives (0x1234 &amp;
    /// 0xff) = 0x34 = 52.
    /// </summary>
    public int Major => (int)(_data >> MajorShift & MajorMask); //Мажорная версия 
    /// <summary>
    /// Minor is the value shifted-and-masked from bit 12 upward, moved up by 4 bits, plus the low
    /// nibble. Example: 0x00012345 gives (0x12 &lt;&lt; 4) + 5 = 293.
    /// </summary>
    public int Minor => Minor_Hi + Minor_Lo; //Минорная версия 
    public int Build => (int)_build;
    /// <summary>
    /// Revision packs the date as year*10000 + month*100 + day. Example: year 24, 5 March gives
    /// 240305.
    /// </summary>
    public int Revision => Revision_Year * RevisionYearShift + _revision.Month * RevisionMonthShift + _revision.Day; // Дата
    public Version GetVersion()
    {
      return new Version(Major, Minor, Build, Revision);
    }

    /// <summary> Старший регистр Minor </summary>
    private int Minor_Hi => (int)(_data >> MinorHiShift & MinorHiMask) << MinorHiLastShift;

    /// <summary> Младший регистр Minor </summary>
    private int Minor_Lo => (int)(_data & MinorLoMask);

    /// <summary> Количество лет </summary>
    private int Revision_Year
    {
      get
      {
        // Minor values below 2 keep a two-digit year; from 2 upward 2000 is added, so 2024 becomes
        // 2024 and the revision becomes 20240305.
        if (Minor < MinorWithFullYearRevision)
          return _revision.Year % RevisionYearMask;
        return RevisionFullYearAdditional + _revision.Year % RevisionYearMask;

      }
    }
  }
}
