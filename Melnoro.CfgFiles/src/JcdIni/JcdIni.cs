/*
 * Transfers the Main section of TM/jcd.ini in a directory to and from the operator panel of an MP
 * controller. ToModel reads the file into a single panel, creating or removing panels as needed.
 * FromModel writes the first panel's settings back and returns the relative path it wrote. For
 * other controller types, ToModel returns false and FromModel returns no files.
 */
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Strings;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Grid;

namespace Melnoro.CfgFiles.JcdIni
{
	public class JcdIni
	{
		private const string DevName = "DevName";
		private const string ScrollOneString = "ScrollOneString";
		private const string KeyBeep = "KeyBeep";
		private const string Demo = "Demo";
		private const string EscToSplash = "EscToSplash";

		private const string SectionMain = "Main";
		public bool ToModel (Controller kp, string dir)
		{
			ControllerMP04 mp04;
			if (kp.IsMPControllerType (out mp04))
			{
				var filename = ExtensionsPath.CombineWin (dir, "/TM/jcd.ini");
				var info = new IniWrapper (filename);
				// Without a loadable file the controller is left with no operator panels at all.
				if (!info.LoadFile ())
				{
					foreach (var panel in mp04.GetPanelsOperator ().ToArray ())
					{
						panel.Remove ();
					}
					return false;
				}
				else
				{
					var panels = mp04.GetPanelsOperator ().ToArray ();
					AgentPanelOperator device;
					// After this branch one panel remains: either a new one with the MNEMOFDR
					// interface, or the first existing one with the rest removed.
					if (!panels.Any ())
					{
						device = mp04.CreatePanelOperator (KP_Interface.MNEMOFDR) as AgentPanelOperator;
					}
					else
					{
						device = panels.FirstOrDefault () as AgentPanelOperator;
						foreach (var item in panels)
						{
							if (item != device)
								item.Remove ();
						}
					}
					device.SelectInterfaceProperty.SetValueController (info.ReadValue (SectionMain, DevName, "/dev/ser8"));
					device.ChannelLCD.ScrollOneString = info.ReadValue (SectionMain, ScrollOneString, true);
					device.ChannelLCD.KeyBeep = info.ReadValue (SectionMain, KeyBeep, 0);
					device.ChannelLCD.Demo = info.ReadValue (SectionMain, Demo, false);
					device.ChannelLCD.EscToSplash = info.ReadValue (SectionMain, EscToSplash, true);

					return true;
				}
			}
			return false;
		}

		public IEnumerable<string> FromModel (Controller kp, string dir)
		{
			ControllerMP04 mp04;
			if (kp.IsMPControllerType (out mp04))
			{
				var panels = mp04.GetPanelsOperator ().ToArray ();
				// With no panel there is nothing to write, so no file is created and an empty
				// sequence comes back.
				if (panels.Any ())
				{
					var filename = "/TM/jcd.ini";
					LogManager.GetCurrentClassLogger ().Info ("Формируем файл " + filename);

					var info = new IniWrapper (ExtensionsPath.CombineWin (dir, filename));
					var panel = panels.First () as AgentPanelOperator;
					info.WriteValue (SectionMain, DevName, panel.SelectInterfaceProperty.GetValueController());
					var lcd = panel.ChannelLCD;
					info.WriteValue (SectionMain, ScrollOneString, lcd.ScrollOneString);
					info.WriteValue (SectionMain, KeyBeep, lcd.KeyBeep);
					info.WriteValue (SectionMain, Demo, lcd.Demo);
					info.WriteValue (SectionMain, EscToSplash, lcd.EscToSplash);
					info.SaveFile ();

					return new[] { filename };
				}
			}
			return Enumerable.Empty<string>();
		}
	}
}
