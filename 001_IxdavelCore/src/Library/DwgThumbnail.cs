using System;
using System.IO;

namespace Ixdavel.Core.Library;

/// <summary>
/// Preview image embedded in the .dwg file itself, read without opening the drawing.
/// </summary>
public static class DwgThumbnail
{
    /// <summary>
    /// Sentinel that opens the thumbnail section of the file.
    /// </summary>
    private static readonly byte[] Sentinel =
    {
        0x1F, 0x25, 0x6D, 0x07, 0xD4, 0x36, 0x28, 0x28,
        0x9D, 0x57, 0xCA, 0x3F, 0x9D, 0x44, 0x10, 0x2B
    };

    /// <summary>
    /// Read preview bytes from file: PNG image or BMP file built from the DIB.
    /// Null if preview is missing or the file cannot be read.
    /// </summary>
    public static byte[] Read(string path)
    {
        try
        {
            using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using BinaryReader br = new BinaryReader(fs);

            // Files shorter than the header cannot hold the offset read below.
            if (fs.Length < 32)
            {
                return null;
            }

            byte[] magic = br.ReadBytes(6);
            // Only the first two bytes of the version string are checked.
            if (magic[0] != (byte)'A' || magic[1] != (byte)'C')
            {
                return null;
            }

            // The header stores the offset of the thumbnail section at byte 13.
            fs.Position = 13; // int32 offset of the thumbnail section
            long offset = br.ReadUInt32();
            // The section needs 21 bytes: the 16-byte sentinel, a 4-byte size and a 1-byte count.
            if (offset <= 0 || offset + 21 > fs.Length)
            {
                return null;
            }

            // thumbnail section: sentinel, int32 size, int8 count, then by record:
            // int8 type + int32 offset + int32 size
            fs.Position = offset;
            byte[] sentinel = br.ReadBytes(16);
            for (int i = 0; i < 16; i++)
            {
                if (sentinel[i] != Sentinel[i])
                {
                    return null;
                }
            }

            br.ReadUInt32(); // common size
            int count = br.ReadByte();
            (long Off, int Size)? png = null;
            (long Off, int Size)? bmp = null;
            for (int i = 0; i < count; i++)
            {
                byte type = br.ReadByte();
                long dibOff = br.ReadUInt32();
                int dibSize = (int)br.ReadUInt32();
                // Records pointing outside the file or with no size are skipped, not treated as an
                // error.
                if (dibOff <= 0 || dibSize <= 0 || dibOff + dibSize > fs.Length)
                {
                    continue;
                }

                // When several records of one type exist, the last valid one wins.
                if (type == 6)
                {
                    png = (dibOff, dibSize);
                }
                else if (type == 2)
                {
                    bmp = (dibOff, dibSize);
                }
            }

            // PNG is returned as it is; a DIB gets a 14-byte BMP file header.
            if (png != null)
            {
                fs.Position = png.Value.Off;
                return br.ReadBytes(png.Value.Size);
            }

            if (bmp != null)
            {
                fs.Position = bmp.Value.Off;
                byte[] dib = br.ReadBytes(bmp.Value.Size);

                // pixel data starts after the info header and the colour table;
                // a DIB with more than 8 bits per pixel has no colour table.
                if (dib.Length < 40)
                {
                    return null;
                }

                int headerSize = BitConverter.ToInt32(dib, 0);
                int bits = BitConverter.ToInt16(dib, 14);
                int used = BitConverter.ToInt32(dib, 32);
                // The colour table is 4 bytes per entry; an 8-bit DIB with no used-colour count
                // has 256 entries, so 1024 bytes.
                int tableSize = bits <= 8 ? (used > 0 ? used : (1 << bits)) * 4 : 0;

                byte[] bmpFile = new byte[14 + dib.Length];
                bmpFile[0] = (byte)'B';
                bmpFile[1] = (byte)'M';
                // The BMP file-size field counts the 14-byte file header plus the whole DIB.
                BitConverter.GetBytes(bmpFile.Length).CopyTo(bmpFile, 2);
                // The pixel data offset is 14 + header + table; a 24-bit DIB with a 40-byte header
                // gives 54.
                BitConverter.GetBytes(14 + headerSize + tableSize).CopyTo(bmpFile, 10);
                dib.CopyTo(bmpFile, 14);
                return bmpFile;
            }

            return null;
        }
        catch
        {
            return null;
        }
    }
}
