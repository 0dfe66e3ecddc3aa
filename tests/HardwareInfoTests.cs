/*
 * Checks that hardware detection reads this machine's total memory and that the recommended
 * profile is chosen from video memory when there is any, and from system memory otherwise.
 */
namespace AITextRewriter.Tests;

public class HardwareInfoTests
{
    [Fact]
    public void DetectReadsThisMachinesMemory()
    {
        // The first /proc/meminfo line holds total memory in kilobytes as its second field, so
        // dividing by 1024 gives megabytes; for example, 16,777,216 kB becomes 16,384 MB.
        long expected = long.Parse(File.ReadLines("/proc/meminfo").First().Split([' '], StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
        HardwareInfo hardware = HardwareInfo.Detect();
        Assert.Equal(expected, hardware.SystemRamMb);
        Assert.Equal("Integrated or shared graphics", hardware.Graphics);
    }

    [Theory]
    [InlineData("NVIDIA RTX", 8_192, 4_096, ModelProfile.Quality)]
    [InlineData("NVIDIA RTX", 6_144, 65_536, ModelProfile.Balanced)]
    [InlineData("NVIDIA RTX", 4_096, 65_536, ModelProfile.Fast)]
    [InlineData("Radeon", 0, 16_384, ModelProfile.Quality)]
    [InlineData("Radeon", 0, 12_288, ModelProfile.Balanced)]
    [InlineData("Radeon", 0, 8_192, ModelProfile.Fast)]
    public void RecommendedFollowsVramThenSystemMemory(string graphics, long vram, long ram, ModelProfile expected)
        => Assert.Equal(expected, new HardwareInfo("CPU", graphics, vram, ram).Recommended);
}
