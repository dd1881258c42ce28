/*
 * Maps each wiring scheme to a pack URI of a TIFF image inside the Melnoro.View assembly. The
 * scheme.N suffix follows declaration order, from 0 to 7.
 */
namespace Melnoro.ViewModel.PageViewModels.Measurer
{
    internal static class ConnectingSchemeConsts
    {
        /// <summary>
        /// These use the WPF "/Assembly;component/path" form, so each image must stay a resource of
        /// that assembly at this exact path to resolve.
        /// </summary>
        public const string Wired3Star3TT         = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.0.tiff";
        public const string Wired3Star2TT         = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.1.tiff";
        public const string Wired4Star3TT         = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.2.tiff";
        public const string Wired3Triangle3TT     = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.3.tiff";
        public const string Wired3Triangle2TT     = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.4.tiff";
        public const string Wired3OpenTriangle2TT = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.5.tiff";
        public const string Wired3DirectInclusion2TT = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.6.tiff";
        public const string Wired4DirectInclusion3TT = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.7.tiff";
    }

}
