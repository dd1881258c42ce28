/*
 * Turns an object identifier (TOI) into an information object address for CP2 subblocks. The
 * module picks the address range. The pin type picks a data, error, event, confirmation-code or
 * state slot within that range. Device and pin numbers then offset into the range. A null
 * identifier, or a module not handled here, yields 0.
 */
using Melnoro.IKPBasis.ObjId;
using T = Melnoro.IKPBasis.ObjId.ETypePin;

namespace Melnoro.Model.Iec870.CP2
{
    public static class IoaAllocatorSubbloksTm
    {
        /// <summary>
        /// Added to the subblock TU data address for every TU pin type not matched earlier,
        /// StateOutTU included; Devnum 1, Pinnum 2 gives range + 256 + 2 + 6 = range + 264.
        /// </summary>
        private const short OffsetStateOutTU = 6;
        /// <summary>
        /// Added to the same data address for StateInTU, so a StateInTU address lies 26 above the
        /// other state address of the same device and pin.
        /// </summary>
        private const short OffsetStateInTU = 32;

        public static int IoaByToi(TOI toi)
        {
            // Confirmation codes use a stride of 3 per device instead of 256 and start from the
            // separate SubblokTU_DTU range.
            int IoaDtuTm(IoaCp2 range) => (int)range + toi.Devnum * 3 + toi.Pinnum;
            // Each device takes 256 addresses from the range start; for example, Devnum 2 and
            // Pinnum 5 give range + 517.
            int IoaDataTm(IoaCp2 range) => (int)range + toi.Devnum * 256 + toi.Pinnum;
            // Error and event addresses keep the pin offset, so Devnum 2 and Pinnum 5 put errors
            // at range + 584 and events at range + 586.
            int IoaErrorsTm(IoaCp2 range) => IoaDataTm(range) + 67;
            int IoaEventsTm(IoaCp2 range) => IoaDataTm(range) + 69;

            // The local functions above read toi only when called, so this check must stay ahead
            // of any call to them.
            if (toi == null)
                return 0;

            switch (toi.Module)
            {
                // Relay remote control ignores Devnum: StateOutTU pins start at 240, and every
                // other pin type maps to its bare pin number.
                case EModule.RemoteControl: // Релейна СДТУ
                {
                    if (toi.TypePin == T.StateOutTU)
                        return 240 + toi.Pinnum;

                    return toi.Pinnum;
                }
                // This case and the TIT, TII, TS3 and TI cases share one pattern: FailTM and
                // EventTM go to the error and event slots, and any other pin type falls through to
                // the plain data address.
                case EModule.SubblocTS2: // Подблок ТС
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTS);       // Ошибки ТС
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTS);       // События ТС
                    else
                        return IoaDataTm(IoaCp2.SubblokTS);         // Данные ТС
                }
                case EModule.SubblocTU: // Подблок ТУ
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTU);       // Ошибки ТУ
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTU);       // События ТУ
                    else if (toi.TypePin == T.OutputTU)
                        return IoaDataTm(IoaCp2.SubblokTU);         // Данные ТУ
                    else if (toi.TypePin == T.OutputDTU)
                        return IoaDtuTm(IoaCp2.SubblokTU_DTU);      // ТУ коды подтверждения
                    else if (toi.TypePin == T.StateInTU)
                        return IoaDataTm(IoaCp2.SubblokTU) + OffsetStateInTU; // Состояние ТУ Закрыть
                    else
                        return IoaDataTm(IoaCp2.SubblokTU) + OffsetStateOutTU; // Состояние ТУ Открыть
                }
                case EModule.SubblocTIT: // Подблок ТИТ
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTIT);      // Ошибки ТИТ
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTIT);      // События ТИТ
                    else
                        return IoaDataTm(IoaCp2.SubblokTIT);        // Данные результатов измерения ТИТ
                }
                case EModule.SubblocTII2: // Подблок ТИИ
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTII);      // Ошибки ТИИ
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTII);      // События ТИИ
                    else
                        return IoaDataTm(IoaCp2.SubblokTII);        // Данные результатов измерения ТИИ
                }
                case EModule.SubblocTS3: // Подблок ТС3
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTS3);      // Ошибки ТС3
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTS3);      // События ТС3
                    else
                        return IoaDataTm(IoaCp2.SubblokTS3);        // Данные ТС3
                }
                case EModule.SubblocTI: // Подблок ТИ
                {
                    if (toi.TypePin == T.FailTM)
                        return IoaErrorsTm(IoaCp2.SubblokTI);       // Ошибки ТИ
                    if (toi.TypePin == T.EventTM)
                        return IoaEventsTm(IoaCp2.SubblokTI);       // События ТИ
                    else
                        return IoaDataTm(IoaCp2.SubblokTI);         // Данные ТИ
                }
                // Any module without a case here returns 0, the same value as a null identifier.
                default:
                    return 0;
            }
        }
    }
}
