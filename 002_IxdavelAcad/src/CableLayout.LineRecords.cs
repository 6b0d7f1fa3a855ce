/*
 * Reads and writes cable-line records kept as key/value object data on model-space polylines, and
 * lists, sorts and names them. ReadLine turns a polyline's stored dictionary into a KlLineRecord.
 * It fills defaults for missing or unparsable values, resolves stored handles, sums rise lengths
 * from the two end poles, and shifts laying marks when the whole polyline was translated since the
 * last save. WriteLine works the other way: it copies a few sizing fields into the session plan's
 * own record for the same id, rebuilds the dictionary while leaving out many default values,
 * stores the current end points and writes everything back. The end points saved by WriteLine are
 * what the next ReadLine compares against to detect a move.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
        /// <summary>
        /// Returns null for a null or erased id, a non-polyline, or data without the Kl kind
        /// marker. AllLines relies on these nulls to skip other polylines.
        /// </summary>
        public static KlLineRecord ReadLine(Transaction tr, ObjectId id)
        {
            if (id.IsNull || id.IsErased) return null;
            if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline pl)) return null;
            var data = NzStore.Read(tr, pl);
            // A missing kind key reads as an empty string, so untagged data is rejected the same
            // way as data tagged with another kind.
            if (data == null || data.GetValueOrDefault(ThrenSchema.K, "") != ThrenSchema.Kl) return null;

            var db = pl.Database;
            // Copied lines get null StartId and EndId instead of resolved handles, while reserve
            // and beside handles still go through this map's ResolveHandle.
            var copies = new CopiedEntityMap(tr, pl, data);
            var copied = copies.Copied;
            // NumberStyles.None rejects signs and spaces, so "-2" or " 3" falls back to the
            // default just as a missing value does. Cores defaults to 4 and Section to 0. Parallel
            // and EndsExtraM also treat zero or negative values as missing. For the end ids,
            // CutStart/CutEnd win over PaStart/PaEnd when both are present.
            var line = new KlLineRecord
            {
                Id = id,
                Copied = copied,
                Name   = data.GetValueOrDefault(ThrenSchema.Name) ?? ThrenSchema.Nz,
                Mark   = data.GetValueOrDefault(ThrenSchema.Mark) ?? ThrenSchema.KlMarkDflt,
                Cores  = int.TryParse(data.GetValueOrDefault(ThrenSchema.Cores), NumberStyles.None, Inv, out var cores) ? cores : 4,
                Section = int.TryParse(data.GetValueOrDefault(ThrenSchema.Section), NumberStyles.None, Inv, out var section) ? section : 0,
                Parallel = int.TryParse(data.GetValueOrDefault(ThrenSchema.Parallel), NumberStyles.None, Inv, out var parallel) && parallel > 0 ? parallel : 1,
                CategoryI = data.GetValueOrDefault(ThrenSchema.Cat1) == ThrenSchema.Yes,
                Overload = data.GetValueOrDefault(ThrenSchema.Overload) == ThrenSchema.Yes,
                SectionManual = data.GetValueOrDefault(ThrenSchema.SectionManual) == ThrenSchema.Yes,
                FeederManual = data.GetValueOrDefault(ThrenSchema.FeederManual) == ThrenSchema.Yes,
                SlackPercent = double.TryParse(data.GetValueOrDefault(ThrenSchema.Slack), NumberStyles.Float, Inv, out var slack) ? slack : null,
                EndsExtraM = double.TryParse(data.GetValueOrDefault(ThrenSchema.EndsExtra), NumberStyles.Float, Inv, out var extraM) && extraM > 0 ? extraM : 0,
                StartId = copied ? ObjectId.Null : HandleToId(db, data.GetValueOrDefault(ThrenSchema.CutStart) ?? data.GetValueOrDefault(ThrenSchema.PaStart)),
                EndId = copied ? ObjectId.Null : HandleToId(db, data.GetValueOrDefault(ThrenSchema.CutEnd) ?? data.GetValueOrDefault(ThrenSchema.PaEnd)),
                StartText = data.GetValueOrDefault(ThrenSchema.StartText) ?? ThrenSchema.Nz,
                EndText = data.GetValueOrDefault(ThrenSchema.EndText) ?? ThrenSchema.Nz,
                ReserveId = copies.ResolveHandle(data.GetValueOrDefault(ThrenSchema.Reserve)),
                Own = TrenchSettings.Load(data, ThrenSchema.TrenchPfx),
            };

            // Each end pole adds one segment to PoleRiseText, joined with Plus. A pole with a
            // known rise also adds its metres to PoleRiseM. A pole without one gets the PoleDflt
            // suffix and adds nothing.
            foreach (var poleId in new[] { line.StartId, line.EndId })
            {
                var poleRecord = Drawing.ReadPole(tr, poleId);
                // A pole that cannot be read, such as a null end id on a copied line, contributes
                // neither length nor text.
                if (poleRecord == null) continue;
                var rise = PoleRise(poleRecord.Mark);
                if (rise != null)
                {
                    line.PoleRiseM += rise.Value.Item1;
                    line.PoleRiseText += (line.PoleRiseText.Length > 0 ? ThrenSchema.Plus : ThrenSchema.Nz)
                        + $"{ThrenSchema.PolePfx}{poleRecord.Number} {poleRecord.Mark} {App.Num(rise.Value.Item1, ThrenSchema.Fx)} {rise.Value.Item2}{ThrenSchema.PoleM}";
                }
                else line.PoleRiseText += (line.PoleRiseText.Length > 0 ? ThrenSchema.Plus : ThrenSchema.Nz)
                    + $"{ThrenSchema.PolePfx}{poleRecord.Number} {poleRecord.Mark}{ThrenSchema.PoleDflt}";
            }

            // The numeric feeder fields are nullable. WriteLine writes each of them only when it
            // has a value, so an unset field stays absent after a save.
            line.Feeder = new FeederData
            {
                ApparatusType = data.GetValueOrDefault(ThrenSchema.ApType) ?? ThrenSchema.Nz,
                NominalA = ParsePositiveDouble(ThrenSchema.Nominal, data),
                TripA = ParsePositiveDouble(ThrenSchema.Trip, data),
                InstantaneousA = ParsePositiveDouble(ThrenSchema.Instant, data),
                TripTimeS = ParsePositiveDouble(ThrenSchema.TimeSp, data),
                Curve = data.GetValueOrDefault(ThrenSchema.Curve) ?? ThrenSchema.Nz,
                CatalogKey = data.GetValueOrDefault(ThrenSchema.Catalog) ?? ThrenSchema.Nz,
                Fuse = data.GetValueOrDefault(ThrenSchema.Fuse) == ThrenSchema.Yes,
                Unz = data.GetValueOrDefault(ThrenSchema.Unz) == ThrenSchema.Yes,
                UnzA = ParsePositiveDouble(ThrenSchema.UnzA, data),
                UnzK = ParsePositiveDouble(ThrenSchema.UnzK, data),
                UnzTimeS = ParsePositiveDouble(ThrenSchema.UnzS, data),
            };
            line.ReducedNeutral = LookupSetting(ThrenSchema.RedN, data) == ThrenSchema.Yes;
            // Bus is 2 only for the exact One1 value; anything else, including a missing key,
            // gives 1. WriteLine stores One1 only when Bus is 2.
            line.Bus = LookupSetting(ThrenSchema.Bus, data) == ThrenSchema.One1 ? 2 : 1;
            // The switch counts as on unless the value is exactly No0, and WriteLine writes No0
            // only when it is off.
            line.SwitchOn = LookupSetting(ThrenSchema.SwitchOn, data) != ThrenSchema.No0;
            line.SwitchType = LookupSetting(ThrenSchema.SwitchType, data);
            line.SwitchA = ParsePositiveDouble(ThrenSchema.SwitchA, data);
            // Yes maps to 1, One1 to 2 and anything else to 0. WriteLine stores the key only for 1
            // or 2.
            line.VruInput = LookupSetting(ThrenSchema.VruInput, data) switch
            {
                ThrenSchema.Yes => 1, ThrenSchema.One1 => 2, _ => 0,
            };
            // Only these four values are kept; any other stored text becomes Nz.
            line.VruFrom = LookupSetting(ThrenSchema.VruFrom, data) is ThrenSchema.ZhoV1_64 or ThrenSchema.Jo_V1 or ThrenSchema.Jo_V2 or ThrenSchema.JoA ? LookupSetting(ThrenSchema.VruFrom, data) : ThrenSchema.Nz;
            line.Meter = new Ixdavel.Core.Scheme.OneLineMeter
            {
                Place = Ixdavel.Core.Scheme.MeterPlaces.Normalize(LookupSetting(ThrenSchema.Place, data)),
                ViaCt = LookupSetting(ThrenSchema.ViaCt, data) == ThrenSchema.Yes,
                CtRatio = LookupSetting(ThrenSchema.CtRatio, data),
                CtClass = LookupSetting(ThrenSchema.CtClass, data),
                MeterType = LookupSetting(ThrenSchema.Device, data),
                Input = ReadOneLineDevice(ThrenSchema.Input, ThrenSchema.In0, data),
                After = ReadOneLineDevice(ThrenSchema.AfterMeter, ThrenSchema.In0, data),
                CabinetText = LookupSetting(ThrenSchema.Cabinet, data),
                ControlCable = LookupSetting(ThrenSchema.ControlCable, data),
                HeadLaying = LookupSetting(ThrenSchema.HeadLaying, data),
                HeadLengthM = ParsePositiveDouble(ThrenSchema.HeadLength, data) ?? 0,
            };
            // A stored non-empty CtIn value wins. Otherwise the CT counts as in the cabinet only
            // when the meter place is PlOut. WriteLine writes CtIn only for meters with ViaCt set.
            line.Meter.CtInCabinet = LookupSetting(ThrenSchema.CtIn, data) is string ctIn && ctIn.Length > 0 ? ctIn == ThrenSchema.Yes : line.Meter.Place == ThrenSchema.PlOut;
            line.HeadMark = LookupSetting(ThrenSchema.HeadMark, data);
            // HeadCores falls back to 4 for zero as well as for missing text. WriteLine stores
            // both head values only when HeadSection is positive.
            line.HeadCores = int.TryParse(LookupSetting(ThrenSchema.HeadCores, data), NumberStyles.None, Inv, out var headCores) && headCores > 0 ? headCores : 4;
            line.HeadSection = int.TryParse(LookupSetting(ThrenSchema.HeadSect, data), NumberStyles.None, Inv, out var headSection) ? headSection : 0;
            // Empty entries are dropped. Handles that resolve to null and duplicate ids are
            // skipped, so Beside holds each id at most once.
            foreach (var handle in (data.GetValueOrDefault(ThrenSchema.Beside) ?? ThrenSchema.Nz).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var besideId = copies.ResolveHandle(handle);
                if (!besideId.IsNull && !line.Beside.Contains(besideId)) line.Beside.Add(besideId);
            }

            // Marks are stored under LayPfx plus 0, 1, 2 and so on. The loop stops at the first
            // missing index, so a gap hides every later mark. An unparsable mark is skipped
            // without ending the loop.
            for (var k = 0; data.TryGetValue(ThrenSchema.LayPfx + k.ToString(Inv), out var markText); k++)
            {
                var mark = LayingMark.Parse(markText);
                if (mark != null) line.Laying.Add(mark);
            }

            // Every key with the extra prefix is kept verbatim so WriteLine can write it back
            // unchanged.
            foreach (var kv in data)
                if (kv.Key.StartsWith(ThrenSchema.KlExtraPfx, StringComparison.Ordinal)) line.Extra[kv.Key] = kv.Value;
            // VliCircuit is only set for values above 1, matching WriteLine, which writes it only
            // then.
            if (int.TryParse(data.GetValueOrDefault(ThrenSchema.VliC), NumberStyles.None, Inv, out var circuits) && circuits > 1) line.VliCircuit = circuits;

            // Move detection compares the current first and last vertices with the end points that
            // WriteLine saved under CQn and CQO.
            if (line.Laying.Count > 0 && pl.NumberOfVertices >= 2)
            {
                var start = ParsePoint(data.GetValueOrDefault(ThrenSchema.CQn));
                var end = ParsePoint(data.GetValueOrDefault(ThrenSchema.CQO));
                if (start.HasValue && end.HasValue)
                {
                    var startShift = pl.GetPoint2dAt(0) - start.Value;
                    var endShift = pl.GetPoint2dAt(pl.NumberOfVertices - 1) - end.Value;
                    // The tolerance grows with the coordinate size. A start at (1000000, 2000000)
                    // gives 1e-6 + 1e-9 × 3000000 = 0.003001.
                    var epsilon = 1e-6 + 1e-9 * (Math.Abs(start.Value.X) + Math.Abs(start.Value.Y));
                    // startShift must exceed the tolerance, so an unmoved line leaves Moved false and
                    // keeps the marks untouched.
                    if (startShift.Length > epsilon && (startShift - endShift).Length <= epsilon)
                    {
                        // Both ends shifted by the same vector means a pure translation, so every
                        // mark moves by that vector. If the ends moved differently, for example
                        // after a stretch, the marks stay where they were saved.
                        foreach (var mark in line.Laying)
                        {
                            mark.Start += startShift;
                            mark.End += startShift;
                        }
                        // Moved tells callers the marks were adjusted in memory only; WriteLine
                        // persists them and clears the flag.
                        line.Moved = true;
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// Writes X and Y with the Xg format and invariant culture, joined by Cc. ParsePoint is the
        /// reader for this text.
        /// </summary>
        static string FormatPoint(Autodesk.AutoCAD.Geometry.Point2d point)
            => point.X.ToString(ThrenSchema.Xg, Inv) + ThrenSchema.Cc + point.Y.ToString(ThrenSchema.Xg, Inv);

        /// <summary>
        /// Returns null for null text, any split that does not give exactly two parts, or a part
        /// that fails invariant float parsing.
        /// </summary>
        static Autodesk.AutoCAD.Geometry.Point2d? ParsePoint(string text)
        {
            var parts = (text ?? ThrenSchema.Nz).Split(';');
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, Inv, out var x)
                && double.TryParse(parts[1], NumberStyles.Float, Inv, out var y)
                ? new Autodesk.AutoCAD.Geometry.Point2d(x, y) : null;
        }

        /// <summary>
        /// The session plan's separate record for the same id receives only mark, cores, section,
        /// parallel, feeder and the two manual flags. Other edits reach it only through the data
        /// written below.
        /// </summary>
        public static void WriteLine(Transaction tr, KlLineRecord line)
        {
            if (SessionPlan?.Line(line.Id) is { } sess && !ReferenceEquals(sess, line))
            { sess.Mark = line.Mark; sess.Cores = line.Cores; sess.Section = line.Section;
              sess.Parallel = line.Parallel; sess.Feeder = line.Feeder;
              sess.SectionManual = line.SectionManual; sess.FeederManual = line.FeederManual; }
            // The id must name a polyline; the direct cast has no null result to fall back on.
            var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForWrite);
            // These keys are always written, even when empty or default. Unlike the optional keys
            // below, they are present after every save.
            var data = new Dictionary<string, string>
            {
                [ThrenSchema.Name] = line.Name, [ThrenSchema.Mark] = line.Mark,
                [ThrenSchema.Cores] = line.Cores.ToString(Inv), [ThrenSchema.Section] = line.Section.ToString(Inv),
                [ThrenSchema.Parallel] = line.Parallel.ToString(Inv),
                [ThrenSchema.Cat1] = line.CategoryI ? ThrenSchema.Yes : ThrenSchema.No0,
                [ThrenSchema.Overload] = line.Overload ? ThrenSchema.Yes : ThrenSchema.No0,
                [ThrenSchema.CutStart] = HandleOf(line.StartId), [ThrenSchema.CutEnd] = HandleOf(line.EndId),
                [ThrenSchema.StartText] = line.StartText, [ThrenSchema.EndText] = line.EndText,
                [ThrenSchema.Reserve] = HandleOf(line.ReserveId),
                [ThrenSchema.Beside] = string.Join(ThrenSchema.Bw, line.Beside.Where(x => !x.IsNull).Select(HandleOf)),
            };
            if (line.SectionManual) data[ThrenSchema.SectionManual] = ThrenSchema.Yes;
            if (line.FeederManual) data[ThrenSchema.FeederManual] = ThrenSchema.Yes;
            // F2 rounds slack and extra metres to two decimals, so a value read back can differ
            // slightly from the one in memory.
            if (line.SlackPercent is double slack) data[ThrenSchema.Slack] = slack.ToString(ThrenSchema.F2, Inv);
            if (line.EndsExtraM > 0) data[ThrenSchema.EndsExtra] = line.EndsExtraM.ToString(ThrenSchema.F2, Inv);
            if (line.VliCircuit > 1) data[ThrenSchema.VliC] = line.VliCircuit.ToString(Inv);
            for (var k = 0; k < line.Laying.Count; k++) data[ThrenSchema.LayPfx + k.ToString(Inv)] = line.Laying[k].Serialize();
            // Trench settings go under TrenchPfx, the same prefix ReadLine passes to
            // TrenchSettings.Load.
            line.Own.Save(data, ThrenSchema.TrenchPfx);
            // Пустые строки не пишутся в объектные данные: дефолт читателя тот же.
            var feeder = line.Feeder;
            if (feeder.ApparatusType.Length > 0) data[ThrenSchema.ApType] = feeder.ApparatusType;
            if (feeder.CatalogKey.Length > 0) data[ThrenSchema.Catalog] = feeder.CatalogKey;
            if (feeder.Curve.Length > 0) data[ThrenSchema.Curve] = feeder.Curve;
            if (feeder.NominalA is double nominal) data[ThrenSchema.Nominal] = nominal.ToString(Inv);
            if (feeder.TripA is double trip) data[ThrenSchema.Trip] = trip.ToString(Inv);
            if (feeder.InstantaneousA is double instant) data[ThrenSchema.Instant] = instant.ToString(Inv);
            if (feeder.TripTimeS is double tripTime) data[ThrenSchema.TimeSp] = tripTime.ToString(Inv);
            if (feeder.Fuse) data[ThrenSchema.Fuse] = ThrenSchema.Yes;
            if (feeder.Unz) data[ThrenSchema.Unz] = ThrenSchema.Yes;
            if (feeder.UnzA is double unzA) data[ThrenSchema.UnzA] = unzA.ToString(Inv);
            if (feeder.UnzK is double unzK) data[ThrenSchema.UnzK] = unzK.ToString(Inv);
            if (feeder.UnzTimeS is double unzTime) data[ThrenSchema.UnzS] = unzTime.ToString(Inv);
            if (line.ReducedNeutral) data[ThrenSchema.RedN] = ThrenSchema.Yes;
            if (line.Bus == 2) data[ThrenSchema.Bus] = ThrenSchema.One1;
            if (line.VruInput is 1 or 2) data[ThrenSchema.VruInput] = line.VruInput.ToString(Inv);
            if (line.VruFrom.Length > 0) data[ThrenSchema.VruFrom] = line.VruFrom;
            if (!line.SwitchOn) data[ThrenSchema.SwitchOn] = ThrenSchema.No0;
            WriteText(ThrenSchema.SwitchType, line.SwitchType, data);
            WriteNumber(ThrenSchema.SwitchA, line.SwitchA, data);
            var meter = line.Meter;
            // Place is stored only when it differs from In0.
            if (meter.Place != ThrenSchema.In0) data[ThrenSchema.Place] = meter.Place;
            if (meter.ViaCt)
            {
                data[ThrenSchema.ViaCt] = ThrenSchema.Yes;
                data[ThrenSchema.CtIn] = meter.CtInCabinet ? ThrenSchema.Yes : ThrenSchema.No0;
            }
            WriteText(ThrenSchema.CtRatio, meter.CtRatio, data);
            WriteText(ThrenSchema.CtClass, meter.CtClass, data);
            WriteText(ThrenSchema.Device, meter.MeterType, data);
            WriteOneLineDevice(ThrenSchema.Input, meter.Input, data);
            WriteOneLineDevice(ThrenSchema.AfterMeter, meter.After, data);
            WriteText(ThrenSchema.Cabinet, meter.CabinetText, data);
            WriteText(ThrenSchema.ControlCable, meter.ControlCable, data);
            WriteText(ThrenSchema.HeadLaying, meter.HeadLaying, data);
            WriteNumber(ThrenSchema.HeadLength, meter.HeadLengthM, data);
            WriteText(ThrenSchema.HeadMark, line.HeadMark, data);
            if (line.HeadSection > 0)
            {
                data[ThrenSchema.HeadSect] = line.HeadSection.ToString(Inv);
                data[ThrenSchema.HeadCores] = line.HeadCores.ToString(Inv);
            }
            // These end points become the baseline for ReadLine's move check. A polyline with
            // fewer than two vertices gets none, and later reads skip the shift.
            if (pl.NumberOfVertices >= 2) { data[ThrenSchema.CQn] = FormatPoint(pl.GetPoint2dAt(0)); data[ThrenSchema.CQO] = FormatPoint(pl.GetPoint2dAt(pl.NumberOfVertices - 1)); }
            // Extra keys are written last, so one with the same name as a key set above overrides
            // it.
            foreach (var kv in line.Extra) data[kv.Key] = kv.Value;
            // The start, end, reserve and beside ids are passed to StoreMembers together with the
            // data.
            NzStore.Write(tr, pl, ThrenSchema.Kl, data, StoreMembers(data, line.Id, new[] { line.StartId, line.EndId, line.ReserveId }.Concat(line.Beside)));
            // After a save the record matches the stored data, so the copy and move flags are
            // cleared.
            line.Copied = false; line.Moved = false;
        }

        /// <summary>
        /// Only model space is scanned. The DXF-name check skips non-polylines before ReadLine
        /// opens them.
        /// </summary>
        public static List<KlLineRecord> AllLines(Database db, Transaction tr)
        {
            var lines = new List<KlLineRecord>();
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                if (id.ObjectClass.DxfName == ThrenSchema.Acdbpl)
                    if (ReadLine(tr, id) is { } line) lines.Add(line);
            // Natural ordering sorts names with embedded numbers by their numeric value.
            return lines.OrderBy(x => x.Name, Ixdavel.Core.Spec.NaturalComparer.Instance).ToList();
        }

        /// <summary>
        /// Returns the first Tn name not taken, counting from 1. With Tn1 and Tn3 in use the result
        /// is Tn2. The loop ends because the used set is finite.
        /// </summary>
        public static string NextTrenchName(Database db, Transaction tr, ProjectSettings s)
        {
            var used = new HashSet<string>(AllTrenches(db, tr, s).Select(x => x.Name));
            for (var i = 1; ; i++) if (!used.Contains(ThrenSchema.Tn + i)) return ThrenSchema.Tn + i;
        }

        /// <summary>
        /// An explicit project prefix wins. Otherwise PrefixW is used if any existing line name
        /// starts with W, else PrefixB.
        /// </summary>
        public static string NamePrefix(Database db, Transaction tr, ProjectSettings s)
            => s.KlNamePrefix is string owned ? owned : AllLines(db, tr).Any(x => x.Name.StartsWith(ThrenSchema.W)) ? ThrenSchema.PrefixW : ThrenSchema.PrefixB;

        /// <summary>
        /// Loads project settings from the database on each call before delegating to the overload.
        /// </summary>
        public static string NextLineName(Database db, Transaction tr) => NextLineName(db, tr, ProjectSettings.Load(db));
    }
}
