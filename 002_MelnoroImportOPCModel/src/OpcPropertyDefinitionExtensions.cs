namespace Melnoro.Import.OPC.Model
{
    public static class OpcPropertyDefinitionExtensions
    {
        /// <summary>
        /// Свойство сервера OPC связано с перечислением, если у определения задан ValueEnum.
        /// </summary>
        public static bool LinkedWithEnum(this OPCBase.IPropertyDefinition definition)
        {
            return definition.ValueEnum != null;
        }
    }
}
