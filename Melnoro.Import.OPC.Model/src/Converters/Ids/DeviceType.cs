namespace Melnoro.Import.OPC.Model.Converters
{
    /// <summary>
    /// Номера определений служебных объектов устройств (OPCBase.ObjectType.Stuff).
    /// </summary>
    internal enum DeviceType : short
    {
        SetModeKzucp = 158, // OPCBase.ObjectUserId.IuPort
    }
}
