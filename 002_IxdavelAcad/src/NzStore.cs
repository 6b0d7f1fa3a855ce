/*
 * Stores a drawing object's data as one Xrecord in that object's extension dictionary, and reads
 * it back. Write builds the record's contents with Build. It then either replaces the data of the
 * existing record or adds a new one, so each object holds at most one record under the key. Read,
 * Kind and ReadLinks find that record through Record. They decode it with Parse to get the text
 * pairs, or with Links to get the object references. Every call runs in the caller's transaction,
 * and the constants below name the kinds, keys and values the pairs use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Данные объекта чертежа: запись Xrecord в словаре расширения объекта (ключ <c>StringTable.Qu()</c>).
/// Запись хранит текстовые пары «ключ=значение» (код 1), первой — вид объекта (<see cref="FieldKind"/>),
/// затем число связей (<c>lcount</c>) и сами связи — ссылки на объекты (код 330).
/// Тот же формат пишут в Xrecord словаря чертежа (<see cref="Build"/> / <see cref="Parse"/>).
/// </summary>
public static class NzStore
{
    /// <summary>
    /// FieldKind, KindKey, KKind, Type, DataType, Tag and FArt all hold this one string, so any of
    /// them reads or writes the same kind pair.
    /// </summary>
    public const string FieldKind = "kind";
    /// <summary>
    /// Build always writes this pair itself from the number of links given, and drops any value the
    /// caller puts under it.
    /// </summary>
    public const string FieldLinkCount = "lcount";
    public const string KindKey = FieldKind;
    public const string KKind = FieldKind;
    public const string Type = FieldKind;
    public const string DataType = FieldKind;
    public const string Tag = FieldKind;

    // имя приложения и виды записей
    public const string XDataAppName = "NZ";
    public const string Link = "NZLINK";
    public const string XListPit = "NZPIT";
    public const string Pm = "NZPM";
    public const string TitleData = "title";
    public const string KDoc = "kldoc";
    public const string KGridLux = "gridlux";
    public const string KMsArea = "1";
    public const string KindLine = "lin";
    public const string KindStartPole = Drawing.KindPole;
    public const string KindStrings = "tp";
    public const string LabelKind = "label";
    public const string MlLabelKind = "mlabel";
    public const string HouseKind = "house";
    public const string HouseListKind = "houselist";
    public const string CuffKind = "cuff";
    public const string RingKind = "ring";
    public const string EdgeKind = "edge";
    public const string K_LINE = "LINE";
    public const string K_POINT = "POINT";
    public const string K_BUNDLE = "BUNDLE";
    public const string K_LAYER = "LAYER";

    // ключи данных
    public const string K_Name = "name";
    public const string K_No = "no";
    public const string Num = "num";
    public const string Designation = "desig";
    public const string Formatka = "frame";
    public const string FArt = FieldKind;
    public const string FieldLamp = "lamp";
    public const string FieldSource = "src";
    public const string FieldLeadMark = "leadmark";
    public const string FieldNote = "note";
    public const string RoadKey = "road";
    public const string InstallRehome = "rehx";
    public const string InstallRehomeY = "rehy";
    public const string AnchorCap = "ancx";
    public const string AnchorCapY = "ancy";
    public const string NbLinkLead = "nblead";
    public const string Legacy34Marker = "v34";
    public const string PKGridH = "gridh";
    /// <summary>
    /// Same string as FieldSource, so both names address one pair.
    /// </summary>
    public const string KSrc = "src";
    public const string KSig = "Nz-Doc";
    public const string KMulti = "multi";
    public const string KGroup = "group";
    public const string KLaid = "Nz-Doc-Mode";
    public const string KOwner = "owner";
    public const string KeyWho = "who";
    public const string KeyCode = "code";
    public const string KeyStatus = "status";
    public const string KeySection = "section";
    public const string KeyCores = "cores";
    public const string KeyIsLighting = "lighting";
    public const string KeyIsLine = "isline";
    public const string KeyServiceBranch = "svcbranch";
    public const string KeySplitFromOne = KeyServiceBranch;
    /// <summary>
    /// Same string as KeyStartSlack, so a record can hold only one of the two, and a later write
    /// under either name replaces the other.
    /// </summary>
    public const string KeyBranch = KeyStartSlack;
    public const string KeyBranchName = "bname";
    public const string KeyRouteSection = KeySection;
    public const string KeyStartSlack = "sslack";
    public const string KeyVerts = "verts";
    public const string KeyLineName = Drawing.KName;
    public const string KeyHeads = "heads";
    public const string KeyHeadSt = "headst";
    public const string KeyPrimaryHandle = "primary";
    public const string KeyFromCircuit = Ixdavel.Core.Placement.RouteCircuit.RouteCircuitKey;
    public const string KeyLightingCircuit = "lcircuit";
    public const string KeyPickedCircuit = "circuit";

    // значения
    public const string ValueTrue = "true";
    public const string ValTrue = ValueTrue;
    public const string VYes = "yes";
    public const string VNo = "no";
    public const string VTie = "tie";

    /// <summary>Ключи точки привязки опоры.</summary>
    public static class Anchor
    {
        public const string X = "ax";
        public const string Y = "ay";
    }

    // имена классов DXF (ObjectClass.DxfName)
    public const string DxfTable = "ACAD_TABLE";
    public const string DxfMText = "MTEXT";
    public const string DxfAsciiTextEx = "ATTDEF";
    public const string DxfDBText = "TEXT";
    public const string DxfLine = "LINE";
    public const string DxfWipeout = "WIPEOUT";
    public const string DxfLwPolyline = "LWPOLYLINE";
    public const string DxfHatch = "HATCH";
    public const string DxfSolid = "SOLID";
    public const string DxfCircle = "CIRCLE";
    public const string DxfArc = "ARC";
    public const string DxfTD = "DIMENSION";
    public const string DxfInsert = "INSERT";

    /// <summary>
    /// Read from StringTable on each use; Record and Write both look the record up under this key.
    /// </summary>
    static string RecordKey => StringTable.Qu();

    /// <summary>Запись данных объекта, или null, если её нет.</summary>
    static Xrecord Record(Transaction tr, DBObject obj)
    {
        // A null object, or an object without an extension dictionary, has no data and gives null
        // rather than throwing.
        if (obj == null || obj.ExtensionDictionary.IsNull) return null;
        // The extension dictionary can exist without an entry under the key; that object also
        // carries no data.
        if (tr.GetObject(obj.ExtensionDictionary, OpenMode.ForRead) is not DBDictionary d || !d.Contains(RecordKey)) return null;
        return tr.GetObject(d.GetAt(RecordKey), OpenMode.ForRead) as Xrecord;
    }

    /// <summary>Данные объекта (с видом и числом связей), или null, если объект данных не несёт.</summary>
    public static Dictionary<string, string> Read(Transaction tr, DBObject obj)
    {
        var x = Record(tr, obj);
        // The result also holds the kind and lcount pairs as ordinary keys; a record whose data is
        // null gives null, not an empty dictionary.
        return x?.Data == null ? null : Parse(x);
    }

    /// <summary>
    /// A null or erased id gives null before any object is opened.
    /// </summary>
    public static Dictionary<string, string> Read(Transaction tr, ObjectId id) =>
        id.IsNull || id.IsErased ? null : Read(tr, tr.GetObject(id, OpenMode.ForRead));

    /// <summary>Вид объекта, или null.</summary>
    public static string Kind(Transaction tr, DBObject obj) => Read(tr, obj)?.GetValueOrDefault(FieldKind);

    public static string Kind(Transaction tr, ObjectId id) => Read(tr, id)?.GetValueOrDefault(FieldKind);

    /// <summary>Вид (приложение) разобранной записи.</summary>
    public static string App(Dictionary<string, string> data) => data?.GetValueOrDefault(FieldKind);

    /// <summary>Все связи объекта по порядку записи (пустой список, если их нет).</summary>
    public static List<ObjectId> ReadLinks(Transaction tr, DBObject obj)
    {
        var x = Record(tr, obj);
        // Only the reference entries come back, in stored order, and the text pairs are skipped.
        return x?.Data == null ? new List<ObjectId>() : Links(x.Data);
    }

    /// <summary>Первая связь объекта, или ObjectId.Null.</summary>
    public static ObjectId ReadLink(Transaction tr, DBObject obj)
    {
        var links = ReadLinks(tr, obj);
        return links.Count > 0 ? links[0] : ObjectId.Null;
    }

    /// <summary>
    /// A null or erased id gives ObjectId.Null without opening anything.
    /// </summary>
    public static ObjectId ReadLink(Transaction tr, ObjectId id) =>
        id.IsNull || id.IsErased ? ObjectId.Null : ReadLink(tr, tr.GetObject(id, OpenMode.ForRead));

    /// <summary>
    /// Записывает данные объекту: вид, пары и связи (<paramref name="links"/>: ObjectId, набор ObjectId
    /// или ничего). Прежняя запись заменяется целиком.
    /// </summary>
    public static void Write(Transaction tr, DBObject obj, string kind, Dictionary<string, string> data, object links = null)
    {
        // The object may arrive open for read; it is upgraded so its extension dictionary can be
        // created or changed.
        if (!obj.IsWriteEnabled) obj.UpgradeOpen();
        if (obj.ExtensionDictionary.IsNull) obj.CreateExtensionDictionary();
        var d = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForWrite);
        var rb = Build(kind, data, links);
        // An existing record is rewritten in place, so its id stays the same, and any old pairs or
        // links not passed now are lost.
        if (d.Contains(RecordKey))
        {
            var x = (Xrecord)tr.GetObject(d.GetAt(RecordKey), OpenMode.ForWrite);
            x.Data = rb;
        }
        else
        {
            var x = new Xrecord { Data = rb };
            d.SetAt(RecordKey, x);
            // A new record has to be registered with the transaction, so tr must be a transaction
            // that can take new objects.
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }

    /// <summary>Содержимое записи: вид, пары «ключ=значение», число связей и связи.</summary>
    public static ResultBuffer Build(string kind, Dictionary<string, string> data, object links = null)
    {
        var ids = LinkList(links);
        var rb = new ResultBuffer();
        // The kind pair always comes first; a null kind is written with an empty value, as
        // "kind=".
        rb.Add(new TypedValue((int)DxfCode.Text, FieldKind + "=" + (kind ?? "")));
        if (data != null)
            foreach (var kv in data)
            {
                // Skipping these keys lets a dictionary returned by Read be passed back without
                // doubling the kind or the link count.
                if (kv.Key == FieldKind || kv.Key == FieldLinkCount) continue;
                // Keys must not contain '=', because Parse splits at the first one; values may
                // contain it. A null value is stored as empty.
                rb.Add(new TypedValue((int)DxfCode.Text, kv.Key + "=" + (kv.Value ?? "")));
            }
        // Example: kind cabinet, data {name=A} and one link give kind=cabinet, name=A, lcount=1,
        // then the reference. The count is formatted with the invariant culture.
        rb.Add(new TypedValue((int)DxfCode.Text, FieldLinkCount + "=" + ids.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        // Each link becomes one soft-pointer entry, the only code that Links reads back.
        foreach (var id in ids) rb.Add(new TypedValue((int)DxfCode.SoftPointerId, id));
        return rb;
    }

    /// <summary>Пары записи (вид — под ключом <see cref="FieldKind"/>); пустой словарь у пустой записи.</summary>
    public static Dictionary<string, string> Parse(Xrecord x) => Parse(x?.Data);

    public static Dictionary<string, string> Parse(ResultBuffer rb)
    {
        // Ordinal comparison makes the keys case-sensitive.
        var d = new Dictionary<string, string>(StringComparer.Ordinal);
        if (rb == null) return d;
        foreach (TypedValue tv in rb)
        {
            // Only text entries with a string value are pairs; reference entries are left to
            // Links.
            if (tv.TypeCode != (int)DxfCode.Text || tv.Value is not string s) continue;
            int k = s.IndexOf('=');
            // A text entry without '=' is ignored.
            if (k < 0) continue;
            // A repeated key keeps its last value.
            d[s.Substring(0, k)] = s.Substring(k + 1);
        }
        return d;
    }

    static List<ObjectId> Links(ResultBuffer rb)
    {
        var list = new List<ObjectId>();
        foreach (TypedValue tv in rb)
            if (tv.TypeCode == (int)DxfCode.SoftPointerId && tv.Value is ObjectId id) list.Add(id);
        return list;
    }

    static List<ObjectId> LinkList(object links)
    {
        switch (links)
        {
            case null: return new List<ObjectId>();
            // ObjectId.Null counts as no link, so lcount becomes 0.
            case ObjectId id: return id.IsNull ? new List<ObjectId>() : new List<ObjectId> { id };
            // Any sequence of ids is copied as given, null ids included.
            case IEnumerable<ObjectId> many: return many.ToList();
            // Any other argument type throws ArgumentException rather than being ignored.
            default: throw new ArgumentException(nameof(links));
        }
    }
}
