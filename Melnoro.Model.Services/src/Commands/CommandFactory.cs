using System.Diagnostics.CodeAnalysis;
using Grid;
using Grid.Commands;
using System;
using System.Linq;
using Melnoro.IKPBasis.CommonExtensions;
using ObjectExtensions = Grid.ObjectBaseExtentions;

namespace Melnoro.Model.Services.Commands
{
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public static class CommandFactory
    {
        public const string ShutdownCommandLine = "shutdown";
        public const string RebootCommandLine = "reboot";
        /// <summary>
        /// The time is formatted as a compact ISO-like stamp with offset, for example
        /// 20240102T030405+03:00.
        /// </summary>
        public const string SetTimeCommandLineTemplate = "/TM/melnoro -set_time {0:yyyyMMdd'T'HHmmsszzz}";
        public const string RemoveCommandLine = "rm {0}";
        public const string ExecuteScriptCommandLine = "sh {0}";

        /// <summary>
        /// Sent as the command's Int property: 1 means a failure counts as success, 0 means a
        /// failure is a real failure.
        /// </summary>
        public const int FailIsFineMode = 1;
        public const int FailIsFailMode = 0;
        /// <summary>
        /// Создает команду загрузки файла из КП
        /// </summary>
        /// <param name="addressSpace">Пространство адресов</param>
        /// <param name="controllerAgent">Агент целевого Контроллера</param>
        /// <param name="fileName">Имя принимаемого файла</param>
        public static IObjectCommand CreateRecieveFileCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, string fileName)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.RecieveFile);
            result.CommandData.Set(PropertyType.FileName, fileName);
            return result;
        }

        /// <summary>
        /// Создает команду записи файла в КП
        /// </summary>
        /// <param name="addressSpace">Пространство адресов</param>
        /// <param name="controllerAgent">Агент целевого Контроллера</param>
        /// <param name="fileName">Имя записываемого файла</param>
        /// <param name="fileContent">Содержимое файла</param>
        public static IObjectCommand CreateSendFileCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, string fileName, byte[] fileContent)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.SendFile);
            result.CommandData.Set(PropertyType.FileName, fileName);
            result.CommandData.Set(PropertyType.Data, fileContent);
            return result;
        }

        /// <summary>
        /// Создает команду выполнения в терминале сервера
        /// </summary>
        /// <param name="addressSpace">Пространство адресов</param>
        /// <param name="controllerAgent">Агент целевого Контроллера</param>
        /// <param name="getOutput">Получить результат выполнения команды - перенаправление stdout в файл</param>
        /// <param name="commands">Команды, которые необходимо выполнить в терминале</param>
        /// <returns></returns>
        public static IObjectCommand CreateCommandLineCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, bool getOutput, bool failIsFine, params string[] commands)
        {
            // A command that returns output must be able to fail, so both flags together are
            // rejected.
            if (getOutput && failIsFine)
            {
                throw new ArgumentException("Команда с результатом не может быть помечена как принимающая сбой как успех");
            }
            CommandType commandCode = getOutput ? CommandType.ExecuteCommandLine : CommandType.ExecuteCommandLineWithoutResult;
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, commandCode);
            result.CommandData.Set(PropertyType.Int, failIsFine ? FailIsFineMode : FailIsFailMode);
            // Commands are joined with ';' into one shell line ending in '\n', for example
            // "a;b\n". Aggregate throws on an empty commands array.
            string allCommands = commands.Aggregate((acc, cmd) => acc + ";" + cmd) + "\n";
            result.CommandData.Set(PropertyType.CommandLine, allCommands);
            return result;
        }

        /// <summary>
        /// Создает команду выключения КП
        /// </summary>
        /// <param name="addressSpace">Пространство адресов</param>
        /// <param name="controllerAgent">Агент целевого Контроллера</param>
        public static IObjectCommand CreateShutdownCommand(IAddressSpace addressSpace, IObjectBase controllerAgent)
        {
            // Shutdown is marked fail-is-fine, so a failed result on that command is accepted as
            // success.
            return CreateCommandLineCommand(addressSpace, controllerAgent, false, true, ShutdownCommandLine);
        }

        public static IObjectCommand CreateRemoveFileCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, string fileName)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.RemoveFile);
            result.CommandData.Set(PropertyType.FileName, fileName);
            return result;
        }


        /// <summary>
        /// Создает команду на запись параметра в контроллер
        /// </summary>
        /// <param name="addressSpace"></param>
        /// <param name="controllerAgent"></param>
        /// <param name="parameterAddress"></param>
        /// <param name="value"></param>
        public static IObjectCommand CreateWriteParameterCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, uint parameterAddress, object value)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.WriteParameter);
            result.CommandData.Set(PropertyType.MelnoroAddr, parameterAddress);
            // The value goes to ToByteArray; a null value is not handled here.
            result.CommandData.Set(PropertyType.Data, value.ToByteArray());
            return result;
        }


        /// <summary>
        /// Создает команду телеуправления для контроллера
        /// </summary>
        /// <param name="addressSpace"></param>
        /// <param name="controllerAgent"></param>
        /// <param name="parameterAddress"></param>
        /// <param name="value"></param>
        public static IObjectCommand CreateSendCommandTUCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, uint parameterAddress, bool value, bool selectAcceptCommandTu)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.SendCommandTu);
            result.CommandData.Set(PropertyType.MelnoroAddr, parameterAddress);
            // The value is sent as a single byte: 1 for true, 0 for false.
            result.CommandData.Set(PropertyType.Data, new byte[1] { Convert.ToByte(value) });
            result.CommandData.Set(PropertyType.SelectAcceptCommandTU, selectAcceptCommandTu);
            return result;
        }


        /// <summary>
        /// Reading by address sets only MelnoroAddr; ParametersReader uses an empty Path to pick
        /// the address branch.
        /// </summary>
        public static IObjectCommand CreateReadParameterCommand(IAddressSpace addressSpace, IObjectBase controllerAgent,
            uint parameterAddress)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.ReadParameter);
            result.CommandData.Set(PropertyType.MelnoroAddr, parameterAddress);
            return result;
        }

       

        public static IObjectCommand CreateReadParameterCommand(IAddressSpace addressSpace, IObjectBase controllerAgent, string parameterPath)
        {
            IObjectCommand result = ObjectCommandFactory.Create(addressSpace, controllerAgent, CommandType.ReadParameter);
            result.CommandData.Set(PropertyType.Path, parameterPath);
            return result;
        }
    }
}
