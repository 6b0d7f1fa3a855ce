using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
        public static KlLineRecord ReadLine(Transaction tr, ObjectId id)
        {
            if (id.IsNull || id.IsErased) return null;
            if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline pl)) return null;
            var d = NzStore.Read(tr, pl);
            if (d == null || d.GetValueOrDefault(ThrenSchema.K, "") != ThrenSchema.Kl) return null;

            var db = pl.Database;
            // On a copied polyline the stored handles still point at the source's poles, so start
            // and end are dropped, and reserve and beside handles are routed through ResolveHandle
            // instead.
            var copies = new CopiedEntityMap(tr, pl, d);
            var copied = copies.Copied;
            var r = new KlLineRecord
            {
                Id = id,
                Copied = copied,
                Name   = d.GetValueOrDefault(ThrenSchema.Name) ?? ThrenSchema.Nz,
                Mark   = d.GetValueOrDefault(ThrenSchema.Mark) ?? ThrenSchema.KlMarkDflt,
                Cores  = int.TryParse(d.GetValueOrDefault(ThrenSchema.Cores), NumberStyles.None, Inv, out var co) ? co : 4,
                Section = int.TryParse(d.GetValueOrDefault(ThrenSchema.Section), NumberStyles.None, Inv, out var se) ? se : 0,
                Parallel = int.TryParse(d.GetValueOrDefault(ThrenSchema.Parallel), NumberStyles.None, Inv, out var pa) && pa > 0 ? pa : 1,
                CategoryI = d.GetValueOrDefault(ThrenSchema.Cat1) == ThrenSchema.Yes,
                Overload = d.GetValueOrDefault(ThrenSchema.Overload) == ThrenSchema.Yes,
                SectionManual = d.GetValueOrDefault(ThrenSchema.SectionManual) == ThrenSchema.Yes,
                FeederManual = d.GetValueOrDefault(ThrenSchema.FeederManual) == ThrenSchema.Yes,
                SlackPercent = double.TryParse(d.GetValueOrDefault(ThrenSchema.Slack), NumberStyles.Float, Inv, out var sl) ? sl : (double?)null,
                EndsExtraM = double.TryParse(d.GetValueOrDefault(ThrenSchema.EndsExtra), NumberStyles.Float, Inv, out var ee) && ee > 0 ? ee : 0,
                StartId = copied ? ObjectId.Null : HandleToId(db, d.GetValueOrDefault(ThrenSchema.CutStart) ?? d.GetValueOrDefault(ThrenSchema.PaStart)),
                EndId = copied ? ObjectId.Null : HandleToId(db, d.GetValueOrDefault(ThrenSchema.CutEnd) ?? d.GetValueOrDefault(ThrenSchema.PaEnd)),
                StartText = d.GetValueOrDefault(ThrenSchema.StartText) ?? ThrenSchema.Nz,
                EndText = d.GetValueOrDefault(ThrenSchema.EndText) ?? ThrenSchema.Nz,
                ReserveId = copies.ResolveHandle(d.GetValueOrDefault(ThrenSchema.Reserve)),
                Own = TrenchSettings.Load(d, ThrenSchema.TrenchPfx),
            };

            // Both ends are read in a fixed order, start then end, so the rise text lists the
            // start pole first, with the Plus separator only between entries. A null id or a
            // non-pole end adds nothing.
            foreach (var pid in new[] { r.StartId, r.EndId })
            {
                var pr = Drawing.ReadPole(tr, pid);
                if (pr == null) continue;
                var pole = PoleRise(pr.Mark);
                if (pole != null)
                {
                    // Only poles whose mark gives a known rise add to PoleRiseM; an unknown mark
                    // still appears in the text with the default suffix.
                    r.PoleRiseM += pole.Value.Item1;
                    r.PoleRiseText += (r.PoleRiseText.Length > 0 ? ThrenSchema.Plus : ThrenSchema.Nz)
                        + $"{ThrenSchema.PolePfx}{pr.Number} {pr.Mark} {App.Num(pole.Value.Item1, ThrenSchema.Fx)} {pole.Value.Item2}{ThrenSchema.PoleM}";
                }
                else r.PoleRiseText += (r.PoleRiseText.Length > 0 ? ThrenSchema.Plus : ThrenSchema.Nz)
                    + $"{ThrenSchema.PolePfx}{pr.Number} {pr.Mark}{ThrenSchema.PoleDflt}";
            }

            r.Feeder = new FeederData
            {
                ApparatusType = d.GetValueOrDefault(ThrenSchema.ApType) ?? ThrenSchema.Nz,
                NominalA = ParsePositiveDouble(ThrenSchema.Nominal, d),
                TripA = ParsePositiveDouble(ThrenSchema.Trip, d),
                InstantaneousA = ParsePositiveDouble(ThrenSchema.Instant, d),
                TripTimeS = ParsePositiveDouble(ThrenSchema.TimeSp, d),
                Curve = d.GetValueOrDefault(ThrenSchema.Curve) ?? ThrenSchema.Nz,
                CatalogKey = d.GetValueOrDefault(ThrenSchema.Catalog) ?? ThrenSchema.Nz,
                Fuse = d.GetValueOrDefault(ThrenSchema.Fuse) == ThrenSchema.Yes,
                Unz = d.GetValueOrDefault(ThrenSchema.Unz) == ThrenSchema.Yes,
                UnzA = ParsePositiveDouble(ThrenSchema.UnzA, d),
                UnzK = ParsePositiveDouble(ThrenSchema.UnzK, d),
                UnzTimeS = ParsePositiveDouble(ThrenSchema.UnzS, d),
            };
            r.ReducedNeutral = LookupSetting(ThrenSchema.RedN, d) == ThrenSchema.Yes;
            r.Bus = LookupSetting(ThrenSchema.Bus, d) == ThrenSchema.One1 ? 2 : 1;
            r.SwitchOn = LookupSetting(ThrenSchema.SwitchOn, d) != ThrenSchema.No0;
            r.SwitchType = LookupSetting(ThrenSchema.SwitchType, d);
            r.SwitchA = ParsePositiveDouble(ThrenSchema.SwitchA, d);
            r.VruInput = LookupSetting(ThrenSchema.VruInput, d) switch
            {
                ThrenSchema.Yes => 1, ThrenSchema.One1 => 2, _ => 0,
            };
            // Only the listed source values are kept; anything else read from storage becomes
            // empty.
            r.VruFrom = LookupSetting(ThrenSchema.VruFrom, d) is ThrenSchema.ZhoV1_64 or ThrenSchema.Jo_V1 or ThrenSchema.Jo_V2 or ThrenSchema.JoA ? LookupSetting(ThrenSchema.VruFrom, d) : ThrenSchema.Nz;
            r.Meter = new Ixdavel.Core.Scheme.OneLineMeter
            {
                Place = Ixdavel.Core.Scheme.MeterPlaces.Normalize(LookupSetting(ThrenSchema.Place, d)),
                ViaCt = LookupSetting(ThrenSchema.ViaCt, d) == ThrenSchema.Yes,
                CtRatio = LookupSetting(ThrenSchema.CtRatio, d),
                CtClass = LookupSetting(ThrenSchema.CtClass, d),
                MeterType = LookupSetting(ThrenSchema.Device, d),
                Input = ReadOneLineDevice(ThrenSchema.Input, ThrenSchema.In0, d),
                After = ReadOneLineDevice(ThrenSchema.AfterMeter, ThrenSchema.In0, d),
                CabinetText = LookupSetting(ThrenSchema.Cabinet, d),
                ControlCable = LookupSetting(ThrenSchema.ControlCable, d),
                HeadLaying = LookupSetting(ThrenSchema.HeadLaying, d),
                HeadLengthM = ParsePositiveDouble(ThrenSchema.HeadLength, d) ?? 0,
            };
            // An explicit stored value wins. With no value, the current transformers count as in
            // the cabinet exactly when the meter place is the outdoor place.
            r.Meter.CtInCabinet = LookupSetting(ThrenSchema.CtIn, d) is string cti && cti.Length > 0 ? cti == ThrenSchema.Yes : r.Meter.Place == ThrenSchema.PlOut;
            r.HeadMark = LookupSetting(ThrenSchema.HeadMark, d);
            r.HeadCores = int.TryParse(LookupSetting(ThrenSchema.HeadCores, d), NumberStyles.None, Inv, out var hc) && hc > 0 ? hc : 4;
            r.HeadSection = int.TryParse(LookupSetting(ThrenSchema.HeadSect, d), NumberStyles.None, Inv, out var hs) ? hs : 0;
            foreach (var s in (d.GetValueOrDefault(ThrenSchema.Beside) ?? ThrenSchema.Nz).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var bid = copies.ResolveHandle(s);
                if (!bid.IsNull && !r.Beside.Contains(bid)) r.Beside.Add(bid);
            }

            // Laying marks are numbered from 0 with no gaps, and reading stops at the first
            // missing index. Unparsable entries are skipped, so they drop out on the next write.
            for (var k = 0; d.TryGetValue(ThrenSchema.LayPfx + k.ToString(Inv), out var lm); k++)
            {
                var mk = LayingMark.Parse(lm);
                if (mk != null) r.Laying.Add(mk);
            }

            // Keys with the extra prefix are carried through unchanged, so WriteLine can put them
            // back even though this code does not interpret them.
            foreach (var kv in d)
                if (kv.Key.StartsWith(ThrenSchema.KlExtraPfx, StringComparison.Ordinal)) r.Extra[kv.Key] = kv.Value;
            // A stored circuit count of 0 or 1 is ignored, matching WriteLine, which stores it
            // only above 1.
            if (int.TryParse(d.GetValueOrDefault(ThrenSchema.VliC), NumberStyles.None, Inv, out var ct) && ct > 1) r.VliCircuit = ct;

            // Laying marks are stored in absolute coordinates, so they are shifted only when both
            // ends of the line moved by the same offset, meaning the whole polyline was moved. A
            // single moved end counts as reshaping, and the marks stay where they were.
            if (r.Laying.Count > 0 && pl.NumberOfVertices >= 2)
            {
                var start = ParsePoint(d.GetValueOrDefault(ThrenSchema.CQn));
                var end = ParsePoint(d.GetValueOrDefault(ThrenSchema.CQO));
                if (start.HasValue && end.HasValue)
                {
                    var dFeeder = pl.GetPoint2dAt(0) - start.Value;
                    var dTrench = pl.GetPoint2dAt(pl.NumberOfVertices - 1) - end.Value;
                    // The tolerance grows with the distance from the origin. At start (100000;
                    // 50000) it is 1e-6 + 1.5e-4, about 1.5e-4, which absorbs rounding of the
                    // "G"-formatted stored coordinates far from zero.
                    var epsilon = 1e-6 + 1e-9 * (Math.Abs(start.Value.X) + Math.Abs(start.Value.Y));
                    // dFeeder must exceed the tolerance, so an unmoved line leaves Moved false and
                    // keeps the marks untouched.
                    if (dFeeder.Length > epsilon && (dFeeder - dTrench).Length <= epsilon)
                    {
                        foreach (var mk in r.Laying)
                        {
                            mk.Start += dFeeder;
                            mk.End += dFeeder;
                        }
                        // Moved tells the caller that the stored mark positions differ from the
                        // shifted ones in memory; WriteLine clears it after saving the new end
                        // points.
                        r.Moved = true;
                    }
                }
            }
            return r;
        }

        static string FormatPoint(Autodesk.AutoCAD.Geometry.Point2d d)
            => d.X.ToString(ThrenSchema.Xg, Inv) + ThrenSchema.Cc + d.Y.ToString(ThrenSchema.Xg, Inv);

        static Autodesk.AutoCAD.Geometry.Point2d? ParsePoint(string d)
        {
            // The separator here is ';' and must match the separator FormatPoint writes, or stored
            // ends never parse and moves are never detected.
            var p = (d ?? ThrenSchema.Nz).Split(';');
            return p.Length == 2
                && double.TryParse(p[0], NumberStyles.Float, Inv, out var x)
                && double.TryParse(p[1], NumberStyles.Float, Inv, out var y)
                ? new Autodesk.AutoCAD.Geometry.Point2d(x, y) : (Autodesk.AutoCAD.Geometry.Point2d?)null;
        }

        public static void WriteLine(Transaction tr, KlLineRecord r)
        {
            // If the session plan holds a different object for this line, the cable and feeder
            // choices are copied into it, so the open plan does not keep stale values after the
            // save.
            if (SessionPlan?.Line(r.Id) is { } sess && !ReferenceEquals(sess, r))
            { sess.Mark = r.Mark; sess.Cores = r.Cores; sess.Section = r.Section;
              sess.Parallel = r.Parallel; sess.Feeder = r.Feeder;
              sess.SectionManual = r.SectionManual; sess.FeederManual = r.FeederManual; }
            var pl = (Polyline)tr.GetObject(r.Id, OpenMode.ForWrite);
            // The dictionary is built from scratch each time, so any key not written below is
            // removed from the stored data. Optional keys are omitted when they equal the reader's
            // default.
            var d = new Dictionary<string, string>
            {
                [ThrenSchema.Name] = r.Name, [ThrenSchema.Mark] = r.Mark,
                [ThrenSchema.Cores] = r.Cores.ToString(Inv), [ThrenSchema.Section] = r.Section.ToString(Inv),
                [ThrenSchema.Parallel] = r.Parallel.ToString(Inv),
                [ThrenSchema.Cat1] = r.CategoryI ? ThrenSchema.Yes : ThrenSchema.No0,
                [ThrenSchema.Overload] = r.Overload ? ThrenSchema.Yes : ThrenSchema.No0,
                [ThrenSchema.CutStart] = HandleOf(r.StartId), [ThrenSchema.CutEnd] = HandleOf(r.EndId),
                [ThrenSchema.StartText] = r.StartText, [ThrenSchema.EndText] = r.EndText,
                [ThrenSchema.Reserve] = HandleOf(r.ReserveId),
                [ThrenSchema.Beside] = string.Join(ThrenSchema.Bw, r.Beside.Where(x => !x.IsNull).Select(HandleOf)),
            };
            if (r.SectionManual) d[ThrenSchema.SectionManual] = ThrenSchema.Yes;
            if (r.FeederManual) d[ThrenSchema.FeederManual] = ThrenSchema.Yes;
            if (r.SlackPercent is double sl) d[ThrenSchema.Slack] = sl.ToString(ThrenSchema.F2, Inv);
            if (r.EndsExtraM > 0) d[ThrenSchema.EndsExtra] = r.EndsExtraM.ToString(ThrenSchema.F2, Inv);
            if (r.VliCircuit > 1) d[ThrenSchema.VliC] = r.VliCircuit.ToString(Inv);
            for (var k = 0; k < r.Laying.Count; k++) d[ThrenSchema.LayPfx + k.ToString(Inv)] = r.Laying[k].Serialize();
            r.Own.Save(d, ThrenSchema.TrenchPfx);
            // Пустые строки не пишутся в объектные данные: дефолт читателя тот же.
            var f = r.Feeder;
            if (f.ApparatusType.Length > 0) d[ThrenSchema.ApType] = f.ApparatusType;
            if (f.CatalogKey.Length > 0) d[ThrenSchema.Catalog] = f.CatalogKey;
            if (f.Curve.Length > 0) d[ThrenSchema.Curve] = f.Curve;
            if (f.NominalA is double adv) d[ThrenSchema.Nominal] = adv.ToString(Inv);
            if (f.TripA is double adv1) d[ThrenSchema.Trip] = adv1.ToString(Inv);
            if (f.InstantaneousA is double adv2) d[ThrenSchema.Instant] = adv2.ToString(Inv);
            if (f.TripTimeS is double adv3) d[ThrenSchema.TimeSp] = adv3.ToString(Inv);
            if (f.Fuse) d[ThrenSchema.Fuse] = ThrenSchema.Yes;
            if (f.Unz) d[ThrenSchema.Unz] = ThrenSchema.Yes;
            if (f.UnzA is double adv4) d[ThrenSchema.UnzA] = adv4.ToString(Inv);
            if (f.UnzK is double adv5) d[ThrenSchema.UnzK] = adv5.ToString(Inv);
            if (f.UnzTimeS is double adv6) d[ThrenSchema.UnzS] = adv6.ToString(Inv);
            if (r.ReducedNeutral) d[ThrenSchema.RedN] = ThrenSchema.Yes;
            if (r.Bus == 2) d[ThrenSchema.Bus] = ThrenSchema.One1;
            if (r.VruInput is 1 or 2) d[ThrenSchema.VruInput] = r.VruInput.ToString(Inv);
            if (r.VruFrom.Length > 0) d[ThrenSchema.VruFrom] = r.VruFrom;
            // SwitchOn is stored only when it is off, since the reader treats anything other than
            // the "No" value as on.
            if (!r.SwitchOn) d[ThrenSchema.SwitchOn] = ThrenSchema.No0;
            WriteText(ThrenSchema.SwitchType, r.SwitchType, d);
            WriteNumber(ThrenSchema.SwitchA, r.SwitchA, d);
            var m = r.Meter;
            if (m.Place != ThrenSchema.In0) d[ThrenSchema.Place] = m.Place;
            if (m.ViaCt)
            {
                d[ThrenSchema.ViaCt] = ThrenSchema.Yes;
                // CtIn is written only together with ViaCt. Without current transformers the
                // reader derives it from the place.
                d[ThrenSchema.CtIn] = m.CtInCabinet ? ThrenSchema.Yes : ThrenSchema.No0;
            }
            WriteText(ThrenSchema.CtRatio, m.CtRatio, d);
            WriteText(ThrenSchema.CtClass, m.CtClass, d);
            WriteText(ThrenSchema.Device, m.MeterType, d);
            WriteOneLineDevice(ThrenSchema.Input, m.Input, d);
            WriteOneLineDevice(ThrenSchema.AfterMeter, m.After, d);
            WriteText(ThrenSchema.Cabinet, m.CabinetText, d);
            WriteText(ThrenSchema.ControlCable, m.ControlCable, d);
            WriteText(ThrenSchema.HeadLaying, m.HeadLaying, d);
            WriteNumber(ThrenSchema.HeadLength, m.HeadLengthM, d);
            WriteText(ThrenSchema.HeadMark, r.HeadMark, d);
            // Head cores are saved only with a positive head section; otherwise the reader falls
            // back to 4 cores and section 0.
            if (r.HeadSection > 0)
            {
                d[ThrenSchema.HeadSect] = r.HeadSection.ToString(Inv);
                d[ThrenSchema.HeadCores] = r.HeadCores.ToString(Inv);
            }
            // The current end points are saved so the next read can detect that the whole polyline
            // was moved and shift the laying marks.
            if (pl.NumberOfVertices >= 2) { d[ThrenSchema.CQn] = FormatPoint(pl.GetPoint2dAt(0)); d[ThrenSchema.CQO] = FormatPoint(pl.GetPoint2dAt(pl.NumberOfVertices - 1)); }
            // Extra keys are applied last, so they overwrite any schema key of the same name.
            foreach (var kv in r.Extra) d[kv.Key] = kv.Value;
            NzStore.Write(tr, pl, ThrenSchema.Kl, d, StoreMembers(d, r.Id, new[] { r.StartId, r.EndId, r.ReserveId }.Concat(r.Beside)));
            // After saving, the stored handles and end points match the drawing, so the copy and
            // move flags no longer apply.
            r.Copied = false; r.Moved = false;
        }

        public static List<KlLineRecord> AllLines(Database db, Transaction tr)
        {
            var list = new List<KlLineRecord>();
            // Only model space is scanned, and only polylines that read back as cable lines are
            // listed, sorted by natural name order.
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                if (id.ObjectClass.DxfName == ThrenSchema.Acdbpl)
                    if (ReadLine(tr, id) is { } r) list.Add(r);
            return list.OrderBy(x => x.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
        }

        public static string NextTrenchName(Database db, Transaction tr, ProjectSettings s)
        {
            var used = new HashSet<string>(AllTrenches(db, tr, s).Select(x => x.Name));
            // This returns the lowest unused number, so gaps left by deleted trenches are reused
            // before counting on.
            for (var i = 1; ; i++) if (!used.Contains(ThrenSchema.Tn + i)) return ThrenSchema.Tn + i;
        }

        public static string NamePrefix(Database db, Transaction tr, ProjectSettings s)
            => s.KlNamePrefix is string owned ? owned : AllLines(db, tr).Any(x => x.Name.StartsWith(ThrenSchema.W)) ? ThrenSchema.PrefixW : ThrenSchema.PrefixB;

        public static string NextLineName(Database db, Transaction tr) => NextLineName(db, tr, ProjectSettings.Load(db));
    }
}
