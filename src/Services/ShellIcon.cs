/*
 * Looks up the small icon the Windows shell links to a file extension and caches one Icon per
 * extension, ignoring case. SHGetFileInfo is called with file attributes only, so no real file has
 * to exist. The native handle is copied into a managed Icon and destroyed; if none comes back, the
 * stock application icon is used. Cached instances are shared by every caller, so disposing one
 * affects later lookups.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Cysazo.Services;

public static class ShellIcon
{
    /// <summary>
    /// Field order and fixed buffer sizes must match the native struct, since its marshalled size
    /// is passed as cbSizeFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes,
        ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);

    private const uint SHGFI_ICON = 0x000000100;
    private const uint SHGFI_SMALLICON = 0x000000001;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

    private static readonly Dictionary<string, Icon> Cache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Retourne l'icône associée à une extension via SHGetFileInfo (cachée).</summary>
    public static Icon GetIconForExtension(string extension)
    {
        // An empty extension becomes "." so it still has a cache key and a path "dummy.".
        if (string.IsNullOrEmpty(extension)) extension = ".";
        if (Cache.TryGetValue(extension, out var cached)) return cached;

        var info = new SHFILEINFO();
        // With USEFILEATTRIBUTES only the extension and attributes are used; the return value is
        // ignored and success is judged by hIcon.
        SHGetFileInfo("dummy" + extension, FILE_ATTRIBUTE_NORMAL, ref info,
            (uint)Marshal.SizeOf(info),
            SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);

        Icon result;
        if (info.hIcon != IntPtr.Zero)
        {
            // FromHandle does not own the handle, so a clone is kept before the native icon is
            // destroyed.
            result = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
        }
        else
        {
            result = SystemIcons.Application;
        }

        // The fallback icon is cached too, so a failed extension is not looked up again.
        Cache[extension] = result;
        return result;
    }
}
