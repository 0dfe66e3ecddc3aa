/*
 * Gathers a snapshot of the machine's CPU, graphics adapter, dedicated video memory and installed
 * RAM, and derives a model profile and a display summary from it. Detect reads the processor name
 * from the registry, RAM from kernel32, and adapter names from user32, then replaces the graphics
 * name and VRAM with nvidia-smi output when that tool exists and answers. Recommended and Summary
 * are computed from the stored values each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AITextRewriter;

public sealed record HardwareInfo(string Cpu, string Graphics, long DedicatedVramMb, long SystemRamMb)
{
    /// <summary>
    /// Only Detect's nvidia-smi branch sets a positive VRAM, so this is true just when that tool
    /// reported a card.
    /// </summary>
    public bool Nvidia => DedicatedVramMb > 0 && Graphics.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Dedicated VRAM wins first; only non-NVIDIA systems fall back to RAM. Example: VRAM 0 and
    /// 16384 MB RAM gives Quality, but an NVIDIA card with 4096 MB VRAM gives Fast whatever the
    /// RAM.
    /// </summary>
    public ModelProfile Recommended =>
        DedicatedVramMb >= 7_500 ? ModelProfile.Quality :
        DedicatedVramMb >= 5_500 ? ModelProfile.Balanced :
        !Nvidia && SystemRamMb >= 16_000 ? ModelProfile.Quality :
        !Nvidia && SystemRamMb >= 12_000 ? ModelProfile.Balanced :
        ModelProfile.Fast;

    /// <summary>
    /// Zero VRAM switches to the shared-memory wording; MB are shown as GB by dividing by 1024.0,
    /// so 8192 prints as 8.0.
    /// </summary>
    public string Summary => DedicatedVramMb <= 0
        ? UiText.Format("{0} • shared/system memory • {1:F1} GB RAM • {2}", DisplayGraphics, SystemRamMb / 1024.0, DisplayCpu)
        : UiText.Format("{0} • {1:F1} GB VRAM • {2:F1} GB RAM • {3}", DisplayGraphics, DedicatedVramMb / 1024.0, SystemRamMb / 1024.0, DisplayCpu);

    /// <summary>
    /// Only the fallback literal from Detect is localized; real adapter names pass through
    /// unchanged.
    /// </summary>
    private string DisplayGraphics => Graphics == "Integrated or shared graphics" ? UiText.T("Integrated or shared graphics") : Graphics;
    private string DisplayCpu => Cpu == "Unknown CPU" ? UiText.T("Unknown CPU") : Cpu;

    public static HardwareInfo Detect()
    {
        // The registry default and the null checks both end in the same "Unknown CPU" sentinel
        // that DisplayCpu recognises.
        var cpu = Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", "Unknown CPU")?.ToString()?.Trim() ?? "Unknown CPU";
        GetPhysicallyInstalledSystemMemory(out var totalKb);
        // Adapter names containing "Microsoft" are skipped; with none left the sentinel matched by
        // DisplayGraphics is used.
        var graphics = DisplayNames().FirstOrDefault(name => !name.Contains("Microsoft", StringComparison.OrdinalIgnoreCase))
            ?? "Integrated or shared graphics";
        long vram = 0;
        var nvidiaSmi = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "nvidia-smi.exe");
        if (File.Exists(nvidiaSmi))
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(nvidiaSmi, "--query-gpu=name,memory.total --format=csv,noheader,nounits")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                });
                // Only the first output line is read, so just the first listed GPU is considered.
                var line = process?.StandardOutput.ReadLine();
                process?.WaitForExit(1500);
                var parts = line?.Split(',', 2, StringSplitOptions.TrimEntries);
                // The split stops at the first comma, so "Name, 8192" gives graphics "Name" and
                // vram 8192; an unparsable line keeps the earlier values.
                if (parts is { Length: 2 } && long.TryParse(parts[1], out var mb)) { graphics = parts[0]; vram = mb; }
            }
            catch (Exception ex) when (ex is IOException or InvalidOperationException) { }
        }
        // Integer division turns KB into MB, for example 16777216 KB becomes 16384.
        return new HardwareInfo(cpu, graphics, vram, (long)(totalKb / 1024));
    }

    private static IEnumerable<string> DisplayNames()
    {
        // Indices run from 0 to 15 and the loop ends at the first index the call rejects.
        for (uint i = 0; i < 16; i++)
        {
            // Size must be filled in before the call so the native side knows the structure
            // length.
            var device = new DisplayDevice { Size = Marshal.SizeOf<DisplayDevice>() };
            if (!EnumDisplayDevices(null, i, ref device, 0)) yield break;
            if (!string.IsNullOrWhiteSpace(device.Description)) yield return device.Description;
        }
    }

    [DllImport("kernel32.dll")]
    private static extern bool GetPhysicallyInstalledSystemMemory(out ulong totalKb);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string? device, uint number, ref DisplayDevice display, uint flags);
    /// <summary>
    /// The fixed-size string fields are inline Unicode buffers laid out in sequence to match the
    /// native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice { public int Size; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Name; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Description; public uint State; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Id; [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Key; }
}
