namespace Melnoro.Model.Iec870.KPR {
    public enum settings_param_index {
        /// <summary>
        /// Phase current and voltage alternate for A, B and C. The order is part of the exchanged
        /// layout, so entries must not be reordered.
        /// </summary>
        esIndexIA = 0,
        esIndexUA = 1,
        esIndexIB = 2,
        esIndexUB = 3,
        esIndexIC = 4,
        esIndexUC = 5,
        esIndexIN = 6,
        esIndexSA = 7,
        esIndexSB = 8,
        esIndexSC = 9,
        esIndexPA = 10,
        esIndexPB = 11,
        esIndexPC = 12,
        esIndexQA = 13,
        esIndexQB = 14,
        esIndexQC = 15,
        esIndexUAB = 16,
        esIndexUBC = 17,
        esIndexUCA = 18,
        /// <summary>
        /// Frequency comes at index 19, between the line voltages and the power factors.
        /// </summary>
        esIndexF = 19,
        esIndexCosfiA = 20,
        esIndexCosfiB = 21,
        esIndexCosfiC = 22,
        esIndexPS = 23,
        esIndexQS = 24,
        esIndexSS = 25,
        esIndexT = 26,
        esIndexCosfiS = 27,
        /// <summary>
        /// The sequence components follow the totals, with currents at 28 to 30 and voltages at 31
        /// to 33.
        /// </summary>
        esIndexI1 = 28,  // токи и напряжения прямой последовательности
        esIndexI2 = 29,  // токи и напряжения обратной последовательности
        esIndexI0 = 30,  // токи и напряжения нулевой последовательности
        esIndexU1 = 31,  // токи и напряжения прямой последовательности
        esIndexU2 = 32,  // токи и напряжения обратной последовательности
        esIndexU0 = 33,  // токи и напряжения нулевой последовательности
    }
}
