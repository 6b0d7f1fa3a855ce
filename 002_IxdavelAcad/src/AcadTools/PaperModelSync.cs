/*
 * Finds entities that carry a stored type in the project's data store, on paper layouts and in
 * model space, and decides for each which layout viewport it belongs to. It then either erases
 * those entities or moves them into model space. CollectSyncItems builds SyncItem records from the
 * viewport list produced by CollectViewports, whose paper-to-model matrices come from
 * GetViewportMatrix. RunSync collects once to show a plan and asks for a choice, then collects
 * again under the document lock and calls EraseEntities or ReplaceWithClones, and finally runs
 * topology sync. ReplaceWithClones deep-clones paper items into model space, moves them with
 * MoveEntity, which also rewrites coordinates kept in the store, and repoints stored references
 * from the erased originals to the clones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcadTools
{
    /// <summary>
    /// All state lives in parameters and the database. The only static field is the read-only
    /// MainKinds table, which decides which types count as main in the report and the plan.
    /// </summary>
    internal static class PaperModelSync
    {
        // Поиск размеченных объектов (с типом в хранилище) на всех листах и в модели.
        // ToModel — матрица лист→модель видового экрана, под которым лежит объект;
        // null = экран не найден.
        internal static List<SyncItem> CollectSyncItems(Database db, Transaction tr)
        {
            // Viewports are collected first because both loops below test anchor points against
            // them.
            var paperAt = CollectViewports(db, tr);                 // видовые экраны листов, по порядку вкладок
            var ids = new List<SyncItem>();
            var modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
            var lt = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            string ctab = StringTable.GetString30();
            // If the current layout cannot be read, ctab keeps StringTable.GetString30(), and the
            // current-tab rule in the model loop then matches only a layout with that name.
            try { ctab = LayoutManager.Current.CurrentLayout; } catch { }
            // Filled by the paper loop and read by the model loop, so the paper pass must run
            // first.
            var paperLayouts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);   // вкладки с найденными объектами
            foreach (DBDictionaryEntry e in lt)
            {
                var layout = (Layout)tr.GetObject(e.Value, OpenMode.ForRead);
                if (layout.BlockTableRecordId == modelSpace) continue;       // "Модель" вкладкой не считаем
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead))
                {
                    // Uses the same class-name test that CollectViewports uses to select
                    // viewports, so viewport entities never become items.
                    if (id.ObjectClass.DxfName == StringTable.gN()) continue;   // сами видовые экраны пропускаем
                    var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    // Entities for which Kind returns null are not synchronised at all.
                    string? type = Ixdavel.Acad.NzStore.Kind(tr, ent);
                    if (type is null) continue;
                    Point3d at = GetAnchorPoint(ent);
                    // Hosts are only viewports on the same layout whose paper rectangle contains
                    // the anchor, edges included. With no host, ToModel stays null and the item is
                    // still listed.
                    var hosts = paperAt.Where(h => h.Layout == layout.LayoutName && IsInside(h.Paper, at)).ToList();
                    var host = hosts.OrderByDescending(h => h.Area).FirstOrDefault();        // вид поверх вида — берём наибольший
                    ids.Add(new SyncItem { Id = id, Kind = type, Title = BuildTitle(tr, ent, type), Layout = layout.LayoutName, OnPaper = true, ToModel = host?.ToModel });
                    paperLayouts.Add(layout.LayoutName);
                }
            }
            if (paperAt.Count > 0)                   // в модели — только если на листах есть видовые экраны
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(modelSpace, OpenMode.ForRead))
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    string? type = Ixdavel.Acad.NzStore.Kind(tr, ent);
                    if (type is null) continue;
                    var at = GetAnchorPoint(ent);
                    // The window test works in 2D, so the anchor's Z is dropped.
                    var at2d = new Point2d(at.X, at.Y);
                    // An item whose anchor falls inside any viewport's model-space window, on any
                    // layout, is skipped entirely. Only model objects outside every window are
                    // listed.
                    if (paperAt.Any(w => IsInsidePolygon(w.Window, at2d))) continue;       // уже виден в окне вида
                    // Here the model-space anchor is tested against the viewports' paper
                    // rectangles, reading its X and Y as paper coordinates. Objects outside all of
                    // them are dropped.
                    var hosts = paperAt.Where(h => IsInside(h.Paper, at)).ToList();
                    if (hosts.Count == 0) continue;
                    // куда посадить: единственная вкладка, иначе текущая, иначе единственная с объектами;
                    // в ней — в самый крупный вид
                    var groups = hosts.GroupBy(h => h.Layout).ToList();
                    // Example: hosts on layouts A and B with B current gives B. If neither is
                    // current and the paper pass found items only on A, A is picked. If items were
                    // found on both or on neither, group is null.
                    var group = groups.Count == 1 ? groups[0]
                        : groups.FirstOrDefault(g => g.Key.Equals(ctab, StringComparison.OrdinalIgnoreCase))
                          ?? (paperLayouts.Count == 1 ? groups.FirstOrDefault(g => paperLayouts.Contains(g.Key)) : null);
                    // When group is null the item is kept with ToModel null and Layout set to
                    // StringTable.GetString30(), so RunSync will not offer the relocating option.
                    ViewportInfo? vp = group?.OrderByDescending(h => h.Area).First();
                    ids.Add(new SyncItem { Id = id, Kind = type, Title = BuildTitle(tr, ent, type), Layout = vp?.Layout ?? StringTable.GetString30(), OnPaper = false, ToModel = vp?.ToModel });
                }
            // Paper items precede model items in the returned list.
            return ids;
        }

        // Список для палитры: объекты основных типов, затем строка с числом прочих.
        internal static List<(string Label, ObjectId Id)> BuildReport(List<SyncItem> all)
        {
            // Each main-kind item becomes one line carrying its ObjectId. Paper items always show
            // their layout, while model items show it only when Layout is non-empty.
            var list = new List<(string, ObjectId)>();
            foreach (var f in all.Where(f => MainKinds.ContainsKey(f.Kind)))
                list.Add((f.OnPaper ? f.Title + StringTable.cHn() + f.Layout + StringTable.cHO() : f.Title + StringTable.cHm() + (f.Layout.Length > 0 ? StringTable.GN() + f.Layout + StringTable.GK() : StringTable.GetString30()) + StringTable.cHN(), f.Id));
            // Items whose Kind is not a MainKinds key are not listed one by one. For example,
            // three such items give a single summary line with 3 and ObjectId.Null, which points
            // to no object.
            int n = all.Count(f => !MainKinds.ContainsKey(f.Kind));
            if (n > 0) list.Add((StringTable.cHo() + n + StringTable.cHP(), ObjectId.Null));
            return list;
        }

        // Показать план действий, спросить вариант и выполнить его; затем синхронизировать топологию.
        internal static bool RunSync(Document doc)
        {
            Database db = doc.Database;
            List<SyncItem> items;
            // This first collection only feeds the dialog and is committed without changes.
            using (Transaction tr = db.TransactionManager.StartTransaction()) { items = CollectSyncItems(db, tr); tr.Commit(); }
            // Returns false without prompting when nothing is marked.
            if (items.Count == 0) return false;
            // Plan lines cover main kinds only. others is the remainder, so items of other kinds
            // appear only as a count.
            var plan = items.Where(f => MainKinds.ContainsKey(f.Kind))
                .Select(f => StringTable.vc() + f.Title + (f.OnPaper ? StringTable.Dwb() + f.Layout + StringTable.GK() : StringTable.DwB()))
                .ToList();
            int others = items.Count - plan.Count;
            // all is true only when every item, paper or model, has a host matrix. Any item
            // without one removes the relocating option from the choices.
            bool all = items.All(f => f.ToModel is not null);
            // At most 12 plan lines are shown. With 15, the message lists 12 and adds the count 3.
            string msg = StringTable.cHp() + string.Join(StringTable.GetString63(), plan.Take(12))
                + (plan.Count > 12 ? StringTable.UC() + (plan.Count - 12) : StringTable.GetString30())
                + (others > 0 ? StringTable.cHQ() + others + StringTable.GetString203() : StringTable.GetString30())
                + StringTable.cHq()
                + (all ? StringTable.cHr() : StringTable.cHR());
            // Choices are later compared by their text, not by index, because the list has three
            // or two entries depending on all.
            string[] opts = all ? new[] { StringTable.cHs(), StringTable.cHS(), StringTable.aQz() } : new[] { StringTable.cHS(), StringTable.aQz() };
            // In console mode no dialog is shown and index 0 is taken. That is the relocating
            // option when all is true and the erase option otherwise.
            int? pick = Ixdavel.Acad.App.IsConsole ? 0 : Obvovio.Ui.ModalHost.Choice(StringTable.cHT(), msg, opts);
            // A null pick and the cancel option both return false before the document is touched.
            if (pick is null || opts[pick.Value] == StringTable.aQz()) return false;
            using (doc.LockDocument())
            {
                // Items are collected again inside the lock, so the chosen action works on the
                // drawing as it is now rather than on the list shown in the dialog.
                using (Transaction read = db.TransactionManager.StartTransaction()) { items = CollectSyncItems(db, read); read.Commit(); }
                // n is the number of entities erased or moved, and it is reported in the message.
                int n = opts[pick.Value] == StringTable.cHS() ? EraseEntities(db, items) : ReplaceWithClones(db, items);
                Ixdavel.Acad.App.Message(StringTable.cHt() + (opts[pick.Value] == StringTable.cHS() ? StringTable.cHu() : StringTable.cHU())
                    + StringTable.mV() + n + StringTable.GetString203());
                // Topology sync runs after either action, still under the document lock, with
                // settings loaded from this database.
                Ixdavel.Acad.Topology.SyncAll(db, Ixdavel.Acad.ProjectSettings.Load(db), null, Ixdavel.Acad.App.Message, Ixdavel.Acad.App.Message);
            }
            return true;
        }

        // Стереть все найденные объекты.
        internal static int EraseEntities(Database db, List<SyncItem> items)
        {
            int n = 0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // All erasures happen in one transaction. Ids already erased and objects that are
                // not entities are skipped and not counted, so the result can be smaller than
                // items.Count.
                foreach (var item in items)
                {
                    if (item.Id.IsErased) continue;
                    var ent = tr.GetObject(item.Id, OpenMode.ForWrite) as Entity;
                    if (ent is null) continue;
                    ent.Erase();
                    n++;
                }
                tr.Commit();
                return n;
            }
        }

        // Объекты с листов копируются в модель (по вкладкам, одной пачкой), оригиналы стираются,
        // копии переносятся по матрице вида; ссылки на старые объекты переписываются на копии.
        // Объекты модели с найденным видом переносятся на месте.
        internal static int ReplaceWithClones(Database db, List<SyncItem> items)
        {
            // Paper items without a matrix are neither cloned nor erased, and model items without
            // one are not moved. Only items with ToModel add to n.
            int n = 0;
            ObjectId modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
            // relink collects original-to-clone ids across all layout groups and is passed whole
            // to RelinkReferences after each group.
            var relink = new Dictionary<ObjectId, ObjectId>();
            foreach (var grp in items.Where(f => f.OnPaper && f.ToModel is not null).GroupBy(f => f.Layout))
            {
                var list = grp.ToList();
                var map = new List<(SyncItem, ObjectId)>();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var idm = new IdMapping();
                    // Each layout's paper items are cloned into model space in one
                    // DeepCloneObjects call. Only originals found in the IdMapping get a clone
                    // entry; any missing from it stay on the layout untouched.
                    db.DeepCloneObjects(new ObjectIdCollection(list.Select(f => f.Id).ToArray()), modelSpace, idm, false);
                    foreach (var f in list)
                        if (idm.Contains(f.Id)) map.Add((f, idm[f.Id].Value));
                    tr.Commit();
                }
                // Erasing the originals and moving the clones happen in a second transaction,
                // after the clone transaction has committed.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var m in map) relink[m.Item1.Id] = m.Item2;
                    foreach (var (f, cloneId) in map)
                    {
                        tr.GetObject(f.Id, OpenMode.ForWrite).Erase();
                        // Each clone is moved by the matrix of the viewport that hosted its
                        // original, taking paper coordinates to model coordinates.
                        MoveEntity(tr, (Entity)tr.GetObject(cloneId, OpenMode.ForWrite), f.ToModel!.Value); n++;
                    }
                    // References are rewritten in the same transaction that erases the originals,
                    // so stored pointers to them end up on the clones when it commits.
                    RelinkReferences(db, tr, relink);
                    tr.Commit();
                }
            }
            // Model items are moved in place by their chosen viewport's matrix in one final
            // transaction. No cloning or relinking is involved.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            { foreach (var f in items.Where(f => !f.OnPaper && f.ToModel is not null))
                { MoveEntity(tr, (Entity)tr.GetObject(f.Id, OpenMode.ForWrite), f.ToModel!.Value); n++; }
              tr.Commit(); }
            return n;
        }

        // В данных объектов модели заменить ссылки на старые объекты ссылками на копии:
        // и указатели, и записи вида «ключ=дескриптор».
        private static void RelinkReferences(Database db, Transaction tr, Dictionary<ObjectId, ObjectId> map)
        {
            // With no clones there is nothing to rewrite.
            if (map.Count == 0) return;
            // emap maps old handle text to new handle text, case-insensitively. It keeps only
            // handles of four or more characters or containing a letter. For example, old handle
            // '1A' is kept but '123' is not, so a text value 'key=123' stays as is.
            var emap = map.Where(kv => { string h = kv.Key.Handle.ToString(); return h.Length >= 4 || h.Any(char.IsLetter); })
                .ToDictionary(kv => kv.Key.Handle.ToString(), kv => kv.Value.Handle.ToString(), StringComparer.OrdinalIgnoreCase);
            ObjectId modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
            // Only model-space objects are scanned; references held by objects elsewhere are not
            // changed.
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(modelSpace, OpenMode.ForRead))
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                if (obj.ExtensionDictionary.IsNull) continue;
                var exd = (DBDictionary)tr.GetObject(obj.ExtensionDictionary, OpenMode.ForRead);
                if (!exd.Contains(StringTable.Qu())) continue;
                // Only an Xrecord stored under the StringTable.Qu() key of the extension
                // dictionary is examined. A missing entry, another object type or empty data skips
                // the object.
                if (tr.GetObject(exd.GetAt(StringTable.Qu()), OpenMode.ForRead) is not Xrecord xr || xr.Data is null) continue;
                bool changed = false;
                var buf = new List<TypedValue>();
                foreach (TypedValue tv in xr.Data)
                {
                    // Soft pointers are replaced by looking up their id in map.
                    if (tv.TypeCode == (int)DxfCode.SoftPointerId && tv.Value is ObjectId oi && map.TryGetValue(oi, out ObjectId newId))
                    { buf.Add(new TypedValue(tv.TypeCode, newId)); changed = true; continue; }
                    // Text values are split at the first '='. If '=' is not the first character
                    // and the rest equals an old handle, the part up to and including '=' is kept
                    // and the new handle appended; for example, 'key=2A3F' becomes 'key=' plus the
                    // clone's handle.
                    if (tv.TypeCode == (int)DxfCode.Text && tv.Value is string s && s.IndexOf('=') is int k and > 0
                        && emap.TryGetValue(s.Substring(k + 1), out string? newHandle))
                    { buf.Add(new TypedValue(tv.TypeCode, s.Substring(0, k + 1) + newHandle)); changed = true; continue; }
                    buf.Add(tv);
                }
                // The Xrecord is opened for write only when something changed. Its data is then
                // replaced as a whole with the rebuilt buffer, in the original order.
                if (changed) { xr.UpgradeOpen(); xr.Data = new ResultBuffer(buf.ToArray()); }
            }
        }

        // Пересчитать координаты, хранящиеся в данных объекта, той же матрицей.
        private static void TransformStoredData(Transaction tr, Entity ent, Matrix3d m)
        {
            // Map drops any stored Z: points start at Z 0, and only X and Y of the result are
            // written back.
            Point3d Map(double x, double y) => new Point3d(x, y, 0).TransformBy(m);

            var data = Ixdavel.Acad.NzStore.Read(tr, ent);
            string? kind;
            // Nothing is done when the object has no stored data or the data lacks the
            // StringTable.Nw() entry. That value is reused as the kind when writing back.
            if (data is null || (kind = data.GetValueOrDefault(StringTable.Nw())) is null) return;
            // Links are read before any change and passed unchanged to Write.
            var links = Ixdavel.Acad.NzStore.ReadLinks(tr, ent);
            bool changed = false;
            // Each of the two pairs of separate X and Y keys is transformed only when both values
            // of the pair parse.
            foreach (var (xKey, yKey) in new[] { (StringTable.bSh(), StringTable.bSI()), (StringTable.Cri(), StringTable.CrJ()) })
            {
                if (TryParseDouble(data.GetValueOrDefault(xKey), out double x) && TryParseDouble(data.GetValueOrDefault(yKey), out double y))
                {
                    Point3d p = Map(x, y);
                    data[xKey] = FormatDouble(p.X);
                    data[yKey] = FormatDouble(p.Y);
                    changed = true;
                }
            }
            // The loop walks a snapshot of the keys while it writes values back into data.
            foreach (string key in data.Keys.ToList())
            {
                string value = data[key];
                string[] parts = value.Split(';');
                bool isPoint = key == StringTable.Cqn() || key == StringTable.CqO();
                // For the two point keys, the value must split on ';' into exactly two numbers.
                // The result is joined with StringTable.eu().
                if (isPoint && parts.Length == 2 && TryParseDouble(parts[0], out double px) && TryParseDouble(parts[1], out double py))
                {
                    Point3d p = Map(px, py);
                    data[key] = FormatDouble(p.X) + StringTable.eu() + FormatDouble(p.Y);
                    changed = true;
                }
                else if (key == StringTable.GetString191() && value.StartsWith(StringTable.Cfi(), StringComparison.Ordinal) && parts.Length >= 3
                    && TryParseDouble(parts[parts.Length - 2], out double tx) && TryParseDouble(parts[parts.Length - 1], out double ty))
                {
                    // For the StringTable.GetString191() key, a value with the StringTable.Cfi()
                    // prefix and at least three ';'-separated parts has its last two parts treated
                    // as X and Y. The other parts are kept, and the numbers use format
                    // StringTable.eW() rather than FormatDouble.
                    Point3d p = Map(tx, ty);
                    parts[parts.Length - 2] = p.X.ToString(StringTable.eW(), CultureInfo.InvariantCulture);
                    parts[parts.Length - 1] = p.Y.ToString(StringTable.eW(), CultureInfo.InvariantCulture);
                    data[key] = string.Join(StringTable.eu(), parts);
                    changed = true;
                }
                else
                {
                    // Keys with the StringTable.GetString10786() prefix hold '|'-separated values
                    // whose first four are two points. Segments after them are kept, and continue
                    // skips the polyline rule below.
                    if (key.StartsWith(StringTable.GetString10786(), StringComparison.Ordinal))
                    {
                        string[] seg = value.Split('|');
                        if (seg.Length >= 4 && TryParseDouble(seg[0], out double x1) && TryParseDouble(seg[1], out double y1)
                            && TryParseDouble(seg[2], out double x2) && TryParseDouble(seg[3], out double y2))
                        {
                            Point3d a = Map(x1, y1);
                            Point3d b = Map(x2, y2);
                            seg[0] = FormatDouble(a.X);
                            seg[1] = FormatDouble(a.Y);
                            seg[2] = FormatDouble(b.X);
                            seg[3] = FormatDouble(b.Y);
                            data[key] = string.Join(StringTable.GetString150(), seg);
                            changed = true;
                            continue;
                        }
                    }
                    // For a polyline, the StringTable.CKq() entry is rebuilt from the polyline's
                    // vertices, which MoveEntity has already transformed.
                    if (key == StringTable.CKq() && ent is Polyline pl)
                    {
                        data[key] = Ixdavel.Acad.Drawing.VertsText(pl);
                        changed = true;
                    }
                }
            }
            // If nothing matched, the store is not rewritten.
            if (!changed) return;
            // Before writing, the kind entry and the StringTable.WR() and StringTable.BSR()
            // entries are removed from the dictionary; the kind is passed separately to Write.
            data.Remove(StringTable.Nw());
            data.Remove(StringTable.WR());
            data.Remove(StringTable.BSR());
            Ixdavel.Acad.NzStore.Write(tr, ent, kind, data, links);
        }

        // Перенести объект матрицей вида; при масштабе, отличном от 1, вернуть прежние
        // масштаб блока, высоту и ширину текста, ширины сегментов полилинии.
        private static void MoveEntity(Transaction tr, Entity obj, Matrix3d m)
        {
            // sc is the matrix scale; for a 1:100 viewport it is 100. Without the restores below,
            // a text 2.5 high would become 250 high while its position moves correctly.
            double sc = m.GetScale();
            // When sc differs from 1 by more than 1e-9, block references get their old scale
            // factors back, while rotation and position still come from the matrix.
            if (obj is BlockReference r) { Scale3d s = r.ScaleFactors; r.TransformBy(m); if (Math.Abs(sc - 1) > 1e-9) r.ScaleFactors = s; }
            else if (obj is MText t) { double h = t.TextHeight, wd = t.Width; t.TransformBy(m); if (Math.Abs(sc - 1) > 1e-9) { t.TextHeight = h; t.Width = wd; } }
            else if (obj is DBText dt) { double h = dt.Height; dt.TransformBy(m); if (Math.Abs(sc - 1) > 1e-9) dt.Height = h; }
            else if (obj is Polyline pl)
            {
                // Start and end widths of every vertex are captured before the transform, then
                // written back by index when the scale is not 1.
                var ws = Enumerable.Range(0, pl.NumberOfVertices).Select(v => (pl.GetStartWidthAt(v), pl.GetEndWidthAt(v))).ToList();
                pl.TransformBy(m);
                if (Math.Abs(sc - 1) > 1e-9) for (int v = 0; v < ws.Count; v++) { pl.SetStartWidthAt(v, ws[v].Item1); pl.SetEndWidthAt(v, ws[v].Item2); }
            }
            else obj.TransformBy(m);
            // Stored coordinates are transformed after the geometry, so for a polyline the vertex
            // text is taken from the moved shape.
            TransformStoredData(tr, obj, m);
        }

        // Видовые экраны на листах (кроме экрана самого листа): рамка на листе, площадь,
        // матрица лист→модель и рамка, перенесённая в модель.
        private static List<ViewportInfo> CollectViewports(Database db, Transaction tr)
        {
            var list = new List<ViewportInfo>();
            ObjectId modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(db);
            foreach (DBDictionaryEntry e in (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead))
            {
                var layout = (Layout)tr.GetObject(e.Value, OpenMode.ForRead);
                if (layout.BlockTableRecordId == modelSpace) continue;
                // paperVp is the first id returned by GetViewports and is excluded below.
                ObjectId paperVp = ObjectId.Null;
                try
                {
                    var vps = layout.GetViewports();
                    if (vps != null && vps.Count > 0) paperVp = vps[0];
                }
                catch { }
                // If GetViewports throws or returns nothing, the first viewport entity met in the
                // layout block is skipped instead.
                bool skipFirst = paperVp.IsNull;
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead))
                {
                    if (id.ObjectClass.DxfName != StringTable.gN()) continue;
                    var vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    if (skipFirst) { skipFirst = false; continue; }
                    // Viewports with zero or negative size or scale are ignored, as is one with a
                    // zero-length view direction, which GetViewportMatrix needs as a plane normal.
                    if (id == paperVp || vp.Width <= 0 || vp.Height <= 0 || vp.CustomScale <= 0) continue;
                    if (vp.ViewDirection.IsZeroLength()) continue;
                    Matrix3d toModel = GetViewportMatrix(vp);
                    Point3d c = vp.CenterPoint;
                    // Corners go around the rectangle in order, so the mapped Window is a proper
                    // quadrilateral for IsInsidePolygon. It is rotated in model space when the
                    // view is twisted.
                    var corners = new[]
                    {
                        new Point3d(c.X - vp.Width / 2, c.Y - vp.Height / 2, 0),
                        new Point3d(c.X + vp.Width / 2, c.Y - vp.Height / 2, 0),
                        new Point3d(c.X + vp.Width / 2, c.Y + vp.Height / 2, 0),
                        new Point3d(c.X - vp.Width / 2, c.Y + vp.Height / 2, 0),
                    };
                    list.Add(new ViewportInfo
                    {
                        Layout = layout.LayoutName,
                        Area = vp.Width * vp.Height,
                        ToModel = toModel,
                        Paper = new Extents2d(c.X - vp.Width / 2, c.Y - vp.Height / 2, c.X + vp.Width / 2, c.Y + vp.Height / 2),
                        Window = corners.Select(p => p.TransformBy(toModel)).Select(p => new Point2d(p.X, p.Y)).ToArray(),
                    });
                }
            }
            return list;
        }

        // Матрица лист→модель по видовому экрану: поворот, цель и направление вида, масштаб.
        internal static Matrix3d GetViewportMatrix(Viewport vp)
        {
            // a maps view coordinates to world coordinates. It builds the plane of the view
            // direction, shifts it to the target, then turns it by minus the twist about the view
            // direction at the target.
            Matrix3d a = Matrix3d.Rotation(-vp.TwistAngle, vp.ViewDirection, vp.ViewTarget)
                       * Matrix3d.Displacement(vp.ViewTarget - Point3d.Origin)
                       * Matrix3d.PlaneToWorld(vp.ViewDirection);
            // b maps view coordinates to paper. It shifts ViewCenter to CenterPoint, then scales
            // by CustomScale about CenterPoint; its inverse goes back from paper to view.
            Matrix3d b = Matrix3d.Scaling(vp.CustomScale, vp.CenterPoint)
                       * Matrix3d.Displacement(vp.CenterPoint - new Point3d(vp.ViewCenter.X, vp.ViewCenter.Y, 0));
            // Example: plan view, no twist, target at origin, ViewCenter (0,0), CenterPoint
            // (200,150) and CustomScale 0.01. Paper point (201,150) gives view point (100,0) and
            // model point (100,0).
            return a * b.Inverse();
        }

        /// <summary>
        /// Edges count as inside, so a point on the shared border of two touching viewports is
        /// hosted by both.
        /// </summary>
        private static bool IsInside(Extents2d e, Point3d p) =>
            p.X >= e.MinPoint.X && p.X <= e.MaxPoint.X && p.Y >= e.MinPoint.Y && p.Y <= e.MaxPoint.Y;

        private static bool IsInsidePolygon(Point2d[] poly, Point2d q)
        {
            bool inside = false;
            // Even-odd ray test: each edge that straddles q's horizontal line and crosses it to
            // the right of q flips inside. Horizontal edges never pass the first test, so the
            // division is not reached for them. Example: square (0,0)-(10,10) with q (5,5) flips
            // once on the right edge and gives true. An empty array gives false.
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > q.Y) != (poly[j].Y > q.Y)
                    && q.X < (poly[j].X - poly[i].X) * (q.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) inside = !inside;
            return inside;
        }

        // Точка привязки: вставка блока/место многострочного и однострочного текста,
        // первая вершина линии, иначе центр габаритов.
        private static Point3d GetAnchorPoint(Entity ent)
        {
            switch (ent)
            {
                case BlockReference brr: return brr.Position;
                case MText mt: return mt.Location;
                case DBText dbt: return dbt.Position;
                // A polyline with no vertices falls through to the extents rule.
                case Polyline p when p.NumberOfVertices > 0: return p.GetPoint3dAt(0);
                default:
                    // When the extents cannot be computed, the origin is returned and then tested
                    // like any other anchor.
                    try { var ge = ent.GeometricExtents; return ge.MinPoint + (ge.MaxPoint - ge.MinPoint) / 2; }
                    catch { return Point3d.Origin; }
            }
        }

        // Читаемая подпись: название типа с заглавной буквы и имя из свойств, если задано.
        private static string BuildTitle(Transaction tr, Entity ent, string type)
        {
            // The name comes from the StringTable.lm() entry, else StringTable.CIl(), else
            // StringTable.GetString30(). A type outside MainKinds gets the StringTable.cHV()
            // label.
            var data = Ixdavel.Acad.NzStore.Read(tr, ent);
            string name = data?.GetValueOrDefault(StringTable.lm()) ?? data?.GetValueOrDefault(StringTable.CIl()) ?? StringTable.GetString30();
            string kind = MainKinds.TryGetValue(type, out string? k) ? k : StringTable.cHV();
            // Only the label's first character is uppercased. A non-empty name is appended between
            // StringTable.GN() and StringTable.GK().
            if (name.Length <= 0) return $"{char.ToUpper(kind[0])}{kind.Substring(1)}";
            return $"{char.ToUpper(kind[0])}{kind.Substring(1)}" + StringTable.GN() + name + StringTable.GK();
        }

        /// <summary>
        /// Keys are stored type names and values are display labels. These nine keys decide which
        /// items BuildReport and RunSync list one by one.
        /// </summary>
        private static readonly Dictionary<string, string> MainKinds = new()
        {
            [StringTable.aiF()] = StringTable.sY(),
            [StringTable.aif()] = StringTable.WC(),
            [StringTable.GetString107()] = StringTable.Cqv(),
            [StringTable.Text1033()] = StringTable.cHv(),
            [StringTable.aiV()] = StringTable.buo(),
            [StringTable.BsQ()] = StringTable.cHW(),
            [StringTable.bGs()] = StringTable.cHw(),
            [StringTable.Text860()] = StringTable.wu(),
            [StringTable.Bzr()] = StringTable.cHX(),
        };

        /// <summary>
        /// Parsing uses the invariant culture with NumberStyles.Float, so '1.5' and '1e3' parse but
        /// '1,5' does not.
        /// </summary>
        internal static bool TryParseDouble(string? s, out double v) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        /// <summary>
        /// Counterpart of TryParseDouble: the invariant culture with the StringTable.Qm() format,
        /// so written values read back under any system locale.
        /// </summary>
        internal static string FormatDouble(double v) => v.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);

        // Найденный объект: где лежит и куда переносится.
        internal sealed class SyncItem
        {
            /// <summary>
            /// Id of the found entity. For paper items it is the original, which ReplaceWithClones
            /// erases.
            /// </summary>
            public ObjectId Id;
            /// <summary>
            /// True for entities in a layout block, false for model-space entities.
            /// </summary>
            public bool OnPaper;
            /// <summary>
            /// Paper-to-model matrix of the host viewport, or null when no host was found. It
            /// decides whether the item is relocated.
            /// </summary>
            public Matrix3d? ToModel;
            public string Kind = StringTable.GetString30();
            public string Title = StringTable.GetString30();
            /// <summary>
            /// For paper items, the layout holding the entity; for model items, the layout of the
            /// chosen viewport.
            /// </summary>
            public string Layout = StringTable.GetString30();
        }

        // Видовой экран листа: рамка на листе, матрица в модель и рамка в модели.
        private sealed class ViewportInfo
        {
            /// <summary>
            /// Viewport rectangle in paper coordinates, used by IsInside.
            /// </summary>
            public Extents2d Paper;
            public Matrix3d ToModel;
            /// <summary>
            /// Paper width times height.
            /// </summary>
            public double Area;
            public string Layout = StringTable.GetString30();
            /// <summary>
            /// The four corners mapped to model space in the order listed, used by IsInsidePolygon.
            /// </summary>
            public Point2d[] Window = Array.Empty<Point2d>();
        }
    }
}
