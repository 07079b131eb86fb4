/*
 * Stand-in for the Windows Script Host object model's shortcut API (COM IWshRuntimeLibrary: WshShell
 * and IWshShortcut; no NuGet package). CreateShortcut gives a shortcut object; Save writes it as a
 * shell link (.lnk) file of its own making: the header, the target as a local path (LinkInfo), and
 * the description and working directory (StringData).
 */
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A shortcut file to be written.
    /// </summary>
    public interface IWshShortcut
    {
        /// <summary>The path the shortcut points at.</summary>
        string TargetPath { get; set; }

        /// <summary>The folder the target starts in.</summary>
        string WorkingDirectory { get; set; }

        /// <summary>The text shown as the shortcut's comment.</summary>
        string Description { get; set; }

        /// <summary>Writes the shortcut file.</summary>
        void Save();
    }

    /// <summary>
    /// The shell object that creates shortcuts.
    /// </summary>
    public class WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut for the shortcut file pathLink; nothing is written until Save.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private static readonly Guid ShellLinkClassId = new Guid("00021401-0000-0000-C000-000000000046");
        private const uint HasLinkInfo = 0x2;
        private const uint HasName = 0x4;
        private const uint HasWorkingDir = 0x10;
        private const uint IsUnicode = 0x80;
        private const uint DriveFixed = 3;
        private const uint ShowNormal = 1;

        private readonly string fullName;

        internal WshShortcut(string pathLink)
        {
            fullName = pathLink;
        }

        public string TargetPath { get; set; }

        public string WorkingDirectory { get; set; }

        public string Description { get; set; }

        public void Save()
        {
            uint flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description))
            {
                flags |= HasName;
            }
            if (!string.IsNullOrEmpty(WorkingDirectory))
            {
                flags |= HasWorkingDir;
            }

            using (var writer = new BinaryWriter(File.Create(fullName)))
            {
                // ShellLinkHeader (76 bytes)
                writer.Write(0x4C);
                writer.Write(ShellLinkClassId.ToByteArray());
                writer.Write(flags);
                writer.Write(Directory.Exists(TargetPath) ? (uint)FileAttributes.Directory : 0u);
                writer.Write(new byte[24]); // creation, access and write times
                writer.Write(0); // file size
                writer.Write(0); // icon index
                writer.Write(ShowNormal);
                writer.Write((ushort)0); // hot key
                writer.Write(new byte[10]); // reserved

                WriteLinkInfo(writer, TargetPath ?? string.Empty);

                // StringData in the order the format gives: name, then working directory.
                if ((flags & HasName) != 0)
                {
                    WriteCountedString(writer, Description);
                }
                if ((flags & HasWorkingDir) != 0)
                {
                    WriteCountedString(writer, WorkingDirectory);
                }

                writer.Write(0); // terminal block
            }
        }

        private static void WriteLinkInfo(BinaryWriter writer, string localBasePath)
        {
            const int headerSize = 0x24;
            var volumeId = new byte[17];
            BitConverter.GetBytes(volumeId.Length).CopyTo(volumeId, 0);
            BitConverter.GetBytes(DriveFixed).CopyTo(volumeId, 4);
            BitConverter.GetBytes(0x10).CopyTo(volumeId, 12); // empty label right after the fields
            var ansiPath = Encoding.ASCII.GetBytes(localBasePath + "\0");
            var ansiSuffix = new byte[1];
            var unicodePath = Encoding.Unicode.GetBytes(localBasePath + "\0");
            var unicodeSuffix = new byte[2];

            int volumeIdOffset = headerSize;
            int localBasePathOffset = volumeIdOffset + volumeId.Length;
            int commonPathSuffixOffset = localBasePathOffset + ansiPath.Length;
            int localBasePathOffsetUnicode = commonPathSuffixOffset + ansiSuffix.Length;
            int commonPathSuffixOffsetUnicode = localBasePathOffsetUnicode + unicodePath.Length;
            int size = commonPathSuffixOffsetUnicode + unicodeSuffix.Length;

            writer.Write(size);
            writer.Write(headerSize);
            writer.Write(1); // VolumeIDAndLocalBasePath
            writer.Write(volumeIdOffset);
            writer.Write(localBasePathOffset);
            writer.Write(0); // no network location
            writer.Write(commonPathSuffixOffset);
            writer.Write(localBasePathOffsetUnicode);
            writer.Write(commonPathSuffixOffsetUnicode);
            writer.Write(volumeId);
            writer.Write(ansiPath);
            writer.Write(ansiSuffix);
            writer.Write(unicodePath);
            writer.Write(unicodeSuffix);
        }

        private static void WriteCountedString(BinaryWriter writer, string value)
        {
            writer.Write((ushort)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
