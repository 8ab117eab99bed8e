namespace Cysazo.Services;

/// <summary>Icône de l'application (fenêtres et zone de notification), tirée du logo officiel.</summary>
public static class AppIcon
{
    private const int Size = 32;
    private static Icon? _default;

    public static Icon Default => _default ??= FromLogo();

    /// <summary>
    /// Construit un fichier .ico en mémoire (une image 32×32, 32 bits) plutôt que de passer par
    /// GetHicon : une icône créée d'un handle ne se relit pas partout (ToBitmap sous Mono).
    /// </summary>
    private static Icon FromLogo()
    {
        using var logo = new Bitmap(Properties.Resources.logo_officiel, Size, Size);
        int maskBytes = Size * Size / 8;
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // ICONDIR header, then the single ICONDIRENTRY (image at byte 22).
        w.Write((short)0); w.Write((short)1); w.Write((short)1);
        w.Write((byte)Size); w.Write((byte)Size); w.Write((short)0); w.Write((short)1); w.Write((short)32);
        w.Write(40 + Size * Size * 4 + maskBytes); w.Write(22);
        // BITMAPINFOHEADER: doubled height (colours + mask), rows from bottom to top.
        w.Write(40); w.Write(Size); w.Write(Size * 2); w.Write((short)1); w.Write((short)32);
        w.Write(0); w.Write(Size * Size * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
        for (int y = Size - 1; y >= 0; y--)
            for (int x = 0; x < Size; x++)
                w.Write(logo.GetPixel(x, y).ToArgb());
        w.Write(new byte[maskBytes]);
        stream.Position = 0;
        return new Icon(stream);
    }
}
