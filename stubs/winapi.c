/* Stand-in for the two Windows calls that HardwareInfo.Detect makes (kernel32
   GetPhysicallyInstalledSystemMemory, user32 EnumDisplayDevicesW), for running under Mono on
   Linux. Memory comes from /proc/meminfo; no display adapter is reported. */
#include <stdio.h>

int GetPhysicallyInstalledSystemMemory(unsigned long long *total_kb)
{
    FILE *file = fopen("/proc/meminfo", "r");
    int found = 0;
    if (!file) return 0;
    found = fscanf(file, "MemTotal: %llu kB", total_kb) == 1;
    fclose(file);
    return found;
}

int EnumDisplayDevicesW(const void *device, unsigned int number, void *display, unsigned int flags)
{
    (void)device; (void)number; (void)display; (void)flags;
    return 0;
}
