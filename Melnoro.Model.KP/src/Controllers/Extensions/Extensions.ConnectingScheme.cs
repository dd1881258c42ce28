/*
 * Turns a connecting-scheme value into its display name, taken from the localized Resources
 * strings with one case per scheme, for use wherever a scheme is shown as text.
 */
namespace Melnoro.Model.KP.Controllers.Extensions
{
    using Melnoro.IKPBasis.KP;
    using Melnoro.Strings.Properties;

    /// <summary>
    /// Статический класс описывающий функциональные возможности раширения для схем соединения КП
    /// </summary>
    public static class ExtensionsConnectingScheme
    {
        /// <summary>
        /// Получение строкового значения схемы соединением
        /// </summary>
        /// <param name="connectingScheme">Схема соединения</param>
        /// <returns>Строковое значение схемы соединения</returns>
        public static string GetName(this KP_ConnectingScheme connectingScheme)
        {
            // Each listed case returns a resource string. Any value that is not listed, such as
            // one added to the enum later, falls to default and yields string.Empty instead of
            // throwing, so callers should expect an empty name.
            switch (connectingScheme)
            {
                case KP_ConnectingScheme.Star3TT:
                    return Resources.Wired3Star3TT;
                case KP_ConnectingScheme.Star2TT:
                    return Resources.Wired3Star2TT;
                case KP_ConnectingScheme.Star3TT_4TU:
                    return Resources.Wired4Star3TT;
                case KP_ConnectingScheme.Triangle3TT:
                    return Resources.Wired3Triangle3TT;
                case KP_ConnectingScheme.Triangle2TT:
                    return Resources.Wired3Triangle2TT;
                case KP_ConnectingScheme.Quadrangle3TT_4TU:
                    return Resources.Wired3Triangle2TT;
                case KP_ConnectingScheme.Star2TT_5TU:
                    return Resources.Wired3Triangle2TT;
                case KP_ConnectingScheme.Pentagon2TT:
                    return Resources.Wired3Triangle2TT;
                default:
                    return string.Empty;
            }
        }
    }
}
