using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadTools;

namespace Ixdavel.Acad;

/// <summary>
/// «Габаритные размеры» (en.designation: размеры между столбами) — ПРИВОДНЫЕ AlignedDimension между
/// ПРОЕКЦИЯМИ столбов на ось. Проекция, а не вершина линии — якоря не заедут за столб на
/// заступ/дугу, а проволоку привязать все равно нельзя.
///
/// В отличие от су, размеры можно точечно удалить в AutoCAD — чужие не забираем (корзина объектов).
/// Намерение хранится не по объектам, а полностью — в линии (Extra en.dimOff: смещение в чертеже);
/// без размера табуляция не работает. Разветвление: от столба КАЖДОГО запитанного ВЗЛ — пучок
/// продолжается за ним, для каждого ребра своя подпись.
/// </summary>
public static class EnDims
{
    public const string Kind = "endim";
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>Важные свойства линии = сигнатура, от которой считается «неактуально» (кроме офсета —
    /// он диктуется, а не побочка). Линия-дубликат уже несёт свои отсоседки в Extra — он достраивается
    /// на автомате, а не просит внимания. Иначе — маркер на линии, чёрный пунктир и OUT L бы теряли
    /// связь с местоположением линии, а ручная правка оставляла бы в выделении всегда.</summary>
    const string OffKey = "en.dimOff", SigKey = "en.dimSig";

    public sealed class Span
    {
        public Point3d StartPoint, EndPoint, Mid;
        public Vector3d Dir;
        public double PlanM;                         // длина свёрнутого пролёта, м
        public string From = "", To = "", Key = "";  // Key — ключ ребра: столб начала и столб конца
    }

    /// <summary>Ребро = участок от одного столба до другого; linepole — концевики (анкер/габарит,
    /// на них не режем — у них свои door и своё). Локальный срез a..b, развёрнутый по A→B: ranged-
    /// подпись — начало → конец участка. Подпись штатно окружена текстом (детекция).</summary>
    public static List<Span> Spans(
        Transaction tr, KlLineRecord line, List<EnPoleRecord> poles, ProjectSettings s)
    {
        var res = new List<Span>();
        if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2) return res;
        // Участок без столба из нашего каталога (от предыдущей линии) — тоже ребро: его тоже
        // привяжем, хуже от него не станет; размер Draw гаснет сам через пару пересозданий.
        bool hook = PoleLayout.Data(line).FromPole.Length > 0;
        double mpu = s.MetersPerUnit ?? 1;
        double lenU = pl.Length;
        foreach (var seg in PoleLayout.Segments(tr, line, poles, s))
        {
            // A segment with no end pole is skipped; a segment with no start pole is kept only
            // when the line records a start pole handle, which then stands in for the missing
            // start in the key.
            if (seg.To == null || (seg.From == null && !hook)) continue;
            // Metres are turned into drawing units and clamped to the polyline length so
            // GetPointAtDist never gets a distance past the end; with 1000 units per metre
            // reversed, e.g. mpu 0.001, 12.5 m becomes 12500 units.
            double m0 = Math.Min(lenU, seg.FromM / mpu), m1 = Math.Min(lenU, seg.ToM / mpu);
            double mid = (m0 + m1) / 2;
            var mp = pl.GetPointAtDist(mid);
            // The derivative is flattened to XY so the label angle and left normal ignore any
            // elevation change.
            var dv = pl.GetFirstDerivative(mp);
            res.Add(new Span
            {
                StartPoint = pl.GetPointAtDist(m0), EndPoint = pl.GetPointAtDist(m1),
                Mid = mp, Dir = new Vector3d(dv.X, dv.Y, 0), PlanM = seg.PlanM,
                From = seg.FromText, To = seg.ToText,
                Key = (seg.From != null ? CableLayout.HandleOf(seg.From.Id) : PoleLayout.Data(line).FromPole) + "-" + CableLayout.HandleOf(seg.To.Id),
            });
        }
        return res;
    }

