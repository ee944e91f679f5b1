/*
 * Keeps an INI file's lines in a list that is loaded once at construction. Lookups and writes both
 * find entries through FindKey, which matches section and key names without regard to case. Each
 * write edits the list and rewrites the whole file, replacing any changes made on disk since
 * construction.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Branevik.Lib.Install
{
    // INI reader and writer in managed code.
    public class IniConfigManager
    {
        private readonly string path;
        private readonly List<string> lines = new List<string>();

        public IniConfigManager(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                this.lines.AddRange(File.ReadAllLines(path));
            }
        }

        public string GetPrivateProfileString(string section, string key, string defaultValue)
        {
            int keyLine = this.FindKey(section, key, out _);
            // Splits at the first '=' only, so a value that itself contains '=' comes back whole,
            // trimmed.
            return keyLine < 0 ? defaultValue : this.lines[keyLine].Split(new char[] { '=' }, 2)[1].Trim();
        }

        public void WritePrivateProfileString(string section, string key, string value)
        {
            int keyLine = this.FindKey(section, key, out int sectionEnd);
            string entry = key + "=" + value;

            if (keyLine >= 0)
            {
                // The whole line is replaced, so the original spacing and key casing give way to
                // the caller's key.
                this.lines[keyLine] = entry;
            }
            else if (sectionEnd >= 0)
            {
                this.lines.Insert(sectionEnd, entry);
            }
            else
            {
                this.lines.AddRange(new string[] { "[" + section + "]", entry });
            }

            File.WriteAllLines(this.path, this.lines);
        }

        // The key's line or -1; sectionEnd is after the section's last entry, or -1.
        private int FindKey(string section, string key, out int sectionEnd)
        {
            bool inSection = false;
            sectionEnd = -1;

            for (int i = 0; i < this.lines.Count; i++)
            {
                string[] pair = this.lines[i].Split('=');
                string name = pair[0].Trim();

                if (name.StartsWith("["))
                {
                    inSection = string.Equals(name.Trim('[', ']', ' '), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && pair.Length > 1 && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }

                if (inSection && name.Length > 0)
                {
                    // Any non-blank line in the section, the header included, moves the end past
                    // itself. For the lines [A], x=1, blank, [B], the end is 2, so a new key lands
                    // after x=1 and ahead of the blank line.
                    sectionEnd = i + 1;
                }
            }

            return -1;
        }
    }
}
