/*
 * Maps the main channel of a CP or USPD controller to and from the first line of TM/prv.ini. The
 * line marks the channel by the position of a single '0' among '1' characters. FromModel encodes
 * the model value and ToModel decodes it, while other controller types leave the file untouched.
 */
using NLog;
using System.Collections.Generic;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Strings;
using System.Linq;
using Melnoro.Model.KP.Channels;
namespace Melnoro.CfgFiles.PrvIni
{
    public class PrvIni
    {
		public IEnumerable<string> FromModel(Controller kp, string dir)
        {
			if (kp.IsCPControllerType() || kp.IsUSPDControllerType())
			{
				var path = "/TM/prv.ini";
				LogManager.GetCurrentClassLogger().Info("Формируем файл " + path);

				SetMainChannel(ExtensionsPath.CombineWin(dir, path), kp.Channels.MainChannelPO1);

				return new[] { path };
			}

	        return Enumerable.Empty<string>();
        }

        public bool ToModel(Controller kp, string dir)
        {
			if (kp.IsCPControllerType() || kp.IsUSPDControllerType())
			{
				kp.Channels.MainChannelPO1 = GetMainChannel(ExtensionsPath.CombineWin(dir, "/TM/prv.ini"), kp.Channels.MainChannelPO1);

				return true;
			}

	        return false;
        }
		
        /// <summary>
        /// Returns the index of the first '0', so "110111" gives 2; a blank line or one with no '0'
        /// returns def, keeping the model value.
        /// </summary>
        private int GetMainChannel(string filename, int def)
        {
            var sfile = new StringWrapper();
            sfile.LoadFile(filename);
            var str = sfile.ReadLine();
            if (!string.IsNullOrWhiteSpace(str))
            {
                var pos = str.IndexOf('0');
                if (pos >= 0)
                {
                    return pos;
                }
            }

            return def;
        }


        private void SetMainChannel(string filename, int value)
        {
            var sfile = new StringWrapper();
            var str = string.Empty;
            // Value 2 builds "11" + "0" + "111" = "110111", which GetMainChannel reads back as 2.
            for (var i = 0; i < value; i++)
            {
                str += "1";
            }
            str += "0";
            for (var i = value + 1; i < 6; i++)
            {
                str += "1";
            }
            sfile.WriteLine(str, filename);
        }
    }
}
