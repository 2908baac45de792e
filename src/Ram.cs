using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GK2FasterDoors;

// The PC's free physical memory, as the operating system reports it.
internal static class Ram
{
    /// <summary>Free RAM in MB: GlobalMemoryStatusEx on Windows, MemAvailable in /proc/meminfo elsewhere; -1 when it can't be read.</summary>
    public static long FreeMb()
    {
        try
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
                return GlobalMemoryStatusEx(ref status) ? (long)(status.AvailPhys / 1048576UL) : -1;
            }
            foreach (var line in File.ReadAllLines("/proc/meminfo"))
            {
                // "MemAvailable:   12345678 kB"
                if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    return long.Parse(line.Substring(13).Replace("kB", "").Trim()) / 1024;
            }
            return -1;
        }
        catch
        {
            return -1;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatusEx
    {
        public uint Length, MemoryLoad;
        public ulong TotalPhys, AvailPhys, TotalPageFile, AvailPageFile, TotalVirtual, AvailVirtual, AvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);
}
