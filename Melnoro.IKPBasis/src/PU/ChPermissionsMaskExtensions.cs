using Melnoro.Common.Maths;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using System;

namespace Melnoro.IKPBasis.PU
{
    /// <summary>
    /// Набор расширений для маски разрешений ИУ
    /// </summary>
    public static class ChPermissionsMaskExtensions
    {
        /// <summary>
        /// The base value for every mask read, so clock sync, the two Curr permissions and BuffE
        /// stay set unless a caller passes another base.
        /// </summary>
        public const CH_PERMISSIONS_MASK Default_CH_PERMISSIONS_MASK = CH_PERMISSIONS_MASK.PermitClockSync | 
                                                                       CH_PERMISSIONS_MASK.PermitCurrE | 
                                                                       CH_PERMISSIONS_MASK.PermitCurrM | 
                                                                       CH_PERMISSIONS_MASK.PermitBuffE;

        /// <summary>
        /// Получить значения десяти элементов маски из перечисления <see cref="CH_PERMISSIONS_MASK_INDEX"/>,
        /// которая является iStateMask0, где позиции битов это элементы маски,
        /// еще принимающие участие од опросе пункта управления
        /// </summary>
        /// <param name="maskValue">значение доп регоистра ИУ</param>
        /// <param name="indexes">Набор индексов по которым нужно определить биты маски </param>
        /// <returns></returns>
        public static bool GetItemValueFromMasks(this object maskValue, params CH_PERMISSIONS_MASK_INDEX[] indexes)
        {
            // An empty or null index list yields false, not a vacuous true.
            bool result = !indexes.IsNullOrEmpty();
            if (!result)
            {
                return result;
            }
            
            foreach (var index in indexes)
            {
                // True only if every listed bit is set, because the results are ANDed.
                result &= GetItemValueFromMask(maskValue, index);
            }
            return result;
        }

        /// <summary>
        /// Получить одно из десяти значений элемента маски из перечисления <see cref="CH_PERMISSIONS_MASK_INDEX"/>,
        /// которая является iStateMask0, где позиции битов это элементы маски,
        /// еще принимающие участие от опросе пункта управления
        /// </summary>
        /// <param name="maskValue">значение доп регистра ИУ</param>
        /// <param name="index">Индекс значения элемента маски</param>
        /// <returns>Если произошел какой-то сбой, то соответствующий бит маски всегда 1 -- поэтому возвращается всегда true </returns>
        /// <exception cref="ArgumentException"></exception>
        public static bool GetItemValueFromMask(object maskValue, CH_PERMISSIONS_MASK_INDEX index)
        {
            // Only bit positions 0..9 of the mask are allowed.
            if ((int)index >= 10)
            {
                throw new ArgumentException("index out of range CH_PERMISSIONS_MASK_INDEX");
            }
            // Reads through GetValueFromObject, so the default permission bits are ORed in and
            // read as set even when the stored value has them clear.
            int value = GetValueFromObject(maskValue);
            return BitOperations.GetBitValueByIndex(value, (int)index); ;
        }

        /// <summary>
        /// Получить обновленные маски с основной маской, маской смены паролей
        /// маской работы через COM порт каждой из групп и позициями битов, указанных в индексах
        /// </summary>
        /// <param name="maskValue">значение доп регистра ИУ</param>
        /// <param name="itemMaskValue">значение элемента маски</param>
        /// <param name="indexes">Набор индексов по которым нужно определить биты маски </param>
        /// <returns></returns>
        public static int GetUpdatedMasks(
            this object maskValue, bool itemMaskValue, params CH_PERMISSIONS_MASK_INDEX[] indexes)
        {
            // Even with no indexes, the result has the default bits merged in.
            int currentMaskValue = GetValueFromObject(maskValue);
            if (indexes.IsNullOrEmpty())
            {
                return currentMaskValue;
            }
            
            foreach (var index in indexes)
            {
                // Each pass updates the result directly, so defaults are merged only once.
                if ((int)index >= 10)
                {
                    throw new ArgumentException("index out of range CH_PERMISSIONS_MASK_INDEX");
                }
                currentMaskValue = BitOperations.UpdatedMaskByValue(currentMaskValue, (int)index, itemMaskValue);
            }
            return currentMaskValue;
        }

        /// <summary>
        /// Получить обновленные маски с основной маской, маской смены паролей
        /// маской работы через COM порт каждой из групп
        /// </summary>
        /// <param name="maskValue">значение доп регистра ИУ</param>
        /// <param name="index">индекс значения элемента маски</param>
        /// <param name="itemMaskValue">значение элемента маски</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static int GetUpdatedMask(object maskValue, CH_PERMISSIONS_MASK_INDEX index, bool itemMaskValue)
        {
            // Same 0..9 limit as for reading.
            if ((int)index >= 10)
            {
                throw new ArgumentException("index out of range CH_PERMISSIONS_MASK_INDEX");
            }
            int currentMaskValue = GetValueFromObject(maskValue);
            return BitOperations.UpdatedMaskByValue(currentMaskValue, (int)index, itemMaskValue);
        }

        /// <summary>
        /// Получить значение числа, определяющего состояние состояние маски для опроса элеметнов пункта управления
        /// </summary>
        /// <param name="maskValue">Значение маски из доп. регистра ИУ (полный доп. регистр счетчика -- не только маска опроса)</param>
        /// <param name="baseValue">Значение по умолчанию для инициализации</param>
        /// <returns></returns>
        public static int GetValueFromObject(object maskValue, int baseValue = (int)Default_CH_PERMISSIONS_MASK)
        {
            // The stored value is ORed onto the base, so it can add bits but never clear base
            // bits.
            int result = baseValue;
            try
            {
                // Convert.ToInt32 maps null to 0, so a null value gives just the base.
                result |= Convert.ToInt32(maskValue);
            }
            catch (FormatException)
            {
                // On a failed conversion the stored value is ignored and only the base is
                // returned.
                result = baseValue;
            }
            catch (InvalidCastException)
            {
                result = baseValue;
            }
            catch (OverflowException)
            {
                result = baseValue;
            }
            return result;
        }
    }
}
