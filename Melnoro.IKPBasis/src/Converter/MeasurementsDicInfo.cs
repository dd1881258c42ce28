using System;
namespace Melnoro.IKPBasis.Converter
{
  /// <summary>
  /// Констаны внутренние адреса измерений
  /// </summary>
  public static class MeasurementsDicInfo
  {
    /// <summary>
    /// Внутренний адрес для: ТС к ОЖ КС СОПТ
    /// </summary>
    private const string InAddr_Journal_Archive_TS = "3|3800";

    /// <summary>
    /// Внутренний адрес для: ТУ к ОЖ КС СОПТ
    /// </summary>
    private const string InAddr_Journal_Archive_TU = "3|3900";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе А
    /// </summary>
    private const string InAddr_CosFa = "1|80";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе B
    /// </summary>
    private const string InAddr_CosFb = "1|84";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе С
    /// </summary>
    private const string InAddr_CosFc = "1|88";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток сумма
    /// </summary>
    private const string InAddr_CosFSumm = "1|92";

    /// <summary>
    /// Внутренний адрес для: ток фазы А
    /// </summary>
    private const string InAddr_Ia = "1|64,65505|7";

    /// <summary>
    /// Внутренний адрес для: ток фазы B
    /// </summary>
    private const string InAddr_Ib = "1|68,65505|8";

    /// <summary>
    /// Внутренний адрес для: ток фазы C
    /// </summary>
    private const string InAddr_Ic = "1|72,65505|9";

    /// <summary>
    /// Внутренний адрес для: активная мощность по фазе А
    /// </summary>
    private const string InAddr_Pa = "1|0";

    /// <summary>
    /// Внутренний адрес для: активная мощность по фазе B
    /// </summary>
    private const string InAddr_Pb = "1|4";

    /// <summary>
    /// Внутренний адрес для: активная мощность по фазе C
    /// </summary>
    private const string InAddr_Pc = "1|8";

    /// <summary>
    /// Внутренний адрес для: суммарная активная мощность 
    /// </summary>
    private const string InAddr_PSumm = "1|12,65505|10";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность по фазе А
    /// </summary>
    private const string InAddr_Qa = "1|16";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность по фазе B
    /// </summary>
    private const string InAddr_Qb = "1|20";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность по фазе C
    /// </summary>
    private const string InAddr_Qc = "1|24";

    /// <summary>
    /// Внутренний адрес для: суммарная реактивная мощность 
    /// </summary>
    private const string InAddr_QSumm = "1|28,65505|11";

    /// <summary>
    /// Внутренний адрес для: полная мощность по фазе А
    /// </summary>
    private const string InAddr_Sa = "1|32";

    /// <summary>
    /// Внутренний адрес для: полная мощность по фазе B
    /// </summary>
    private const string InAddr_Sb = "1|36";

    /// <summary>
    /// Внутренний адрес для: полная мощность по фазе С
    /// </summary>
    private const string InAddr_Sc = "1|40";

    /// <summary>
    /// Внутренний адрес для: суммарная полная мощность
    /// </summary>
    private const string InAddr_SSumm = "1|44";

    /// <summary>
    /// Внутренний адрес для: температура основного блока
    /// </summary>
    private const string InAddr_T = "1|76";

    /// <summary>
    /// Внутренний адрес для: напряжение фазы A
    /// </summary>
    private const string InAddr_Ua = "1|52,65505|1";

    /// <summary>
    /// Внутренний адрес для: напряжение фазы B
    /// </summary>
    private const string InAddr_Ub = "1|56,65505|2";

    /// <summary>
    /// Внутренний адрес для: напряжение фазы C
    /// </summary>
    private const string InAddr_Uc = "1|60,65505|3";

    /// <summary>
    /// Внутренний адрес для: напряжение AB
    /// </summary>
    private const string InAddr_Uab = "65505|4";

    /// <summary>
    /// Внутренний адрес для: напряжение BC
    /// </summary>
    private const string InAddr_Ubc = "65505|5";

    /// <summary>
    /// Внутренний адрес для: напряжение CA
    /// </summary>
    private const string InAddr_Uca = "65505|6";

    /// <summary>
    /// Внутренний адрес для: частота основного блока
    /// </summary>
    private const string InAddr_Frequency = "1|48";

