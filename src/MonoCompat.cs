namespace System.Runtime.CompilerServices
{
    // Records need this marker type, which Mono's framework lacks.
    internal static class IsExternalInit;
}

namespace AITextRewriter
{
    /// <summary>
    /// The net48 form of what the .NET Windows Forms template generates.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        internal static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }

    /// <summary>
    /// Members that newer frameworks have and Mono lacks, in the forms the program calls.
    /// </summary>
    internal static class MonoCompat
    {
        extension(File)
        {
            public static void Move(string source, string destination, bool overwrite)
            {
                if (overwrite) File.Delete(destination);
                File.Move(source, destination);
            }
        }

        extension(StringSplitOptions)
        {
            // Mono's Split rejects the real value, so this one selects the trimming Split below.
            public static TrimmedSplit TrimEntries => default;
        }

        internal readonly struct TrimmedSplit;

        internal static string[] Split(this string text, char separator, int count, TrimmedSplit options)
            => text.Split([separator], count).Select(part => part.Trim()).ToArray();

        // Mono's Windows Forms has no DeviceDpi, so the screen's DPI is read, once, since paints ask for it.
        private static readonly Lazy<int> Dpi = new(() => { using Graphics graphics = Graphics.FromHwnd(IntPtr.Zero); return (int)graphics.DpiX; });

        internal static int ScreenDpi => Dpi.Value;
    }

    internal sealed partial class ModernButton
    {
        private int DeviceDpi => MonoCompat.ScreenDpi;
    }
}
