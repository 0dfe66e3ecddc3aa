namespace AITextRewriter.Tests;

public class HardwareInfoTests
{
    [Fact]
    public void DetectReadsThisMachinesMemory()
    {
        long expected = long.Parse(File.ReadLines("/proc/meminfo").First().Split([' '], StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
        HardwareInfo hardware = HardwareInfo.Detect();
        Assert.Equal(expected, hardware.SystemRamMb);
        Assert.Equal("Integrated or shared graphics", hardware.Graphics);
    }
}
