using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools;

/// <summary>
/// Telling hand edits of drawn texts: the text an object shows (multiline text without its
/// format codes, a table's cells, a block's attributes) is hashed when the program draws it, and
/// a later text that hashes otherwise was changed by hand.
/// </summary>
internal static class EntityTextHashing
{
    /// <summary>The Xrecord in the object's extension dictionary holding the hash.</summary>
    public const string HashKey = "NZ_TEXT_MD5";

    static readonly Regex Codes = new(
        @"\\[PpNn]|\\[AaCcFfHhQqTtWw][^;]*;|\\S([^;^/#]*)[\^/#]([^;]*);|\\[LlOoKk]|[{}]",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// The plain text of a multiline text's contents: paragraph breaks become line breaks, the
    /// format codes (font, height, colour, width, underline …) and grouping braces go, a stacked
    /// fraction reads a/b; escaped backslashes and braces stay as characters.
    /// </summary>
    public static string StripFormatCodes(string contents)
    {
        if (string.IsNullOrEmpty(contents)) return contents ?? "";
        // Escaped characters are set aside first so the code pattern cannot eat them.
        var s = contents.Replace(@"\\", "\u0001").Replace(@"\{", "\u0002").Replace(@"\}", "\u0003");
        s = Codes.Replace(s, m => m.Value is @"\P" or @"\p" or @"\N" or @"\n" ? "\n"
            : m.Value.StartsWith(@"\S") ? m.Groups[1].Value + "/" + m.Groups[2].Value : "");
        return s.Replace("\u0001", @"\").Replace("\u0002", "{").Replace("\u0003", "}");
    }

    /// <summary>The text an object shows: a line of text, a multiline text without codes, a
    /// table's cells row by row (cells split by '|', rows by line breaks), or a block's
    /// attributes (tag=text a line); empty for anything else.</summary>
    public static string ExtractObjectText(Transaction tr, DBObject obj)
    {
        switch (obj)
        {
            case DBText t:
                return t.TextString;
            case MText m:
                return StripFormatCodes(m.Contents);
            case Table tb:
            {
                var rows = new List<string>();
                for (var r = 0; r < tb.Rows.Count; r++)
                    rows.Add(string.Join("|", Enumerable.Range(0, tb.Columns.Count)
                        .Select(c => StripFormatCodes(tb.Cells[r, c].TextString ?? ""))));
                return string.Join("\n", rows);
            }
            case BlockReference br:
            {
                var lines = new List<string>();
                foreach (ObjectId ai in br.AttributeCollection)
                    if (tr.GetObject(ai, OpenMode.ForRead) is AttributeReference ar)
                        lines.Add(ar.Tag + "=" + ar.TextString);
                return string.Join("\n", lines);
            }
            default:
                return "";
        }
    }

    /// <summary>The MD5 of the text's UTF-8 bytes, lower-case hex.</summary>
    public static string ComputeMd5Hex(string text) =>
        Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""))).ToLowerInvariant();

    /// <summary>The hash stored on the object; null when it has none.</summary>
    public static string ReadStoredText(Transaction tr, DBObject obj)
    {
        if (obj.ExtensionDictionary.IsNull) return null;
        var dict = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForRead);
        if (!dict.Contains(HashKey)) return null;
        var x = (Xrecord)tr.GetObject(dict.GetAt(HashKey), OpenMode.ForRead);
        return x.Data?.AsArray().Select(v => v.Value as string).FirstOrDefault(v => v != null);
    }

    /// <summary>Stores the hash of the text the object shows now.</summary>
    public static void StoreTextHash(Transaction tr, DBObject obj)
    {
        var hash = ComputeMd5Hex(ExtractObjectText(tr, obj));
        if (obj.ExtensionDictionary.IsNull)
        {
            if (!obj.IsWriteEnabled) obj.UpgradeOpen();
            obj.CreateExtensionDictionary();
        }
        var dict = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
        var rb = new ResultBuffer(new TypedValue((int)DxfCode.Text, hash));
        if (dict.Contains(HashKey))
            ((Xrecord)tr.GetObject(dict.GetAt(HashKey), OpenMode.ForWrite)).Data = rb;
        else
        {
            var x = new Xrecord { Data = rb };
            dict.SetAt(HashKey, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }

    /// <summary>Whether the object's text differs from the text it was drawn with; null when no
    /// hash was stored.</summary>
    public static bool? HasTextChanged(Transaction tr, DBObject obj)
    {
        var stored = ReadStoredText(tr, obj);
        return stored == null ? null : ComputeMd5Hex(ExtractObjectText(tr, obj)) != stored;
    }

    static readonly Regex Numbered = new(@"^\s*1[.)]\s", RegexOptions.CultureInvariant);

    /// <summary>
    /// Whether a multiline text reads as a block of notes: it carries a stored hash, or its text
    /// runs over several lines or opens with item 1.
    /// </summary>
    public static bool IsLongOrMarked(MText t)
    {
        if (!t.ExtensionDictionary.IsNull)
            using (var tr = t.Database.TransactionManager.StartOpenCloseTransaction())
                if (ReadStoredText(tr, t) != null) return true;
        var plain = StripFormatCodes(t.Contents).Trim();
        return plain.Split('\n').Count(l => l.Trim().Length > 0) >= 3 || Numbered.IsMatch(plain);
    }
}
