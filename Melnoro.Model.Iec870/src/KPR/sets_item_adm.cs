namespace Melnoro.Model.Iec870.KPR {
    public enum sets_item_adm {
        /// <summary>
        /// This is the field offset within one measurement's settings block. A block is
        /// eioPar0_size long, so the field of measurement n sits at n*25+offset.
        /// </summary>
        eioPar0_thr0 = 0,
        eioPar0_thr1 = 1,
        eioPar0_thr2 = 2,
        eioPar0_thr3 = 3,
        eioPar0_delta = 4,
        eioPar0_hist = 5,
        eioPar0_timeout = 6,
        eioPar0_time_sec = 7,
        eioPar0_max_signal = 8,
        eioPar0_en_thr = 9,
        eioPar0_en_delta = 10,
        eioPar0_en_time = 11,
        eioPar0_mask = 12,
        eioPar0_a = 13,
        eioPar0_b = 14,
        /// <summary>
        /// These codes are kept so that later offsets do not shift.
        /// </summary>
        eioPar0_mask_osc = 15,// оставили для совместимости, но не используем. 
        eioPar0_mask_rms = 16, // оставили для совместимости, но не используем. 
        eioPar0_time_average = 17,
        eioPar0_prio = 18,
        eioPar0_en_max = 19, // поле для совместимости с ПО "Конфигуратор-6М".
		eioPar0_max_time = 20, // поле для совместимости с ПО "Конфигуратор-6М".
        eioPar0_en_min = 21, // поле для совместимости с ПО "Конфигуратор-6М".
		eioPar0_min_time = 22, // поле для совместимости с ПО "Конфигуратор-6М".
        /// <summary>
        /// Slots 23 and 24 are unused padding, which keeps the block size at 25.
        /// </summary>
        eioPar0_size = 25, // 25 вместо 20
    }
}