    /// <summary>
    /// Внутренний адрес для: текущий тарифный разряд счетчика и его состояние
    /// </summary>
    private const string InAddr_SettingIU_Tarif = "1|96";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 1
    /// </summary>
    private const string InAddr_Signals_01 = "9|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 2
    /// </summary>
    private const string InAddr_Signals_02 = "109|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 3
    /// </summary>
    private const string InAddr_Signals_03 = "209|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 4
    /// </summary>
    private const string InAddr_Signals_04 = "309|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 5
    /// </summary>
    private const string InAddr_Signals_05 = "409|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 6
    /// </summary>
    private const string InAddr_Signals_06 = "509|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 7
    /// </summary>
    private const string InAddr_Signals_07 = "609|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов модуля 8
    /// </summary>
    private const string InAddr_Signals_08 = "709|2900";

    /// <summary>
    /// Внутренний адрес для: состояние сигналов инд.5,7
    /// </summary>
    private const string InAddr_Signals_State = "1|97";

    /// <summary>
    /// Внутренний адрес для: ТУ1 включить
    /// </summary>
    private const string InAddr_TU_01_on = "15|601";

    /// <summary>
    /// Внутренний адрес для: ТУ1 выключить
    /// </summary>
    private const string InAddr_TU_01_off = "15|602";

    /// <summary>
    /// Внутренний адрес для: ТУ2 включить
    /// </summary>
    private const string InAddr_TU_02_on = "15|603";

    /// <summary>
    /// Внутренний адрес для: ТУ2 выключить
    /// </summary>
    private const string InAddr_TU_02_off = "15|604";

    /// <summary>
    /// Внутренний адрес для: ТУ объект 1
    /// </summary>
    private const string InAddr_TU_obj_01 = "15|701";

    /// <summary>
    /// Внутренний адрес для: ТУ объект 2
    /// </summary>
    private const string InAddr_TU_obj_02 = "15|702";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе А
    /// </summary>
    private const string InAddr_CosFa_3 = "2083|53";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе B
    /// </summary>
    private const string InAddr_CosFb_3 = "2083|54";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток по фазе С
    /// </summary>
    private const string InAddr_CosFc_3 = "2083|55";

    /// <summary>
    /// Внутренний адрес для: согласно зад. ток сумма
    /// </summary>
    private const string InAddr_CosFSumm_3 = "2083|52";

    /// <summary>
    /// Внутренний адрес для: ток нулевой последовательности
    /// </summary>
    private const string InAddr_I0 = "2083|22";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного тока A
    /// </summary>
    private const string InAddr_Ia_3 = "2083|33";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного тока В
    /// </summary>
    private const string InAddr_Ib_3 = "2083|34";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного тока С
    /// </summary>
    private const string InAddr_Ic_3 = "2083|35";

    /// <summary>
    /// Внутренний адрес для: активная мощность A
    /// </summary>
    private const string InAddr_Pa_3 = "2083|57";

    /// <summary>
    /// Внутренний адрес для: активная мощность B
    /// </summary>
    private const string InAddr_Pb_3 = "2083|58";

    /// <summary>
    /// Внутренний адрес для: активная мощность C
    /// </summary>
    private const string InAddr_Pc_3 = "2083|59";

    /// <summary>
    /// Внутренний адрес для: суммарная активная мощ ность
    /// </summary>
    private const string InAddr_PSumm_3 = "2083|56";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность А
    /// </summary>
    private const string InAddr_Qa_3 = "2083|61";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность В
    /// </summary>
    private const string InAddr_Qb_3 = "2083|62";

    /// <summary>
    /// Внутренний адрес для: реактивная мощность С
    /// </summary>
    private const string InAddr_Qc_3 = "2083|63";

    /// <summary>
    /// Внутренний адрес для: суммарная реактивная мощность
    /// </summary>
    private const string InAddr_QSumm_3 = "2083|60";

    /// <summary>
    /// Внутренний адрес для: полная мощность А
    /// </summary>
    private const string InAddr_Sa_3 = "2083|49";

    /// <summary>
    /// Внутренний адрес для: полная мощность В
    /// </summary>
    private const string InAddr_Sb_3 = "2083|50";