    /// <summary>Поток Габаритных от корневой: как Кабельных Су — по столбам, через опоры (De.Net
    /// идёт как Octet). От головного Кабельного — свойство соединения: тропой За столбом входящее⇄
    /// исходящее через горло опоры; «Габаритные размеры» можно было бы тупо тянуть по всем Кабельным
    /// от ОПС, а продолжать — нет: продолжение того же пучка за столбом вторым размером привязать
    /// нельзя (тот же габарит дважды), и между пучками разного состава общего линейного остатка нет.
    /// Чужая опорная (owned → не seen) вилкой не становится: её нитка — за рамкой опорной линии, и
    /// развести туда Габаритные — врать; по посадочному размерам уже выходят.</summary>
    public static List<KlLineRecord> NetOf(
        Transaction tr, List<KlLineRecord> lines, KlLineRecord root,
        List<EnPoleRecord> poles, ProjectSettings s)
    {
        var res = new List<KlLineRecord>();
        var seen = new HashSet<ObjectId>();
        Walk(root);
        return res;

        void Walk(KlLineRecord l)
        {
            // Each line is visited at most once, so a cycle of lines hooked to each other's poles
            // cannot recurse forever.
            if (!seen.Add(l.Id)) return;
            res.Add(l);
            foreach (var (pl, _) in PoleLayout.PolesOn(tr, l, poles, s))
            foreach (var o in lines.Where(o => o.Id != l.Id && PoleLayout.Data(o).FromPole == CableLayout.HandleOf(pl.Id)))
                Walk(o);
        }
    }

