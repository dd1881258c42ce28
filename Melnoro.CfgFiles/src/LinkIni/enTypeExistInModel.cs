namespace Melnoro.CfgFiles.LinkIni
{
    /// <summary>
    /// Существует ли ПУ в model
    /// </summary>
    public enum enTypeExistInModel
    {
        /// <summary>
        /// Tells how a control point found in the file is matched against the model.
        /// </summary>
        NoneInModel = 0, //Отсутствует
        GuidInModel = 1, //Идетифицируем по GUID
        SectionInModel = 2, //Идентифицируем без GUID
    }
}