    /// <summary>
    /// Внутренний адрес для: полная мощность С
    /// </summary>
    private const string InAddr_Sc_3 = "2083|51";

    /// <summary>
    /// Внутренний адрес для: суммарная полная мощность
    /// </summary>
    private const string InAddr_SSumm_3 = "2083|48";

    /// <summary>
    /// Внутренний адрес для: тем пература
    /// </summary>
    private const string InAddr_T_3 = "2083|21";

    /// <summary>
    /// Внутренний адрес для: напряжение прямой последовательности
    /// </summary>
    private const string InAddr_U1 = "2083|44";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного напряжения А
    /// </summary>
    private const string InAddr_Ua_3 = "2083|41";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного напряжения В
    /// </summary>
    private const string InAddr_Ub_3 = "2083|42";

    /// <summary>
    /// Внутренний адрес для: действующее значение фазного напряжения С
    /// </summary>
    private const string InAddr_Uc_3 = "2083|43";

    /// <summary>
    /// Внутренний адрес для: действующее значение линейного напряжения A-B
    /// </summary>
    private const string InAddr_Uab_3 = "2083|45";

    /// <summary>
    /// Внутренний адрес для: действующее значение линейного напряжения B-C
    /// </summary>
    private const string InAddr_Ubc_3 = "2083|46";

    /// <summary>
    /// Внутренний адрес для: действующее значение линейного напряжения C-A
    /// </summary>
    private const string InAddr_Uca_3 = "2083|47";

    /// <summary>
    /// Внутренний адрес для: измеренная частота
    /// </summary>
    private const string InAddr_Frequency_3 = "2083|20";

    /// <summary>
    /// Внутренний адрес для: входные сигналы 1- 2
    /// </summary>
    private const string InAddr_Signals_Input_01 = "2077|63744";

    /// <summary>
    /// Внутренний адрес для: входные сигналы 3- 4
    /// </summary>
    private const string InAddr_Signals_Input_02 = "2077|63745";

    /// <summary>
    /// Внутренний адрес для: присвоенное состояние выходных дискретных сигналов 1-2
    /// </summary>
    private const string InAddr_Signals_Output_01 = "2077|64768";

    /// <summary>
    /// Внутренний адрес для: присвоенное состояние выходных дискретных сигналов 3-4
    /// </summary>
    private const string InAddr_Signals_Output_02 = "2077|64769";

    /// <summary>
    /// Внутренний адрес для: присвоенное состояние выходных дискретных сигналов 5-6
    /// </summary>
    private const string InAddr_Signals_Output_03 = "2077|64770";

    /// <summary>
    /// Внутренний адрес для: присвоенное состояние выходных дискретных сигналов 7-8
    /// </summary>
    private const string InAddr_Signals_Output_04 = "2077|64771";

    /// <summary>
    /// Внутренний адрес для: тип ТУ выходного сигнала 1-4
    /// </summary>
    private const string InAddr_TU_Output_01 = "812|0";

    /// <summary>
    /// Внутренний адрес для: тип ТУ выходного сигнала 5-8
    /// </summary>
    private const string InAddr_TU_Output_02 = "812|1";

    /// <summary>
    /// Внутренний адрес для: тип ТУ выходного сигнала 9-12
    /// </summary>
    private const string InAddr_TU_Output_03 = "812|2";

    /// <summary>
    /// Внутренний адрес для: тип ТУ выходного сигнала 13-14
    /// </summary>
    private const string InAddr_TU_Output_04 = "812|3";

    #region Методы операций с константами

    #region Проверка константы

    /// <summary>
    /// Проверка DefinitionId, что константа
    /// </summary>
    /// <param name="definitionId">DefinitionId</param>
    /// <returns>
    /// true: из Константы
    /// false: не из Константы
    /// </returns>
    public static bool IsMeasureDefinition(int definitionId)
    {
      // True only when the id is a defined member of Meas_DefIDs other than Unknown. If Unknown
      // itself has a numeric value, passing that value also gives false.
      return (GetMeasureDefinition(definitionId) != Meas_DefIDs.Unknown) ? true : false;
    }

    #endregion

    #region Получаем константу

