using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.Model.Services.FileTransfer
{
	/// <summary> Утилиты для записи/чтения файлов с устройства </summary>
	public static class FileTransferUtils
	{
		/// <summary> Создать команды на запись файлов </summary>
		/// <param name="files">  </param>
		/// <param name="addressSpace">  </param>
		/// <param name="controllerAgent">  </param>
		/// <returns> Созданные команды </returns>
		public static IEnumerable<FileSendData> CreateFileSendCommands(this IEnumerable<FileData> files, IAddressSpace addressSpace, IObjectBase controllerAgent)
		{
			// The result is lazy, so each enumeration builds new command objects. Callers should
			// enumerate it only once.
			var sendFileCommands = files
				.Select(file => new FileSendData
				{
					File = file,
					Command = Melnoro.Model.Services.Commands.CommandFactory.CreateSendFileCommand(addressSpace, controllerAgent, file.Name,
						   file.Content)
				});
			return sendFileCommands;
		}

		/// <summary> Создать команды на чтения файлов </summary>
		/// <param name="fileNames"> Имена файлов </param>
		/// <param name="addressSpace">  </param>
		/// <param name="controllerAgent">  </param>
		/// <returns> Созданные команды </returns>
		public static IEnumerable<IObjectCommand> CreateFileReadCommands(IEnumerable<string> fileNames, IAddressSpace addressSpace, IObjectBase controllerAgent)
		{
			return fileNames.Select(fileName =>
			{
				var readCommand = Melnoro.Model.Services.Commands.CommandFactory.CreateRecieveFileCommand(addressSpace, controllerAgent, fileName);
				readCommand.Completed += OnFileReadCommandCompleted;
				// ToArray makes sure the Completed handler is attached exactly once for each
				// command.
				return readCommand;
			}).ToArray();
		}

		/// <summary> Завершить команды записи </summary>
		/// <param name="commandManager"> Менеджер команд </param>
		/// <param name="filesCommands"> Команды записи </param>
		/// <param name="agent"> Агент </param>
		public static bool FinishSendCommands(ICommandManager commandManager, IEnumerable<FileSendData> filesCommands, AgentController agent)
		{
			var anyFail = false;
			foreach (var item in filesCommands)
			{
				if (item.Command.Result == CommandResult.Successed)
				{
					if (item.File != null && !string.IsNullOrEmpty(item.File.CacheName))
					{
						// For this file the stale cached copy is deleted rather than saved, and
						// Success is not set.
						if (item.File.Name == "/etc/netstartOptions")
						{
							// записали настройки channels, id_kp, ip в netstaertOptiobs
							// поэтому удалим из кеша netstartOptions, если он есть
							var netstartOptionsPath = FileCache.OutCachePath(agent.Physical).CombineWin("/etc/netstartOptions");
							if (File.Exists(netstartOptionsPath))
								File.Delete(netstartOptionsPath);
						}
						else
						{
							FileCache.SaveFile(item.Command.Object, item.File.CacheName, item.File.Content);
							item.File.Success = true;
						}
					}
				}
				else
				{
					anyFail = true;
					// A failed command that has not finished yet is cancelled, so it does not keep
					// running after the batch has been judged.
					if (!item.Command.IsCompleted())
						commandManager.CancelCommand(item.Command);
				}
			}
			return anyFail;
		}

		/// <summary> Создать команды на выполнения действий скриптов и команд запуска без результата </summary>
		/// <param name="script">  </param>
		/// <param name="addressSpace">  </param>
		/// <param name="controllerAgent">  </param>
		/// <param name="withResult"> Ждать ли результата выполнения коммандной строки (для запуска FFP_Service, чтобы получить PID) </param>
		/// <returns> Созданные команды </returns>
		public static IEnumerable<FileSendData> ScriptCommands(FileData script, IAddressSpace addressSpace,
			IObjectBase controllerAgent, bool withResult = false)
		{
			if (script != null)
			{
				yield return new FileSendData
				{
					File = script,
					Command = Melnoro.Model.Services.Commands.CommandFactory.CreateSendFileCommand(addressSpace, controllerAgent, script.Name,
						   script.Content)
				};
			}

			// This item is yielded only when a script is given, since it uses script.Name.
			if (script == null)
				yield break;
			yield return new FileSendData
			{
				// если записали какой-либо скрипт, то запустили его в добавок (z)sh, иначе запустили как команду
				Command = Melnoro.Model.Services.Commands.CommandFactory.CreateCommandLineCommand(addressSpace, controllerAgent, 
					withResult || script.Name.EndsWith(".wsh", System.StringComparison.Ordinal), false, string.Format("sh {0}", script.Name))
			};
		}

		/// <summary> Создать команды на выполнения действий скриптов и команд запуска и получения результата </summary>
		/// <param name="script">  </param>
		/// <param name="addressSpace">  </param>
		/// <param name="controllerAgent">  </param>
		/// <param name="resFilePath"> Ждать ли результата выполнения коммандной строки и записать результ в файл </param>
		/// <returns> Созданные команды </returns>
		public static IEnumerable<FileSendData> ScriptCommandsWithResultFile(FileData script, IAddressSpace addressSpace,
			IObjectBase controllerAgent, string resFilePath)
		{
			if (script != null)
			{
				yield return new FileSendData
				{
					File = script,
					Command = Melnoro.Model.Services.Commands.CommandFactory.CreateSendFileCommand(addressSpace, controllerAgent, script.Name,
						   script.Content)
				};
			}

			if (script == null)
				yield break;
			yield return new FileSendData
			{
				// если записали какой-либо скрипт, то запустили его в добавок (z)sh, иначе запустили как команду
				Command = Melnoro.Model.Services.Commands.CommandFactory.CreateCommandLineCommand(addressSpace, controllerAgent,
						  script.Name.EndsWith(".wsh", System.StringComparison.Ordinal), false,
						  string.Format("sh {0}", script.Name) + (resFilePath.IsNullOrEmpty() ? string.Empty : ">" + resFilePath + " 2>&1"))
			};
		}

		/// <summary> Оптимизировать список файлов на чтение (исключить те, что уже прочитаны) </summary>
		/// <param name="controller"> Контроллер </param>
		/// <param name="crcCalculator"> Результат получения хешей </param>
		/// <param name="readindList"> Список файлов на чтение </param>
		/// <returns> Результат оптимизации по чтению </returns>
		public static IEnumerable<string> OptimizeReadingList(Controller controller, CrcCalculator crcCalculator, IEnumerable<string> readindList)
		{
			//вытаскиваем кэш
			var md5 = crcCalculator.FilesMd5;
			//проходим по списку команд на чтение
			var cleanupReadList = new List<string>();
			// Files that have no checksum entry are dropped from the result entirely; they are
			// neither read nor kept.
			foreach (var file in readindList)
			{
				//если у не очищенного списка есть такая команда
				if (md5.ContainsKey(file))
				{
					var cacheval = FileCache.ReadFile(controller, file);
					// если файла нет в кеше, или его md5 не совпадает с тем что на контроллере, 
					// то добавляем в список очищеных комманд на чтение
					if (cacheval == null)
					{
						cleanupReadList.Add(file);
					}
					else if (!MD5Hash.VerifyMd5Hash(cacheval, md5[file]))
					{
						cleanupReadList.Add(file);
					}
				}
			}
			return cleanupReadList;
		}

		/// <summary> Оптимизировать список файлов на запись (исключить те, что уже прочитаны) </summary>
		/// <param name="controller"> Контроллер </param>
		/// <param name="crcCalculator"> Результат получения хешей </param>
		/// <param name="files"> Список файлов на запись </param>
		/// <returns> Результат оптимизации по записи </returns>
		public static IEnumerable<FileData> OptimizeWritingList(Controller controller, CrcCalculator crcCalculator, IEnumerable<FileData> files)
		{
			//вытаскиваем кэш
			var listnew = new List<FileData>();
			//проходим по списку команд на чтение
			foreach (var file in files)
			{
				//если у не очищенного списка есть такая команда
				if (!crcCalculator.FilesMd5.ContainsKey(file.CacheName))
				{
					listnew.Add(file);
					continue;
				}
				if (!MD5Hash.VerifyMd5Hash(file.Content, crcCalculator.FilesMd5[file.CacheName]))
				{
					listnew.Add(file);
					continue;
				}
				// если контрольные суммы совпали, не пишем
				FileCache.SaveFile(controller, file.CacheName, file.Content);
			}
			return listnew;
		}

		static FileTransferUtils()
		{
			// A shared empty array used as the default, so a missing data block yields zero bytes
			// rather than null.
			EmptyByteArray = new byte[] { };
		}

		private static void OnFileReadCommandCompleted(object sender, ObjectCommandCompleteEventArgs e)
		{
			var command = e.Command;
			if (command.Result != CommandResult.Successed)
				return;

			// An unassigned data block means the file is absent on the device, so its cached copy
			// is removed to match.
			if (!command.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned)
			{
				// когда файла нет, в результирующих данных ничего нет, могут быть данные только в команде, их и удаляем
				FileCache.RemoveFile(command.Object, command.CommandData.Get(PropertyType.FileName, string.Empty));
				return;
			}
			// когда файл есть, удалять его из кеша не надо, если в нем что-то было
			FileCache.SaveFile(command.Object, command.CommandData.Get(PropertyType.FileName, string.Empty), command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, EmptyByteArray));
		}

		private static byte[] EmptyByteArray;
	}
}
