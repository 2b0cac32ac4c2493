/*
 * Loads the shell's icon for a file or folder path as a WPF image, or null when any step fails.
 * Load turns the path into a shell item whose image factory is asked for a square bitmap of the
 * requested size. The native bitmap handle is then converted to a frozen BitmapSource. Nested
 * finally blocks free the GDI bitmap and release the COM object whether conversion succeeds or
 * throws.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace DesktopLinks.Interop;

/// <summary>Vom System bereitgestellte Symbole für Verknüpfungen.</summary>
internal static class ShellIcons
{
    /// <summary>
    /// Asks GetImage for the icon only, never a thumbnail.
    /// </summary>
    private const int SIIGBF_ICONONLY = 0x04;

    [StructLayout(LayoutKind.Sequential)]
    private struct SIZE { public int cx, cy; }

    /// <summary>IShellItemImageFactory – behandelt Assoziationssymbole, Dateien und Ordner.</summary>
    [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItemImageFactory
    {
        /// <summary>
        /// Keeps the HRESULT as the return value, so a failure leads to null rather than an
        /// exception.
        /// </summary>
        [PreserveSig]
        int GetImage(SIZE size, int flags, out nint bitmap);
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHCreateItemFromParsingName(
        string path, nint bindContext, ref Guid iid,
        [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory item);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(nint handle);

    public static ImageSource? Load(string path, int pixels)
    {
        var iid = typeof(IShellItemImageFactory).GUID;
        if (SHCreateItemFromParsingName(path, nint.Zero, ref iid, out var factory) != 0 || factory is null)
            return null;

        try
        {
            // A pixels value of 32 requests a 32 by 32 image.
            if (factory.GetImage(new SIZE { cx = pixels, cy = pixels }, SIIGBF_ICONONLY, out var bitmap) != 0)
                return null;

            // Once GetImage has succeeded, the bitmap handle is deleted even if conversion throws.
            try
            {
                var source = Imaging.CreateBitmapSourceFromHBitmap(
                    bitmap, nint.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally { DeleteObject(bitmap); }
        }
        finally { Marshal.ReleaseComObject(factory); }
    }
}
