/*
 * Keeps a device's option string as a list of comma-separated name=value entries. Callers can read
 * values by name as text, integers or flags, replace or add entries, and join the list back into
 * one string. Reads, Set, Contains and GetStringSkip all go through IsOption, so they agree on
 * which entry a name refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.CfgFiles.Common.AsutpCsv
{
	public class DevOptions
	{
		private readonly List<string> _options;

		public DevOptions(string options)
		{
			// Splitting does not trim, so spaces after commas stay in the entry text, and an entry
			// like " Port=5" will not match "Port".
			_options = string.IsNullOrWhiteSpace(options) ? new List<string>() : options.Split(',').ToList();
		}

		public void Clear()
		{
			_options.Clear();
		}


		public bool GetBool(string option)
		{
			var val = GetInteger(option);
			// A missing or non-numeric value gives false, and any non-zero integer, such as "-1",
			// gives true.
			return val.HasValue && val != 0;
		}

		public int? GetInteger(string option)
		{
			int val;
			return int.TryParse(GetString(option), out val) ? (int?)val : null;
		}

		public uint? GetUInteger(string option)
		{
			uint val;
			return uint.TryParse(GetString(option), out val) ? (uint?)val : null;
		}

		public string GetString(string option)
		{
			// Matching is a case-insensitive test on the whole option name, and the first such
			// entry wins.
			var op = _options.FirstOrDefault(op1 => IsOption(op1, option));
			if (op != null)
			{
				var pos = op.IndexOf('=');
				// Returns the text after the first '=' without trimming, so "Port = 5" yields "
				// 5".
				if (pos > 0)
					return op.Substring(pos + 1);
			}
			return string.Empty;
		}

		public string GetStringSkip(string option)
		{
			return _options.Where(op => !IsOption(op, option)).Aggregate(string.Empty, (s, s1) => s + s1 + ",").TrimEnd(',');
		}

		public string GetString()
		{
			return _options.Aggregate(string.Empty, (s, s1) => s + s1 + ",").TrimEnd(',');
		}

		public void AddOptions(string options)
		{
			foreach (var op in options.Split(','))
			{
				var opval = op.Split('=');
				// Pieces without '=' are dropped, and "a=b=c" sets a to "b".
				if(opval.Length >= 2)
					Set(opval[0], opval[1]);
			}
		}

		public void Set(string option, object val)
		{
			for (var i = 0; i < _options.Count; i++)
			{
				// Replaces only the first entry with the same option name.
				if (IsOption(_options[i], option))
				{
					_options[i] = Format(option, val);
					return;
				}
			}
			_options.Add(Format(option, val));
		}

		private string Format(string option, object val)
		{
			// A null value produces the entry "name=".
			return option + "=" + (val != null ? val.ToString() : null);
		}

		private static bool IsOption(string entry, string option)
		{
			if (!entry.StartsWith(option, StringComparison.OrdinalIgnoreCase))
				return false;
			// Whitespace between the name and '=' is allowed, but "PortX=1" does not match "Port".
			var rest = entry.Substring(option.Length).TrimStart();
			return rest.Length == 0 || rest[0] == '=';
		}

		public bool Contains(string option)
		{
			return _options.Any(op => IsOption(op, option));
		}

		public bool Any()
		{
			return _options.Any();
		}
	}
}