    // Подписи и отсоседка — ДВА РАЗНЫХ размера в одном пролёте (как было раньше: ранged-подпись с
    // метриками + размер расстояний АЛС, по предсказанию пронумерованного от второго до предпоследнего),
    // но по-простому: каждый — ВСЕГДА в своей полосе отсоседки, в ЯКОРЯХ (на той ли линии стоят концы у
    // пролёта, не пересчитывается), БЕЗ авто-поворота — ранged-подпись, условия отсоседки и перпендикуляр
    // от столба, чтобы размер не заезжал — читаются любым глазом. Переключатели SpanLabels/LabelMasks/
    // label_meters каждый в свою сторону, а всё, что жёстко шло в размер (SpanDimM, авто-поворот),
    // стало настройками уровня «габаритной подписи» — без тупых комбинаций.
    static string Sig(List<Span> spans, double off, ProjectSettings s)
    {
        var b = new System.Text.StringBuilder();
        // The offset, display switches and text height are all in the signature, so changing any
        // of them makes Sync redraw even when the geometry is the same.
        b.Append('2').Append('|').Append(off.ToString("F2", Inv))   // v2 = на столбе; 0→1: v1 сорил во всех кустах
         .Append('|').Append(s.SpanLabels ? 'L' : 'D').Append(s.LabelMasks ? 'M' : '-')
         .Append(s.SpanLabelMeters ? 'm' : '-').Append(s.U(s.TextHeightM).ToString("F2", Inv));
        // Coordinates are written to three decimals with the invariant culture so the same
        // geometry hashes the same on any machine locale and tiny float noise does not count as a
        // change.
        foreach (var sp in spans)
            b.Append('|').Append(sp.StartPoint.X.ToString("F3", Inv)).Append(',').Append(sp.StartPoint.Y.ToString("F3", Inv))
             .Append(';').Append(sp.EndPoint.X.ToString("F3", Inv)).Append(',').Append(sp.EndPoint.Y.ToString("F3", Inv))
             .Append(';').Append(sp.PlanM.ToString("F3", Inv));
        using var md5 = System.Security.Cryptography.MD5.Create();
        // MD5 serves only as a compact change fingerprint stored on the line; the hex string has
        // no dashes, so it is 32 characters.
        return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(b.ToString()))).Replace("-", "");
    }

    /// <summary>Офсет выбравшего: от столба А — он решает. Плавающие перебегали стык (лишний размер
    /// в полосе), а отсоседка ключом B висела над столбом А участка А..B — не над своим пролётом;
    /// диалог (OffsetPrompt) всё равно даёт выбрать под осью.</summary>
    public static double? Offset(KlLineRecord line) =>
        line.Extra.TryGetValue("en.dimOff", out var s) && double.TryParse(s, System.Globalization.NumberStyles.Float, Inv, out var v)
            ? v : null;

    /// <summary>Рисует пролёты с единой стороной; хранит офсет и сигнатуру в линии (Extra en.dimOff —
    /// копируется в дубликат). Своё старьё СНАЧАЛА сносится по перекрытию (Unhide shallow) — иначе
    /// чёрный пунктир (дубликат несёт сигнатуру) и маска (включилась метка/РЕЙ) гнали сигнатуру и
    /// сбрасывали статус на каждом редрое: маркер прыгал boundary↔stale, чёрный не уходил.</summary>
    public static int Draw(
        Database db, Transaction tr, KlLineRecord line, List<EnPoleRecord> poles, ProjectSettings s, double off)
    {
        var hl = CableLayout.HandleOf(line.Id);
        // Old dimensions of this line are erased before new ones are appended, otherwise each
        // redraw would stack another copy.
        Unhide(db, tr, new HashSet<string> { hl });
        var spans = Spans(tr, line, poles, s);
        var curve = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
        var ms = (BlockTableRecord)tr.GetObject(curve.OwnerId, OpenMode.ForWrite);
        // На слой корпуса опор — фоновый (отдельный семафор TK/РЩТ): общее дело с линией.
        var layer = Drawing.EnsureLayer(db, tr, PoleLayout.LayerPoles, 8);
        double th = s.U(s.TextHeightM);
        double hs = DrawingMath.GetViewAngle(db);
        double mpu = s.MetersPerUnit ?? 1;
        var hide = SymbolEdits.Hidden(db, tr);
        int created = 0;
        foreach (var sp in spans)
        {
            // Degenerate spans and spans whose key is in the hidden list are not drawn; the key
            // format must match BuildSpanKey used when hiding.
            if (sp.Dir.Length < 1e-9 || sp.PlanM <= 0 || hide.Contains(BuildSpanKey(hl, sp.Key))) continue;
            var v = sp.EndPoint - sp.StartPoint;
            // План размера (руками растянутого конца метки в линию — PlanM уже не fresh) — оно,
            // иначе подпись теряла бы своё число и уходила в чёрный пунктир без ясной причины.
            bool stretch = Math.Abs(v.Length * mpu - sp.PlanM) > 0.05;
            Entity e;
            if (s.SpanLabels || stretch)
            {
                // Подпись прыгает за линию и в РАЗМЕРЕ (СЕЙЧАС ЧЕРЕЗ МАСКУ) — иначе мачта закрывает.
                double pull = Drawing.SpanLabelOffset(s, curve.ConstantWidth) * (off < 0 ? -1 : 1);
                e = DrawingMath.WithTextAngle(new MText
                {
                    Contents = Drawing.SpanLabelText(sp.PlanM, s), TextHeight = th,
                    TextStyleId = Labels.EnsureTextStyle(tr, db),
                    Attachment = AttachmentPoint.MiddleCenter,
                    Location = sp.Mid + Drawing.LeftNormal(sp.Dir) * pull, LayerId = layer,
                }, DrawingMath.AlignAngleToVector(sp.Dir, hs));
                // Фон + обводка: подпись СВЕРХУ (в форзаце и после отмены), без обводки она сливается
                // с пунктиром и затерта в отображении.
                ((MText)e).BackgroundFill = ((MText)e).UseBackgroundColor = true;
                ((MText)e).BackgroundScaleFactor = 1.2;
            }
            else
            {
                if (v.Length < 1e-9) continue;
                var ds = Labels.EnsureDimStyle(tr, db, s);
                var d = new AlignedDimension(
                    sp.StartPoint, sp.EndPoint, sp.StartPoint + v * 0.5 + Drawing.LeftNormal(v) * off, "", ds);
                d.SetDatabaseDefaults(db);
                d.DimensionStyle = ds;
                d.LayerId = layer;
                d.Dimtfill = 1;     // 0 f<>: фон БЕЗ заливки — линии пролёта под цифрой обрывались
                e = d;
            }
            ms.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            // The tag records the owning line handle and span key; Unhide, HideStale and Texts
            // find dimensions only through these values.
            NzStore.Write(tr, e, EnDims.Kind, new()
            {
                ["cable"] = hl, ["edim"] = sp.Key,
            });
            created++;
        }
        // Закон: на линию только НЕИЗМЕННОМУ — изменение = та же линия, новая пара (сигнатура).
        line.Extra[OffKey] = off.ToString("F2", Inv);
        line.Extra[SigKey] = Sig(spans, off, s);
        CableLayout.WriteLine(tr, line);
        return created;
    }

    internal static string BuildSpanKey(string hl, string key) => "endim|" + hl + "|" + key;

    /// <summary>Снимает из перекрытия скрытые пролёты линии lineHandle.</summary>
    public static int Unhide(Database db, Transaction tr, string lineHandle) =>
        SymbolEdits.Unhide(db, tr, d => d.StartsWith(EnDims.Kind + "|" + lineHandle + "|", StringComparison.Ordinal));

    /// <summary>Сносит размеры: только линий из only или всех, чьего ключа нет в keep (only=null).
    /// Чужие не трогаем.</summary>
    static int Unhide(Database db, Transaction tr, HashSet<string> only, HashSet<string> keep = null)
    {
        int n = 0;
        var dimCls = RXObject.GetClass(typeof(Dimension));
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId oid in ms)
        {
            if (oid.IsErased) continue;
            if (oid.ObjectClass.DxfName != DxfNames.Mtext
                && !oid.ObjectClass.IsDerivedFrom(dimCls)) continue;
            var o = tr.GetObject(oid, OpenMode.ForRead);
            var m = NzStore.Read(tr, o);
            if (m == null || m.GetValueOrDefault(NzStore.KindKey) != EnDims.Kind) continue;
            string hl = m.GetValueOrDefault("cable") ?? "";
            // With a set of lines, only their dimensions are erased; with only set to null, every
            // tagged dimension whose line is not in keep is erased, which clears dimensions of
            // lines that lost their offset.
            if (only != null ? !only.Contains(hl) : keep.Contains(hl)) continue;
            o.UpgradeOpen();
            o.Erase();
            n++;
        }
        return n;
    }

    /// <summary>Сверка линии с чертежом: ОДИН расчёт Spans на проход, сигнатура на пару (кэш);
    /// гаснет старьё всём списком — иначе спам на каждом Line+. Разуплотнились все концы — Draw
    /// гасит остатки → нет спанов: убираем офсет из линии.</summary>
    public static int Sync(Database db, Transaction tr, ProjectSettings s,
        List<KlLineRecord> lines, List<EnPoleRecord> poles, bool force = false)
    {
        int n = 0;
        // Only lines with a stored offset are managed; Sync never creates dimensions for a line on
        // its own.
        var def = lines.Where(l => Offset(l) != null).ToList();
        foreach (var l in def)
        {
            if (tr.GetObject(l.Id, OpenMode.ForRead) is not Polyline pl) continue;
            // Lines on locked layers are left untouched and not counted.
            if (((Autodesk.AutoCAD.DatabaseServices.LayerTableRecord)tr.GetObject(pl.LayerId, OpenMode.ForRead)).IsLocked)
                continue;
            double off = Offset(l)!.Value;           // есть — условие выше
            // Намерение хранится ПОЛНОСТЬЮ в линии (сигнатура от спанов + офсет): редро координаты не
            // меняет — размер на месте; нет спанов вообще — НЕ чиним (в линии ошибка, не в размере —
            // осветительным это не плодится); Force — правка столба диктует пересборку (эталон).
            if (!force && l.Extra.GetValueOrDefault("en.dimSig") == Sig(Spans(tr, l, poles, s), off, s)) continue;
            HideStale(db, tr, l, poles, s);
            Draw(db, tr, l, poles, s, off);
            n++;
        }
        // After the loop, dimensions belonging to lines that no longer carry an offset are erased.
        Unhide(db, tr, null, def.Select(l => CableLayout.HandleOf(l.Id)).ToHashSet());
        return n;
    }

    /// <summary>Старьё с размера на чёрный пунктир: пролёт исчез (столб убрали) ИЛИ столб уехал за линию
    /// (хвост размера висит в пустоте).
    /// Каждый из нескольких размеров на силу — свой door: концы расчётные.</summary>
    static void HideStale(Database db, Transaction tr, KlLineRecord line,
        List<EnPoleRecord> poles, ProjectSettings s)
    {
        var hl = CableLayout.HandleOf(line.Id);
        var objs = new List<DBObject>();
        var dimCls = RXObject.GetClass(typeof(Dimension));
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId oid in ms)
        {
            if (oid.IsErased) continue;
            if (oid.ObjectClass.DxfName != DxfNames.Mtext
                && !oid.ObjectClass.IsDerivedFrom(dimCls)) continue;
            var o = tr.GetObject(oid, OpenMode.ForRead);
            var m = NzStore.Read(tr, o);
            if (m == null || m.GetValueOrDefault(NzStore.KindKey) != EnDims.Kind
                || m.GetValueOrDefault("cable") != hl) continue;
            // If any existing dimension of this line already carries a span key, the proximity
            // matching below is not run at all.
            if (m.ContainsKey("edim")) return;
            objs.Add(o);
        }
        var spans = Spans(tr, line, poles, s);
        if (spans.Count == 0) return;
        var present = new HashSet<string>(StringComparer.Ordinal);
        // A dimension counts as matching a span when it lies within three text heights plus the
        // label offset of the span anchor, or within half the chord, whichever is larger.
        double reach = 3 * s.U(s.TextHeightM) + Drawing.SpanLabelOffset(s, 0);   // метка — за офсет ОТ СТОЛБА
        foreach (var o in objs)
        {
            Point3d at = o is AlignedDimension d ? d.XLine1Point + (d.XLine2Point - d.XLine1Point) * 0.5
                : o is MText m ? m.Location : Point3d.Origin;
            // Метка стоит у середины пролёта (Mid), размер — у середины хорды.
            Point3d AnchorOf(Span x) => o is MText ? x.Mid : x.StartPoint + (x.EndPoint - x.StartPoint) * 0.5;
            // Each existing object is matched to its nearest span only, so one object can mark at
            // most one span as present.
            var sp = spans.OrderBy(x => AnchorOf(x).DistanceTo(at)).First();
            if (AnchorOf(sp).DistanceTo(at) <= Math.Max(reach, 0.5 * (sp.EndPoint - sp.StartPoint).Length)) present.Add(sp.Key);
        }
        // Spans that no object lies near are added to the hidden list so Draw skips them.
        var stale = spans.Where(s => !present.Contains(s.Key))
            .Select(s => BuildSpanKey(hl, s.Key)).ToList();
        if (SymbolEdits.HideNewNames(db, tr, stale) > 0)
            SymbolEdits.AddNote($"Габаритные {line.Name}: гасим {stale.Count}.");
    }

    /// <summary>Снос размеров линий net и их офсета и сигнатуры.</summary>
    public static int Remove(Database db, Transaction tr, List<KlLineRecord> net)
    {
        int n = Unhide(db, tr, new HashSet<string>(net.Select(l => CableLayout.HandleOf(l.Id))));
        foreach (var l in net.Where(l => Offset(l) != null))
        { l.Extra.Remove(OffKey); l.Extra.Remove(SigKey); CableLayout.WriteLine(tr, l); }
        return n;
    }

    /// <summary>Тексты размеров линии (вьюер).</summary>
    public static List<string> Texts(Database db, Transaction tr, ObjectId lineId)
    {
        var res = new List<string>();
        string hl = CableLayout.HandleOf(lineId);
        var dimCls = RXObject.GetClass(typeof(Dimension));
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId oid in ms)
        {
            if (oid.IsErased || (oid.ObjectClass.DxfName != DxfNames.Mtext
                && !oid.ObjectClass.IsDerivedFrom(dimCls))) continue;
            var o = tr.GetObject(oid, OpenMode.ForRead);
            var m = NzStore.Read(tr, o);
            if (m == null || m.GetValueOrDefault(NzStore.KindKey) != EnDims.Kind
                || m.GetValueOrDefault("cable") != hl) continue;
            // Подпись — меткой, отсоседка — приводным размером; текст тот же.
            res.Add(o is MText t ? t.Text
                : o is AlignedDimension d
                    ? (d.DimensionText.Length > 0 ? d.DimensionText : d.Measurement.ToString("F0", Inv))
                    : "");
        }
        return res;
    }
}
