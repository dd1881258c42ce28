using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Модификации ЦП2 по каналу связи; каждое имя - код KP_Modif (Ethernet - ЦП2.03, значение выведено).
    /// </summary>
    public static class ModificationType_CP20
    {
        public const KP_Modif Ethernet = KP_Modif.CP2_03;
    }
}
