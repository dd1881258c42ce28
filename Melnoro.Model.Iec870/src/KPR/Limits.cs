namespace Melnoro.Model.Iec870.KPR {
    // пределы для разных типов адресов
    public enum Limits {
        /// <summary>
        /// Each limit here is the size of the address block reserved for one item of its type.
        /// Changing a value moves every address after it.
        /// </summary>
        PoiuServParamsCount = 256,
        EnergyGap = 68,
        /// <summary>
        /// Equals sets_item_adm.eioPar0_size, so both must change together.
        /// </summary>
        SetsMeasGap = 25, // 25 вместо 20
        AvgOffset = 50, // = 50 вместо 0
        /// <summary>
        /// Used as the block size per channel. With 20 per channel, channel 3 starts 60 addresses
        /// after channel 0.
        /// </summary>
        ChannelSetsGap = 20,
        /// <summary>
        /// Equals sets_item_ts.eioSetsTS_size and sets_item_tsx2.eioSetsTSx2_size.
        /// </summary>
        TsSetsGap = 10,
        /// <summary>
        /// Equals sets_item_tu.eioSetsTU_size.
        /// </summary>
        TuSetsGap = 5,
        MeterAddressesGap = 80  // хватит

    }
}
