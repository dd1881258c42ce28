/*
 * Moves the CP2 controller's telemechanics subblock settings between the model and per-type UF
 * files in the TM subfolder. ToModel loads every file it can and drops agent devices that no file
 * describes. It then rebuilds each described subblock through GetDeviceInfoToModel, which hands
 * the part to a per-type converter class. FromModel goes the other way: it converts the known
 * subblocks, groups the results so each TypeUf gets one parser, and writes one file per group.
 * Both methods do nothing for a controller that is not of the CP type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM;
using Melnoro.Model.KP.Task.TM.Subblocks;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.udcp2uf
{
	public class CP_SetsUf
	{
		/// <summary>
		/// File name for each UF type. ToModel tries all six names, and FromModel looks up a
		/// group's file name here by the group's TypeConfig; FromModel only produces these six
		/// types.
		/// </summary>
		private readonly Dictionary<TypeUf, string> _filenames = new Dictionary<TypeUf, string>
		{
			{ TypeUf.SB_TS, "uts.uf" }, // ТС / ТИТ
			{ TypeUf.SB_TI, "uti.uf" }, // ТИ
			{ TypeUf.SB_TU, "utu.uf" }, // ТУ
			{ TypeUf.SB_TIT, "utit.uf" }, // Таймауты
			{ TypeUf.SB_TS3, "uts3.uf" }, // ТС3
			{ TypeUf.SB_TII2, "utii2.uf" } // ТИИ2
		};

		/// <summary>
		/// Returns false for a non-CP controller; otherwise true only when parts were read and
		/// every converter succeeded. If no file yields a part, the result is whatever the last
		/// LoadFile call returned and the model is left untouched.
		/// </summary>
		public bool ToModel(Controller kp, string dir, IList<Sensor> sensors)
		{
			bool copy = false;
			ControllerCP2 cp2;
			if (kp.IsCPControllerType(out cp2))
			{
				dir = ExtensionsPath.CombineWin(dir, "/TM");

				var parser = new UfParser();

				//считываем данные из файлов UF
				var data = new List<UfPartCP2>();
				foreach (string filename in _filenames.Values)
				{
					// A file that fails to load is skipped, and the other files still contribute
					// their parts.
					copy = parser.LoadFile(Path.Combine(dir, filename));
					if (copy)
						data.AddRange(parser.Data.OfType<UfPartCP2>());
				}

				if (data.Any()) 
				{ 
					var agentDevices = cp2.TM.GetAgents().ToList();

					//отфильтровываем то, что уже в файлах контроллера
					if (agentDevices.Any())
					{
						// Each part keeps the agent with the same subblock class and device
						// address off the deletion list. For example, a TI part at address 3 keeps
						// a TI agent at address 3. TS2 parts match SubblocTS2.
						foreach (UfPartCP2 device in data)
						{
							byte shDevAdr = device.Address;
							switch (device.Type)
							{
								case SubblokType.TIT:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTIT && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;

								case SubblokType.TS2:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTS2 && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;

								case SubblokType.TS3:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTS3 && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;

								case SubblokType.TU:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTU && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;

								case SubblokType.TI:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTI && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;

								case SubblokType.TII2:
									agentDevices.RemoveAll(delegate(AgentModule m)
									{
										return ((AgentDevice)m).Device is SubblocTII2 && ((SubblocBase)(object)((AgentDevice)m).Device).DeviceAddress == shDevAdr;
									});
									break;
							}
						}
					}

					//удаляем из модели лишнее
					foreach (var device in agentDevices)
					{
						device.Remove();
					}

					//проходим заново и добавляем нужное
					copy = true;
					// A failing converter does not stop the loop: the remaining parts are still
					// applied, and only the result becomes false.
					foreach (UfPartCP2 device in data)
					{
						if (!GetDeviceInfoToModel(device, cp2, sensors))
							copy = false;
					}
				}
			}

			return copy;
		}

		private bool GetDeviceInfoToModel(UfPartCP2 module, ControllerCP2 kp, IList<Sensor> sensors)
		{
			TaskSubTM tm = kp.TM;

			switch (module.Type)
			{
				case SubblokType.TIT:
					return new CP_TIT_UData().ToModel(module, tm, sensors);

				case SubblokType.TU:
					return new CP_TU_UData().ToModel(module, tm);
					
				case SubblokType.TII2:
					return new CP_TII2_UData().ToModel(module, tm);
					
				case SubblokType.TI:
					return new CP_TI_UData().ToModel(module, tm, sensors);
					
				case SubblokType.TS3:
					return new CP_TS3_UData().ToModel(module, tm);
					
				case SubblokType.TS2:
					return new CP_TS2_UData().ToModel(module, tm);

				// Types without a converter count as success, so they never make the whole import
				// fail.
				default:
					return true;
			}
		}


		public IEnumerable<string> FromModel(Controller kp, string dir)
		{
			ControllerCP2 cp2;
			if (kp.IsCPControllerType(out cp2))
			{
				// One parser per TypeUf collects every subblock of that type, so all TS2 subblocks
				// land together in the SB_TS file.
				var groupsParser = new Dictionary<TypeUf, UfParser>();
				foreach (var device in cp2.TM.GetSubblocs())
				{
					UfPartCP2 data = null;
					TypeUf typeUf = TypeUf.Invalid;

					if (device is SubblocTS2)
					{
						typeUf = TypeUf.SB_TS;
						data = new CP_TS2_UData().FromModel(device);
					}
					else if (device is SubblocTS3)
					{
						typeUf = TypeUf.SB_TS3;
						data = new CP_TS3_UData().FromModel(device);
					}
					else if (device is SubblocTU)
					{
						typeUf = TypeUf.SB_TU;
						data = new CP_TU_UData().FromModel(device);
					}
					else if (device is SubblocTI)
					{
						typeUf = TypeUf.SB_TI;
						data = new CP_TI_UData().FromModel(device);
					}
					else if (device is SubblocTII2)
					{
						typeUf = TypeUf.SB_TII2;
						data = new CP_TII2_UData().FromModel(device);
					}
					else if (device is SubblocTIT)
					{
						typeUf = TypeUf.SB_TIT;
						data = new CP_TIT_UData().FromModel(device);
					}
					//если не определили тип, то не обрабатываем

					if (data == null)
						continue;

					//определяем к какому блоку относится
					UfParser newFile;
					// Subblocks of other classes, or whose converter returned null, were skipped
					// above. The first subblock of a type creates its group's parser.
					if (!groupsParser.TryGetValue(typeUf, out newFile))
						groupsParser.Add(typeUf, newFile = new UfParser { TypeConfig = typeUf });

					newFile.Data.Add(data);
				}

				//сохраняем файлы
				var result = new List<string>();
				string dir1 = ExtensionsPath.CombineWin(dir, "/TM");
				// The TM folder is created first because each SaveFile call below is given a path
				// inside it.
				if (!Directory.Exists(dir1))
					Directory.CreateDirectory(dir1);

				// Only types with at least one subblock get a file. The returned paths are
				// relative and Unix-style, such as /TM/uti.uf, and cover only files whose SaveFile
				// returned true.
				foreach (var item in groupsParser.Values)
				{
					string filename = _filenames[item.TypeConfig];
					if (item.SaveFile(Path.Combine(dir1, filename)))
						result.Add(ExtensionsPath.CombineUnix("/TM", filename));
				}

				return result;
			}

			return Enumerable.Empty<string>();
		}
	}
}
