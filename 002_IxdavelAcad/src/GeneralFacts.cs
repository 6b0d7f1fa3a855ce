/*
 * Builds the substitutions, flags and summary tables for three general-notes sheets from a
 * drawing's project data and gives them to NotesHost. Each provider calls Snapshot, which reuses
 * the cached SnapshotData while the drawing pointer and its edit counter are unchanged, and
 * otherwise runs Build. Build reads settings, substations, boards, routes, cable and lighting
 * layouts in one open-close transaction and fills sheets 1, 2 and 3 in that order, with
 * FillSection covering what the first two share. The edit counter is a static map keyed by the
 * database's unmanaged pointer, raised by database events. A failed calculation is logged, and
 * only the facts that depend on it are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad
{
    /// <summary>Общие сведения Лист 1/2/3.  Всё считается здесь из данных проекта и уходит
    /// в подстановки, флаги и таблицы листов.</summary>
    public static class GeneralFacts
    {
        /// <summary>Снимок кэшируется по DB + версия данных: тот же снимок идёт во все три
        /// листа, а не считается заново для каждого.</summary>
        public static void Register()
        {
            // The loop registers the same three ids that SnapshotData pre-fills, so the indexers
            // in the lambdas always find their key; the table provider can still return null for a
            // sheet that got no table.
            foreach (string id in new[] { StringTable.GetString106(), StringTable.GetString107(), StringTable.GetString108() })
                NotesHost.Register(id,
                    db => Snapshot(db).Subs[id],
                    db => Snapshot(db).Flags[id],
                    db => Snapshot(db).Tables[id],
                    null, null);
        }

        /// <summary>
        /// Returns the one cached snapshot if it belongs to this database pointer and carries the
        /// current counter value; a different drawing or any counted edit forces a full Build and
        /// replaces the single cache entry.
        /// </summary>
        static SnapshotData Snapshot(Database db)
        {
            // The counter is read before the cache check; on first sight of the database this also
            // attaches the edit handlers.
            int version = Version(db);
            if (_cache is { } c && c.Db == db.UnmanagedObject && c.Version == version)
                return c.Data;
            var fresh = Build(db);
            // The version stored with the new snapshot is read again after Build, so it is the
            // counter value at the moment the snapshot is cached.
            _cache = (db.UnmanagedObject, Version(db), fresh);
            return fresh;
        }

        /// <summary>
        /// Per-sheet result holder: substitution values by key, flag names, and table rows, each
        /// keyed by one of the three sheet ids.
        /// </summary>
        sealed class SnapshotData
        {
            /// <summary>
            /// Dictionaries are pre-created for every sheet so Build can write into them without
            /// checking for a missing key.
            /// </summary>
            public readonly Dictionary<string, Dictionary<string, string>> Subs =
                new() { [StringTable.GetString106()] = new(), [StringTable.GetString107()] = new(), [StringTable.GetString108()] = new() };
            public readonly Dictionary<string, HashSet<string>> Flags =
                new() { [StringTable.GetString106()] = new(), [StringTable.GetString107()] = new(), [StringTable.GetString108()] = new() };
            /// <summary>
            /// Table entries start as null and are replaced only when a sheet has something to
            /// summarise.
            /// </summary>
            public readonly Dictionary<string, List<string[]>> Tables =
                new() { [StringTable.GetString106()] = null, [StringTable.GetString107()] = null, [StringTable.GetString108()] = null };
        }

        /// <summary>Счётчик изменений чертежа: правка, добавление и удаление объектов
        /// увеличивают его, и кэш считается заново.</summary>
        static readonly Dictionary<nint, int> Versions = new();

        /// <summary>
        /// Returns the edit counter for a database, creating it at zero and subscribing to its
        /// events the first time this pointer is seen.
        /// </summary>
        static int Version(Database db)
        {
            // The unmanaged pointer identifies the drawing in both Versions and _cache.
            nint key = db.UnmanagedObject;
            // Handlers are attached only on the first sight of a database, so each edit bumps the
            // counter once. An entry is removed when its database is about to be destroyed.
            if (!Versions.ContainsKey(key))
            {
                Versions[key] = 0;
                db.ObjectModified += Bump;
                db.ObjectAppended += Bump;
                db.ObjectErased += Bump;
                db.DatabaseToBeDestroyed += Forget;
            }
            // The counter is not a timestamp; only equality with the cached value matters, so
            // overflow after very many edits would just produce some other value.
            return Versions[key];

            // Forget drops the counter and any snapshot for this pointer, so a later database at
            // the same address is treated as new.
            void Forget(object sender, EventArgs e)
            {
                // Removing the key stops Bump from recreating or raising a counter for a destroyed
                // database.
                Versions.Remove(key);
                if (_cache is { } c && c.Db == key) _cache = null;
            }

            void Bump(object sender, EventArgs e)
            {
                // Handlers can still fire after Forget has removed the key; the check keeps them
                // from throwing or bringing the entry back.
                if (Versions.ContainsKey(key)) Versions[key]++;
            }
        }

        /// <summary>
        /// A single nullable entry: only the most recently built drawing is cached, so switching
        /// between drawings rebuilds each time.
        /// </summary>
        static (nint Db, int Version, SnapshotData Data)? _cache;

        /// <summary>
        /// Formats a number through App.Num; sheet values pass an explicit format, and "0.#" is
        /// only the default.
        /// </summary>
        static string Num(double v, string format = "0.#")
        {
            return App.Num(v, format);
        }

        /// <summary>
        /// Drops null and whitespace entries, trims the rest and removes duplicates, keeping the
        /// first occurrence, before joining with the fixed separator. For example "A ", "", "A" and
        /// "B" become A and B.
        /// </summary>
        static string Join(IEnumerable<string> items)
        {
            return string.Join(StringTable.GetString223(),
                items.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct());
        }

        /// <summary>
        /// Collects every fact for the three sheets; the order matters only in that sheet 1 and
        /// sheet 2 reuse tps, vrus, calc and the totals computed at the top.
        /// </summary>
        static SnapshotData Build(Database db)
        {
            var snap = new SnapshotData();
            ProjectSettings s = ProjectSettings.Load(db);
            // With no stored scale the drawing unit is taken as one metre, so every CurveLength
            // result below is in metres.
            double mpu = s.MetersPerUnit ?? 1.0;
            using OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction();
            using (TransactionGuard.BeginCommitScope(tr))
            {
                // Substations and distribution boards are read once and shared by all three
                // sheets.
                List<TpRecord> tps = FeedChecks.All(db, tr);
                List<VruRecord> vrus = DistributionBoard.All(db, tr);
                string tpNames = Join(tps.Select(t => t.Name));
                string transformers = Join(tps.Select(TransformerText));
                // Boards without a stated load count as zero; the substitution is written only
                // when the sum is positive.
                double tu = vrus.Sum(v => v.TuKw ?? 0);
                string meters = Join(vrus.Select(v => MeterText(v.Meter)));
                // пересчёт сети — потери и КЗ по видам расчёта
                Dictionary<string, (double TotalKw, double? DeltaU, double? IkMin)> calc = CalcNetworks(db, tr, s);

                // Fills the part common to sheets 1 and 2. sheetId picks the output dictionaries,
                // and scheme selects both the loss limit and the network-calculation entry for
                // that sheet.
                void FillSection(string sheetId, string scheme)
                {
                    var subs = snap.Subs[sheetId];
                    var flags = snap.Flags[sheetId];
                    if (tu > 0)
                        subs[StringTable.DVi()] = Num(tu, StringTable.eX());
                    if (tpNames.Length > 0)
                        subs[StringTable.sY()] = tpNames;
                    if (transformers.Length > 0)
                        subs[StringTable.DVJ()] = transformers;
                    // The loss limit is written only when NetCalc returns a numeric first item for
                    // this scheme.
                    if (NetCalc.LossLimit(s, scheme).Item1 is double limit)
                        subs[StringTable.DVj()] = Num(limit, StringTable.eX());
                    if (calc.TryGetValue(scheme, out var sums))
                    {
                        if (sums.TotalKw > 0) subs[StringTable.DVK()] = Num(sums.TotalKw, StringTable.qB());
                        if (sums.DeltaU is { } du) subs[StringTable.DVk()] = Num(du, StringTable.aSK());
                        if (sums.IkMin is { } ik) subs[StringTable.DVL()] = Num(ik, StringTable.GetString342());
                        // This flag requires both a voltage-drop and a short-circuit result for
                        // the scheme, so it stays off when only one of them could be computed.
                        if (sums.DeltaU.HasValue && sums.IkMin.HasValue) flags.Add(StringTable.kC());
                    }
                    if (tps.Count > 0) flags.Add(StringTable.aiF());
                    // The two load-method flags are mutually exclusive because both compare the
                    // same setting.
                    if (s.LoadMethod == StringTable.xI()) flags.Add(StringTable.DVl());
                    if (s.LoadMethod == StringTable.PJ()) flags.Add(StringTable.DVM());
                    if (s.Rural) flags.Add(StringTable.QG());
                }

                // Лист 1.
                FillSection(StringTable.GetString106(), StringTable.vS());
                // Everything below until the sheet 2 section writes only into sheet 1's
                // dictionaries.
                var sub = snap.Subs[StringTable.GetString106()];
                var set = snap.Flags[StringTable.GetString106()];
                if (s.Wind != null)
                    sub[StringTable.Pl()] = s.Wind;
                if (s.Ice != null)
                    sub[StringTable.PM()] = s.Ice;
                if (s.BuiltUp.HasValue)
                    sub[StringTable.Pm()] = s.BuiltUp.Value ? StringTable.Cni() : StringTable.CnI();
                // The Ice value also selects one of two fixed texts for a second key: one when it
                // equals the specific value compared against, the other for any other non-null
                // value.
                if (s.Ice != null)
                    sub[StringTable.CnJ()] = s.Ice == StringTable.wN() ? StringTable.LoadString11028() : StringTable.BlM();
                if (s.Lighting)
                    sub[StringTable.Cnj()] = s.LightWireText;
                if (meters.Length > 0)
                    sub[StringTable.CnK()] = meters;

                // Loops over all routes. A route with spans contributes its status and length per
                // span; one without spans contributes its own status and length.
                var routes = Drawing.AllRoutes(db, tr);
                ObjectId ms = SymbolUtilityServices.GetBlockModelSpaceId(db);
                var showStatuses = new HashSet<string>();
                var cablesAll = new List<string>();
                double klLenAll = 0;
                bool crossings = false;
                foreach (ObjectId id in routes)
                {
                    RouteInfo rt = Drawing.ReadRoute(tr, id, s);
                    // Routes that cannot be read are skipped entirely; they add no status, length
                    // or cable.
                    if (rt is null)
                        continue;
                    // Any route with a source reference marks the drawing as having crossings;
                    // this feeds the crossing flag further down.
                    if (!rt.SourceId.IsNull)
                        crossings = true;
                    var parts = Drawing.Spans(db, tr, id, s);
                    if (parts.Count > 0)
                    {
                        foreach (SpanRecord sp in parts)
                        {
                            showStatuses.Add(sp.Status);
                            if (sp.Status == StringTable.ajD())
                            {
                                // Spans with the counted status add their length whether or not
                                // they belong to a service branch; service branches are left out
                                // of the cable list only.
                                klLenAll += sp.LengthM;
                                if (!rt.ServiceBranch)
                                    cablesAll.Add(sp.WireText.Replace(StringTable.Pk(), StringTable.GetString343()));
                            }
                        }
                        // A route with spans is fully described by them, so its own status and
                        // length are not added again.
                        continue;
                    }
                    showStatuses.Add(rt.Status);
                    if (rt.Status == StringTable.ajD())
                    {
                        klLenAll += rt.LengthM;
                        if (!rt.ServiceBranch)
                            cablesAll.Add($"{StringTable.CGP()}{rt.Cores}{StringTable.GetString343()}{rt.Section}");
                    }
                }
                // The span-label flag is raised only when span marks exist and either span labels
                // or their metre values are switched off.
                if (routes.Any(id => Drawing.SpanMarks(tr, ms, id.Handle.ToString()).Count > 0))
                {
                    if (!s.SpanLabels || !s.SpanLabelMeters)
                        set.Add(StringTable.bTq());
                }
                // A status is shown in the legend only if some route or span actually uses it.
                if (showStatuses.Contains(StringTable.aDr()))
                    set.Add(StringTable.aDr());
                if (showStatuses.Contains(StringTable.aJm()))
                    set.Add(StringTable.aJm());
                if (showStatuses.Contains(StringTable.ajD()))
                    set.Add(StringTable.Cnk());
                if (cablesAll.Count > 0)
                    sub[StringTable.CnL()] = Join(cablesAll);

                // Counts poles whose state equals the same status used for counted route lengths;
                // this value fills both a flag and a table row.
                int lightCount = States.PoleStatuses(db, tr, s).Values.Count(v => v == StringTable.ajD());
                if (lightCount > 0)
                    set.Add(StringTable.Cnl());

                List<PoleRecord> poles = Drawing.ReadPoles(db, tr, null);
                if (poles.Any(p => p.Lamp))
                    set.Add(StringTable.CnM());
                if (poles.Any(p => p.Grounded))
                    set.Add(StringTable.Cnm());

                bool cableFeeders = FeedChecks.AllFeederLines(db, tr, s).Any(l => l.IsCable);
                // The non-short-circuit "|" evaluates both sides, though both are already computed
                // booleans. The flag covers either source.
                if (crossings | cableFeeders)
                    set.Add(StringTable.CnN());
                // The text substitution is written only when exactly one of the two sources is
                // present; with both present, or neither, the key is left unset.
                if (crossings && !cableFeeders)
                    sub[StringTable.Cnn()] = StringTable.CnO();
                else if (cableFeeders && !crossings)
                    sub[StringTable.Cnn()] = s.ExitCableMark.Trim().Length > 0
                        ? StringTable.CnP() + s.ExitCableMark.Trim()
                        : StringTable.Cno();

                if (vrus.Count > 0)
                    set.Add(StringTable.aif());
                // Board on a pole and not cable-fed: both conditions must hold for this flag.
                if (vrus.Any(v => !v.Cable && !v.PoleId.IsNull))
                    set.Add(StringTable.Cnp());
                if (vrus.Any(v => MeterKinds.IsCabinet(v.Meter)))
                    set.Add(StringTable.CnQ());

                // Sheet 1 gets a table only when there is at least one route or substation;
                // otherwise its entry stays null.
                if (routes.Count > 0 || tps.Count > 0)
                {
                    // Rows are header, route length in km (for example 2350 m gives 2.35 before
                    // formatting), counted-status pole count, substation count, and the calculated
                    // bus load or the fallback text when it is missing or not positive.
                    snap.Tables[StringTable.GetString106()] = new List<string[]>()
                    {
                        new[] { StringTable.art() },
                        new[] { StringTable.Cnq(), StringTable.Pg(), Num(klLenAll / 1000, StringTable.PH()) },
                        new[] { StringTable.CnR(), StringTable.abr(), lightCount.ToString(App.Ru) },
                        new[] { StringTable.Cnr(), StringTable.abr(), tps.Count.ToString(App.Ru) },
                        new[] { StringTable.CnS(), StringTable.Cns(), calc.TryGetValue(StringTable.vS(), out var sums1) && sums1.TotalKw > 0
                            ? Num(sums1.TotalKw, StringTable.qB())
                            : StringTable.GetString30() },
                    };
                }

                // Лист 2.
                FillSection(StringTable.GetString107(), StringTable.xx());
                // From here to the sheet 3 section only sheet 2's dictionaries are filled.
                var sub2 = snap.Subs[StringTable.GetString107()];
                var set2 = snap.Flags[StringTable.GetString107()];

                // Cable lines that PoleLayout treats as its own lines are excluded here; sheet 3
                // reads those separately.
                List<KlLineRecord> kl = CableLayout.AllLines(db, tr).Where(l => !PoleLayout.IsLine(l)).ToList();
                if (kl.Count > 0) set2.Add(StringTable.GetString107());
                if (tps.Any(t => t.Existing)) set2.Add(StringTable.CnT());
                if (vrus.Count > 0) set2.Add(StringTable.aif());
                bool categoryI = kl.Any(l => l.CategoryI);
                bool reserved = kl.Any(l => !l.ReserveId.IsNull);
                if (categoryI) set2.Add(StringTable.Cnt());
                if (reserved) set2.Add(StringTable.CnU());
                sub2[StringTable.Cnu()] = categoryI ? StringTable.wN() : reserved ? StringTable.Qo() : StringTable.QP();
                if (vrus.Count > 0)
                    sub2[StringTable.CnK()] = Join(vrus.Select(v => !MeterKinds.IsCabinet(v.Meter) && v.Meter != StringTable.adt()
                        ? StringTable.DVd()
                        : MeterText(v.Meter)));
                if (kl.Count > 0)
                    sub2[StringTable.CnV()] = Join(kl.Select(KlLineText));
                sub2[StringTable.Cnv()] = s.AmpacityDoc == StringTable.QJ() ? StringTable.CnW() : StringTable.aIQ();
                // The reserve percentage is always written, even when it is zero.
                sub2[StringTable.Cnw()] = Num(s.CableReservePercent, StringTable.eX());

                var marks = kl.SelectMany(l => l.Laying).ToList();
                int closedGroups = 0;
                // The closed-crossing groups are computed only when some laying mark is of the
                // closed kind; a failure is logged and leaves the count at zero.
                if (marks.Any(m => m.Kind == StringTable.BfS()))
                {
                    try
                    {
                        closedGroups = KlClosed.Groups(tr, CableLayout.Plan(db, tr, s), s).Count;
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Note(e, StringTable.CnX(), StringTable.Cnx());
                    }
                }
                // This flag is raised by either an open-kind mark or at least one closed group.
                if (marks.Any(m => m.Kind == StringTable.agV()) || closedGroups > 0)
                    set2.Add(StringTable.BnZ());
                if (closedGroups > 0)
                {
                    set2.Add(StringTable.BlB());
                    // The count is followed by the word form Joint picks for it, for example 3
                    // takes the second form and 5 the third.
                    sub2[StringTable.CnY()] = closedGroups.ToString() + StringTable.GetString53()
                        + Joint(closedGroups, StringTable.Cny(), StringTable.CnZ(), StringTable.Cnz());
                }
                if (vrus.Any(v => v.Cable)) set2.Add(StringTable.COA());
                if (kl.Any(l => l.PoleRiseM > 0) || vrus.Any(v => v.Cable && !v.PoleId.IsNull)) set2.Add(StringTable.COa());
                if (kl.Any(l => l.Feeder.Unz)) set2.Add(StringTable.COB());
                // Boards with an entry ground are grouped by ground key, and each group becomes
                // one line: a prefix, the board captions in natural order, a separator and the
                // ground caption.
                var vruGrounds = vrus.Where(DistributionBoard.HasEntryGround).GroupBy(v => v.EntryGround)
                    .Select(g => StringTable.Cml()
                        + Join(g.Select(DistributionBoard.Caption).OrderBy(x => x, NaturalComparer.Instance))
                        + StringTable.mW() + EntryGroundCaption(g.Key))
                    .ToList();
                if (vruGrounds.Count > 0)
                    sub2[StringTable.COb()] = string.Join(StringTable.Fc(), vruGrounds);
                // Trench details need lines to describe, and FillTrenchFacts logs its own
                // failures.
                if (kl.Count > 0)
                    FillTrenchFacts(db, tr, s, kl, sub2, set2);
                if (kl.Count > 0 || tps.Count > 0)
                {
                    // drawn sums the actual curve lengths; route counts shared trenches once, and
                    // falls back to drawn when the trench plan fails.
                    double drawn = kl.Sum(l => CurveLength(tr, l.Id, mpu));
                    double route = TrenchRouteLength(db, tr, s, kl) ?? drawn;
                    snap.Tables[StringTable.GetString107()] = new List<string[]>()
                    {
                        new[] { StringTable.art() },
                        new[] { StringTable.COC(), StringTable.Pg(), Num(route / 1000, StringTable.PH()) },
                    };
                    // The drawn-length row is added only when drawn exceeds route by more than one
                    // metre, for example 1250 against 1180 adds a row showing 1.25.
                    if (drawn - route > 1)
                        snap.Tables[StringTable.GetString107()].Add(new[] { StringTable.COc(), StringTable.Pg(), Num(drawn / 1000, StringTable.PH()) });
                    snap.Tables[StringTable.GetString107()].AddRange(new List<string[]>()
                    {
                        new[] { StringTable.COD(), StringTable.abr(), kl.Count.ToString(App.Ru) },
                        new[] { StringTable.Cnr(), StringTable.abr(), tps.Count.ToString(App.Ru) },
                        new[] { StringTable.COd(), StringTable.Cns(), calc.TryGetValue(StringTable.xx(), out var sums2) && sums2.TotalKw > 0
                            ? Num(sums2.TotalKw, StringTable.qB())
                            : StringTable.GetString30() },
                    });
                }

                // Лист 3.
                var sub3 = snap.Subs[StringTable.GetString108()];
                var set3 = snap.Flags[StringTable.GetString108()];
                // Sheet 3 is built from the pole layout and lamp list and does not call
                // FillSection, so it has no shared substitutions from sheets 1 and 2.
                List<KlLineRecord> enLines = PoleLayout.AllLines(db, tr);
                var lamps = LampList.Load(db, tr, s);
                List<EnPoleRecord> enPoles = PoleLayout.AllPoles(db, tr, lamps);
                bool lampPoles = Drawing.ReadPoles(db, tr, null).Any(p => p.Lamp);
                // The sheet's own flag is raised by lines, layout poles, or lamp poles from the
                // general pole reader.
                if ((enLines.Count > 0 || enPoles.Count > 0) | lampPoles)
                    set3.Add(StringTable.GetString108());
                if (enPoles.Count > 0)
                    set3.Add(StringTable.COE());
                if (enLines.Count > 0)
                    set3.Add(StringTable.COe());
                if (lampPoles)
                {
                    set3.Add(StringTable.CnM());
                    if (s.Lighting)
                        sub3[StringTable.Cnj()] = s.LightWireText;
                }
                if (lamps.Count > 0)
                {
                    set3.Add(StringTable.BSQ());
                    // Each lamp is listed by mark, optionally followed by its trimmed maker
                    // between two fixed strings and by its power when positive; Join then removes
                    // duplicate descriptions.
                    sub3[StringTable.COF()] = Join(lamps.Select(l => l.Mark
                        + (l.Maker.Trim().Length > 0 ? StringTable.Text710() + l.Maker.Trim() + StringTable.dd() : StringTable.GetString30())
                        + (l.PowerW > 0 ? StringTable.GetString223() + Num(l.PowerW, StringTable.eX()) + StringTable.arY() : StringTable.GetString30())));
                    var cosPhi = lamps.Where(l => l.CosPhi.HasValue).Select(l => l.CosPhi.Value).ToList();
                    // Only lamps with a known power factor take part; equal minimum and maximum
                    // are shown as a single value by Range.
                    if (cosPhi.Count > 0)
                        sub3[StringTable.Xa()] = Range(cosPhi.Min(), cosPhi.Max(), StringTable.tl());
                }

                // True only when the lamp's list file yields at least one type and every type
                // contains one of two substrings; types are lower-cased by ReadLampTypes, so the
                // check is against lower-case text.
                bool AllTypesDve(Ixdavel.Core.Lighting.LampMark lamp)
                {
                    List<string> types = ReadLampTypes(LampList.Lines(db, tr, lamp));
                    return types != null && types.Count > 0
                        && types.All(t => t.Contains(StringTable.DVE()) || t.Contains(StringTable.DVe()));
                }

                // The check is on lamps.Count > 0, so All over an empty list cannot raise the
                // flag.
                if (lamps.Count > 0 && lamps.All(AllTypesDve))
                    set3.Add(StringTable.COf());
                // The empty lists are passed only as out-collections the call requires; their
                // contents are not used here.
                if (Lighting.Places(db, tr, s, new List<string>(), new List<string>())
                    .Any(p => p.Source == StringTable.bGQ() || p.Source == StringTable.bGq()))
                    set3.Add(StringTable.COG());

                var illumination = RoadIllumination(db, tr, s);
                if (illumination.Count > 0)
                {
                    set3.Add(StringTable.COg());
                    // Averages and max-to-average ratios are listed per road; Join merges roads
                    // that format to the same text.
                    sub3[StringTable.COH()] = Join(illumination.Select(r => Num(r.Avg, StringTable.eX())));
                    // The division is safe because RoadIllumination keeps only results with a
                    // positive average; for example max 12 and average 8 give 1.5.
                    sub3[StringTable.COh()] = Join(illumination.Select(r => Num(r.Max / r.Avg, StringTable.qB()) + StringTable.DVF()));
                }
                if (s.LampKz is double kz)
                    sub3[StringTable.COI()] = Num(kz, StringTable.aSK());
                if (s.LampTiltDeg > 0)
                    sub3[StringTable.COi()] = Num(s.LampTiltDeg, StringTable.eX());
                // Poles with no positive height are ignored so they do not pull the minimum to
                // zero.
                var heights = enPoles.Where(p => p.HeightM > 0).Select(p => p.HeightM).ToList();
                if (heights.Count > 0)
                    sub3[StringTable.COJ()] = Range(heights.Min(), heights.Max(), StringTable.eX());
                if (enPoles.Count > 0)
                {
                    // One mark value is excluded from the list of pole marks by the comparison.
                    sub3[StringTable.bHz()] = Join(enPoles.Select(p => p.Mark).Where(m => m != StringTable.buo()));
                    sub3[StringTable.COj()] = Join(enPoles.Select(p => p.Bracket));
                    sub3[StringTable.COK()] = Join(enPoles.Select(p => p.Panel));
                    sub3[StringTable.COk()] = Join(enPoles.Select(p => p.Foundation));
                }
                if (enLines.Count > 0)
                {
                    sub3[StringTable.COL()] = Join(enLines.Select(KlLineText));
                    sub3[StringTable.COl()] = Join(enLines.Select(l => PoleLayout.StartText(tr, l, PoleLayout.Data(l))));
                }

                // Sheet 3's network totals are accumulated here: load is summed over all nets,
                // voltage drop is the largest segment value and short-circuit current the
                // smallest.
                double enKw = 0;
                double? enDu = null;
                double? enIk = null;
                try
                {
                    foreach (EnNetCalc net in EnCalc.Calculate(db, tr, s, null))
                    {
                        CalcResult result = EnCalc.ToResult(net);
                        enKw += result.Total.Kw;
                        foreach (SegmentResult seg in result.Segments)
                        {
                            // Seeding with 0 means the largest drop is never reported below zero.
                            enDu = Math.Max(enDu ?? 0, seg.DeltaUFromSourcePercent);
                            if (seg.Ik1A is double segIk)
                                enIk = Math.Min(enIk ?? double.MaxValue, segIk);
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Note(e, StringTable.CnX(), StringTable.Cnx());
                }
                // Lamp power is added in kW on top of the calculated nets, for example 12 lamp
                // poles at 150 W add 1.8; it applies even when the net calculation failed.
                if (lampPoles && s.LampPowerW > 0)
                    enKw += Drawing.ReadPoles(db, tr, null).Count(p => p.Lamp) * s.LampPowerW / 1000;
                if (enKw > 0)
                    sub3[StringTable.COM()] = Num(enKw, StringTable.aSK());
                if (enDu is double du3)
                    sub3[StringTable.COm()] = Num(du3, StringTable.aSK());
                if (enIk is double ik3)
                    sub3[StringTable.CON()] = Num(ik3, StringTable.GetString342());
                // The combined flag needs both a drop and a current, as with the first two sheets.
                if (enDu.HasValue && enIk.HasValue)
                    set3.Add(StringTable.COn());
                if (enLines.Count > 0 || enPoles.Count > 0)
                {
                    // Rows are header, line length in km from curve lengths, layout pole count,
                    // and the total load or the fallback text.
                    snap.Tables[StringTable.GetString108()] = new List<string[]>()
                    {
                        new[] { StringTable.art() },
                        new[] { StringTable.COO(), StringTable.Pg(), Num(enLines.Sum(l => CurveLength(tr, l.Id, mpu)) / 1000, StringTable.PH()) },
                        new[] { StringTable.COo(), StringTable.abr(), enPoles.Count.ToString(App.Ru) },
                        new[] { StringTable.COP(), StringTable.Cns(), enKw > 0 ? Num(enKw, StringTable.aSK()) : StringTable.GetString30() },
                    };
                }
            }
            return snap;
        }

        /// <summary>Траншеи, покрытия, откосы, трубы, сборки и переходы кабельных линий Листа 2.</summary>
        static void FillTrenchFacts(Database db, Transaction tr, ProjectSettings s, List<KlLineRecord> lines,
            Dictionary<string, string> sub, HashSet<string> set)
        {
            // Depths, coverings, slopes and pipes share one plan; any failure while building or
            // reading it skips them all but not the installation rows or crossing flags below.
            try
            {
                KlPlan plan = CableLayout.Plan(db, tr, s);
                // Segments of 1 cm or less are ignored so tiny pieces do not add depths, coverings
                // or slopes.
                var segments = plan.Segments.Where(g => g.LengthM > 0.01).ToList();
                if (segments.Count > 0)
                {
                    // Depths are grouped to the centimetre and ordered by total length, so the
                    // first group is the depth used over most of the length.
                    var depths = segments.Where(g => g.DepthM > 0)
                        .GroupBy(g => Math.Round(g.DepthM, 2))
                        .OrderByDescending(d => d.Sum(g => g.LengthM))
                        .ToList();
                    if (depths.Count > 0)
                        sub[StringTable.COp()] = string.Concat(Num(depths[0].Key, StringTable.aSK()),
                            depths.Count == 1
                                ? StringTable.GetString30()
                                : string.Concat(StringTable.COQ(),
                                    string.Join(StringTable.Fc(), depths.Skip(1).Select(d =>
                                        Join(d.Select(g => g.TrenchName)) + StringTable.mW() + Num(d.Key, StringTable.aSK()))),
                                    StringTable.dd()));
                    if (segments.Any(g => g.TapeM > 0))
                        set.Add(StringTable.afx());
                    var covered = segments.Where(g => g.BricksPcs > 0 || g.SlabsPcs > 0).ToList();
                    if (covered.Count > 0)
                    {
                        set.Add(StringTable.ahy());
                        // A segment with bricks is described as bricks even if it also has slabs;
                        // the slab text gets its size only when one is given.
                        sub[StringTable.COq()] = Join(covered.Select(g => g.BricksPcs > 0
                            ? StringTable.DVG()
                            : StringTable.DVf() + (g.SlabSize.Trim().Length > 0 ? StringTable.GetString53() + g.SlabSize.Trim() : StringTable.GetString30())));
                    }
                    // Slopes are formatted first and then de-duplicated, so equal values after
                    // formatting appear once.
                    var slopes = segments.Where(g => g.SlopeM > 0)
                        .Select(g => StringTable.DAR() + Num(g.SlopeM, StringTable.eW()))
                        .Distinct()
                        .ToList();
                    if (slopes.Count > 0)
                    {
                        set.Add(StringTable.COR());
                        sub[StringTable.COr()] = Join(slopes);
                    }
                }
                // Only runs for which a pipe was actually chosen contribute a key.
                var pipes = CableLayout.PipeRuns(plan).Where(r => r.Choice.Pipe is not null).Select(r => r.Choice.Pipe.Key).ToList();
                if (pipes.Count > 0)
                    sub[StringTable.COS()] = Join(pipes);
            }
            catch (Exception e)
            {
                ErrorLog.Note(e, StringTable.COs(), StringTable.Cnx());
            }
            // The clearance substitution comes from reference norms, not from the drawing, and is
            // written whenever it is positive.
            if (CableLayout.Reference.Norms.CableClearMinMm > 0)
                sub[StringTable.COT()] = CableLayout.Reference.Norms.CableClearMinMm.ToString(App.Ru);
            try
            {
                PoleEntry entry = CableLayout.SpecEntry(db, tr, s, null, null, true);
                // A missing spec entry yields no rows instead of an exception.
                IEnumerable<InstallationRow> allRows = entry?.Assemblies.SelectMany(a => a.Rows) ?? Enumerable.Empty<InstallationRow>();
                List<InstallationRow> rows = allRows
                    .Where(r => r.Name.StartsWith(StringTable.LookupString16349(), StringComparison.Ordinal))
                    .ToList();
                if (rows.Any(r => r.Name.StartsWith(StringTable.Cvb(), StringComparison.Ordinal)))
                    set.Add(StringTable.COt());
                if (rows.Count > 0)
                    sub[StringTable.COU()] = Join(rows.Select(r =>
                        (r.Designation.Trim().Length > 0 ? r.Designation : r.Name).Split('\n')[0].Trim()));
            }
            catch (Exception e)
            {
                ErrorLog.Note(e, StringTable.COs(), StringTable.Cnx());
            }
            // Crossings whose variant is not found in the reference, or when the reference has no
            // crossings, fall back to a fixed table name that takes part in the prefix checks like
            // any other.
            var crossingTables = CrossingMarks.All(db, tr)
                .Select(c => CableLayout.Reference.Crossings?.Find(c.VariantKey)?.TableName ?? StringTable.GetString30())
                .ToList();
            if (crossingTables.Any(t => t.StartsWith(StringTable.Blz(), StringComparison.Ordinal)))
                set.Add(StringTable.COu());
            if (crossingTables.Any(t => t.StartsWith(StringTable.DVg(), StringComparison.Ordinal)
                || t.StartsWith(StringTable.DVH(), StringComparison.Ordinal)
                || t.StartsWith(StringTable.DVh(), StringComparison.Ordinal)
                || t.StartsWith(StringTable.DVI(), StringComparison.Ordinal)))
                set.Add(StringTable.BnY());
        }

        /// <summary>Склонение по числу: форма для 1, для 2–4 и для остальных.</summary>
        static string Joint(int n, string one, string few, string many)
        {
            // Picks the word form by the last one and two digits: 1 and 21 give the first form,
            // 2–4 and 22 the second, and 11–14, 5 or 25 the third.
            int m10 = n % 10, m100 = n % 100;
            if (m10 == 1 && m100 != 11) return one;
            // The pattern "< 12 or > 14" binds to m100 before &&, so 12–14 fall through to the
            // third form.
            if (m10 is >= 2 and <= 4 && m100 is < 12 or > 14) return few;
            return many;
        }

        /// <summary>Типы из файла списка светильников: число в строке 26, затем каждая шестая строка с 28-й.</summary>
        static List<string> ReadLampTypes(string[] lines)
        {
            var result = new List<string>();
            // Returns an empty list for a null file, fewer than 28 lines or an unreadable count;
            // AllTypesDve treats an empty list as not matching.
            if (lines is null || lines.Length < 28 || !int.TryParse(lines[25].Trim(), out int count))
                return result;
            // The loop stops at count or at the end of the file, so a count larger than the file
            // provides yields only the types present; for count 3 it reads indexes 27, 33 and 39.
            for (int i = 0; i < count && 27 + 6 * i < lines.Length; i++)
                result.Add(lines[27 + 6 * i].Trim().ToLowerInvariant());
            return result;
        }

        /// <summary>Средняя и максимальная освещённость по размеченным полилиниям дорог модели.</summary>
        static List<(double Avg, double Max)> RoadIllumination(Database db, Transaction tr, ProjectSettings s)
        {
            var result = new List<(double Avg, double Max)>();
            try
            {
                var model = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                foreach (ObjectId id in model)
                {
                    // Checks the DXF class name before opening, so only entities of that class are
                    // opened.
                    if (id.ObjectClass.DxfName != StringTable.aaj())
                        continue;
                    // Only polylines of the marked kind are treated as roads.
                    if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl || NzStore.Kind(tr, pl) != StringTable.BSp())
                        continue;
                    // All vertices are passed in order; bulges are not read.
                    var points = Enumerable.Range(0, pl.NumberOfVertices).Select(pl.GetPoint3dAt).ToList();
                    RoadLightResult light = Commands.CalculateRoadLighting(db, tr, s, points, out Photometry _, out int _, new List<string>());
                    // Roads without a result or with a non-positive average are skipped, which
                    // keeps the later max-to-average division finite.
                    if (light != null && light.EAvg > 0)
                        result.Add((light.EAvg, light.EMax));
                }
            }
            catch (Exception e)
            {
                // A failure keeps the roads already computed and ends the loop.
                ErrorLog.Note(e, StringTable.COV(), StringTable.Cnx());
            }
            return result;
        }

        /// <summary>Расчёт сетей по видам (без послеаварийных режимов): мощность на шинах,
        /// наибольшая потеря напряжения и наименьший ток КЗ.</summary>
        static Dictionary<string, (double TotalKw, double? DeltaU, double? IkMin)> CalcNetworks(Database db, Transaction tr, ProjectSettings s)
        {
            // Kinds finished before a failure stay in the result; the failing kind and any after
            // it are missing.
            var result = new Dictionary<string, (double TotalKw, double? DeltaU, double? IkMin)>();
            try
            {
                var calculator = new NetworkCalculator(NetCalc.Reference);
                // Post-emergency inputs are dropped before grouping, so each kind reflects normal
                // operation only.
                foreach (IGrouping<string, CalcInput> kind in NetCalc.BuildInputs(db, tr, s).Where(x => !x.PostEmergency).ToList().GroupBy(x => x.Kind))
                {
                    double totalKw = 0;
                    double? deltaU = null;
                    double? ikMin = null;
                    foreach (IGrouping<string, CalcInput> source in kind.GroupBy(x => x.SourceId))
                        totalKw += calculator.Substation(source.First().Nodes[0].Name, source.First().Transformer, source.ToList()).BusKw;
                    foreach (CalcInput input in kind)
                    {
                        CalcResult r = calculator.Calculate(input);
                        foreach (SegmentResult seg in r.Segments)
                        {
                            // Segments flagged with missing data do not count toward the largest
                            // drop but still count toward the smallest current.
                            if (seg.NoData.Length == 0)
                                deltaU = Math.Max(deltaU ?? 0, seg.DeltaUFromSourcePercent);
                            if (seg.Ik1A is double segIk)
                                ikMin = Math.Min(ikMin ?? double.MaxValue, segIk);
                        }
                        foreach (ServiceResult service in r.Services)
                        {
                            // Service results count toward both the largest drop and the smallest
                            // current.
                            deltaU = Math.Max(deltaU ?? 0, service.DeltaUFromSourcePercent);
                            if (service.Ik1A is double serviceIk)
                                ikMin = Math.Min(ikMin ?? double.MaxValue, serviceIk);
                        }
                    }
                    result[kind.Key] = (totalKw, deltaU, ikMin);
                }
            }
            catch (Exception e)
            {
                ErrorLog.Note(e, StringTable.COv(), StringTable.Cnx());
            }
            return result;
        }

        /// <summary>
        /// Three cases: no first transformer gives the fallback text; one transformer gives a
        /// prefix and its rating; two give either one prefix with the shared rating, when they are
        /// equal within 1e-9, or both ratings joined by a separator.
        /// </summary>
        static string TransformerText(TpRecord tp)
        {
            TransformerInfo first = tp.Transformer;
            if (first is null)
                return StringTable.GetString30();
            TransformerInfo second = tp.Transformer2;
            if (second is null)
                return StringTable.COW() + Num(first.SnKva, StringTable.eX()) + StringTable.COw();
            if (Math.Abs(first.SnKva - second.SnKva) < 1e-9)
                return StringTable.BuZ() + Num(first.SnKva, StringTable.eX()) + StringTable.COw();
            return Num(first.SnKva, StringTable.eX()) + StringTable.Xk() + Num(second.SnKva, StringTable.eX()) + StringTable.COw();
        }

        /// <summary>
        /// Maps a meter value to a description: the special kind has its own text, non-cabinet
        /// kinds get the fallback, and cabinets are described by their place, with a default text
        /// for any other place.
        /// </summary>
        static string MeterText(string meter)
        {
            if (meter == StringTable.adt())
                return StringTable.COX();
            if (!MeterKinds.IsCabinet(meter))
                return StringTable.GetString30();
            string place = MeterKinds.Place(meter);
            if (place == StringTable.aiV())
                return StringTable.COy();
            if (place == StringTable.COx())
                return StringTable.COZ();
            if (place == StringTable.COY())
                return StringTable.COz();
            if (place == StringTable.Wn())
                return StringTable.CoA();
            return StringTable.Coa();
        }

        /// <summary>
        /// Starts from the entry-ground title. When the reference gives an installation with a
        /// positive sheet number, that sheet reference in the title is replaced with the source; if
        /// the title lacks it, the source is appended.
        /// </summary>
        static string EntryGroundCaption(string key)
        {
            string title = DistributionBoard.EntryGroundTitle(key);
            string installationKey = App.Reference.EntryGroundKey(key);
            // A missing key, unknown installation or non-positive sheet leaves the title
            // unchanged.
            if (installationKey == null || !App.Reference.Installations.TryGetValue(installationKey, out var info) || info.Sheet <= 0)
                return title;
            string sheetRef = $"{StringTable.CoB()}{info.Sheet}{StringTable.dd()}";
            if (!title.Contains(sheetRef))
                return title + StringTable.Text710() + info.Source + StringTable.dd();
            return title.Replace(sheetRef, StringTable.afK() + info.Source + StringTable.dd());
        }

        /// <summary>
        /// Formats a line as mark, cores and section; a line with a blank mark gives the fallback
        /// text, which Join drops if it is whitespace.
        /// </summary>
        static string KlLineText(KlLineRecord line)
        {
            if (line.Mark.Trim().Length != 0)
                return $"{line.Mark.Trim()}{StringTable.GetString53()}{line.Cores}{StringTable.GetString343()}{line.Section}";
            return StringTable.GetString30();
        }

        /// <summary>Длина трассы по траншеям: одиночные участки, объединённые отрезки общих
        /// траншей и закрытые переходы; null, если план не построился.</summary>
        static double? TrenchRouteLength(Database db, Transaction tr, ProjectSettings s, List<KlLineRecord> lines)
        {
            try
            {
                // Adds three parts: pieces in their own trench, the union of covered ranges in
                // each shared trench, and the longest run of each closed group touching these
                // lines.
                KlPlan plan = CableLayout.Plan(db, tr, s);
                var ids = new HashSet<ObjectId>(lines.Select(l => l.Id));
                double single = 0;
                var shared = new Dictionary<ObjectId, List<(double From, double To)>>();
                foreach (LineLayout layout in plan.Layout.Values.Where(x => ids.Contains(x.Line.Id)))
                {
                    foreach (LinePiece piece in layout.Pieces)
                    {
                        // Closed-kind pieces are skipped here because closed groups are added
                        // separately at the end.
                        if (piece.Laying.Kind == StringTable.BfS())
                            continue;
                        SharedSpan span = piece.Shared;
                        if (span == null)
                        {
                            single += piece.Length;
                            continue;
                        }
                        // Piece ends are converted to positions along the shared trench and stored
                        // as ascending ranges, so reversed lines merge correctly.
                        double from = span.TrenchAt(piece.FromM);
                        double to = span.TrenchAt(piece.ToM);
                        if (!shared.TryGetValue(span.Trench.Id, out var list))
                            shared[span.Trench.Id] = list = new List<(double From, double To)>();
                        list.Add((Math.Min(from, to), Math.Max(from, to)));
                    }
                }
                double merged = 0;
                foreach (var ranges in shared.Values)
                {
                    double start = double.NaN;
                    double end = double.NaN;
                    // Ranges are merged in start order when they touch or overlap within 1e-6; for
                    // example (0,10), (5,20) and (30,40) add 20 + 10 = 30.
                    foreach (var (rangeFrom, rangeTo) in ranges.OrderBy(x => x.From))
                    {
                        if (!double.IsNaN(end) && rangeFrom <= end + 1e-6)
                        {
                            end = Math.Max(end, rangeTo);
                        }
                        else
                        {
                            if (!double.IsNaN(end))
                                merged += end - start;
                            start = rangeFrom;
                            end = rangeTo;
                        }
                    }
                    if (!double.IsNaN(end))
                        merged += end - start;
                }
                double closed = KlClosed.Groups(tr, plan, s)
                    .Where(g => g.Runs.Any(r => ids.Contains(r.Line.Id)))
                    .Sum(g => g.Runs.Max(r => r.LengthM));
                return single + merged + closed;
            }
            catch (Exception e)
            {
                ErrorLog.Note(e, StringTable.Cob(), StringTable.Cnx());
                // null tells the caller to fall back to the drawn length.
                return null;
            }
        }

        /// <summary>
        /// Length of a curve entity in metres; non-curves and any read failure give 0 so one bad
        /// entity does not stop a total.
        /// </summary>
        static double CurveLength(Transaction tr, ObjectId id, double scale)
        {
            try
            {
                return tr.GetObject(id, OpenMode.ForRead) is Curve curve
                    ? curve.GetDistanceAtParameter(curve.EndParam) * scale
                    : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Values equal within 1e-9 are shown once; otherwise min and max are joined by a fixed
        /// separator in the same format.
        /// </summary>
        static string Range(double min, double max, string format)
        {
            if (Math.Abs(max - min) < 1e-9)
                return Num(min, format);
            return Num(min, format) + StringTable.td() + Num(max, format);
        }
    }
}
