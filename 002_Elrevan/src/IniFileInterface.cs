using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Elrevan
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers, as the Windows profile API
    /// does, in plain managed code. Section and key names match without regard to case. A null
    /// section means the default one, named after the assembly.
    /// </summary>
    public class IniFileInterface
    {
        private string Path;
        private string DefaultSection = Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// A null path means "&lt;assembly name&gt;.ini" in the current folder.
        /// </summary>
        public IniFileInterface(string IniPath)
        {
            Path = new FileInfo(IniPath ?? DefaultSection + ".ini").FullName;
        }

        public bool FileExist()
        {
            return File.Exists(Path);
        }

        /// <summary>
        /// Gives "" when the file, the section or the key is missing.
        /// </summary>
        public string Read(string Key, string Section = null)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, Key, FindSection(lines, Section ?? DefaultSection));
            if (index < 0)
                return "";
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Creates the file, the section or the key where missing, or replaces the value.
        /// </summary>
        public void Write(string Key, string Value, string Section = null)
        {
            List<string> lines = ReadLines();
            int section = FindSection(lines, Section ?? DefaultSection);
            if (section < 0)
            {
                lines.Add("[" + (Section ?? DefaultSection) + "]");
                section = lines.Count - 1;
            }
            int index = FindKey(lines, Key, section);
            if (index >= 0)
            {
                lines[index] = Key + "=" + Value;
            }
            else
            {
                // The key goes after the last line of its section that is not blank.
                int end = section;
                for (int i = section + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
                {
                    if (lines[i].Trim() != "")
                        end = i;
                }
                lines.Insert(end + 1, Key + "=" + Value);
            }
            File.WriteAllLines(Path, lines);
        }

        public void DeleteKey(string Key, string Section = null)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, Key, FindSection(lines, Section ?? DefaultSection));
            if (index < 0)
                return;
            lines.RemoveAt(index);
            File.WriteAllLines(Path, lines);
        }

        /// <summary>
        /// A missing file reads as no lines, so no section or key is found in it.
        /// </summary>
        private List<string> ReadLines()
        {
            return FileExist() ? new List<string>(File.ReadAllLines(Path)) : new List<string>();
        }

        private static bool IsSectionHeader(string line)
        {
            string s = line.Trim();
            return s.StartsWith("[") && s.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string Section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSectionHeader(lines[i]) &&
                    string.Equals(lines[i].Trim().Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(List<string> lines, string Key, int section)
        {
            if (section < 0)
                return -1;
            for (int i = section + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