    /// <summary>
    /// Получаем константу из конвертируеммого DefinitionId
    /// </summary>
    /// <param name="definitionId">DefinitionId</param>
    /// <returns>
    /// unknown: не из Константы
    /// ИЛИ
    /// Meas_DefIDsInfo: из Константы
    /// </returns>
    public static Meas_DefIDs GetMeasureDefinition(int definitionId)
    {
      // Starts as Unknown so that any undefined number collapses to one sentinel instead of being
      // cast to a value outside the enum.
      Meas_DefIDs findConst = Meas_DefIDs.Unknown;
      // Enum.IsDefined accepts only exact member values, so OR-ed combinations are rejected. It
      // throws ArgumentException if the enum's underlying type is not int.
      if (Enum.IsDefined(typeof(Meas_DefIDs), definitionId))
      {
        findConst = ((Meas_DefIDs)definitionId);
      }
      return findConst;
    }

    #endregion

    #region Получаем внутренний адрес константы

    /// <summary>
    /// Получаем внутрений адрес константы
    /// </summary>
    /// <param name="definitionId">DefinitionId</param>
    /// <returns>
    /// string.Empty: нет такой константы
    /// ИЛИ
    /// формат: ХХХХХ|ХХХХХ
    /// </returns>
    public static string GetMeasureInternalAddress(int definitionId)
    {
      // Returned both for Unknown and for defined ids that have no case below, so callers cannot
      // tell the two apart.
      string findConstInAddr = string.Empty;
      Meas_DefIDs convConst = GetMeasureDefinition(definitionId);

      // Each address is "group|offset". A comma joins several such pairs for one measurement:
      // "1|64,65505|7" is two addresses, 1|64 and 65505|7. Plain ids map to the "1|…" and
      // "65505|…" groups and _3 ids to the "2083|…" group. An id whose address has no comma has a
      // single location.
      switch (convConst)
      {
        case Meas_DefIDs.Unknown:
          return findConstInAddr;

        case Meas_DefIDs.CosFa:
          return InAddr_CosFa;

        case Meas_DefIDs.CosFa_3:
          return InAddr_CosFa_3;

        case Meas_DefIDs.CosFb:
          return InAddr_CosFb;

        case Meas_DefIDs.CosFb_3:
          return InAddr_CosFb_3;

        case Meas_DefIDs.CosFc:
          return InAddr_CosFc;

        case Meas_DefIDs.CosFc_3:
          return InAddr_CosFc_3;

        case Meas_DefIDs.CosFSumm:
          return InAddr_CosFSumm;

        case Meas_DefIDs.CosFSumm_3:
          return InAddr_CosFSumm_3;

        case Meas_DefIDs.Ia:
          return InAddr_Ia;

        case Meas_DefIDs.Ia_3:
          return InAddr_Ia_3;

        case Meas_DefIDs.Ib:
          return InAddr_Ib;

        case Meas_DefIDs.Ib_3:
          return InAddr_Ib_3;

        case Meas_DefIDs.Ic:
          return InAddr_Ic;

        case Meas_DefIDs.Ic_3:
          return InAddr_Ic_3;

        case Meas_DefIDs.Pa:
          return InAddr_Pa;

        case Meas_DefIDs.Pa_3:
          return InAddr_Pa_3;

        case Meas_DefIDs.Pb:
          return InAddr_Pb;

        case Meas_DefIDs.Pb_3:
          return InAddr_Pb_3;

        case Meas_DefIDs.Pc:
          return InAddr_Pc;

        case Meas_DefIDs.Pc_3:
          return InAddr_Pc_3;

        case Meas_DefIDs.PSumm:
          return InAddr_PSumm;

        case Meas_DefIDs.PSumm_3:
          return InAddr_PSumm_3;

        case Meas_DefIDs.Qa:
          return InAddr_Qa;

        case Meas_DefIDs.Qa_3:
          return InAddr_Qa_3;

        case Meas_DefIDs.Qb:
          return InAddr_Qb;

        case Meas_DefIDs.Qb_3:
          return InAddr_Qb_3;

        case Meas_DefIDs.Qc:
          return InAddr_Qc;

        case Meas_DefIDs.Qc_3:
          return InAddr_Qc_3;

        case Meas_DefIDs.QSumm:
          return InAddr_QSumm;

        case Meas_DefIDs.QSumm_3:
          return InAddr_QSumm_3;

        case Meas_DefIDs.Sa:
          return InAddr_Sa;

        case Meas_DefIDs.Sa_3:
          return InAddr_Sa_3;

        case Meas_DefIDs.Sb:
          return InAddr_Sb;

        case Meas_DefIDs.Sb_3:
          return InAddr_Sb_3;

        case Meas_DefIDs.Sc:
          return InAddr_Sc;

        case Meas_DefIDs.Sc_3:
          return InAddr_Sc_3;

        case Meas_DefIDs.SSumm:
          return InAddr_SSumm;

        case Meas_DefIDs.SSumm_3:
          return InAddr_SSumm_3;

        case Meas_DefIDs.T:
          return InAddr_T;

        case Meas_DefIDs.T_3:
          return InAddr_T_3;

        case Meas_DefIDs.Ua:
          return InAddr_Ua;

        case Meas_DefIDs.Ua_3:
          return InAddr_Ua_3;

        case Meas_DefIDs.Ub:
          return InAddr_Ub;

        case Meas_DefIDs.Ub_3:
          return InAddr_Ub_3;

        case Meas_DefIDs.Uc:
          return InAddr_Uc;

        case Meas_DefIDs.Uc_3:
          return InAddr_Uc_3;

        case Meas_DefIDs.Uab:
          return InAddr_Uab;

        case Meas_DefIDs.Uab_3:
          return InAddr_Uab_3;

        case Meas_DefIDs.Ubc:
          return InAddr_Ubc;

        case Meas_DefIDs.Ubc_3:
          return InAddr_Ubc_3;

        case Meas_DefIDs.Uca:
          return InAddr_Uca;

        case Meas_DefIDs.Uca_3:
          return InAddr_Uca_3;

        case Meas_DefIDs.Frequency:
          return InAddr_Frequency;

        case Meas_DefIDs.Frequency_3:
          return InAddr_Frequency_3;

        // The _2 ids share the address of their base id. Only the template lookup below can tell
        // them apart, and it puts both in the same template.
        case Meas_DefIDs.SettingIU_Tarif:
        case Meas_DefIDs.SettingIU_Tarif_2:
          return InAddr_SettingIU_Tarif;

        case Meas_DefIDs.Signals_01:
        case Meas_DefIDs.Signals_01_2:
          return InAddr_Signals_01;

        case Meas_DefIDs.Signals_02:
        case Meas_DefIDs.Signals_02_2:
          return InAddr_Signals_02;

        case Meas_DefIDs.Signals_03:
        case Meas_DefIDs.Signals_03_2:
          return InAddr_Signals_03;

        case Meas_DefIDs.Signals_04:
        case Meas_DefIDs.Signals_04_2:
          return InAddr_Signals_04;

        case Meas_DefIDs.Signals_05:
        case Meas_DefIDs.Signals_05_2:
          return InAddr_Signals_05;

        case Meas_DefIDs.Signals_06:
        case Meas_DefIDs.Signals_06_2:
          return InAddr_Signals_06;

        case Meas_DefIDs.Signals_07:
        case Meas_DefIDs.Signals_07_2:
          return InAddr_Signals_07;

        case Meas_DefIDs.Signals_08:
        case Meas_DefIDs.Signals_08_2:
          return InAddr_Signals_08;

        case Meas_DefIDs.Signals_State:
        case Meas_DefIDs.Signals_State_2:
          return InAddr_Signals_State;

        // TU pairs are grouped off before on here, but the returned addresses differ per case, so
        // case order has no effect on the result.
        case Meas_DefIDs.TU_01_off:
        case Meas_DefIDs.TU_01_off_2:
          return InAddr_TU_01_off;

        case Meas_DefIDs.TU_01_on:
        case Meas_DefIDs.TU_01_on_2:
          return InAddr_TU_01_on;

        case Meas_DefIDs.TU_02_off:
        case Meas_DefIDs.TU_02_off_2:
          return InAddr_TU_02_off;

        case Meas_DefIDs.TU_02_on:
        case Meas_DefIDs.TU_02_on_2:
          return InAddr_TU_02_on;

        case Meas_DefIDs.TU_obj_01:
        case Meas_DefIDs.TU_obj_01_2:
          return InAddr_TU_obj_01;

        case Meas_DefIDs.TU_obj_02:
        case Meas_DefIDs.TU_obj_02_2:
          return InAddr_TU_obj_02;

        case Meas_DefIDs.Journal_Archive_TS:
        case Meas_DefIDs.Journal_Archive_TS_2:
          return InAddr_Journal_Archive_TS;

        case Meas_DefIDs.Journal_Archive_TU:
        case Meas_DefIDs.Journal_Archive_TU_2:
          return InAddr_Journal_Archive_TU;

        // I0, U1 and the Signals_Input, Signals_Output and TU_Output ids have no _2 twin in this
        // switch.
        case Meas_DefIDs.I0:
          return InAddr_I0;

        case Meas_DefIDs.U1:
          return InAddr_U1;

        case Meas_DefIDs.Signals_Input_01:
          return InAddr_Signals_Input_01;

        case Meas_DefIDs.Signals_Input_02:
          return InAddr_Signals_Input_02;

        case Meas_DefIDs.Signals_Output_01:
          return InAddr_Signals_Output_01;

        case Meas_DefIDs.Signals_Output_02:
          return InAddr_Signals_Output_02;

        case Meas_DefIDs.Signals_Output_03:
          return InAddr_Signals_Output_03;

        case Meas_DefIDs.Signals_Output_04:
          return InAddr_Signals_Output_04;

        case Meas_DefIDs.TU_Output_01:
          return InAddr_TU_Output_01;

        case Meas_DefIDs.TU_Output_02:
          return InAddr_TU_Output_02;

        case Meas_DefIDs.TU_Output_03:
          return InAddr_TU_Output_03;

        case Meas_DefIDs.TU_Output_04:
          return InAddr_TU_Output_04;

        // Reached for defined ids that are missing from the cases above, so a new enum member
        // returns string.Empty until it gets its own case.
        default:
          return findConstInAddr;
      }
    }

