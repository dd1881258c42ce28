using System;
using System.IO;
using System.Linq;
using Common.Strings;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Strings;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace Melnoro.Model.Services.FileTransfer
{
	/// <summary> Сервис создания архива файлов и отправки его на устройство </summary>
	public class FileArchiveWriter : ControllerServiceBase
	{
		// Путь к tar архиву на устройстве
		private const string FileArchiveTar = "/ram/cffp.tar";

		// Путь к архиву на устройстве
		private const string FileArchive = "/ram/cffp.tar.gz";

		// Regex сообщения, о том что файл не найден
		private const string FileNotExistRegex = @"ls:\s+(N|n){1}o\s+such\s+file[\sa-zA-Z]+[(]*";

		// Файлы которые пишем
		private readonly FileData[] _files;

		/// <summary>
		/// Holds the gzip-wrapped tar built by CreateArchive; SendFileArchive uploads exactly these
		/// bytes.
		/// </summary>
		private byte[] _archive;

		/// <summary>
		/// The pattern is the ls "no such file" message followed by the archive path, so a match
		/// means the device no longer has the .gz file.
		/// </summary>
		private readonly System.Text.RegularExpressions.Regex FileArchiveNotExistRegex = new System.Text.RegularExpressions.Regex(FileNotExistRegex + FileArchive);

		private readonly System.Text.RegularExpressions.Regex FileArchiveTarNotExistRegex = new System.Text.RegularExpressions.Regex(FileNotExistRegex + FileArchiveTar + @"(?![.\w])");



		/// <summary>
		/// Files are copied to an array once, so later changes to the source sequence do not affect
		/// what gets packed.
		/// </summary>
		public FileArchiveWriter(AgentController controllerAgent, IServiceLocator services, System.Collections.Generic.IEnumerable<FileData> files, KP_HotReserveType hotReserveType)
			: base(controllerAgent, services, 5, hotReserveType, ProgressType.SubService)
		{
			_files = files.ToArray();
		}

		public override void Run()
		{
			base.Run();
			// With nothing to write, the service reports success without touching the device.
			if (_files.Length == 0)
			{
				//Files for write on device not found. Write files empty
				NotifyComplete(true);
				return;
			}

			CreateArchive();
		}

		/// <summary> Создание архива </summary>
		private void CreateArchive()
		{
			State = Melnoro.Strings.Properties.Resources.CreatingFileArchive;
			//Сформируем tar архив в памяти
			using (var mem = new MemoryStream())
			{
				// The tar is written without compression and gzip is applied as a second pass,
				// giving the .tar.gz that the unpack script expects to find.
				using (var tarWriter = WriterFactory.Open(mem, ArchiveType.Tar, new WriterOptions(CompressionType.None)))
				{
					//Записываем файлы в tar
					foreach (FileData file in _files)
					{
						//Записываем на устройство только конфигурационные файлы, пустые могут упасть
						if (file.Content != null)
						{
							using (var memFile = new MemoryStream(file.Content))
							{
								// Entry names are destination paths on the device, and the script
								// runs tar from "/", so each file is extracted to that path.
								tarWriter.Write(FileSrv.GetDstFilePath(file.Name), memFile, DateTime.Now);
							}
						}
					}
				}
				// Rewinding is required because the gzip writer reads the tar stream from its
				// current position; without it the payload would be empty.
				mem.Seek(0, SeekOrigin.Begin);

				//Запакуем tar в gz на 2й памяти
				using (var mem2 = new MemoryStream())
				{
					using (var gzWriter = WriterFactory.Open(mem2, ArchiveType.GZip, new WriterOptions(CompressionType.GZip)))
					{
						// The inner name matches FileArchiveTar, so "gzip -d" on the device
						// produces exactly the file that the tar step then reads.
						gzWriter.Write(FileArchiveTar, mem, DateTime.Now);
					}

					mem2.Seek(0, SeekOrigin.Begin);
					_archive = mem2.ToArray();
				}
			}

			// Each NextStage advances one of the five progress stages passed to the base
			// constructor.
			NextStage();

			SendFileArchive();
		}

		/// <summary> Отправка архива на устройство </summary>
		private void SendFileArchive()
		{
			//Запишем архив
			if (this.StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			State = Melnoro.Strings.Properties.Resources.SendingFileArchive;
			// The archive is sent to a fixed path in /ram, so two writers running against the same
			// device would overwrite each other's archive.
			SendFile(FileArchive, _archive, HotReserveType, OnFileArchiveSendResult);
		}

		/// <summary> Обработчик ответа на отправку файла </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFileArchiveSendResult(object sender, ObjectCommandCompleteEventArgs e)
		{
			if (e.Command.Result != CommandResult.Successed || StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			NextStage();

			SendDecompressScript();
		}

		/// <summary> Отправить скрипт распаковки </summary>
		private void SendDecompressScript()
		{
			if (this.StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			State = string.Format(Melnoro.Strings.Properties.Resources.SendingFile, FileSrv.BackgroundScriptPath);
			var content = GenerateDecompressScript();
			// The script is encoded in code page 1251 to match the encoding the device shell uses
			// for scripts.
			var fileContent = System.Text.Encoding.GetEncoding(1251).GetBytes(content.ToString());
			// The script is first written to a temporary path and renamed afterwards, so a partly
			// written file is never seen at the real script path.
			SendFile(FileSrv.BackgroundScriptTempPath, fileContent, HotReserveType, OnCompressScriptSendResult);
		}

		/// <summary> Формирует скрипт для запуска распаковки архива </summary>
		/// <returns> Содержимое скрипта. </returns>
		private string GenerateDecompressScript()
		{
			var res = new System.Text.StringBuilder();
			// The order matters: gzip -d removes the .gz and leaves the .tar, tar extracts it
			// relative to "/", and then the tar is deleted. Once both files are gone,
			// WaitForDecompressEnd treats unpacking as finished.
			res.Append("#!/bin/sh\n");
			res.Append("cd /\n");
			res.Append(string.Format("nice -n2 gzip -d {0}\n", FileArchive));
			res.Append(string.Format("nice -n2 tar -x -f {0}\n", FileArchiveTar));
			res.Append(ControllerCommands.RemoveFile(FileArchiveTar, true));
			return res.ToString();
		}

		/// <summary> Обработчик ответа на отправку файла </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCompressScriptSendResult(object sender, ObjectCommandCompleteEventArgs e)
		{
			if (e.Command.Result != CommandResult.Successed || StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			NextStage();
			// The rename to BackgroundScriptPath is the step that runs the unpack script; after it
			// the code only polls and issues no explicit run command.
			RunCommandLine(ControllerCommands.RenameFile(FileSrv.BackgroundScriptTempPath, FileSrv.BackgroundScriptPath), HotReserveType, OnScriptRenameResult);
		}

		/// <summary> Обработчик переименования скрипта </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnScriptRenameResult(object sender, ObjectCommandCompleteEventArgs e)
		{
			if (e.Command.Result != CommandResult.Successed || StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			NextStage();

			WaitForDecompressEnd();
		}

		/// <summary> Ожидание окончания распаковки </summary>
		private void WaitForDecompressEnd()
		{
			if (StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			State = Melnoro.Strings.Properties.Resources.DecompressingFileArchive;

			// Команда проверки файлов
			string filesExistsCmd = ControllerCommands.CheckFiles(new[] { FileArchive, FileArchiveTar });
			// Completion is detected by polling, one command per round. There is no delay or
			// attempt limit, so the loop ends only when both files are gone, on a command failure,
			// or when a stop is requested.
			RunCommandLine(filesExistsCmd, HotReserveType, OnCheckFileArchiveExistResult);
		}

		private void OnCheckFileArchiveExistResult(object sender, ObjectCommandCompleteEventArgs e)
		{
			if (e.Command.Result != CommandResult.Successed || StopRequested)
			{
				NotifyComplete(false);
				return;
			}

			var middleResult = e.Command.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
			// Unpacking counts as finished only when the output reports both the .gz and the .tar
			// as missing. If either one still exists, or the output is empty, the check is
			// repeated.
			if (!(FileArchiveNotExistRegex.IsMatch(middleResult) && FileArchiveTarNotExistRegex.IsMatch(middleResult)))
			{
				WaitForDecompressEnd();
				return;
			}

			NotifyComplete(true);
		}

	}
}
