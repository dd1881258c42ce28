/*
 * Produces the script FileData a controller needs after a given kind of configuration write. Every
 * method returns null, meaning no script, on a Linux controller. Otherwise it calls the matching
 * QNX script generator of ModelConverterQnx. Only the first two methods are extension methods on
 * Controller; the others take the controller as an ordinary argument.
 */
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;
using System.Collections.Generic;


namespace Melnoro.Model.Services.ConfigurationController
{
    public static class ConfigurationExtensions
    {
        public static FileData GenerateScriptAfterWriteCreateFlashDiskData(this Controller kp)
        {
            return kp.OnLinux() ? null : ModelConverterQnx.GenerateCreateFlashDiskPostScript();
        }

        public static FileData GenerateScriptAfterWriteCreateFlashDiskDataOnController(this Controller kp, string vdirUtilFilePath)
        {
            return kp.OnLinux() ? null : ModelConverterQnx.GenerateCreateFlashDiskOnControllerPostScript(vdirUtilFilePath);
        }

        public static FileData GenerateScriptAfterWriteFactoryConfiguration(Controller kp, IEnumerable<FileData> writedFiles)
        {
            return kp.OnLinux() ? null : ModelConverterQnx.GenerateFactoryPostScript();
        }

        public static FileData GenerateScriptAfterWriteConfiguration(Controller kp, IEnumerable<FileData> writedFiles, bool isAccountingConfig)
        {
            // A null controller yields no script instead of throwing; only this method checks for
            // null.
            if (kp == null)
                return null;
            // An accounting configuration on a controller with an OPC connection gets no script
            // even when it is not on Linux.
            if (isAccountingConfig && kp.Agent.HasOPCConnection())
                return null;
            return kp.OnLinux() ? null : ModelConverterQnx.GeneratePostScript(kp, writedFiles);
        }

        public static FileData GenerateScriptAfterWriteNetworkConfiguration(Controller kp, IEnumerable<FileData> writedFiles, bool hasSysFile)
        {
            return kp.OnLinux() ? null : ModelConverterQnx.GenerateNetworkPostScript(kp, writedFiles, hasSysFile);
        }

        public static FileData GenerateScriptAfterWriteSystemSettings(Controller kp, IEnumerable<FileData> writedFiles, bool hasSysFile)
        {
            return kp.OnLinux() ? null : ModelConverterQnx.GenerateSystemSettingsPostScript(kp, writedFiles, hasSysFile);
        }
    }

}
