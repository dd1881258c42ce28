using Melnoro.IKPBasis.ObjId;
using T = Melnoro.IKPBasis.ObjId.ETypePin;

namespace Melnoro.Model.Iec870.USPD
{
    /// <summary>
    /// Maps USPD module objects to IEC 60870 addresses, and maps addresses back to pin numbers.
    /// Unmatched module or pin types give 0.
    /// </summary>
    static class IoaAllocatorModulesTm
    {
        static readonly int ModuleDataStep  = 24; // Шаг адресов ТИТ, ТИИ, ТИУ 
        static readonly int ModuleStateStep = 8; // Шаг адресов ТС и ТС3
        /// <summary>
        /// Twelve is half of the 24-address data step, rounded down. An "in" state therefore lands
        /// in the upper half of a device's slot, above the "out" state.
        /// </summary>
        static readonly int OffsetStateInTU = 12; // (ModuleDataStep - 1) / 2
      
        /// <summary>
        /// Вычислить адрес объекта для модуля (ТС, ТУ, ТИТ)
        /// </summary>       
        /// <returns>Значение адреса</returns>
        internal static int IoaByToi(TOI toi)
        {
            // State and DTU ranges advance 8 addresses per device. Data ranges advance 24, so
            // Devnum 1 and Pinnum 3 give range + 27.
            int IoaStep8Tm(IoaUspd range) => (int)range + toi.Devnum * ModuleStateStep + toi.Pinnum;
            int IoaDataTm(IoaUspd range) => (int)range + toi.Devnum * ModuleDataStep + toi.Pinnum;

            if (toi == null)
                return 0;

            switch (toi.Module)
            {
                case EModule.RemoteControl: // Релейняя СДТУ
                {
                    // Relay state pins start at 240 and relay control pins start at 282. Anything
                    // else uses the raw pin number.
                    if (toi.TypePin == T.StateOutTU)
                        return 240 + toi.Pinnum;
                    if (toi.TypePin == T.OutputTU)
                        return 282 + toi.Pinnum;
                    return toi.Pinnum;
                }
                case EModule.ModuleUSO:
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaStep8Tm(IoaUspd.ModuleUSO_State);                 // Ошибки и Исправность
                    if (toi.TypePin == T.InputTS)
                        return IoaDataTm(IoaUspd.ModuleUSO_TS);                     // Данные ТС
                    if (toi.TypePin == T.InputTIT)
                        return IoaDataTm(IoaUspd.ModuleUSO_TIT);                    // Данные ТИТ
                    if (toi.TypePin==T.StateInTU)
                        return IoaDataTm(IoaUspd.ModuleUSO_StateTU) + OffsetStateInTU; // Состояние ТУ
                    if (toi.TypePin == T.StateOutTU)
                        return IoaDataTm(IoaUspd.ModuleUSO_StateTU);                  // Состояние ТУ
                    if (toi.TypePin == T.OutputTU)
                        return IoaDataTm(IoaUspd.ModuleUSO_TU);                       // Данные ТУ
                    if (toi.TypePin == T.OutputDTU)
                        return IoaStep8Tm(IoaUspd.ModuleUSO_DTU);                     // Данные коды ДТУ
                    break;
                }
                case EModule.ModuleTS:
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaStep8Tm(IoaUspd.ModuleTS_State);      // Состояние ТC
                    if (toi.TypePin == T.StateTS)
                        return IoaDataTm(IoaUspd.ModuleTS_StateTS);     // Состояние ТC
                    if (toi.TypePin == T.InputTS)
                        return IoaDataTm(IoaUspd.ModuleTS_TS);          // ТC
                    break;
                }
                case EModule.ModuleTU:
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaStep8Tm(IoaUspd.ModuleTU_State);   // Состояние ТУ
                    if (toi.TypePin == T.InputTS)
                        return IoaDataTm(IoaUspd.ModuleTU_TS);       // TC
                    if (toi.TypePin == T.StateInTU)
                        return IoaDataTm(IoaUspd.ModuleTU_StateTU) + OffsetStateInTU; // Состояние ТУ
                    if (toi.TypePin == T.StateOutTU)
                        return IoaDataTm(IoaUspd.ModuleTU_StateTU);    // Состояние ТУ
                    if (toi.TypePin == T.OutputTU)
                        return IoaDataTm(IoaUspd.ModuleTU_TU);         // Данные ТУ
                    if (toi.TypePin == T.OutputDTU)
                        return IoaStep8Tm(IoaUspd.ModuleTU_DTU);       // Данные коды ДТУ
                    break;
                }
                case EModule.ModuleTIT:
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaStep8Tm(IoaUspd.ModuleTIT_State);  // Состояние ТИТ
                    if (toi.TypePin == T.InputTIT)
                        return IoaDataTm(IoaUspd.ModuleTIT_TIT);        // Данные ТИТ
                    break;
                }
            }

            return 0;
        }

        /// <summary>
        /// определить номер объекта в модуле из адреса объекта для модулей
        /// </summary>
        /// <param name="ioa">Адрес IOA объекта</param>
        /// <returns>Номер объекта в модуле</returns>
        internal static int PinnumByIoa(int ioa)
        {
            // The data ranges from 20480 (ТИТ) start at 8 modulo 24, those from 18432 (ТУ) at 0,
            // and the lower ones (ТС, состояние ТУ) at 16. For example, 20480, 18432 and 4096
            // give pin 0, and 4098 gives pin 2.
            if (ioa >= 20480)
                return (ioa - 8) % ModuleDataStep;

            if (ioa >= 18432)
                return ioa % ModuleDataStep;

            return (ioa - 16) % ModuleDataStep;
        }
    }
}
