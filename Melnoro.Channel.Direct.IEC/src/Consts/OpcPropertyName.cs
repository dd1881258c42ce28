namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal class OpcPropertyName
    {
        public const string CurrentValuePropertyName = "Значение_текущее";

        public const string ValuePropertyName = "Значение";
    }
}
