/*
 * Keeps lamp symbols in the drawing in step with the poles that carry a lamp, and supplies lamp
 * data to the illuminance and load calculations. Photometry comes from the project database
 * through LampList or from a lamp file, which is cached by path and write time. Bracket geometry
 * is read once from a JSON reference file. SyncSymbols erases orphan symbols, applies recorded
 * symbol deletions, then walks every pole to restore, create or adjust its symbol, calling
 * EnsureBlock only when a lamp pole needs it. Places turns lamp poles into metric lamp positions
 * and appends the positions from PoleLayout and EnOut.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>
/// Street lighting in the drawing: lamp symbols next to the poles, the lamp's photometry and bracket geometry,
/// the lamp positions for the illuminance calculation and the lamp as an electrical consumer.
/// </summary>
public static class Lighting
{
    public const string BlockName = "NZ_SVET";
    public const string UserBlock = "Пл_Светильник ул. осв.";
    public const string Layer = "NZ_ОСВЕЩЕНИЕ";
    public const string LuxLayer = "NZ_ОСВЕЩЁННОСТЬ";
    public const double LampSymbolFactor = 2d;

    /// <summary>
    /// Cache for Load: the last photometry read from a lamp file, with its path and UTC write time.
    /// A cache hit needs all three to match.
    /// </summary>
    private static string _cachedFile;
    private static DateTime _cachedTime;
    private static Photometry _cached;
    /// <summary>
    /// Built on the first call to Brackets() and kept for the process, even when empty after a
    /// failed read.
    /// </summary>
    private static Dictionary<string, Bracket> _brackets;
    /// <summary>
    /// Block records whose fills SendFillsToBack has already handled; shared by every call and not
    /// cleared in this class.
    /// </summary>
    private static readonly HashSet<ObjectId> FillDone = new HashSet<ObjectId>();

    private static string ResourcePath
    {
        get
        {
            // Returns null when the file is absent, which makes EnsureBlock draw the symbol
            // itself.
            string path = Path.Combine(App.RootDir, StringTable.CIu(), StringTable.cAg());
            if (!File.Exists(path))
                return null;
            return path;
        }
    }

    /// <summary>Photometry of the project's lamp; <paramref name="why"/> explains a <c>null</c>.</summary>
    public static Photometry Load(ProjectSettings s, out string why)
    {
        // why starts as GetString30 and is overwritten on each failure path.
        why = StringTable.GetString30();
        // With a project database, the first mark in s.Lamps decides and LampFile is not
        // consulted.
        if (s.Db != null)
        {
            var mark = s.Lamps.FirstOrDefault();
            if (mark is not null)
                return LampList.Photometry(s.Db, mark, out why);
            why = StringTable.cAH();
            return null;
        }
        if (string.IsNullOrWhiteSpace(s.LampFile))
        {
            why = StringTable.cAh();
            return null;
        }
        if (!File.Exists(s.LampFile))
        {
            why = StringTable.cAI() + s.LampFile + StringTable.cAi();
            return null;
        }
        try
        {
            // The write time is part of the cache key, so an edited file is read again instead of
            // served stale.
            DateTime written = File.GetLastWriteTimeUtc(s.LampFile);
            if (_cached is not null && _cachedFile == s.LampFile && _cachedTime == written)
                return _cached;
            Photometry photometry = ReadFile(s.LampFile);
            _cached = photometry;
            _cachedFile = s.LampFile;
            _cachedTime = written;
            return photometry;
        }
        catch (Exception ex)
        {
            // Any read or parse error becomes a null result, with the exception message appended
            // to the reason.
            why = StringTable.cAJ() + ex.Message;
            return null;
        }
    }

    public static Photometry ReadFile(string path) =>
        Photometry.Parse(LampList.ReadLines(path));

    /// <summary>Mounting height of the lamp, m: from the settings or from the support's wire height. <c>null</c> — unknown.</summary>
    public static double? HeightM(PoleRecord pole, ProjectSettings s)
    {
        // Only a positive setting wins; zero or negative falls through to the support's wire
        // height, e.g. 9000 mm gives 9 m.
        if (s.LampHeightM is double height && height > 0d)
            return height;
        if (App.Reference.Supports.TryGetValue(pole.Mark, out var info) && info.WireHeightMm is int mm)
            return mm / 1000d;
        return null;
    }

    public static string InstallationKey(PoleRecord pole)
    {
        // An unknown pole mark counts as no match and gives bRo, as does a type code outside the
        // three compared codes.
        bool matches = App.Reference.Supports.TryGetValue(pole.Mark, out var info);
        if (matches)
        {
            string code = info.TypeCode;
            matches = code == StringTable.rn() || code == StringTable.aFF() || code == StringTable.Vw();
        }
        if (!matches)
            return StringTable.bRo();
        return StringTable.bQW();
    }

    public static Dictionary<string, Bracket> Brackets()
    {
        if (_brackets != null)
            return _brackets;
        var map = new Dictionary<string, Bracket>(StringComparer.Ordinal);
        try
        {
            // An exception anywhere here is logged, and the map keeps the entries added before the
            // failure.
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(App.Reference.RootDir, StringTable.Pf(), StringTable.cAj())));
            foreach (var item in doc.RootElement.GetProperty(StringTable.cAK()).EnumerateArray())
            {
                var bracket = new Bracket
                {
                    Key = item.GetProperty(StringTable.GetString191()).GetString() ?? StringTable.GetString30(),
                    InstallSheet = item.GetProperty(StringTable.cAk()).GetInt32(),
                    BracketSheet = item.GetProperty(StringTable.cAL()).GetInt32(),
                    TiltDeg = item.GetProperty(StringTable.cAl()).GetDouble(),
                    ArmM = item.GetProperty(StringTable.cAM()).GetDouble(),
                };
                // Keyed by InstallSheet as invariant text, not by Key; a later entry with the same
                // sheet replaces the earlier one.
                map[bracket.InstallSheet.ToString(CultureInfo.InvariantCulture)] = bracket;
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cAm(), StringTable.cAN());
        }
        // The map is cached even when empty, so a failed read is not retried.
        return _brackets = map;
    }

    /// <summary>Tilt (degrees) and arm length (m) of the lamp: from the pole's bracket or from the settings.</summary>
    public static (double, double) Geometry(PoleRecord pole, ProjectSettings s)
    {
        // Falls back to the settings values when LampByBracket is off or no bracket matches the
        // InstallationKey result.
        if (!s.LampByBracket || !Brackets().TryGetValue(InstallationKey(pole), out var bracket))
            return (s.LampTiltDeg, s.LampArmM);
        return (bracket.TiltDeg, bracket.ArmM);
    }

    /// <summary>
    /// True when neither the photometry power nor LampPowerW is positive, since LampConsumer then
    /// returns null.
    /// </summary>
    public static bool TypeMissing(ProjectSettings s) => LampConsumer(s) is null;

    /// <summary>The lamp symbol block: present in the drawing, copied from the resource drawing or drawn anew.</summary>
    public static ObjectId EnsureBlock(Database db, Transaction tr)
    {
        // Checks in order: an existing cAn block (its fills are fixed first), an existing cAO
        // block, a copy of cAn from the resource drawing, and finally a new cAO block drawn here.
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(StringTable.cAn()))
        {
            SendFillsToBack(tr, bt[StringTable.cAn()]);
            return bt[StringTable.cAn()];
        }
        if (bt.Has(StringTable.cAO()))
            return bt[StringTable.cAO()];
        string resource = ResourcePath;
        if (resource != null)
        {
            try
            {
                // A side database without a default drawing, used only to hold the resource file
                // while the block is copied.
                using var source = new Database(false, true);
                source.ReadDwgFile(resource, FileOpenMode.OpenForReadAndAllShare, true, null);
                // Detaches the database from the file after loading, so the file is not held open
                // during the clone.
                source.CloseInput(true);
                var ids = new ObjectIdCollection();
                using (var otr = source.TransactionManager.StartOpenCloseTransaction())
                {
                    var sourceTable = (BlockTable)otr.GetObject(source.BlockTableId, OpenMode.ForRead);
                    if (sourceTable.Has(StringTable.cAn()))
                        ids.Add(sourceTable[StringTable.cAn()]);
                    otr.Commit();
                }
                if (ids.Count > 0)
                {
                    // Ignore keeps any same-named records already in the drawing. The table is
                    // fetched again afterwards to see whether cAn arrived.
                    source.WblockCloneObjects(ids, db.BlockTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
                    bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (bt.Has(StringTable.cAn()))
                    {
                        SendFillsToBack(tr, bt[StringTable.cAn()]);
                        return bt[StringTable.cAn()];
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed copy is logged and reported, then control falls through to drawing the
                // fallback block.
                ErrorLog.Note(ex, StringTable.CPa(), StringTable.cAN());
                App.Message(StringTable.cAo() + ex.Message + StringTable.CPC());
            }
        }
        // The table is opened for read above and must be upgraded before a record can be added.
        bt.UpgradeOpen();
        var btr = new BlockTableRecord
        {
            Name = StringTable.cAO(),
            Origin = Point3d.Origin,
        };
        ObjectId id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);
        // The fallback symbol is a line hanging from the insertion point along −Y, with a circle
        // of radius 0.69 at its lower end.
        Add(new Line(new Point3d(0d, 0d, 0d), new Point3d(0d, -1.19, 0d)));
        Add(new Circle(new Point3d(0d, -1.19, 0d), Vector3d.ZAxis, 0.69));
        return id;

        // Puts each entity on the GetString342 layer and registers it with the transaction, so it
        // commits or rolls back with the block.
        void Add(Entity entity)
        {
            entity.Layer = StringTable.GetString342();
            btr.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }
    }

    /// <summary>Moves the block's fills under its other entities, once per block.</summary>
    private static void SendFillsToBack(Transaction tr, ObjectId blockId)
    {
        // HashSet.Add returns false for a repeat, so each block is handled at most once per
        // session, even when the first attempt failed or found no fills.
        if (!FillDone.Add(blockId))
            return;
        try
        {
            var btr = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
            List<ObjectId> entities = btr.Cast<ObjectId>().ToList();
            var fills = new ObjectIdCollection();
            foreach (ObjectId id in entities)
            {
                // An entity counts as a fill when its DXF name equals any of the four compared
                // names.
                string dxf = id.ObjectClass.DxfName;
                if (dxf == StringTable.BsA() || dxf == StringTable.Bsa() || dxf == StringTable.cAP() || dxf == StringTable.CrB())
                    fills.Add(id);
            }
            if (fills.Count == 0)
                return;
            var order = (DrawOrderTable)tr.GetObject(btr.DrawOrderTableId, OpenMode.ForWrite);
            // If the first fills.Count places in the full draw order all hold fills, they are
            // already at the bottom and nothing changes. For example, two fills at positions 0 and
            // 1 stop here.
            ObjectIdCollection full = order.GetFullDrawOrder(0);
            bool atBottom = true;
            for (int i = 0; i < fills.Count && atBottom; i++)
                atBottom = i < full.Count && fills.Contains(full[i]);
            if (atBottom)
                return;
            order.MoveToBottom(fills);
            // The references are flagged as graphics-modified so that placed symbols redraw with
            // the new order.
            foreach (ObjectId refId in btr.GetBlockReferenceIds(true, false))
            {
                if (!refId.IsErased && tr.GetObject(refId, OpenMode.ForWrite) is BlockReference reference)
                    reference.RecordGraphicsModified(true);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cAp(), StringTable.cAN());
        }
    }

    /// <summary>Lamp symbols in model space by their pole; symbols without a valid or unique pole go to <paramref name="orphans"/>.</summary>
    private static Dictionary<ObjectId, ObjectId> CollectSymbols(Database db, Transaction tr, out List<ObjectId> orphans)
    {
        var byPole = new Dictionary<ObjectId, ObjectId>();
        orphans = new List<ObjectId>();
        // Only block references of kind aoZ are considered; other entities in model space are
        // skipped.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != StringTable.fn())
                continue;
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, obj) != StringTable.aoZ())
                continue;
            ObjectId poleId = NzStore.ReadLink(tr, obj);
            // A link that is null, erased, invalid or in another database makes the symbol an
            // orphan. So does a second symbol for the same pole, because the first one seen is
            // kept.
            if (poleId.IsNull || poleId.IsErased || !poleId.IsValid || poleId.Database != db || byPole.ContainsKey(poleId))
                orphans.Add(id);
            else
                byPole[poleId] = id;
        }
        return byPole;
    }

    /// <summary>
    /// Counts keys whose integer value is from 58 to 63 inclusive; keys that are not numbers never
    /// count.
    /// </summary>
    private static bool IsLampInstallation(PoleInstallation installation) =>
        int.TryParse(installation.Key, out int key) && key >= 58 && key <= 63;

    /// <summary>
    /// Maps an angle into (−π, π]. For example, 3π/2 becomes −π/2 and −3π/2 becomes π/2, so
    /// rotations that differ only by full turns compare as equal.
    /// </summary>
    private static double NormalizeAngle(double angle)
    {
        angle %= 2 * Math.PI;
        if (angle > Math.PI)
            angle -= 2 * Math.PI;
        else if (angle <= -Math.PI)
            angle += 2 * Math.PI;
        return angle;
    }

    /// <summary>
    /// Produces one entry for LampRemoved, which SyncSymbols later splits back into key, quantity
    /// and note.
    /// </summary>
    private static string FormatInstallation(PoleInstallation installation) =>
        installation.Key + StringTable.vH() + installation.Qty.ToString(CultureInfo.InvariantCulture) + StringTable.vH()
        + installation.Note.Replace(StringTable.eu(), StringTable.GetString149()).Replace(StringTable.vH(), StringTable.GetString163()).Replace(StringTable.QU(), StringTable.GetString163());

    /// <summary>
    /// Brings the lamp symbols in line with the poles: a deleted symbol takes the lamp off its pole, a restored one
    /// puts it back, and a turned symbol turns the lamp. Returns the number of lamp poles.
    /// </summary>
    public static int SyncSymbols(Database db, Transaction tr, ProjectSettings s)
    {
        // Orphans are erased first, so every pole later sees at most one linked symbol.
        var symbols = CollectSymbols(db, tr, out var orphans);
        foreach (ObjectId id in orphans)
            tr.GetObject(id, OpenMode.ForWrite).Erase();
        foreach (ObjectId poleId in SymbolEdits.CollectByKind(db, tr, StringTable.aoZ(), symbols.Keys))
        {
            PoleRecord pole = Drawing.ReadPole(tr, poleId);
            // A lamp pole reported here loses its lamp installations. They are kept as text in
            // LampRemoved so that a restored symbol can bring them back.
            if (pole != null && pole.Lamp)
            {
                List<PoleInstallation> removed = pole.Installations.Where(IsLampInstallation).ToList();
                pole.Installations.RemoveAll(IsLampInstallation);
                pole.Lamp = false;
                pole.LampRemoved = string.Join(StringTable.eu(), removed.Select(FormatInstallation));
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(poleId, OpenMode.ForWrite), pole);
                SymbolEdits.AddNote(StringTable.qr() + pole.Number + StringTable.cAQ());
            }
        }
        SymbolEdits.ForgetKind(db, StringTable.aoZ());
        ObjectId blockId = ObjectId.Null;
        int count = 0;
        foreach (PoleRecord pole in Drawing.ReadPoles(db, tr, null))
        {
            // symbolId stays ObjectId.Null when the pole has no linked symbol.
            symbols.TryGetValue(pole.Id, out ObjectId symbolId);
            // A pole without a lamp but with a linked symbol and saved entries gets its lamp back.
            // Each ';' entry splits on ':'; for example, "60:2:x" gives key 60, quantity 2 and
            // note x. Keys already on the pole are not added again.
            if (!pole.Lamp && !symbolId.IsNull && pole.LampRemoved != null)
            {
                foreach (string entry in pole.LampRemoved.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = entry.Split(':');
                    if (!pole.Installations.Any(i => i.Key == parts[0]))
                    {
                        // With NumberStyles.None, a quantity that is missing, signed, padded,
                        // non-numeric or zero becomes 1.
                        pole.Installations.Add(new PoleInstallation
                        {
                            Key = parts[0],
                            Qty = parts.Length > 1 && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int qty) && qty > 0 ? qty : 1,
                            Note = parts.Length > 2 ? parts[2] : StringTable.GetString30(),
                        });
                    }
                }
                pole.Lamp = true;
                pole.LampRemoved = null;
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
                SymbolEdits.AddNote(StringTable.qr() + pole.Number + StringTable.cAq());
            }
            // Poles without a lamp must not keep a symbol, so any linked one is erased.
            if (!pole.Lamp)
            {
                if (!symbolId.IsNull)
                    tr.GetObject(symbolId, OpenMode.ForWrite).Erase();
            }
            else
            {
                // Clears saved entries left on a pole that has its lamp again.
                if (pole.LampRemoved != null)
                {
                    pole.LampRemoved = null;
                    Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
                }
                // The block is ensured at most once per call, and only when a lamp pole exists.
                if (blockId.IsNull)
                    blockId = EnsureBlock(db, tr);
                // Symbol size follows the pole diameter in drawing units; for example, 0.69 units
                // gives 1.6 × 0.69 / 1.38 = 0.8.
                double scale = 1.6 * s.ToUnits(s.PoleDiameterM) / 1.38;
                // For the fallback block, which is drawn along −Y, adding a quarter turn points
                // the arm along LampDir.
                double rotation = pole.LampDir + Math.PI / 2;
                // Counts every lamp pole, whether its symbol is new or already present.
                count++;
                if (symbolId.IsNull)
                {
                    var poleRef = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
                    // The new symbol goes into the same block table record that owns the pole.
                    var owner = (BlockTableRecord)tr.GetObject(poleRef.OwnerId, OpenMode.ForWrite);
                    var symbol = new BlockReference(pole.Position, blockId)
                    {
                        ScaleFactors = new Scale3d(scale),
                        Rotation = rotation,
                        LayerId = Drawing.EnsureLayer(db, tr, StringTable.Czh(), 2),
                    };
                    owner.AppendEntity(symbol);
                    tr.AddNewlyCreatedDBObject(symbol, true);
                    // The rotation is stored as text under cAR, so a later run can tell a user's
                    // turn from its own.
                    SymbolEdits.SyncBlockOrigin(tr, symbol, pole.Position, StringTable.aoZ(), pole.Id, new Dictionary<string, string>
                    {
                        [StringTable.cAR()] = rotation.ToString(StringTable.Qm(), CultureInfo.InvariantCulture),
                    });
                    SymbolEdits.RecordAlias(db, symbol.ObjectId, StringTable.aoZ(), pole.Id);
                }
                else
                {
                    var symbol = (BlockReference)tr.GetObject(symbolId, OpenMode.ForRead);
                    Dictionary<string, string> stored = NzStore.Read(tr, symbol);
                    string storedText = stored?.GetValueOrDefault(StringTable.cAR());
                    // A missing or unparsable stored value falls back to the computed rotation, so
                    // no turn is detected.
                    double storedRotation = double.TryParse(storedText, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : rotation;
                    // A gap over 1e-6 rad between the symbol and the stored rotation means the
                    // symbol was turned. LampDir is then taken from the symbol, and the pole is
                    // written back.
                    if (Math.Abs(NormalizeAngle(symbol.Rotation - storedRotation)) > 1e-06)
                    {
                        pole.LampDir = symbol.Rotation - Math.PI / 2;
                        rotation = symbol.Rotation;
                        Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
                    }
                    Point3d origin = SymbolEdits.SyncBlockOrigin(tr, symbol, pole.Position, StringTable.aoZ(), pole.Id, new Dictionary<string, string>
                    {
                        [StringTable.cAR()] = rotation.ToString(StringTable.Qm(), CultureInfo.InvariantCulture),
                    });
                    // The symbol is moved only when it lies away from the position that
                    // SyncBlockOrigin returns.
                    if (symbol.Position.DistanceTo(origin) > 1e-09)
                    {
                        MakeWritable();
                        symbol.Position = origin;
                    }
                    if (Math.Abs(symbol.ScaleFactors.X - scale) > 1e-09)
                    {
                        MakeWritable();
                        symbol.ScaleFactors = new Scale3d(scale);
                    }
                    if (Math.Abs(NormalizeAngle(symbol.Rotation - rotation)) > 1e-09)
                    {
                        MakeWritable();
                        symbol.Rotation = rotation;
                    }
                    SymbolEdits.RecordAlias(db, symbolId, StringTable.aoZ(), pole.Id);

                    // Upgrades the symbol to write only when a change is needed, and only once.
                    void MakeWritable()
                    {
                        if (!symbol.IsWriteEnabled)
                            symbol.UpgradeOpen();
                    }
                }
            }
        }
        return count;
    }

    /// <summary>Direction of the lamp, radians: across the pole's route towards <paramref name="side"/>, or straight at it.</summary>
    public static double Direction(Transaction tr, PoleRecord pole, Point3d side)
    {
        // Only a polyline route with at least two vertices is used. Any other case falls through
        // to the straight bearing at the end.
        if (!pole.RouteId.IsNull && !pole.RouteId.IsErased
            && tr.GetObject(pole.RouteId, OpenMode.ForRead) is Polyline route && route.NumberOfVertices >= 2)
        {
            // The pole is projected at the route's elevation, so a pole at a different Z still
            // finds its foot on the route.
            Point3d foot = route.GetClosestPointTo(new Point3d(pole.Position.X, pole.Position.Y, route.Elevation), false);
            double param = route.GetParameterAtPoint(foot);
            Vector3d tangent;
            try
            {
                // The parameter is kept 1e-6 inside the ends. If the derivative still fails, the
                // chord from the first to the last vertex serves as the tangent.
                tangent = route.GetFirstDerivative(Math.Min(route.EndParam - 1e-06, Math.Max(route.StartParam + 1e-06, param)));
            }
            catch
            {
                tangent = route.GetPoint3dAt(route.NumberOfVertices - 1) - route.GetPoint3dAt(0);
            }
            int vertex = (int)Math.Round(param);
            // At an interior vertex, the sum of the two adjacent unit segments bisects the corner,
            // so the lamp faces across the bend rather than along one segment.
            if (Math.Abs(param - vertex) < 1e-06 && vertex > 0 && vertex < route.NumberOfVertices - 1)
                tangent = (route.GetPoint3dAt(vertex) - route.GetPoint3dAt(vertex - 1)).GetNormal() + (route.GetPoint3dAt(vertex + 1) - route.GetPoint3dAt(vertex)).GetNormal();
            if (tangent.Length > 1e-09)
            {
                // The left-hand normal of the tangent. It is flipped when side lies on the other
                // side of its own nearest route point.
                Vector3d normal = new Vector3d(-tangent.Y, tangent.X, 0d).GetNormal();
                Point3d near = route.GetClosestPointTo(new Point3d(side.X, side.Y, route.Elevation), false);
                var toSide = new Vector3d(side.X - near.X, side.Y - near.Y, 0d);
                Vector3d dir = toSide.DotProduct(normal) >= 0d ? normal : -normal;
                return Math.Atan2(dir.Y, dir.X);
            }
        }
        return Math.Atan2(side.Y - pole.Position.Y, side.X - pole.Position.X);
    }

    /// <summary>Lamp positions in metres for the illuminance calculation; poles without a known height go to <paramref name="skipped"/>.</summary>
    public static List<LampPlace> Places(Database db, Transaction tr, ProjectSettings s, List<string> skipped, List<string> noPhoto = null)
    {
        // MetersPerUnit defaults to 1, treating drawing units as metres.
        double scale = s.MetersPerUnit.GetValueOrDefault(1d);
        var places = new List<LampPlace>();
        foreach (PoleRecord pole in Drawing.ReadPoles(db, tr, null).Where(p => p.Lamp))
        {
            if (HeightM(pole, s) is not double height)
            {
                skipped.Add(pole.Number);
                continue;
            }
            var (tilt, arm) = Geometry(pole, s);
            // The pole is converted to metres and then offset by the arm along LampDir. For
            // example, a pole at (100, 0) with scale 0.5, arm 2 and LampDir 0 gives (52, 0).
            places.Add(new LampPlace
            {
                X = pole.Position.X * scale + arm * Math.Cos(pole.LampDir),
                Y = pole.Position.Y * scale + arm * Math.Sin(pole.LampDir),
                Z = height,
                AzimuthDeg = pole.LampDir * 180d / Math.PI,
                TiltDeg = tilt,
            });
        }
        // noPhoto is passed on to PoleLayout and EnOut; lamp poles handled above do not use it.
        places.AddRange(PoleLayout.LampPlaces(db, tr, s, skipped, noPhoto));
        places.AddRange(EnOut.Places(db, tr, s, skipped, noPhoto));
        return places;
    }

    /// <summary>One lamp as an electrical consumer; <c>null</c> when its power is unknown.</summary>
    public static Consumer LampConsumer(ProjectSettings s)
    {
        Photometry photometry = Load(s, out _);
        // A positive photometry power wins over LampPowerW. The failure reason from Load is
        // discarded.
        double watts = photometry is not null && photometry.PowerW > 0d ? photometry.PowerW : s.LampPowerW;
        if (watts <= 0d)
            return null;
        // Describes a single one-phase lamp. The name appends GetString53 and LampName only when
        // LampName is not empty.
        return new Consumer
        {
            Kind = ConsumerKind.Lighting,
            Name = StringTable.xg() + (s.LampName.Length > 0 ? StringTable.GetString53() + s.LampName : StringTable.GetString30()),
            Count = 1,
            Phases = 1,
            PowerKw = watts / 1000d,
            CosPhi = s.LampCos,
            Source = StringTable.cAr(),
            Meter = StringTable.pp(),
        };
    }

    /// <summary>
    /// Uses the culture named by GetString340. The default format keeps up to two decimals.
    /// </summary>
    public static string FormatNumber(double v, string f = "0.##") =>
        v.ToString(f, CultureInfo.GetCultureInfo(StringTable.GetString340()));

    /// <summary>
    /// One record from the bracket file. Brackets() keys it by InstallSheet, and Geometry reads
    /// TiltDeg and ArmM.
    /// </summary>
    public sealed class Bracket
    {
        public int InstallSheet;
        public int BracketSheet;
        public double TiltDeg;
        public double ArmM;
        public string Key = StringTable.GetString30();
    }
}
