using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DesktopLinks.Interop;

/// <summary>
/// Schaltet beim Laden des Moduls die IME für alle Threads des eigenen
/// Prozesses ab.
/// </summary>
internal static class ImeWindows
{
    [DllImport("imm32.dll")]
    private static extern bool ImmDisableIME(uint threadId);

    [ModuleInitializer]
    internal static void Disable()
    {
        try
        {
            // uint.MaxValue as thread id turns off the IME for every thread of the process.
            ImmDisableIME(uint.MaxValue);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
        }
    }
}
