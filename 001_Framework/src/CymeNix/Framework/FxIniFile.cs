/*
 * Reads and writes single key=value entries in an INI-style text file by loading every line,
 * scanning for the section header and then for the key until the next line starting with '['. Each
 * write rewrites the whole file. Section and key names match case-insensitively and with
 * surrounding spaces trimmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CymeNix.Framework
{
	/// <summary>
	/// Lee y escribe valores de un fichero .ini (secciones [Seccion] con lineas clave=valor).
	/// </summary>
	public class FxIniFile
	{
		private string path;

		public FxIniFile(string path)
		{
			this.path = path;
		}

		public void IniWriteValue(string section, string key, string value)
		{
			// A missing file is treated as empty, so the first write creates it.
			List<string> lines = File.Exists(this.path) ? new List<string>(File.ReadAllLines(this.path)) : new List<string>();
			int sectionLine = this.FindSection(lines, section);
			// An unknown section is appended at the end of the file together with its first key.
			if (sectionLine < 0)
			{
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + value);
			}
			else
			{
				// insertAt follows the last non-blank line of the section, so a new key goes
				// before the blank lines that separate it from the next section; with "[A]",
				// "x=1", "" and "[B]", a new key lands at index 2.
				int insertAt = sectionLine + 1;
				for (int i = sectionLine + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
				{
					if (IsKey(lines[i], key))
					{
						// An existing key is replaced in place and the file is written at once,
						// keeping the order of the other lines.
						lines[i] = key + "=" + value;
						File.WriteAllLines(this.path, lines.ToArray());
						return;
					}
					if (lines[i].Trim().Length > 0)
						insertAt = i + 1;
				}
				lines.Insert(insertAt, key + "=" + value);
			}
			File.WriteAllLines(this.path, lines.ToArray());
		}

		public string IniReadValue(string section, string key)
		{
			// Unlike the write path, this reads the file directly, so a missing file raises
			// FileNotFoundException.
			List<string> lines = new List<string>(File.ReadAllLines(this.path));
			int sectionLine = this.FindSection(lines, section);
			// With no matching section, sectionLine is -1 and the loop does not run.
			for (int i = sectionLine + 1; sectionLine >= 0 && i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
			{
				if (IsKey(lines[i], key))
					return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
			}
			// An absent section or key reads as an empty string, not null.
			return string.Empty;
		}

		private int FindSection(List<string> lines, string section)
		{
			// The first matching header wins if a section appears twice.
			for (int i = 0; i < lines.Count; i++)
				if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		private static bool IsKey(string line, string key)
		{
			int equal = line.IndexOf('=');
			// equal > 0 rejects lines with no '=' and lines starting with '=', which have no key
			// name.
			return equal > 0 && string.Equals(line.Substring(0, equal).Trim(), key, StringComparison.OrdinalIgnoreCase);
		}
	}
}