    #endregion

    #region Получаем thmp UI константы

    /// <summary>
    /// Возвращает константу шаблона для DefinitionId
    /// </summary>
    /// <param name="definitionId">DefinitionId</param>
    /// <returns>
    /// DicDefinitionIDs.Unknown: не известно
    /// ИЛИ
    /// тип фала, например MelnoroArhive13
    /// </returns>
    public static DicDefinitionIDs GetMeasureDefinitionTemplateIU(int definitionId)
    {
      // Unknown and any unlisted id fall through to this default.
      DicDefinitionIDs findConstInAddr = DicDefinitionIDs.Unknown;
      Meas_DefIDs convConst = GetMeasureDefinition(definitionId);
      // Sorts ids into four templates: analog values (MelnoroAnalog50), signal states
      // (MelnoroInputTS49), control commands (MelnoroOutputTU47) and journal archives
      // (MelnoroArhive13). Every id with an address in GetMeasureInternalAddress should also
      // appear in one group here.
      switch (convConst)
      {
        case Meas_DefIDs.CosFa:
        case Meas_DefIDs.CosFb:
        case Meas_DefIDs.CosFc:
        case Meas_DefIDs.CosFSumm:
        case Meas_DefIDs.Ia:
        case Meas_DefIDs.Ib:
        case Meas_DefIDs.Ic:
        case Meas_DefIDs.Pa:
        case Meas_DefIDs.Pb:
        case Meas_DefIDs.Pc:
        case Meas_DefIDs.PSumm:
        case Meas_DefIDs.Qa:
        case Meas_DefIDs.Qb:
        case Meas_DefIDs.Qc:
        case Meas_DefIDs.QSumm:
        case Meas_DefIDs.Sa:
        case Meas_DefIDs.Sb:
        case Meas_DefIDs.Sc:
        case Meas_DefIDs.SSumm:
        case Meas_DefIDs.T:
        case Meas_DefIDs.Ua:
        case Meas_DefIDs.Uab:
        case Meas_DefIDs.Ub:
        case Meas_DefIDs.Ubc:
        case Meas_DefIDs.Uc:
        case Meas_DefIDs.Uca:
        case Meas_DefIDs.Frequency:
        case Meas_DefIDs.SettingIU_Tarif:
        case Meas_DefIDs.CosFa_3:
        case Meas_DefIDs.CosFb_3:
        case Meas_DefIDs.CosFc_3:
        case Meas_DefIDs.CosFSumm_3:
        case Meas_DefIDs.I0:
        case Meas_DefIDs.Ia_3:
        case Meas_DefIDs.Ib_3:
        case Meas_DefIDs.Ic_3:
        case Meas_DefIDs.Pa_3:
        case Meas_DefIDs.Pb_3:
        case Meas_DefIDs.Pc_3:
        case Meas_DefIDs.PSumm_3:
        case Meas_DefIDs.Qa_3:
        case Meas_DefIDs.Qb_3:
        case Meas_DefIDs.Qc_3:
        case Meas_DefIDs.QSumm_3:
        case Meas_DefIDs.Sa_3:
        case Meas_DefIDs.Sb_3:
        case Meas_DefIDs.Sc_3:
        case Meas_DefIDs.SSumm_3:
        case Meas_DefIDs.T_3:
        case Meas_DefIDs.U1:
        case Meas_DefIDs.Ua_3:
        case Meas_DefIDs.Ub_3:
        case Meas_DefIDs.Uc_3:
        case Meas_DefIDs.Uab_3:
        case Meas_DefIDs.Ubc_3:
        case Meas_DefIDs.Uca_3:
        case Meas_DefIDs.Frequency_3:
        // SettingIU_Tarif_2 is analog like its base id, while the other _2 ids follow their base
        // ids into the signal and control groups.
        case Meas_DefIDs.SettingIU_Tarif_2:
          return DicDefinitionIDs.MelnoroAnalog50;

        case Meas_DefIDs.Signals_01:
        case Meas_DefIDs.Signals_02:
        case Meas_DefIDs.Signals_03:
        case Meas_DefIDs.Signals_04:
        case Meas_DefIDs.Signals_05:
        case Meas_DefIDs.Signals_06:
        case Meas_DefIDs.Signals_07:
        case Meas_DefIDs.Signals_08:
        case Meas_DefIDs.Signals_State:
        case Meas_DefIDs.Signals_Input_01:
        case Meas_DefIDs.Signals_Input_02:
        case Meas_DefIDs.Signals_Output_01:
        case Meas_DefIDs.Signals_Output_02:
        case Meas_DefIDs.Signals_Output_03:
        case Meas_DefIDs.Signals_Output_04:
        case Meas_DefIDs.Signals_01_2:
        case Meas_DefIDs.Signals_02_2:
        case Meas_DefIDs.Signals_03_2:
        case Meas_DefIDs.Signals_04_2:
        case Meas_DefIDs.Signals_05_2:
        case Meas_DefIDs.Signals_06_2:
        case Meas_DefIDs.Signals_07_2:
        case Meas_DefIDs.Signals_08_2:
        case Meas_DefIDs.Signals_State_2:
          return DicDefinitionIDs.MelnoroInputTS49;

        case Meas_DefIDs.TU_01_on:
        case Meas_DefIDs.TU_01_off:
        case Meas_DefIDs.TU_02_on:
        case Meas_DefIDs.TU_02_off:
        case Meas_DefIDs.TU_obj_01:
        case Meas_DefIDs.TU_obj_02:
        case Meas_DefIDs.TU_Output_01:
        case Meas_DefIDs.TU_Output_02:
        case Meas_DefIDs.TU_Output_03:
        case Meas_DefIDs.TU_Output_04:
        case Meas_DefIDs.TU_01_on_2:
        case Meas_DefIDs.TU_01_off_2:
        case Meas_DefIDs.TU_02_on_2:
        case Meas_DefIDs.TU_02_off_2:
        case Meas_DefIDs.TU_obj_01_2:
        case Meas_DefIDs.TU_obj_02_2:
          return DicDefinitionIDs.MelnoroOutputTU47;

        case Meas_DefIDs.Journal_Archive_TS:
        case Meas_DefIDs.Journal_Archive_TU:
        case Meas_DefIDs.Journal_Archive_TS_2:
        case Meas_DefIDs.Journal_Archive_TU_2:
          return DicDefinitionIDs.MelnoroArhive13;

        default:
          return findConstInAddr;
      }
    }

    #endregion

    #endregion
  }
}
