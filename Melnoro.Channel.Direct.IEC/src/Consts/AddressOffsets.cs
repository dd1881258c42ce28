namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal class AddressOffsets
    {
        public const int TuAddressOffset = 10_000;

        public const int Offset = 400;
    }
}
