/*
 * Maps a CEE_DeliveryType number n to the one-bit CEE_Delivery flag 1 << n, with type 0 giving
 * zero, and uses that flag to set, clear or test a bit in a delivery set.
 */
namespace Melnoro.IKPBasis.CEE
{
    public static class CEEDelivery
    {
        public static CEE_Delivery UpdateDataByDeliveryType(
            CEE_Delivery srcData, bool offOn, CEE_DeliveryType delivery)
        {
            var valueDelivery = DataByDeliveryType(delivery);

            if (offOn)
            {
                srcData |= valueDelivery;
            }
            else if(srcData.HasFlag(valueDelivery))
            {
                // The HasFlag guard makes this subtraction clear only that bit; subtracting a bit
                // that is not set would borrow from the others.
                srcData = (CEE_Delivery)((int)srcData - (int)valueDelivery);
            }

            return srcData;
        }

        public static CEE_Delivery DataByDeliveryType(bool offOn, CEE_Delivery delivery)
        {
            return offOn
                ? delivery
                : CEE_Delivery.None;
        }

        public static CEE_Delivery DataByDeliveryType(bool isConst, CEE_DeliveryType delivery)
        {
            return isConst
                ? DataByDeliveryType(delivery)
                : CEE_Delivery.None;
        }

        public static CEE_Delivery DataByDeliveryType(CEE_DeliveryType delivery)
        {
            // For example, type 3 gives 1 << 3 = 8; types of 32 or more wrap, because C# uses only
            // the low five bits of an int shift count.
            return delivery == 0
                        ? (CEE_Delivery)delivery
                        : (CEE_Delivery)(1 << (int)delivery);
        }


        public static bool DataByDeliveryType(CEE_Delivery data, CEE_DeliveryType delivery)
        {
            return data.HasFlag(DataByDeliveryType(delivery != 0, delivery));
        }
    }
}
