/*
 * Builds the rows that the AutoCAD Properties palette shows for this plug-in's drawing objects,
 * and writes edits made in those rows back to the drawing. Start registers one describer per
 * object kind with Obvovio.Acad.PropertyHost, and each is guarded by IsKind, which asks KindOf
 * inside a short read transaction. Describers such as DescribePole, DescribeRoute and
 * DescribeHouse read the object in an open-close transaction and return a list of row dictionaries
 * built by Row, InfoRow and CommandRow. A row's setter runs later, in its own write transaction,
 * through EditPole, EditRouteData, EditFeeder, EditHouse or WriteHouse. These helpers re-sync
 * labels and derived data before committing, and return message text or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>
/// Карточки объектов чертежа для палитры Свойств AutoCAD.
/// </summary>
public static partial class Props
{
    public const string General = "Общие";
    public const string Construction = "Конструкция";
    public const string Electrical = "Электрические";
    public const string Calc = "Расчёт";
    public const string Docs = "Документы";
    public const string Actions = "Действия";
    public const string Power = "Питание";

    internal const string LookByState = "по состоянию";

    internal const string LookOwn = "свой (задан вручную)";

    /// <summary>
    /// Backs ThreePhaseAuto. Unlike ThreePhase and SinglePhase, this text is a literal rather than
    /// a StringTable lookup.
    /// </summary>
    private const string PhasesNormText = "по норме";
    private const string PhasesManualText = "вручную";

    /// <summary>Phase choices of a board's load row: three phases, one phase (as the card offers
    /// them), or three phases by the norm.</summary>
    public static string ThreePhase => StringTable.TC();
    public static string SinglePhase => StringTable.GetString13();
    public static string ThreePhaseAuto => PhasesNormText;

    /// <summary>Keys of a property row: the row's name and its value.</summary>
    public static string Type => StringTable.GetString67();
    public static string Next => StringTable.GetString68();

    /// <summary>Карточка по виду объекта: название и команда.</summary>
    public static readonly System.Collections.Generic.Dictionary<string, (string, string)> Cards = new()
    {
        [StringTable.aiF()] = (StringTable.ceM(), StringTable.vb()),
        [StringTable.GetString107()] = (StringTable.cem(), StringTable.BGT()),
        [StringTable.Bzr()] = (StringTable.ceN(), StringTable.BGT()),
        [StringTable.aPI()] = (StringTable.cen(), StringTable.BGT()),
        [StringTable.BsQ()] = (StringTable.ceO(), StringTable.aRO()),
        [StringTable.cCS()] = (StringTable.ceo(), StringTable.aqW()),
        [StringTable.bGs()] = (StringTable.ceP(), StringTable.azy()),
        [StringTable.CfH()] = (StringTable.cep(), StringTable.CfG())
    };

    /// <summary>
    /// Maps a stored mark kind, as NzStore.Kind returns it, to its display title for DescribeMark.
    /// KindOf also tests key membership here: an unrecognised mark found in this table yields
    /// StringTable.Vo(), and any other yields StringTable.GetString30().
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> MarkTitles = new()
    {
        [StringTable.GetString67()] = StringTable.bpo(),
        [StringTable.aoz()] = StringTable.ceQ(),
        [StringTable.aoZ()] = StringTable.ceq(),
        [StringTable.ph()] = StringTable.ceR(),
        [StringTable.aPP()] = StringTable.cer(),
        [StringTable.bjB()] = StringTable.ceS(),
        [StringTable.BlK()] = StringTable.Cxa(),
        [StringTable.aPj()] = StringTable.ces(),
        [StringTable.aPh()] = StringTable.ceT(),
        [StringTable.aPH()] = StringTable.BhP(),
        [StringTable.Text860()] = StringTable.cet(),
        [StringTable.aPJ()] = StringTable.ceU(),
        [StringTable.bmT()] = StringTable.ceu(),
        [StringTable.lI()] = StringTable.ceV(),
        [StringTable.aPa()] = StringTable.cev()
    };

    /// <summary>
    /// The three choices for a pole's ground row. GroundTitle and GroundStored give special
    /// treatment only to indexes 1 and 2; every other stored code or picked text falls to index 0.
    /// </summary>
    private static readonly string[] GroundChoices =
    [
        StringTable.BCS(), StringTable.BCT(), StringTable.BCs()
    ];

    /// <summary>
    /// Two fixed entries followed by every cabinet kind from MeterKinds.Cabinets. The house card
    /// shows these through MeterKinds.Short and maps the picked short text back to the first entry
    /// with the same short form.
    /// </summary>
    internal static readonly string[] MeterChoices =
        new[] { StringTable.adt(), StringTable.pp() }.Concat(Ixdavel.Core.Loads.MeterKinds.Cabinets)
                       .ToArray();
    /// <summary>
    /// Options shared by the section and heat-section rows. Their setters parse the picked text as
    /// an integer and keep the previous value when it does not parse.
    /// </summary>
    private static readonly string[] Sections =
    [
        StringTable.asX(), StringTable.LoadString11028(), StringTable.BlM(), StringTable.GetString10863()
    ];

    /// <summary>
    /// Pairs of stored load-scope value and caption, used for boards fed from this board.
    /// FedScopeTitle and the scope setter both search this array by one half of the pair.
    /// </summary>
    public static readonly (string Value, string Caption)[] FedScopes =
    [
        (StringTable.aYp(), StringTable.ceW()),
        (StringTable.aYA(), StringTable.cew()),
        (StringTable.GetString30(), StringTable.ceX())
    ];

    /// <summary>
    /// DescribePole, EditPole, SetRouteLighting and the board readers pass ids through here before
    /// reading. EditPole later reports a changed id to the same host through Replaced.
    /// </summary>
    public static Autodesk.AutoCAD.DatabaseServices.ObjectId Current(
        Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        => Obvovio.Acad.PropertyHost.Current(id);

    /// <summary>Подпункт меню объекта по его виду.</summary>
    public static string MenuTitle(string kind)
    {
        // Eight kinds have a fixed menu title. Any other kind takes the first element of its Cards
        // entry, and a kind missing from Cards as well gets StringTable.cCq().
        if (kind == StringTable.aiV())
            return StringTable.cCm();
        if (kind == StringTable.cCL())
            return StringTable.cCN();
        if (kind == StringTable.Text1033())
            return StringTable.cCn();
        if (kind == StringTable.cCM())
            return StringTable.cCO();
        if (kind == StringTable.Vo())
            return StringTable.cCo();
        if (kind == StringTable.aif())
            return StringTable.cCP();
        if (kind == StringTable.cCl())
            return StringTable.cCp();
        if (kind == StringTable.Text860())
            return StringTable.cCQ();
        return Cards.TryGetValue(kind, out var card) ? card.Item1 : StringTable.cCq();
    }

    /// <summary>Вызывается при загрузке плагина.</summary>
    public static void Start()
    {
        // Registers, in order: poles, routes, one entry per Cards key, boards, and then two mark
        // kinds that share DescribeMark. Every test goes through IsKind, which answers false
        // rather than throwing for objects it cannot read.
        Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), StringTable.bLf(),
            id => IsKind(id, StringTable.aiV()), DescribePole);
        Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), StringTable.bLG(),
            id => IsKind(id, StringTable.Text1033()), DescribeRoute);
        // Each lambda captures the loop's own deconstructed kind, so every registration tests and
        // describes only its key. KindTitle supplies the registered name.
        foreach (var (kind, _) in Cards)
            Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), KindTitle(kind),
                id => IsKind(id, kind),
                id => DescribeCard(id, kind));
        Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), StringTable.bLg(),
            id => IsKind(id, StringTable.aif()), DescribeHouse);
        Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), StringTable.cCR(),
            id => IsKind(id, StringTable.Text860()), DescribeMark);
        Obvovio.Acad.PropertyHost.Register(StringTable.GetString315(), StringTable.cCr(),
            id => IsKind(id, StringTable.Vo()), DescribeMark);
    }

    /// <summary>Название вида объекта; незнакомый вид возвращается как есть.</summary>
    private static string KindTitle(string k)
    {
        // Ten kinds have a title here, covering every Cards key plus two more. The same text also
        // fills DescribeMark's owner row for kinds without a dedicated caption.
        if (k == StringTable.aiF())
            return StringTable.sY();
        if (k == StringTable.aif())
            return StringTable.WC();
        if (k == StringTable.Text860())
            return StringTable.zl();
        if (k == StringTable.GetString107())
            return StringTable.Pd();
        if (k == StringTable.Bzr())
            return StringTable.zw();
        if (k == StringTable.aPI())
            return StringTable.zy();
        if (k == StringTable.BsQ())
            return StringTable.biR();
        if (k == StringTable.cCS())
            return StringTable.cCs();
        if (k == StringTable.bGs())
            return StringTable.cCT();
        if (k == StringTable.CfH())
            return StringTable.cCt();
        return k;
    }

    private static bool IsKind(Autodesk.AutoCAD.DatabaseServices.ObjectId id, string kind)
    {
        // Null, erased and invalid ids are rejected before id.Database is touched. The catch below
        // turns any failure during the read into false, so the kind test never throws.
        if (id.IsNull || id.IsErased || !id.IsValid)
            return false;
        try
        {
            using var tr = id.Database.TransactionManager.StartOpenCloseTransaction();
            using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
            return KindOf(tr, id) == kind;
        }
        catch { return false; }
    }

    /// <summary>Род объекта по чертежу.</summary>
    public static string KindOf(
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        // The tests run in a fixed order and the first reader that recognises the object wins. The
        // stored mark kind is consulted only after all five readers return null, so reordering
        // these lines changes which kind overlapping objects report.
        if (Drawing.ReadPole(tr, id) is not null)
            return StringTable.aiV();
        if (PoleLayout.ReadPole(tr, id) is not null)
            return StringTable.BsQ();
        if (FeedChecks.Read(tr, id) is not null)
            return StringTable.aiF();
        if (DistributionBoard.Read(tr, id) is not null)
            return StringTable.aif();
        if (CrossingMarks.Read(tr, id) is not null)
            return StringTable.aPI();
        // The object is opened only for reading; NzStore.Kind gives the kind stored on it, or
        // null.
        var dbo = tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
        var mark = NzStore.Kind(tr, dbo);
        // An object with no stored mark gets the same result as an unknown mark.
        if (mark is null)
            return StringTable.GetString30();
        // The bGs mark is accepted only on the entity class whose DXF name equals
        // StringTable.fn(). On any other class, the same mark falls through to the MarkTitles
        // test.
        if (mark == StringTable.bGs() && id.ObjectClass.DxfName == StringTable.fn())
            return StringTable.bGs();
        // On the StringTable.aaj() entity class, a GetString107 mark becomes cCS when its cable
        // line passes PoleLayout.IsLine. Otherwise, five specific marks are returned unchanged as
        // the kind.
        if (id.ObjectClass.DxfName == StringTable.aaj())
        {
            if (mark == StringTable.GetString107() && CableLayout.ReadLine(tr, id) is { } l && PoleLayout.IsLine(l))
                return StringTable.cCS();
            if (mark == StringTable.Text1033() || mark == StringTable.Bzr() || mark == StringTable.GetString107()
                || mark == StringTable.CfH() || mark == StringTable.Text860())
                return mark;
        }
        return (MarkTitles.ContainsKey(mark) ? StringTable.Vo() : StringTable.GetString30());
    }

    /// <summary>Объект, которому принадлежит обозначение; если владельца нет — сам объект.</summary>
    public static Autodesk.AutoCAD.DatabaseServices.ObjectId Owner(
        Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        // Owner first tries the link stored on the object. The link is accepted only if it points
        // to a live object in the same database whose kind is non-empty and is not
        // StringTable.Vo(), so a link to another mark never becomes the owner.
        var dbo = tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
        var st = NzStore.ReadLink(tr, dbo);
        if (!st.IsNull && st.IsValid && !st.IsErased && st.Database == id.Database)
        {
            var kind = KindOf(tr, st);
            if (kind is { Length: > 0 } && kind != StringTable.Vo())
                return st;
        }
        // Fallback: handle texts stored under three field keys, tried in this order. Each is
        // parsed as hexadecimal; for example, a stored "1A2F" becomes handle 0x1A2F (6703). The
        // handle is looked up in this database and accepted under the same kind rule as the link.
        var flds = NzStore.Read(tr, dbo);
        foreach (var key in new[] { StringTable.Text1033(), StringTable.amh(), StringTable.aiV() })
        {
            var h = flds is not null ? flds.GetValueOrDefault(key) : null;
            if (h is { Length: > 0 } && long.TryParse(h, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out var n) &&
                id.Database.TryGetObjectId(new Autodesk.AutoCAD.DatabaseServices.Handle(n), out var oid)
                && !oid.IsErased)
            {
                var kind = KindOf(tr, oid);
                if (kind is { Length: > 0 } && kind != StringTable.Vo())
                    return oid;
            }
        }
        // When nothing resolves, the object is its own owner. DescribeMark detects this case by
        // comparing the result with the id it passed in.
        return id;
    }

    // ---- общий механизм карточек ----

    private static System.Collections.Generic.Dictionary<string, object> Row(string category, string name,
        string editor, object value = null, string unit = "", string description = "", bool read = false,
        string[] options = null, System.Func<Autodesk.AutoCAD.DatabaseServices.ObjectId, object, string> set = null,
        System.Action<Autodesk.AutoCAD.DatabaseServices.ObjectId[]> run = null, bool feature = false)
    {
        // The category, name, editor and value keys are always present, even when value is null.
        // Each optional key is added only when its argument is non-empty, non-null or true, so the
        // dictionary has no entry where the default applies.
        var row = new System.Collections.Generic.Dictionary<string, object>
        {
            [StringTable.GetString41()] = category,
            [StringTable.GetString67()] = name,
            [StringTable.Nw()] = editor,
            [StringTable.GetString68()] = value,
        };
        if (unit.Length > 0)
            row[StringTable.cCU()] = unit;
        if (description.Length > 0)
            row[StringTable.GetString240()] = description;
        if (read)
            row[StringTable.cCu()] = true;
        if (options is not null)
            row[StringTable.cCV()] = options;
        // The setter is wrapped so every edit runs inside OwnStyle.Scope for the edited object's
        // database. The wrapper returns the inner setter's text unchanged.
        if (set is not null)
            row[StringTable.ajY()] = (System.Func<Autodesk.AutoCAD.DatabaseServices.ObjectId, object, string>)((k, x) =>
            {
                using (OwnStyle.Scope(k.Database))
                    return set(k, x);
            });
        if (run is not null)
            row[StringTable.GetString46()] = run;
        if (feature)
            row[StringTable.GetString65()] = true;
        return row;
    }

    /// <summary>Карточка только для чтения.</summary>
    private static System.Collections.Generic.Dictionary<string, object> InfoRow(string category, string name,
        string value, string description = "", bool feature = false)
    {
        return Row(category, name, StringTable.GetString269(), value, StringTable.GetString30(), description, false, null,
            null,
            null, feature);
    }

    /// <summary>Карточка-команда: запускает команду на объекте.</summary>
    private static System.Collections.Generic.Dictionary<string, object> CommandRow(string category, string name,
        string command, string description = "")
        => Row(category, name, StringTable.cCv(), null, StringTable.GetString30(), description, false, null,
            null,
            ids => RunOn(ids, command), false);

    /// <summary>Выделяет объекты и запускает на них команду.</summary>
    public static void RunOn(Autodesk.AutoCAD.DatabaseServices.ObjectId[] ids, string command)
    {
        // Without an active document, RunOn does nothing: no selection is made and no command is
        // queued.
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        if (doc is null)
            return;
        try
        {
            // Ids are resolved through Current and erased ones are dropped before the pickfirst
            // selection is set. An exception here is swallowed, so the command below is still
            // sent.
            doc.Editor.SetImpliedSelection(ids.Select(Current).Where(x => !x.IsErased).ToArray());
        }
        catch
        {
        }
        // SendStringToExecute queues the command text with StringTable.GetString53() appended; the
        // arguments activate the document and turn echoing off. The command runs after the current
        // palette callback has returned.
        doc.SendStringToExecute(command + StringTable.GetString53(), true, false, false);
    }

    /// <summary>
    /// Stored code anm maps to choice 1, BCr to choice 2, and anything else, including unknown
    /// codes, to choice 0. GroundStored is the inverse: choice 0 and any unknown text map to
    /// StringTable.GetString30().
    /// </summary>
    private static string GroundTitle(string stored)
        => stored == StringTable.anm() ? GroundChoices[1]
            : stored == StringTable.BCr() ? GroundChoices[2] : GroundChoices[0];

    private static string GroundStored(object v)
        => v as string == GroundChoices[1] ? StringTable.anm()
            : v as string == GroundChoices[2] ? StringTable.BCr() : StringTable.GetString30();

    // ---- опора ----

    public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>
        DescribePole(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        // The resolved id is used throughout, including when counting the boards whose PoleId
        // equals this pole.
        id = Current(id);
        var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
        var db = id.Database;
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
        var v = Drawing.ReadPole(tr, id);
        // A pole that no longer reads gives an empty card rather than an error.
        if (v is null)
            return rows;
        var s = ProjectSettings.Load(db);
        // sup stays null when the mark is not in the reference. Rows that need the support are
        // then skipped or show fallback text.
        App.Reference.Supports.TryGetValue(v.Mark, out var sup);
        // Line names come from Commands.GetRouteLines first. Only when that yields nothing does
        // the pole's own route supply its LineName, or StringTable.bKN() when that name is empty.
        var place = Commands.GetRouteLines(db, tr, id, s, out _);
        var lines = place is null
            ? StringTable.GetString30()
            : string.Join(StringTable.GetString223(), place.Lines.Select(l => l.Item2).Where(t => t.Length > 0));
        if (lines.Length == 0 && !v.RouteId.IsNull)
        {
            var r = Drawing.ReadRoute(tr, v.RouteId, s);
            if (r is not null)
                lines = r.LineName.Length > 0 ? r.LineName : StringTable.bKN();
        }
        // Offers every reference support with the same circuit count as the current one, or all
        // supports when the mark is unknown, in ordinal order. A current mark missing from that
        // list is inserted first so the drop-down can still show it.
        var marks = App.Reference.Supports.Values
            .Where(x => sup is null || x.Circuits == sup.Circuits)
            .Select(x => x.Mark)
            .OrderBy(x => x, System.StringComparer.Ordinal)
            .ToList();
        if (v.Mark.Length > 0 && !marks.Contains(v.Mark))
            marks.Insert(0, v.Mark);
        rows.Add(Row(StringTable.cCW(), StringTable.aiY(), StringTable.GetString42(), v.Number, StringTable.GetString30(),
            StringTable.cCw(), feature: true, set: (k, val) =>
        {
            // Null input becomes StringTable.GetString30() before trimming, so the number setter
            // never receives null.
            return EditPole(k, rec => rec.Number = (val as string ?? StringTable.GetString30()).Trim());
        }));
        rows.Add(InfoRow(StringTable.cCW(), StringTable.Ss(),
            lines.Length > 0 ? lines : StringTable.cCX(), StringTable.GetString30(), false));
        rows.Add(Row(StringTable.cCW(), StringTable.ZT(), StringTable.Text847(),
            MarkWithType(v.Mark), StringTable.GetString30(), StringTable.cCx(),
            options: marks.Select(MarkWithType).ToArray(), set: (k, x) =>
            {
                // Non-text or empty picks return null without any edit. The display text is cut
                // back to the bare mark, and StringTable.Vo() is added to Locks; this is the same
                // key that the mark-lock row toggles.
                if (x is not string text)
                    return null;
                var mark = StripMarkSuffix(text);
                if (string.IsNullOrEmpty(mark))
                    return null;
                return EditPole(k, rec =>
                {
                    rec.Mark = mark;
                    rec.Locks.Add(StringTable.Vo());
                });
            }));
        // This row is read-only when the support has no alternate. Its value is whether the post
        // code equals GY(). At edit time the setter re-reads the current support from the record's
        // mark, and swaps to the pair only when the requested state differs; for example, clearing
        // the box on a GY support switches to its pair.
        var alternate = sup is null ? null : Ixdavel.Acad.Ui.PaletteView.FindAlternateSupport(sup);
        rows.Add(Row(StringTable.cCW(), StringTable.aiz(), StringTable.Text1038(),
            sup?.PostCode == StringTable.GY(), StringTable.GetString30(),
            alternate is not null
                ? string.Concat(StringTable.cCY(), sup.Mark, StringTable.cCy(), alternate.Mark, StringTable.cCZ())
                : StringTable.cCz(),
            read: alternate is null, set: (k, x) =>
        {
            return EditPole(k, rec =>
            {
                if (!App.Reference.Supports.TryGetValue(rec.Mark, out var current))
                    return;
                var pair = Ixdavel.Acad.Ui.PaletteView.FindAlternateSupport(current);
                if (pair is null)
                    return;
                if ((current.PostCode == StringTable.GY()) != (x is bool b && b))
                {
                    rec.Mark = pair.Mark;
                    rec.Locks.Add(StringTable.Vo());
                }
            });
        }));
        if (sup is not null)
        {
            rows.Add(InfoRow(StringTable.cCW(), StringTable.ccA(),
                $"{sup.Title}{StringTable.cca()}{sup.Post}{StringTable.Fc()}{sup.Source}", StringTable.GetString30(), false));
        }
        // The effective status is computed first. StatusOwn is then cleared for a second call,
        // which gives the status the pole would have without its own choice. The field is restored
        // immediately because v is still used for the rows below.
        var poleStates = States.PoleStatus(db, tr, s, v);
        var savedVar = v.StatusOwn; v.StatusOwn = null;
        var baseState = States.PoleStatus(db, tr, s, v);
        v.StatusOwn = savedVar;
        // titles[0] is the 'by state' entry that carries that base status, followed by every
        // LineStatus. Picking titles[0] stores null; any other title goes through
        // LineStatus.FromTitle.
        var titles = new[] { StringTable.ccB() + LineStatus.Title(baseState) }.Concat(LineStatus.All.Select(LineStatus.Title)).ToArray();
        rows.Add(Row(StringTable.cCW(), StringTable.bmh(), StringTable.Text847(),
            v.StatusOwn is null ? titles[0] : LineStatus.Title(v.StatusOwn),
            StringTable.GetString30(), StringTable.sg() + LineStatus.Title(poleStates) + StringTable.ccb(),
            options: titles, set: (k, x) =>
        {
            return EditPole(k, rec => rec.StatusOwn = x as string == titles[0]
                ? null : LineStatus.FromTitle(x as string));
        }));
        // This row appears only when the support has several variants, and unnamed variants are
        // numbered from 1. The shown index is clamped into range: Variant 5 with three names shows
        // the third, and -1 shows the first. A picked name that is not found stores 0.
        if (sup is not null && sup.Variants.Count > 1)
        {
            var names = sup.Variants.Select((variant, i) => variant.Name ?? string.Concat(StringTable.DWH(), (i + 1).ToString())).ToArray();
            rows.Add(Row(StringTable.ccC(), StringTable.ccc(), StringTable.Text847(),
                names[Math.Min(Math.Max(0, v.Variant), names.Length - 1)], StringTable.GetString30(),
                StringTable.GetString30(),
                options: names,
                set: (k, x) =>
                {
                    return EditPole(k, rec => rec.Variant =
                        Math.Max(0, Array.IndexOf(names, x as string)));
                }));
        }
        // The no-break option is offered only when some row of some variant supports it.
        if (sup is not null && sup.Variants.Any(variant => variant.Rows.Any(r => r.HasNoBreak)))
        {
            rows.Add(Row(StringTable.ccC(), StringTable.ccD(), StringTable.Text1038(), v.NoBreak, StringTable.GetString30(),
                StringTable.GetString30(),
                set: (k, x) => EditPole(k, rec => rec.NoBreak = x is bool b && b)));
        }
        rows.Add(InfoRow(StringTable.ccC(), StringTable.ccd(),
            sup is null || sup.StrutPlacement == StringTable.pp()
                ? StringTable.FB()
                : v.StrutManual.HasValue
                    ? StringTable.cce()
                    : $"{StringTable.ccE()}{sup.StrutPlacementText}{StringTable.dd()}", StringTable.GetString30(), false));
        // Ticking the place lock adds Vx and removes BTw from Locks; clearing it does the reverse.
        // After any edit through this row, exactly one of the two keys is present.
        rows.Add(Row(StringTable.ccC(), StringTable.aiZ(), StringTable.Text1038(),
            v.PlaceLocked, StringTable.GetString30(), StringTable.ccF(),
            set: (k, x) => EditPole(k, rec =>
            {
                if (x is bool b && b) { rec.Locks.Add(StringTable.Vx()); rec.Locks.Remove(StringTable.BTw()); }
                else { rec.Locks.Remove(StringTable.Vx()); rec.Locks.Add(StringTable.BTw()); }
            })));
        rows.Add(Row(StringTable.ccC(), StringTable.ccf(), StringTable.Text1038(),
            v.MarkLocked, StringTable.GetString30(), StringTable.ccG(),
            set: (k, x) => EditPole(k, rec =>
            {
                if (x is bool b && b) rec.Locks.Add(StringTable.Vo()); else rec.Locks.Remove(StringTable.Vo());
            })));
        // Scans every board in the drawing and counts those whose PoleId is this pole.
        var makers = DistributionBoard.All(db, tr).Count(board => board.PoleId == id);
        rows.Add(InfoRow(StringTable.ccg(), StringTable.YT(),
            v.Consumers.Count == 0 && makers == 0
                ? StringTable.FB()
                : $"{StringTable.ccH()}{v.Consumers.Count}{StringTable.cch()}{makers}", StringTable.GetString30(), false));
        rows.Add(Row(StringTable.ccg(), StringTable.ccI(), StringTable.Text1038(),
            v.Lighting, StringTable.GetString30(), StringTable.cci(), set: (k, x) =>
            {
                return EditPole(k, rec => rec.Lighting = x is bool b && b);
            }));
        rows.Add(InfoRow(StringTable.ccg(), StringTable.aFu(),
            v.Lamp ? StringTable.afM() : StringTable.FB(), StringTable.GetString30(), false));
        rows.Add(Row(StringTable.ccg(), StringTable.Bcg(), StringTable.Text847(), GroundTitle(v.GroundManual), StringTable.GetString30(),
            StringTable.ccJ(), options: GroundChoices, set: (k, x) =>
            {
                return EditPole(k, rec => rec.GroundManual = GroundStored(x));
            }));
        rows.Add(Row(StringTable.ccg(), StringTable.ccj(), StringTable.Text1038(),
            v.GroundCrossing, StringTable.GetString30(), StringTable.GetString30(), set: (k, x) =>
            {
                return EditPole(k, rec => rec.GroundCrossing = x is bool b && b);
            }));
        rows.Add(InfoRow(StringTable.ccg(), StringTable.ccK(),
            v.Grounded
                ? StringTable.FA() + (v.GroundReason.Length > 0 ? StringTable.mW() + v.GroundReason : StringTable.GetString30())
                : StringTable.FB(), StringTable.GetString30(), false));
        if (v.Installations.Count > 0)
        {
            rows.Add(InfoRow(StringTable.ccg(), StringTable.cck(),
                string.Join(StringTable.Fc(), v.Installations.Select(i => i.Qty <= 1 ? i.Key : $"{i.Key}{StringTable.arp()}{i.Qty}")),
                StringTable.GetString30(), false));
        }
        var mirror = Ixdavel.Acad.Ui.PaletteView.FormatRouteResults(v);
        rows.Add(InfoRow(StringTable.bYX(), StringTable.ccL(),
            mirror.Length > 0 ? mirror : StringTable.ccl(),
            StringTable.GetString30(), true));
        // Each command row selects this pole and queues its command through RunOn. The strut
        // command is added only when a manual strut value exists.
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ccm(), StringTable.BTX(), StringTable.ccN()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ccn(), StringTable.WT(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ccO(), StringTable.VT(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.cco(), StringTable.bXh(), StringTable.GetString30()));
        if (v.StrutManual.HasValue)
            rows.Add(CommandRow(StringTable.ccM(), StringTable.ccP(), StringTable.bXK(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ccp(), StringTable.BrM(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.GetString312(), StringTable.ccQ(), StringTable.aAY(), StringTable.GetString30()));
        return rows;
    }

    /// <summary>Марка опоры с типом и стойкой для списка выбора.</summary>
    internal static string MarkWithType(string id)
    {
        // Unknown marks and supports with an empty type name come back unchanged. Otherwise the
        // text is the mark, the mW() separator, the type name, a suffix chosen by post code, and
        // the post between Text710() and dd() when present. StripMarkSuffix depends on the
        // separator directly following the mark.
        if (!App.Reference.Supports.TryGetValue(id, out var sup)
            || sup.TypeName.Length <= 0)
            return id;
        return $"{id}{StringTable.mW()}{sup.TypeName}{(sup.PostCode == StringTable.GY() ? StringTable.ccR() : sup.PostCode == StringTable.GetString13() ? StringTable.ccq() : StringTable.GetString30())}{(sup.Post.Length > 0 ? StringTable.Text710() + sup.Post + StringTable.dd() : StringTable.GetString30())}";
    }

    /// <summary>Марка без пояснения, добавленного для списка.</summary>
    internal static string StripMarkSuffix(string display)
    {
        // Cuts only when the separator is found past index 0. Text that starts with the separator,
        // or has none, is only trimmed; for example, mark + separator + type gives back the mark.
        var cut = display.IndexOf(StringTable.mW(), System.StringComparison.Ordinal);
        return (cut > 0 ? display[..cut] : display).Trim();
    }

    private static string EditPole(Autodesk.AutoCAD.DatabaseServices.ObjectId id,
        System.Action<PoleRecord> set)
    {
        // The id is resolved again here. The resolved id is the one later compared with
        // UpdatePole's result.
        id = Current(id);
        var db = id.Database;
        using var scope = OwnStyle.Scope(db);
        // Commands.EnsureLabelBlock(db) runs before settings are loaded and before the write transaction opens.
        Commands.EnsureLabelBlock(db);
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        // If the pole no longer reads, the transaction is disposed uncommitted, which discards it,
        // and a message is returned.
        var v = Drawing.ReadPole(tr, id);
        if (v is null)
            return StringTable.ccr();
        set(v);
        // UpdatePole may give the pole a new id. The label, grounding, lock-mark and route-width
        // passes that follow run in the same transaction, so the edit and its consequences commit
        // together.
        var newId = Drawing.UpdatePole(db, tr, v, s);
        Labels.Sync(db, tr, s);
        Grounding.Apply(db, tr, s, out _);
        LockMarks.Sync(db, tr, s);
        if (!v.RouteId.IsNull && !v.RouteId.IsErased)
            Drawing.ApplyWidths(db, tr, v.RouteId, s);
        // Number warnings are gathered from the uncommitted state inside this transaction, before
        // the commit.
        var ask = Commands.CollectNumberWarnings(db, tr, s, v.Number);
        tr.Commit();
        // The host hears about a changed id only after the commit, once the replacement is stored.
        if (newId != id)
            Obvovio.Acad.PropertyHost.Replaced(id, newId);
        return ask.Count > 0
            ? $"{StringTable.qr()}{v.Number}{StringTable.mV()}{string.Join(StringTable.GetString53(), ask)}"
            : null;
    }

    // ---- линия ----

    public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>
        DescribeRoute(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
        var db = id.Database;
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
        var s = ProjectSettings.Load(db);
        var route = Drawing.ReadRoute(tr, id, s);
        if (route is null)
            return rows;
        // These values choose the card's shape. tp is the feed point at the route's source, head
        // is the pole the route starts from, and cableFed holds only when neither exists and
        // CableLayout.FedOverhead agrees.
        var tp = FeedChecks.Read(tr, route.SourceId);
        var head = route.StartPoleId.IsNull ? null : Drawing.ReadPole(tr, route.StartPoleId);
        var cableFed = tp is null && head is null && CableLayout.FedOverhead(db, tr, id, s);
        var branches = Drawing.OwnPolesOnRoute(db, tr, (Autodesk.AutoCAD.DatabaseServices.Polyline)
            tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead), s);
        var lockedPolesN = branches.Count(x => x.Item1.PlaceLocked);
        var lockedMarksN = branches.Count(x => x.Item1.MarkLocked);
        if (head is null)
        {
            // For a route without a head pole, one feeder-name row is shown per circuit, and zero
            // or one circuit counts as circuit 1. The stored feeder name is shown when set; for
            // circuit 1 the fallback is the line title with Sz() removed.
            var circuits = route.Circuits.Count <= 1
                ? new System.Collections.Generic.List<int> { 1 }
                : route.Circuits.Select(c => c.Number).ToList();
            foreach (var n in circuits)
            {
                var cn = n;
                var feederName = FeedChecks.ReadFeeder(tr, id, cn).Name;
                rows.Add(Row(StringTable.cCW(), circuits.Count <= 1 ? StringTable.ccS() : $"{StringTable.ccs()}{cn}", StringTable.GetString42(),
                    feederName is { Length: > 0 } ? feederName
                        : cn == 1 ? Drawing.LineTitle(db, tr, id, s, out _, 0).Replace(StringTable.Sz(), StringTable.GetString30())
                        : StringTable.GetString30(), StringTable.GetString30(), string.Concat(StringTable.ccT(), cableFed ? StringTable.cct() : StringTable.GetString30()),
                    set: (k, x) => RenameFeeder(k, cn, (x as string ?? StringTable.GetString30()).Trim()),
                    feature: true));
            }
        }
        else
        {
            // For a branch route, this shows the head pole and the letter stored under CKR() in
            // the route data. Clearing the letter removes the key rather than storing empty text.
            rows.Add(InfoRow(StringTable.cCW(), StringTable.ccU(), $"{StringTable.brD()}{Drawing.LineTitle(db, tr, head.RouteId, s, out _, 0)}{StringTable.ccu()}{head.Number}", StringTable.GetString30(), false));
            rows.Add(Row(StringTable.cCW(), StringTable.ccV(), StringTable.GetString42(),
                NzStore.Read(tr, tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))?
                    .GetValueOrDefault(StringTable.CKR()) ?? StringTable.GetString30(),
                StringTable.GetString30(), StringTable.ccv(),
                set: (k, x) => EditRouteData(k, data =>
                {
                    var letter = (x as string ?? StringTable.GetString30()).Trim();
                    if (letter.Length > 0)
                        data[StringTable.CKR()] = letter;
                    else
                        data.Remove(StringTable.CKR());
                }), feature: true));
            // The own branch-letter row appears unless the head is a route end with an integer
            // number. For example, a head "12" at a route end hides it, while "12a" shows it.
            if (!Drawing.IsRouteEnd(tr, head, s) || !int.TryParse(head.Number, out _))
            {
                var own = Drawing.OwnBranchLetter(tr, id) ?? StringTable.GetString30();
                var outer = Drawing.BranchLetter(db, tr, id, head.Id);
                rows.Add(Row(StringTable.cCW(), StringTable.ccW(), StringTable.GetString42(), own, StringTable.GetString30(),
                    $"{StringTable.ccw()}{head.Number}{(outer.Length > 0 ? outer : StringTable.GetString30())}{StringTable.ccX()}",
                    set: (k, x) => SetBranchLetter(k, (x as string ?? StringTable.GetString30()).Trim()), feature: true));
            }
        }
        // For a cable-fed route, the first cable feed whose third item reads as a feed point
        // supplies the source text.
        var feed = cableFed
            ? CableLayout.CableFeeds(db, tr, id).FirstOrDefault(f => FeedChecks.Read(tr, f.Item3) is not null)
            : default;
        string source;
        if (tp is not null)
            source = $"{StringTable.BaD()}{tp.Name}{StringTable.cDA()}";
        else if (!cableFed)
            source = head is null
                ? StringTable.ccY()
                : $"{StringTable.ccy()}{head.Number}{(route.SlackStart ? StringTable.ccZ() : StringTable.GetString30())}";
        else
            source = $"{StringTable.BaD()}{FeedChecks.Read(tr, feed.Item3).Name}{StringTable.ccz()}{(feed.Item1.Name.Length > 0 ? feed.Item1.Name + StringTable.GetString53() : StringTable.GetString30())}{feed.Item1.CableText(CableLayout.Reference)}{StringTable.cbC()}{feed.Item2.Number}";
        rows.Add(InfoRow(StringTable.cCW(), StringTable.ccx(), source, StringTable.GetString30(), false));
        // Spans whose status differs from the route's are grouped and counted per status. For
        // example, two spans of one status and one of another give two entries; spans matching the
        // route are left out.
        var spans = Drawing.Spans(db, tr, id, s).Where(x => x.Status != route.Status)
            .GroupBy(x => x.Status).Select(g => $"{LineStatus.Title(g.Key)}{StringTable.DWh()}{g.Count()}").ToList();
        rows.Add(Row(StringTable.cCW(), StringTable.bmf(),
            StringTable.Text847(), LineStatus.Title(route.Status), StringTable.GetString30(), StringTable.cDa(), false,
            LineStatus.All.Select(LineStatus.Title).ToArray(),
            set: (k, x) => SetRouteStatus(k, LineStatus.FromTitle(x as string))));
        if (spans.Count > 0)
            rows.Add(InfoRow(StringTable.cCW(), StringTable.cDB(),
                $"{string.Join(StringTable.Fc(), spans)}{StringTable.cDb()}", StringTable.GetString30(), false));
        var multi = route.Circuits.Count > 1;
        string CircuitTitle(int number) => Commands.LineLabel(db, tr, route, number, s);
        if (multi)
            rows.Add(InfoRow(StringTable.cCW(), StringTable.bOX(),
                $"{string.Join(StringTable.GetString223(), route.Circuits.Select(c => CircuitTitle(c.Number)))}{StringTable.mW()}{Ixdavel.Core.Placement.CircuitRules.CircuitsWord(route.Circuits.Count)}",
                StringTable.GetString30(), false));
        // Built with Row instead of InfoRow because the value is a number carrying a unit; InfoRow
        // takes only text and no unit. The length is rounded to one decimal.
        rows.Add(Row(StringTable.cCW(), StringTable.cDC(), StringTable.GetString269(),
            Math.Round(route.LengthM, 1), StringTable.aSJ(), StringTable.GetString30()));
        rows.Add(InfoRow(StringTable.cCW(), StringTable.cDc(),
            branches.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), StringTable.GetString30(), false));
        rows.Add(InfoRow(StringTable.cCW(), StringTable.cDD(),
            lockedPolesN + lockedMarksN == 0 ? StringTable.FB()
                : $"{StringTable.cDd()}{lockedPolesN}{StringTable.cDE()}{lockedMarksN}"
                  + (lockedPolesN > 0
                     ? $"{StringTable.cDe()}{string.Join(StringTable.GetString223(), branches.Where(x => x.Item1.PlaceLocked).Select(x => x.Item1.Number))}{StringTable.dd()}"
                     : StringTable.GetString30()), StringTable.GetString30(), false));
        // One line-description row per circuit; a single-circuit route is described as circuit 1.
        foreach (var ci in (multi ? route.Circuits.Select(c => c.Number).ToList() : new System.Collections.Generic.List<int> { 1 }))
        {
            rows.Add(InfoRow(StringTable.ccg(), multi ? $"{StringTable.cDf()}{CircuitTitle(ci)}" : StringTable.cDF(),
                Ixdavel.Acad.Ui.PaletteView.DescribeRouteLine(db, tr, route.Line(ci), s),
                string.Concat(StringTable.cDG(), multi ? StringTable.cDg() : StringTable.GetString30()), false));
        }
        // Ticking the section lock stores GetString13() under CKU() in the route data; clearing it
        // removes the key.
        rows.Add(Row(StringTable.ccg(), StringTable.aJd(), StringTable.Text1038(),
            route.SectionLocked, StringTable.GetString30(), StringTable.cDH(), set: (k, x) =>
            {
                return EditRouteData(k, data =>
                {
                    if (x is bool b && b)
                        data[StringTable.CKU()] = StringTable.GetString13();
                    else
                        data.Remove(StringTable.CKU());
                });
            }));
        // On a service branch, lighting is shown as fixed text with no setter.
        if (route.ServiceBranch)
        {
            rows.Add(InfoRow(StringTable.ccg(), StringTable.ccI(), StringTable.cDh(),
                StringTable.GetString30(), false));
        }
        else
        {
            rows.Add(Row(StringTable.ccg(), StringTable.ccI(), StringTable.Text1038(), route.Lighting,
                StringTable.GetString30(),
                $"{StringTable.cDI()}{s.LightSection}{StringTable.cDi()}", set: (k, x) =>
            {
                return SetRouteLighting(k, x is bool b && b);
            }));
        }
        // The look row checks for the aPC() key in the route data, which is the key SetRouteLook
        // writes when the own look is chosen.
        var calc = NzStore.Read(tr, tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))?.ContainsKey(StringTable.aPC()) ?? false;
        rows.Add(Row(StringTable.cCW(), StringTable.cDJ(),
            StringTable.Text847(), calc ? StringTable.cDK() : StringTable.cDj(),
            StringTable.GetString30(), StringTable.cDk(), false,
            new[] { StringTable.cDj(), StringTable.cDK() }, set: (k, x) =>
            {
                return SetRouteLook(k, x as string == StringTable.cDK());
            }));
        System.Collections.Generic.List<int> circs;
        // Feeder rows exist only for routes fed from a feed point or by cable. A single-circuit
        // route gets them for circuit 1 only.
        if (!(tp is not null || cableFed))
            circs = new System.Collections.Generic.List<int>();
        else if (!multi)
            circs = new System.Collections.Generic.List<int> { 1 };
        else
            circs = route.Circuits.Select(c => c.Number).ToList();
        foreach (var circ in circs)
        {
            // Circuits with no feeder line are skipped. On multi-circuit routes, fr prefixes each
            // row name with the feeder line's name so rows of different circuits stay distinct.
            var feederLine = FeedChecks.FeederLineOf(db, tr, id, circ, s);
            if (feederLine is null)
                continue;
            var f = FeedChecks.ReadFeeder(tr, feederLine);
            string fr(string gr) => multi ? $"{feederLine.Name}{StringTable.mV()}{gr}" : gr;
            if (feederLine.IsCable)
                rows.Add(InfoRow(StringTable.ccg(), fr(StringTable.cDL()),
                    $"{StringTable.cDl()}{feederLine.Name}{StringTable.cDM()}", StringTable.GetString30(), false));
            // The choices are the catalogue labels. The current slot's label, or the stored
            // apparatus type with a suffix, is inserted first when the catalogue lacks it. A
            // picked label not in the catalogue returns null without editing.
            var breakers = NetCalc.Reference.Breakers;
            var cur = breakers.FirstOrDefault(b => b.Key == f.CatalogKey);
            var names = breakers.Select(b => b.Label).ToList();
            var slotName = cur?.Label ?? (f.ApparatusType.Length > 0 ? $"{f.ApparatusType}{StringTable.cDm()}" : StringTable.GetString30());
            if (slotName.Length > 0 && !names.Contains(slotName))
                names.Insert(0, slotName);
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDN()),
                StringTable.Text847(), slotName, StringTable.GetString30(),
                StringTable.cDn(), false, names.ToArray(), set: (k, x) =>
                {
                    var chosen = breakers.FirstOrDefault(b => b.Label == x as string);
                    return chosen is null ? null : EditFeeder(k, rec =>
                    {
                        rec.CatalogKey = chosen.Key;
                        rec.ApparatusType = chosen.TypeText;
                    }, circ);
                }));
            // Only three curve values are stored as picked. The default entry cDo() and any other
            // text store GetString30() instead.
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDO()),
                StringTable.Text847(), f.Curve.Length > 0 ? f.Curve : StringTable.cDo(), StringTable.GetString30(),
                StringTable.GetString30(), false, new[] { StringTable.cDo(), StringTable.BAD(), StringTable.BAd(), StringTable.cDP() }, set: (k, x) =>
                {
                    return EditFeeder(k, rec => rec.Curve = x is string curve && (curve == StringTable.BAD() || curve == StringTable.BAd() || curve == StringTable.cDP()) ? curve : StringTable.GetString30(), circ);
                }));
            // Current ratings go through PositiveDouble: zero, negative numbers and non-numbers
            // all store null.
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDp()),
                StringTable.cDQ(), f.NominalA, StringTable.mE(), StringTable.GetString30(), set: (k, x) =>
            {
                return EditFeeder(k, rec => rec.NominalA = PositiveDouble(x), circ);
            }));
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDq()),
                StringTable.cDQ(), f.TripA, StringTable.mE(), StringTable.GetString30(), set: (k, x) =>
            {
                return EditFeeder(k, rec => rec.TripA = PositiveDouble(x), circ);
            }));
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDR()),
                StringTable.cDQ(), f.InstantaneousA, StringTable.mE(), StringTable.GetString30(), set: (k, x) =>
            {
                return EditFeeder(k, rec => rec.InstantaneousA = PositiveDouble(x), circ);
            }));
            rows.Add(Row(StringTable.ccg(), fr(StringTable.cDr()),
                StringTable.cDQ(), f.UnzA, StringTable.mE(), StringTable.cDS(), set: (k, x) =>
            {
                return EditFeeder(k, rec => rec.UnzA = PositiveDouble(x), circ);
            }));
            // The bus choice appears only when the feed point has a second transformer. Picking
            // cDt() stores bus 2, and anything else stores bus 1.
            if (feederLine.Tp.Transformer2 is not null)
            {
                rows.Add(Row(StringTable.ccg(), fr(StringTable.cDs()),
                    StringTable.Text847(), f.Bus == 2 ? StringTable.cDt() : StringTable.cDT(), StringTable.GetString30(),
                    StringTable.cDU(), false, new[] { StringTable.cDT(), StringTable.cDt() }, set: (k, x) =>
                    {
                        return EditFeeder(k, rec => rec.Bus = x as string == StringTable.cDt() ? 2 : 1, circ);
                    }));
            }
        }
        // Only serviceEnd is used here; it decides whether the SI() command row is added.
        Ixdavel.Acad.Ui.ContextMenus.ReadRouteSpans(db, tr, id, out var serviceEnd, out _);
        rows.Add(CommandRow(StringTable.ccM(), StringTable.cDu(), StringTable.ug(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.cDV(), StringTable.blI(), StringTable.cDv()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.cDW(), StringTable.yy(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.Ze(), StringTable.yw(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.bXf(), StringTable.bXe(), StringTable.cDw()));
        if (serviceEnd)
            rows.Add(CommandRow(StringTable.ccM(), StringTable.cDX(), StringTable.SI(), StringTable.GetString30()));
        // The same command is offered with one description for fed routes and with another for
        // head-less routes that are not service branches. Other branch routes get no such row.
        if (tp is not null || cableFed)
            rows.Add(CommandRow(StringTable.ccM(), StringTable.cDx(), StringTable.BaI(), StringTable.cDY()));
        else if (head is null && !route.ServiceBranch)
            rows.Add(CommandRow(StringTable.ccM(), StringTable.cDy(), StringTable.BaI(), StringTable.cDZ()));
        // The unlock command appears only when at least one pole on the route has a place or mark
        // lock.
        if (lockedPolesN + lockedMarksN > 0)
            rows.Add(CommandRow(StringTable.ccM(), StringTable.cDz(), StringTable.BTo(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ccp(), StringTable.BrM(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.bYX(), StringTable.cdA(),
            StringTable.uu(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.GetString312(), StringTable.cda(),
            StringTable.Vq(), StringTable.GetString30()));
        rows.Add(CommandRow(StringTable.GetString312(), StringTable.cdB(),
            StringTable.bMn(), StringTable.GetString30()));
        return rows;
    }

    /// <summary>Положительное число свойства или нет.</summary>
    private static double? PositiveDouble(object v) => v is double d && d > 0 ? d : null;

    private static string SetRouteStatus(Autodesk.AutoCAD.DatabaseServices.ObjectId id, string link)
    {
        // Sets the status and refreshes route widths in one transaction. Only the aJm() status
        // returns a message.
        var db = id.Database;
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        States.SetRoute(db, tr, id, link, s);
        Drawing.ApplyWidths(db, tr, id, s);
        tr.Commit();
        return link == StringTable.aJm() ? StringTable.cdb() : null;
    }

    private static string SetBranchLetter(Autodesk.AutoCAD.DatabaseServices.ObjectId id, string letter)
    {
        // Letters containing '/' or a space are refused before any transaction or style scope
        // opens.
        if (letter.Contains('/') || letter.Contains(' '))
            return StringTable.cdC();
        var db = id.Database;
        using var scope = OwnStyle.Scope(db);
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        Drawing.UpdateRouteData(tr, (Autodesk.AutoCAD.DatabaseServices.Polyline)
            tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite), data =>
            {
                if (letter.Length > 0)
                    data[StringTable.CLq()] = letter;
                else
                    data.Remove(StringTable.CLq());
            });
        // After the letter is written, poles are renumbered starting from the route's head pole,
        // and labels are then synced. A route without a head pole only gets the label sync.
        var route = Drawing.ReadRoute(tr, id, s);
        if (route is not null && !route.StartPoleId.IsNull)
        {
            var head = Drawing.ReadPole(tr, route.StartPoleId);
            if (head is not null)
                Drawing.RenumberFrom(db, tr, head, s, null);
        }
        Labels.Sync(db, tr, s);
        tr.Commit();
        return null;
    }

    /// <summary>Вид линии: свой или по состоянию.</summary>
    internal static string SetRouteLook(Autodesk.AutoCAD.DatabaseServices.ObjectId id, bool own)
    {
        var db = id.Database;
        using var tr = db.TransactionManager.StartTransaction();
        var line = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
        // Choosing the own look only sets the aPC() key. Going back delegates to
        // Drawing.ResetRouteLook with freshly loaded settings instead of just removing the key.
        if (own)
        {
            Drawing.UpdateRouteData(tr, line, data => data[StringTable.aPC()] = StringTable.GetString13());
        }
        else
        {
            Drawing.ResetRouteLook(db, tr, id, ProjectSettings.Load(db));
        }
        tr.Commit();
        return null;
    }

    /// <summary>Освещение линии и её опор.</summary>
    private static string SetRouteLighting(Autodesk.AutoCAD.DatabaseServices.ObjectId id, bool on)
    {
        id = Current(id);
        using var scope = OwnStyle.Scope(id.Database);
        var s = ProjectSettings.Load(id.Database);
        using var tr = id.Database.TransactionManager.StartTransaction();
        var line = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
        // The route's own flag is written first. Each own pole on the route is then rewritten only
        // if its Lighting differs; for example, five poles with two already matching give changed
        // = 3.
        Drawing.UpdateRouteData(tr, line, data => data[StringTable.PT()] = on ? StringTable.GetString13() : StringTable.GetString342());
        var changed = 0;
        foreach (var (v, _) in Drawing.OwnPolesOnRoute(id.Database, tr, line, s))
        {
            if (v.Lighting == on)
                continue;
            v.Lighting = on;
            Drawing.WritePole(tr, (Autodesk.AutoCAD.DatabaseServices.BlockReference)
                tr.GetObject(v.Id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite), v);
            changed++;
        }
        // Widths and labels are refreshed after all pole writes, inside the same transaction.
        Drawing.ApplyWidths(id.Database, tr, id, s);
        Labels.Sync(id.Database, tr, s);
        tr.Commit();
        return $"{StringTable.cdc()}{(on ? StringTable.cdD() : StringTable.buR())}{StringTable.cdd()}{changed}{StringTable.cdE()}";
    }

    private static string EditRouteData(Autodesk.AutoCAD.DatabaseServices.ObjectId id,
        System.Action<System.Collections.Generic.Dictionary<string, string>> set)
    {
        // Writes the route data, then syncs labels inside OwnStyle.Scope before committing. This
        // helper always returns null, so every message comes from its callers.
        var db = id.Database;
        using var tr = db.TransactionManager.StartTransaction();
        Drawing.UpdateRouteData(tr, (Autodesk.AutoCAD.DatabaseServices.Polyline)
            tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite), set);
        using (OwnStyle.Scope(db))
        {
            Labels.Sync(db, tr, ProjectSettings.Load(db));
        }
        tr.Commit();
        return null;
    }

    // ---- ТП и фидера ----

    /// <summary>Имя фидера; совпадающие имена кабельных линий этого фидера меняются вместе с ним.</summary>
    private static string RenameFeeder(Autodesk.AutoCAD.DatabaseServices.ObjectId id, int circuit, string name)
    {
        var db = id.Database;
        using var scope = OwnStyle.Scope(db);
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        var f = FeedChecks.ReadFeeder(tr, id, circuit);
        var old = f.Name;
        // An empty name is refused, and an unchanged name returns null. In both cases the
        // transaction is disposed without a commit.
        if (name.Length == 0)
            return StringTable.cde();
        if (name == old)
            return null;
        // Names already taken are those of the feed point's other feeder lines (excluding this
        // route and circuit), plus cable lines starting at the feed point that are not among this
        // route's own cable feeds.
        var tpId = Drawing.FeedingTp(db, tr, id, s, 0);
        if (!tpId.IsNull)
        {
            var taken = FeedChecks.FeederLines(db, tr, tpId, s).Where(x => x.RouteId != id || x.Circuit != circuit)
                .Select(x => x.Name)
                .ToList();
            taken.AddRange(CableLayout.AllLines(db, tr).Where(l => l.StartId == tpId
                    && CableLayout.CableFeeds(db, tr, id).All(x => x.Item1.Id != l.Id))
                .Select(l => l.Name));
            if (taken.Contains(name))
                return $"{StringTable.rb()}{name}{StringTable.cdF()}";
        }
        f.Name = name;
        FeedChecks.WriteFeeder(tr, id, f, circuit);
        var synced = 0;
        // Cable feeds are renamed with the feeder only if they start at a feed point, belong to
        // this circuit (a VliCircuit of 0 counts as 1), and are unnamed or named like the old
        // feeder. For example, renaming A1 to A2 renames a cable called A1 but keeps one called
        // K5.
        foreach (var (l, _, fid) in CableLayout.CableFeeds(db, tr, id))
        {
            if (FeedChecks.Read(tr, fid) is null)
                continue;
            if ((l.VliCircuit > 0 ? l.VliCircuit : 1) != circuit)
                continue;
            if (l.Name.Length > 0 && l.Name != old)
                continue;
            l.Name = name;
            CableLayout.WriteLine(tr, l);
            synced++;
        }
        Labels.Sync(db, tr, s);
        CableLayout.Sync(db, tr, s);
        tr.Commit();
        // A message is returned only when at least one cable line was renamed.
        return synced > 0 ? $"{StringTable.Rr()}{name}{StringTable.cdf()}" : null;
    }

    /// <summary>Правка данных фидера с проверкой имени.</summary>
    private static string EditFeeder(Autodesk.AutoCAD.DatabaseServices.ObjectId id, System.Action<FeederData> set, int circuit = 1)
    {
        var db = id.Database;
        using var scope = OwnStyle.Scope(db);
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        // Without a feeder line for the circuit, a message is returned and nothing is written.
        var fl = FeedChecks.FeederLineOf(db, tr, id, circuit, s);
        if (fl is null)
            return StringTable.cdG();
        var f = FeedChecks.ReadFeeder(tr, fl);
        var name = f.Name;
        set(f);
        if (f.Name.Length == 0)
            return StringTable.cde();
        // The uniqueness check runs only when the setter changed the name, so edits of other
        // fields never collide with the feeder's own name.
        if (f.Name != name && FeedChecks.TakenNames(db, tr, fl.Tp.Id, s).Contains(f.Name))
            return $"{StringTable.rb()}{f.Name}{StringTable.cdF()}";
        FeedChecks.WriteFeeder(tr, fl, f);
        tr.Commit();
        // A warning is returned when a nominal current is set but neither a curve nor an
        // instantaneous current is.
        return f.NominalA is not null && f.Curve.Length == 0 && f.InstantaneousA is null
            ? $"{StringTable.Rr()}{f.Name}{StringTable.cdg()}" : null;
    }

    // ---- ВРУ ----

    private static bool IsBuildingCard(VruRecord v)
    {
        // A board counts as a building when it is flagged so, or when it has consumers and none of
        // them is Electricity. A board without a pole also counts when it has no Electricity
        // consumer, which includes having no consumers; for example, a pole-less empty board is a
        // building, while an empty board on a pole is not.
        if (v.IsBuilding)
            return true;
        if (v.Consumers.Count > 0 && v.Consumers.All(c => c.Kind != Ixdavel.Core.Loads.ConsumerKind.Electricity))
            return true;
        if (v.PoleId.IsNull)
            return v.Consumers.All(c => c.Kind != Ixdavel.Core.Loads.ConsumerKind.Electricity);
        return false;
    }

    internal static bool HasVruSupply(Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        // True only for a readable board that IsBuildingCard does not classify as a building.
        var v = DistributionBoard.Read(tr, Current(id));
        return v is not null && !IsBuildingCard(v);
    }

    internal static string DescribeSelection(Autodesk.AutoCAD.DatabaseServices.ObjectId[] ids)
    {
        // ids must be non-empty, because ids[0] supplies the database. name ends up as the caption
        // of the last readable board.
        var households = 0;
        var buildings = 0;
        var name = StringTable.GetString30();
        using (var tr = ids[0].Database.TransactionManager.StartOpenCloseTransaction())
        {
            foreach (var id in ids)
            {
                var v = DistributionBoard.Read(tr, Current(id));
                if (v is null)
                    continue;
                if (IsBuildingCard(v))
                {
                    buildings++;
                    name = v.IsBuilding ? DistributionBoard.Caption(v) : v.Name;
                }
                else
                {
                    households++;
                    name = v.Name;
                }
            }
            tr.Commit();
        }
        // A single id picks its text by whether that board counted as a household. For several
        // ids, mixed kinds and households-only each get their own text, and all other cases
        // (buildings only or nothing readable) share the last one.
        if (ids.Length == 1)
            return (households == 1 ? StringTable.BmA() : StringTable.BMz())
                + (name.Trim().Length > 0 ? StringTable.GetString53() + name.Trim() : StringTable.GetString30());
        if (households != 0)
            return buildings != 0
                ? $"{StringTable.cdH()}{ids.Length}{StringTable.dd()}"
                : $"{StringTable.cdh()}{ids.Length}{StringTable.dd()}";
        return $"{StringTable.cdI()}{ids.Length}{StringTable.dd()}";
    }

    /// <summary>Кабельные линии, приходящие к ВРУ.</summary>
    private static void AddIncomingCables(Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr, ProjectSettings s, VruRecord v,
        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> rows)
    {
        var plan = CableLayout.Plan(db, tr, s);
        var reference = CableLayout.Reference;
        // Cable lines ending at this board, sorted by name in natural order. If there are none, a
        // single explanatory row is added instead.
        var lines = plan.Lines.Where(l => l.EndId == v.Id)
            .OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
            .ToList();
        if (lines.Count == 0)
        {
            rows.Add(InfoRow(StringTable.ccx(), StringTable.ccx(), StringTable.cdi(), StringTable.cdJ(), false));
            return;
        }
        foreach (var line in lines)
        {
            // A line counts as three-phase when Ampacity1kV.ThreePhase accepts its cores, and as
            // single-phase otherwise.
            var phases = Ixdavel.Core.Kl.Ampacity1kV.ThreePhase(line.Cores) ? 3 : 1;
            var start = CableLayout.TerminalText(tr, line.StartId, line.StartText);
            // The reserve note is added only when the reserve id resolves to a line in the plan.
            var reserve = !line.ReserveId.IsNull && plan.Line(line.ReserveId) is { } other
                ? StringTable.cdj() + other.Name
                : StringTable.GetString30();
            var text = $"{line.CableText(reference)}{StringTable.GetString223()}{phases}{StringTable.cdK()}{(phases == 1 ? StringTable.BTv() : StringTable.Bse())}{StringTable.GetString223()}{App.Num(CableLayout.RouteLengthM(plan, line.Id), StringTable.qB())}{StringTable.cdk()}{App.Num(CableLayout.CableLengthM(plan, line, s), StringTable.qB())}{StringTable.aWg()}"
                + (start.Length > 0 ? StringTable.cdL() + start : StringTable.GetString30()) + reserve;
            rows.Add(InfoRow(StringTable.ccx(), StringTable.cdl() + line.Name, text, StringTable.cdM(), false));
            // Each line also gets a command row that selects that line and runs BGT() on it;
            // lineId is copied for the closure.
            var lineId = line.Id;
            rows.Add(Row(StringTable.ccx(), StringTable.cdm() + line.Name + StringTable.mt(), StringTable.cCv(), null,
                StringTable.GetString30(), StringTable.cdN(),
                run: _ => RunOn(new[] { lineId }, StringTable.BGT())));
        }
    }

    /// <summary>
    /// Any value not listed yields a default tuple whose Caption is null, so the third entry's
    /// caption is used. For example, an empty or stale LoadScope shows FedScopes[2].
    /// </summary>
    public static string FedScopeTitle(string value)
        => FedScopes.FirstOrDefault(x => x.Value == value).Caption ?? FedScopes[2].Caption;

    /// <summary>ВРУ, питаемые от этого ВРУ кабелем.</summary>
    private static void AddFedBoards(Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr, ProjectSettings s, VruRecord v,
        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> rows)
    {
        // Counts only cable lines that start at this board, are not pole lines, and end at another
        // readable board. Without such lines, neither of the two rows is added.
        var lines = CableLayout.Plan(db, tr, s).Lines
            .Where(l => l.StartId == v.Id && !PoleLayout.IsLine(l) && DistributionBoard.Read(tr, l.EndId) is not null)
            .OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance)
            .ToList();
        if (lines.Count == 0)
            return;
        rows.Add(InfoRow(StringTable.ccg(), StringTable.cdn(),
            string.Join(StringTable.GetString223(), lines.Select(l =>
                DistributionBoard.Caption(DistributionBoard.Read(tr, l.EndId)) + StringTable.Text710() + l.Name + StringTable.dd())),
            StringTable.cdO(), false));
        // A caption not found in FedScopes yields a null Value, so the current LoadScope is kept.
        rows.Add(Row(StringTable.ccg(), StringTable.cdo(), StringTable.Text847(), FedScopeTitle(v.LoadScope),
            StringTable.GetString30(), StringTable.cdP(), false, FedScopes.Select(x => x.Caption).ToArray(),
            set: (k, x) => EditHouse(k, rec =>
                rec.LoadScope = FedScopes.FirstOrDefault(f => f.Caption == x as string).Value ?? rec.LoadScope)));
    }

    /// <summary>Вводы ВРУ при нескольких питающих линиях.</summary>
    private static void AddInputs(Autodesk.AutoCAD.DatabaseServices.Database db,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr, ProjectSettings s, VruRecord v,
        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> rows)
    {
        var plan = CableLayout.Plan(db, tr, s);
        // These rows apply only to boards with two or more incoming lines.
        var inputs = CableLayout.GetLinesAtVru(plan, v.Id);
        if (inputs.Count < 2)
            return;
        rows.Add(InfoRow(StringTable.ccg(), StringTable.zl(),
            string.Join(StringTable.Fc(), inputs.Select(l => $"{StringTable.bOk()}{CableLayout.GetLineSlot(plan, l)}{StringTable.mW()}{l.Name}")),
            StringTable.cdp(), false));
        // bySections is read before any edit, so it decides which rows follow for this card,
        // whatever the mode row is later set to.
        var bySections = v.BySections;
        rows.Add(Highlight(Row(StringTable.ccg(), StringTable.BZh(), StringTable.Text847(),
            v.Split ? StringTable.cdq() : bySections ? StringTable.BZI() : StringTable.cdQ(),
            StringTable.GetString30(), StringTable.cdR(), false,
            new[] { StringTable.cdQ(), StringTable.BZI(), StringTable.cdq() },
            set: (k, x) => EditHouse(k, rec =>
            {
                // The two explicit modes store fixed codes. Picking the first option stores
                // GetString30() when InputMode is empty or the board is by sections with WorkInput
                // 0 or 1; otherwise it stores GetString65().
                if (x as string == StringTable.BZI())
                    rec.InputMode = StringTable.GetString300();
                else if (x as string == StringTable.cdq())
                    rec.InputMode = StringTable.adt();
                else
                    rec.InputMode = rec.InputMode.Length == 0 || (rec.BySections && rec.WorkInput is 0 or 1)
                        ? StringTable.GetString30()
                        : StringTable.GetString65();
            }))));
        // Without sections, only the working-input row is shown and EM rows are skipped. Picking
        // cds() stores input 2 and anything else stores 1; InputMode is then reset the same way
        // the mode row does.
        if (!bySections)
        {
            rows.Add(Row(StringTable.ccg(), StringTable.cdr(), StringTable.Text847(),
                v.WorkInput == 2 ? StringTable.cds() : StringTable.cdS(), StringTable.GetString30(), StringTable.cdT(), false,
                new[] { StringTable.cdS(), StringTable.cds() },
                set: (k, x) => EditHouse(k, rec =>
                {
                    rec.WorkInput = x as string == StringTable.cds() ? 2 : 1;
                    rec.InputMode = rec.WorkInput == 1 && rec.InputMode.Length == 0 ? StringTable.GetString30() : StringTable.GetString65();
                })));
            return;
        }
        AddEmRows(v, rows);
    }

    /// <summary>Нагрузки электроприёмников по секциям.</summary>
    private static void AddEmRows(VruRecord v,
        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> rows)
    {
        // The note appended to each EM description depends on Split.
        var note = StringTable.cdt() + (v.Split ? StringTable.cdu() : StringTable.cdU()) + StringTable.cdV();
        rows.Add(Row(StringTable.ccg(), StringTable.BZF(), StringTable.cDQ(), v.Em1Kw, StringTable.Cns(), StringTable.cdv() + note,
            set: (k, x) => EditHouse(k, rec => rec.Em1Kw = NonNegativeDouble(x))));
        rows.Add(Row(StringTable.ccg(), StringTable.BZf(), StringTable.cDQ(), v.Em2Kw, StringTable.Cns(), StringTable.cdW() + note,
            set: (k, x) => EditHouse(k, rec => rec.Em2Kw = NonNegativeDouble(x))));
        // The total EM load is offered only when the board is not split.
        if (!v.Split)
            rows.Add(Row(StringTable.ccg(), StringTable.BZG(), StringTable.cDQ(), v.EmTotalKw, StringTable.Cns(), StringTable.cdw() + note,
                set: (k, x) => EditHouse(k, rec => rec.EmTotalKw = NonNegativeDouble(x))));
        // cos and Ku go through ReadFractionOr. A non-number clears the value, and an out-of-range
        // number keeps the previous one after a notice.
        rows.Add(Row(StringTable.ccg(), StringTable.BZg(), StringTable.cDQ(), v.EmCos, StringTable.GetString30(), StringTable.cdX(),
            set: (k, x) => EditHouse(k, rec => rec.EmCos = ReadFractionOr(x, rec.EmCos, StringTable.Xa()))));
        rows.Add(Row(StringTable.ccg(), StringTable.BZH(), StringTable.cDQ(), v.EmKu, StringTable.GetString30(), StringTable.cdx(),
            set: (k, x) => EditHouse(k, rec => rec.EmKu = ReadFractionOr(x, rec.EmKu, StringTable.BZH()))));
        // A problem row, flagged with the BZR() key, is added only when EmNote finds something.
        var problem = EmNote(v);
        if (problem != null)
        {
            var row = InfoRow(StringTable.ccg(), StringTable.CtS(), problem, StringTable.cdY(), false);
            row[StringTable.BZR()] = true;
            rows.Add(row);
        }
    }

    /// <summary>Вопросы перед сохранением: незаполненные нагрузки секций.</summary>
    public static string SaveQuestion(Autodesk.AutoCAD.DatabaseServices.ObjectId[] ids)
    {
        // Returns null for an empty selection. Only boards worked by sections with an EmGap
        // produce a question, and the questions are joined with GetString63().
        if (ids.Length == 0)
            return null;
        var db = ids[0].Database;
        var questions = new System.Collections.Generic.List<string>();
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        using (AcadTools.TransactionGuard.BeginCommitScope(tr))
        {
            foreach (var id in ids.Select(Current))
            {
                var v = DistributionBoard.Read(tr, id);
                if (v is null || !v.BySections)
                    continue;
                var gap = DistributionBoard.EmGap(v);
                if (gap != null)
                    questions.Add(DistributionBoard.Caption(v) + StringTable.cdy() + DistributionBoard.EmSentence(gap) + StringTable.GetString203());
            }
        }
        return questions.Count != 0 ? string.Join(StringTable.GetString63(), questions) : null;
    }

    private static System.Collections.Generic.Dictionary<string, object> Highlight(
        System.Collections.Generic.Dictionary<string, object> row)
    {
        // Flags the row and returns the same dictionary, so a Row call can be wrapped inline.
        row[StringTable.cdZ()] = true;
        return row;
    }

    public static string EmNote(VruRecord v)
    {
        // A gap in the section loads takes precedence. Otherwise the problem check runs, with the
        // total passed only for boards that are not split.
        var gap = DistributionBoard.EmGap(v);
        if (gap == null)
            return DistributionBoard.EmProblem(v.Em1Kw, v.Em2Kw, v.Split ? null : v.EmTotalKw, !v.Split);
        return DistributionBoard.EmSentence(gap) + StringTable.cdz();
    }

    public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>
        DescribeHouse(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
        var db = id.Database;
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
        var v = DistributionBoard.Read(tr, id);
        if (v is null)
            return rows;
        var s = ProjectSettings.Load(db);
        // Whether a board is cable-fed is decided only by the absence of a pole.
        var pole = v.PoleId.IsNull ? null : Drawing.ReadPole(tr, v.PoleId);
        var cableFed = v.PoleId.IsNull;
        var heatKw = DistributionBoard.HeatKw(v);
        var heatFromSource = v.Consumers.Any(c => c.Source.Contains(StringTable.Text981()));
        // Each Electricity consumer counts at least once; for example, counts 0 and 4 give 5
        // flats.
        var flats = v.Consumers.Where(c => c.Kind == Ixdavel.Core.Loads.ConsumerKind.Electricity).Sum(c => Math.Max(1, c.Count));
        // The building test here accepts only Public, Commercial and Industrial consumers, and is
        // separate from IsBuildingCard.
        var building = v.IsBuilding
            || (v.Consumers.Count > 0 && v.Consumers.All(c => c.Kind is Ixdavel.Core.Loads.ConsumerKind.Public
                or Ixdavel.Core.Loads.ConsumerKind.Commercial or Ixdavel.Core.Loads.ConsumerKind.Industrial));
        if (building)
        {
            // Building, plan-number and board edits go through ApplyBuildingEdit, so the board
            // name is rebuilt from these parts after each change.
            rows.Add(Row(StringTable.cCW(), StringTable.cEA(), StringTable.GetString42(), v.Building, StringTable.GetString30(), StringTable.cEa(),
                set: (k, x) => WriteHouse(k, rec => ApplyBuildingEdit(rec, r => r.Building = (x as string ?? StringTable.GetString30()).Trim())),
                feature: true));
            rows.Add(Row(StringTable.cCW(), StringTable.cEB(), StringTable.GetString42(), v.GpNumber, StringTable.GetString30(), StringTable.cEb(),
                set: (k, x) => WriteHouse(k, rec => ApplyBuildingEdit(rec, r => r.GpNumber = (x as string ?? StringTable.GetString30()).Trim())),
                feature: true));
            rows.Add(Row(StringTable.cCW(), StringTable.cEC(), StringTable.GetString42(), v.Board, StringTable.GetString30(), StringTable.cEc(),
                set: (k, x) => WriteHouse(k, rec => ApplyBuildingEdit(rec, r => r.Board = (x as string ?? StringTable.GetString30()).Trim())),
                feature: true));
            rows.Add(InfoRow(StringTable.cCW(), StringTable.cED(), DistributionBoard.Caption(v), StringTable.cEd(), false));
        }
        // When the name has no house number, the street row shows the whole name.
        var (street, number) = DistributionBoard.SplitAddress(v.Name);
        if (!building)
        {
            rows.Add(Row(StringTable.cCW(), StringTable.cEE(), StringTable.GetString42(), number.Length > 0 ? street : v.Name,
                StringTable.GetString30(), StringTable.cEe(),
                set: (k, x) => WriteHouse(k, rec =>
                {
                    var text = (x as string ?? StringTable.GetString30()).Trim();
                    var tail = DistributionBoard.SplitAddress(rec.Name).Item2;
                    // A digits-only entry on a name without a house number is stored as the whole
                    // name and a notice is shown. Otherwise the new street is joined with the
                    // existing number.
                    if (tail.Length == 0 && DistributionBoard.OnlyNumber.IsMatch(text))
                    {
                        rec.Name = text;
                        Obvovio.Acad.PropertyHost.Notice(StringTable.GetString205() + text + StringTable.DWI(), false);
                        return;
                    }
                    rec.Name = DistributionBoard.JoinAddress(text, tail);
                }), feature: true));
            rows.Add(Row(StringTable.cCW(), StringTable.cEF(), StringTable.GetString42(), number, StringTable.GetString30(), StringTable.cEf(),
                set: (k, x) => WriteHouse(k, rec =>
                {
                    var (streetPart, numberPart) = DistributionBoard.SplitAddress(rec.Name);
                    // The number is joined to the current street part, or to the whole name when
                    // the name carries no number yet.
                    rec.Name = DistributionBoard.JoinAddress(numberPart.Length > 0 ? streetPart : rec.Name, x as string ?? StringTable.GetString30());
                }), feature: true));
            rows.Add(InfoRow(StringTable.cCW(), StringTable.MZ(), v.Name, StringTable.cEG(), false));
        }
        if (!cableFed)
        {
            rows.Add(Row(StringTable.cCW(), StringTable.cEg(), StringTable.Text847(), DistributionBoard.EndTitle(v.End),
                StringTable.GetString30(), StringTable.cEH(), false, DistributionBoard.Ends.Select(DistributionBoard.EndTitle).ToArray(),
                set: (k, x) => WriteHouse(k, rec =>
                {
                    // An unknown end title keeps the current end. Switching to the bWL() end
                    // forces the meter to Wn(); leaving it while the meter's place is Wn() resets
                    // the meter to adt().
                    rec.End = DistributionBoard.Ends.FirstOrDefault(e => DistributionBoard.EndTitle(e) == x as string) ?? rec.End;
                    if (rec.End == StringTable.bWL() && Ixdavel.Core.Loads.MeterKinds.Place(rec.Meter) != StringTable.Wn())
                    {
                        rec.Meter = StringTable.Wn();
                        return;
                    }
                    if (rec.End != StringTable.bWL() && Ixdavel.Core.Loads.MeterKinds.Place(rec.Meter) == StringTable.Wn())
                        rec.Meter = StringTable.adt();
                })));
            rows.Add(InfoRow(StringTable.cCW(), StringTable.YW(),
                pole is not null ? StringTable.VQ() + pole.Number : StringTable.cEh(), StringTable.GetString30(), false));
        }
        // The sheet row is built only for boards that are not cable-connected and hang on a pole.
        if (!v.Cable && !v.PoleId.IsNull)
        {
            var sheet = Sheet9.Build(db, tr, DistributionBoard.MainPoleOf(tr, v.PoleId, s), s);
            if (sheet != null)
                rows.Add(InfoRow(StringTable.cCW(), StringTable.cEI(), sheet.Text(v.Id), StringTable.cEi(), false));
        }
        if (DistributionBoard.MeterOnPole(v.Meter) && v.Meter != StringTable.pp())
        {
            // The meter-pole row appears only when the meter is on a pole, is not pp(), and the
            // pole reads. An extra suffix is added when no explicit meter pole is stored.
            var meterPole = Drawing.ReadPole(tr, DistributionBoard.MeterPole(tr, v, s));
            if (meterPole != null)
                rows.Add(InfoRow(StringTable.cCW(), StringTable.cEJ(),
                    StringTable.VQ() + meterPole.Number + (v.MeterPoleId.IsNull ? StringTable.cEj() : StringTable.GetString30()),
                    StringTable.cEK(), false));
        }
        if (cableFed)
            AddIncomingCables(db, tr, s, v, rows);
        var loads = flats > 0
            ? $"{StringTable.cEL()}{flats}"
            : StringTable.cEk() + Ixdavel.Core.Loads.ConsumerText.Short(v.Consumers);
        rows.Add(InfoRow(StringTable.ccg(), StringTable.Xs(),
            loads + (heatKw > 0
                ? StringTable.cEl() + App.Num(heatKw, StringTable.eX()) + StringTable.Xj() + (heatFromSource ? StringTable.cEM() : StringTable.GetString30())
                : StringTable.GetString30()),
            StringTable.cEm(), false));
        AddFedBoards(db, tr, s, v, rows);
        AddInputs(db, tr, s, v, rows);
        var households = v.Consumers.Where(c => c.Kind == Ixdavel.Core.Loads.ConsumerKind.Electricity).ToList();
        if (households.Count > 0)
        {
            // The load table and its current row come from the first Electricity consumer,
            // although the setters below write to all of them.
            var settings = ProjectSettings.Load(db);
            var sp = settings.LoadMethod == StringTable.PJ();
            System.Collections.Generic.IReadOnlyList<Ixdavel.Core.Loads.TableRow> table =
                sp ? App.Tables.SpRows(households[0].SpDegree) : App.Tables.StpRows;
            var rowKey = sp ? households[0].SpRow : households[0].StpRow;
            // Returns null when the households differ, so the row shows no value. For example, 10
            // and 10 give 10, while 10 and 12 give null.
            double? Common(System.Func<Ixdavel.Core.Loads.Consumer, double?> get)
                => households.Select(get).Distinct().Count() != 1 ? null : get(households[0]);
            rows.Add(Row(StringTable.ccg(), StringTable.cEN(), StringTable.Text847(),
                table.FirstOrDefault(r => r.Key == rowKey)?.Label ?? StringTable.GetString30(),
                StringTable.GetString30(), sp ? StringTable.cEO() : StringTable.cEn(), false,
                table.Select(r => r.Label).ToArray(),
                set: (k, x) =>
                {
                    // An unknown label returns null without editing. A valid pick sets the row key
                    // on every Electricity consumer and clears RowDefault.
                    var tableRow = table.FirstOrDefault(r => r.Label == x as string);
                    if (tableRow is null)
                        return null;
                    return WriteHouse(k, rec =>
                    {
                        foreach (var consumer in rec.Consumers.Where(c => c.Kind == Ixdavel.Core.Loads.ConsumerKind.Electricity))
                        {
                            if (sp)
                                consumer.SpRow = tableRow.Key;
                            else
                                consumer.StpRow = tableRow.Key;
                            consumer.RowDefault = false;
                        }
                    });
                }));
            // The three kW rows write the same value to every Electricity consumer through
            // SetConsumerKw.
            rows.Add(Row(StringTable.ccg(), sp ? StringTable.cEP() : StringTable.cEo(), StringTable.cDQ(),
                Common(c => c.InstalledKw), StringTable.Cns(),
                string.Concat(StringTable.cEp(), sp ? StringTable.cEq() : StringTable.cEQ(), StringTable.Oj()),
                set: (k, x) => SetConsumerKw(c => c.InstalledKw, (c, kw) => c.InstalledKw = kw, k, x)));
            rows.Add(Row(StringTable.ccg(), StringTable.cER(), StringTable.cDQ(),
                Common(c => c.HeatingKw), StringTable.Cns(), StringTable.cEr(),
                set: (k, x) => SetConsumerKw(c => c.HeatingKw, (c, kw) => c.HeatingKw = kw, k, x)));
            rows.Add(Row(StringTable.ccg(), StringTable.cES(), StringTable.cDQ(),
                Common(c => c.HotWaterKw), StringTable.Cns(), StringTable.cEs(),
                set: (k, x) => SetConsumerKw(c => c.HotWaterKw, (c, kw) => c.HotWaterKw = kw, k, x)));
        }
        rows.Add(Row(StringTable.ccg(), StringTable.cET(), StringTable.Text847(),
            Ixdavel.Core.Loads.MeterKinds.Short(v.Meter), StringTable.GetString30(), StringTable.cEt(), false,
            MeterChoices.Select(Ixdavel.Core.Loads.MeterKinds.Short).ToArray(),
            set: (k, x) => WriteHouse(k, rec =>
                rec.Meter = MeterChoices.FirstOrDefault(m => Ixdavel.Core.Loads.MeterKinds.Short(m) == x as string) ?? rec.Meter)));
        if (v.Cable)
        {
            // The first entry pairs GetString30() with cEU(), and any CableEntry not in the
            // reference is shown as cEU(). An unknown picked caption keeps the current value.
            var entries = new[] { (StringTable.GetString30(), StringTable.cEU()) }
                .Concat(App.Reference.CableEntries.Select(e => (e.Item1, e.Item3)))
                .ToList();
            rows.Add(Row(StringTable.ccg(), StringTable.cEu(), StringTable.Text847(),
                entries.FirstOrDefault(e => e.Item1 == v.CableEntry).Item2 ?? StringTable.cEU(),
                StringTable.GetString30(), StringTable.cEV(), false, entries.Select(e => e.Item2).ToArray(),
                set: (k, x) => WriteHouse(k, rec =>
                    rec.CableEntry = entries.FirstOrDefault(e => e.Item2 == x as string).Item1 ?? rec.CableEntry)));
        }
        // The offered ground choices depend on whether EntryGround is currently empty. An unknown
        // caption keeps the current value.
        var grounds = DistributionBoard.EntryGroundChoices(v.EntryGround.Length == 0);
        rows.Add(Row(StringTable.ccg(), StringTable.cEv(), StringTable.Text847(),
            DistributionBoard.EntryGroundTitle(v.EntryGround), StringTable.GetString30(),
            Ixdavel.Core.Reference.Norms385.L(StringTable.cEW()), false, grounds.Select(gr => gr.Item2).ToArray(),
            set: (k, x) => WriteHouse(k, rec =>
                rec.EntryGround = grounds.FirstOrDefault(gr => gr.Item2 == x as string).Item1 ?? rec.EntryGround)));
        if (heatKw > 0)
            rows.Add(Row(StringTable.ccg(), StringTable.cEw(), StringTable.Text1038(), v.SeparateHeat,
                StringTable.GetString30(), StringTable.cEX(),
                set: (k, x) => WriteHouse(k, rec => rec.SeparateHeat = x is bool b && b)));
        // The phase-rule rows appear only for pole-fed boards that DistributionBoard.PhaseRule
        // covers. The flag also decides whether the phase row below gets its description.
        var phaseRule = !cableFed && DistributionBoard.PhaseRule(v, s) is not null;
        if (phaseRule)
        {
            rows.Add(Row(StringTable.ccg(), StringTable.cEx(), StringTable.Text847(),
                v.PhasesManual ? StringTable.cEY() : StringTable.Tc(), StringTable.GetString30(), StringTable.cEy(), false,
                new[] { StringTable.Tc(), StringTable.cEY() },
                set: (k, x) => WriteHouse(k, rec => rec.PhasesManual = x as string == StringTable.cEY())));
            rows.Add(InfoRow(StringTable.ccg(), StringTable.xX(), DistributionBoard.PhaseBasis(v, s), StringTable.GetString30(), false));
        }
        // Connection kW and the estate flag are offered only for pole-fed boards whose consumers
        // are all Electricity.
        if (!v.PoleId.IsNull && v.Consumers.Count > 0
            && v.Consumers.All(c => c.Kind == Ixdavel.Core.Loads.ConsumerKind.Electricity))
        {
            rows.Add(Row(StringTable.ccg(), StringTable.cEZ(), StringTable.cDQ(), v.TuKw, StringTable.Cns(), StringTable.cEz(),
                set: (k, x) => WriteHouse(k, rec => rec.TuKw = PositiveDouble(x))));
            rows.Add(Row(StringTable.ccg(), StringTable.ceA(), StringTable.Text1038(), v.Estate, StringTable.GetString30(), StringTable.cea(),
                set: (k, x) => WriteHouse(k, rec => rec.Estate = x is bool b && b)));
        }
        if (!v.Cable)
        {
            var split = DistributionBoard.SplitMetering(v);
            // Picking TC() stores 3 phases and anything else stores 1. Either pick sets
            // PhasesManual.
            rows.Add(Row(StringTable.ccg(), split ? StringTable.ceb() : StringTable.ceB(), StringTable.Text847(),
                v.Phases.ToString(CultureInfo.InvariantCulture), StringTable.GetString30(),
                phaseRule ? StringTable.ceC() : StringTable.GetString30(), false,
                new[] { StringTable.GetString13(), StringTable.TC() },
                set: (k, x) => WriteHouse(k, rec =>
                {
                    rec.Phases = x as string == StringTable.TC() ? 3 : 1;
                    rec.PhasesManual = true;
                })));
            rows.Add(Row(StringTable.ccg(), split ? StringTable.ceD() : StringTable.cec(), StringTable.Text847(),
                v.Section.ToString(CultureInfo.InvariantCulture), StringTable.ced(), StringTable.ceE(), false, Sections,
                set: (k, x) => WriteHouse(k, rec => rec.Section = int.TryParse(x as string, out var n) ? n : rec.Section)));
            // Separate heat phase and heat section rows appear only when
            // DistributionBoard.SplitMetering holds. Here the heat-phase setter maps GetString13()
            // to 1 and anything else to 3.
            if (split)
            {
                rows.Add(Row(StringTable.ccg(), StringTable.cee(), StringTable.Text847(),
                    v.HeatPhases.ToString(CultureInfo.InvariantCulture), StringTable.GetString30(), StringTable.GetString30(), false,
                    new[] { StringTable.GetString13(), StringTable.TC() },
                    set: (k, x) => WriteHouse(k, rec =>
                    {
                        rec.HeatPhases = x as string == StringTable.GetString13() ? 1 : 3;
                        rec.PhasesManual = true;
                    })));
                rows.Add(Row(StringTable.ccg(), StringTable.ceF(), StringTable.Text847(),
                    v.HeatSection.ToString(CultureInfo.InvariantCulture), StringTable.ced(), StringTable.GetString30(), false, Sections,
                    set: (k, x) => WriteHouse(k, rec => rec.HeatSection = int.TryParse(x as string, out var n) ? n : rec.HeatSection)));
            }
        }
        else if (!cableFed)
        {
            rows.Add(InfoRow(StringTable.ccg(), StringTable.wS(), StringTable.cef() + v.WireText, StringTable.GetString30(), false));
        }
        // Each branch polyline's length is multiplied by MetersPerUnit, or by 1 when that setting
        // is missing.
        var branchTexts = DistributionBoard.BranchLines(db, tr, v)
            .Select(x => HouseLabels.BranchText(v, x.Item1,
                ((Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(x.Item2, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Length
                    * s.MetersPerUnit.GetValueOrDefault(1d), s))
            .ToList();
        rows.Add(InfoRow(StringTable.GetString312(), StringTable.bYV(),
            StringTable.ceG() + string.Join(StringTable.Fc(), HouseLabels.MeterLines(new[] { v }))
                + (branchTexts.Count > 0 ? StringTable.ceg() + string.Join(StringTable.Fc(), branchTexts) : StringTable.GetString30()),
            StringTable.GetString30(), false));
        rows.Add(InfoRow(StringTable.GetString312(), StringTable.cED(),
            string.Join(StringTable.GetString63(), DistributionBoard.BranchLabels(v)), StringTable.GetString30(), false));
        rows.Add(CommandRow(StringTable.ccM(), StringTable.ceH(), StringTable.WT(), cableFed ? StringTable.ceI() : StringTable.ceh()));
        rows.Add(CommandRow(StringTable.GetString312(), StringTable.cei(), StringTable.Cft(), StringTable.GetString30()));
        return rows;
    }

    /// <summary>Неотрицательное число свойства или нет.</summary>
    internal static double? NonNegativeDouble(object v) => v is double d && d >= 0 ? d : null;

    /// <summary>Доля 0…1; значение вне диапазона отклоняется с сообщением, остаётся прежнее.</summary>
    internal static double? ReadFractionOr(object x, double? fallback, string label)
    {
        // A non-number returns null and clears the field. Only values above 0 up to 1 are
        // accepted, so 0 is rejected too. For example, 0.95 is stored, while 1.2 shows a notice
        // and keeps the fallback.
        if (x is not double d)
            return null;
        if (d > 0 && d <= 1)
            return d;
        Obvovio.Acad.PropertyHost.Notice(label + StringTable.cex(), true);
        return fallback;
    }

    /// <summary>Правка реквизитов здания с пересборкой его имени.</summary>
    internal static void ApplyBuildingEdit(VruRecord v, System.Action<VruRecord> set)
    {
        // The building parts are first read back from the current name, then edited, and the name
        // is rebuilt from them. Calling set without this first step would edit stale parts.
        DistributionBoard.BuildingFromName(v);
        set(v);
        v.Name = DistributionBoard.BuildingTitle(v);
    }

    /// <summary>Одинаковая нагрузка для всех квартирных потребителей ВРУ.</summary>
    internal static string SetConsumerKw(System.Func<Ixdavel.Core.Loads.Consumer, double?> get,
        System.Action<Ixdavel.Core.Loads.Consumer, double?> put,
        Autodesk.AutoCAD.DatabaseServices.ObjectId id, object x)
        => EditHouse(id, rec =>
        {
            // Every Electricity consumer gets the same value; zero, negative numbers and
            // non-numbers store null.
            foreach (var consumer in rec.Consumers.Where(c => c.Kind == Ixdavel.Core.Loads.ConsumerKind.Electricity))
                put(consumer, x is double d && d > 0 ? d : null);
        });

    /// <summary>Правка ВРУ; если изменились данные потребителей, пересчёт питания.</summary>
    private static string EditHouse(Autodesk.AutoCAD.DatabaseServices.ObjectId id, System.Action<VruRecord> set)
    {
        // Refresh reads the board's load description in its own transaction. It is called before
        // the write and again after WriteHouse has committed.
        string Refresh()
        {
            using var tr = id.Database.TransactionManager.StartOpenCloseTransaction();
            using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
            var rec = DistributionBoard.Read(tr, id);
            return rec is null ? StringTable.GetString30() : Commands.DescribeLoad(rec);
        }

        var text = Refresh();
        var res = WriteHouse(id, set);
        // When the load description is unchanged, only the write's own message is returned.
        // Otherwise the project warnings are appended after it.
        if (Refresh() == text)
            return res;
        var after = Commands.CollectWarnings(id.Database, null, false);
        if (after is null)
            return res;
        return string.IsNullOrEmpty(res) ? after : res + StringTable.GetString63() + after;
    }

    private static string WriteHouse(Autodesk.AutoCAD.DatabaseServices.ObjectId id, System.Action<VruRecord> set)
    {
        var db = id.Database;
        var s = ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartTransaction();
        // An unreadable board returns a message without a commit.
        var v = DistributionBoard.Read(tr, id);
        if (v is null)
            return StringTable.ceJ();
        set(v);
        // Automatic phases are applied after the edit and before writing. Lines and sign labels
        // are synced in the same transaction, and both warnings are collected before the commit.
        DistributionBoard.ApplyAutoPhases(v, s);
        DistributionBoard.Write(db, tr, v, s);
        DistributionBoard.SyncLines(db, tr, s);
        SignLabels.Fix(db, tr, s);
        var ask = string.Join(StringTable.GetString63(),
            new[] { DistributionBoard.Warning(db, tr, v, s), DistributionBoard.PhaseWarning(v, s) }.Where(x => x != null));
        tr.Commit();
        return ask.Length > 0 ? ask : null;
    }

    /// <summary>Карточка объекта по виду: название и команда вида.</summary>
    private static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> DescribeCard(
        Autodesk.AutoCAD.DatabaseServices.ObjectId id, string kind)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
        using var tr = id.Database.TransactionManager.StartOpenCloseTransaction();
        using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
        string caption;
        // The caption depends on the kind. Kinds without a reader here, and objects that fail to
        // read, leave it as GetString30().
        if (kind == StringTable.aiF())
        {
            caption = FeedChecks.Read(tr, id)?.Name ?? StringTable.GetString30();
        }
        else if (kind == StringTable.aPI())
        {
            var crossing = CrossingMarks.Read(tr, id);
            caption = crossing is null ? StringTable.GetString30() : StringTable.VQ() + crossing.Number.ToString();
        }
        else if (kind == StringTable.BsQ())
        {
            var enPole = PoleLayout.ReadPole(tr, id);
            caption = enPole != null ? StringTable.VQ() + enPole.Number : StringTable.GetString30();
        }
        else if (kind == StringTable.bGs())
        {
            var lamp = EnOut.Read(tr, id, null);
            caption = lamp != null ? EnOut.SourceText(lamp.Source) : StringTable.GetString30();
        }
        else if (kind == StringTable.GetString107() || kind == StringTable.cCS() || kind == StringTable.Bzr())
        {
            caption = CableLayout.ReadLine(tr, id)?.Name ?? StringTable.GetString30();
        }
        else
        {
            caption = StringTable.GetString30();
        }
        rows.Add(InfoRow(StringTable.cCW(), StringTable.aAi(),
            KindTitle(kind) + (caption.Length > 0 ? StringTable.mV() + caption : StringTable.GetString30()),
            StringTable.GetString30(), true));
        // Throws for a kind missing from Cards. Start registers this describer only for Cards
        // keys. A trailing ellipsis is cut from the title before mt() is appended.
        var (name, descr) = Cards[kind];
        rows.Add(CommandRow(StringTable.ccM(), name.TrimEnd('…') + StringTable.mt(), descr, StringTable.cej()));
        return rows;
    }

    /// <summary>Карточка обозначения: что это и к какому объекту относится.</summary>
    private static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> DescribeMark(
        Autodesk.AutoCAD.DatabaseServices.ObjectId id)
    {
        var rows = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
        using var tr = id.Database.TransactionManager.StartOpenCloseTransaction();
        using var guard = AcadTools.TransactionGuard.BeginCommitScope(tr);
        // The stored kind picks the title from MarkTitles, or is shown as is. The owner rows
        // appear only when Owner resolved to another object.
        var kind = NzStore.Kind(tr, tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)) ?? StringTable.GetString30();
        var target = Owner(tr, id);
        rows.Add(InfoRow(StringTable.cCW(), StringTable.Text740(),
            MarkTitles.TryGetValue(kind, out var t) ? t : kind, StringTable.ceK(), false));
        if (target != id)
        {
            var k = KindOf(tr, target);
            rows.Add(InfoRow(StringTable.cCW(), StringTable.cek(),
                k == StringTable.aiV() ? StringTable.BBa() + Drawing.ReadPole(tr, target)?.Number
                : k == StringTable.Text1033() ? StringTable.ceL() : KindTitle(k),
                StringTable.GetString30(), false));
            // goTo is captured so the command row selects the owner and runs bLB() on it.
            var goTo = target;
            rows.Add(Row(StringTable.ccM(), MenuTitle(k), StringTable.cCv(), null, StringTable.GetString30(), StringTable.cel(),
                run: _ => RunOn(new[] { goTo }, StringTable.bLB())));
        }
        return rows;
    }

    /// <summary>
    /// The object a picked entity stands for: a designation or a mark goes to the object it belongs
    /// to (<see cref="Owner"/>); any other object stands for itself.
    /// </summary>
    public static Autodesk.AutoCAD.DatabaseServices.ObjectId OuterFacet(
        Autodesk.AutoCAD.DatabaseServices.ObjectId id,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr)
    {
        // Only the two mark kinds are redirected through Owner; every other kind, including
        // unknown ones, returns the id unchanged.
        var kind = KindOf(tr, id);
        return kind == StringTable.Vo() || kind == StringTable.Text860() ? Owner(tr, id) : id;
    }
}
