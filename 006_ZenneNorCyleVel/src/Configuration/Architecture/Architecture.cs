/*
 * Reports the OS bitness and the current process's bitness as "x64" or "x86"; the two differ when
 * a 32-bit process runs on 64-bit Windows.
 */
using System;

namespace ZenneNor.CyleVel.Configuration.Architecture
{
    public static class Architecture
    {
        public static string SystemArchitectureString
        {
            get { return Environment.Is64BitOperatingSystem ? "x64" : "x86"; }
        }
        public static string RuntimeArchitectureString
        {
            get { return IntPtr.Size == 4 ? "x86" : "x64"; }
        }
    }
}
