namespace ZenneNor.CyleVel.i18n
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes values into an ini file (e.g. desktop.ini), creating the file and the section when needed.
    /// </summary>
    public class IniFileAccess
    {
        private readonly string path;

        /// <summary>
        /// Creates the access to the ini file at the given path.
        /// </summary>
        public IniFileAccess(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Sets key=value in the section; a null value removes the key.
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            var sectionHeader = "[" + section + "]";

            var sectionIndex = lines.FindIndex(l => l.Trim().Equals(sectionHeader, StringComparison.OrdinalIgnoreCase));
            if (sectionIndex < 0)
            {
                if (value == null)
                {
                    return;
                }

                lines.Add(sectionHeader);
                sectionIndex = lines.Count - 1;
            }

            // The section ends at the next section header or at the end of the file.
            var end = sectionIndex + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
            {
                end++;
            }

            var keyIndex = -1;
            for (var i = sectionIndex + 1; i < end; i++)
            {
                var separator = lines[i].IndexOf('=');
                if (separator > 0 && lines[i].Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    keyIndex = i;
                    break;
                }
            }

            if (value == null)
            {
                if (keyIndex >= 0)
                {
                    lines.RemoveAt(keyIndex);
                }
            }
            else if (keyIndex >= 0)
            {
                lines[keyIndex] = key + "=" + value;
            }
            else
            {
                lines.Insert(end, key + "=" + value);
            }

            // A hidden or system file (as desktop.ini usually is) cannot be overwritten on Windows.
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }

            File.WriteAllLines(path, lines, Encoding.Unicode);
        }
    }
}
