/*
 * Builds scaled symbol blocks from rule-driven slices of exploded source blocks, previews them in
 * model space and optionally writes them to a separate drawing, all while collecting a text
 * report. Each rule from BuildLibraryRules picks entities by its mode and fixes an anchor point
 * (ax, cy); anchors are stored per symbol so later rules can reuse an earlier symbol's anchor
 * through Ref. One scale factor, taken from the first kept slice, is applied to every block so all
 * symbols share a common size. The report is written to a log folder at the end, even when no
 * block is exported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Matrix3d = Autodesk.AutoCAD.Geometry.Matrix3d;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache { internal void Build()
        {
            DatabaseContext2 dB = new() { db = Doc.Database };
            BlockTableHolder hW = new();
            StringBuilder hX = new();
            // The export path is read before any work; when the variable is unset it stays null
            // and the export step at the end is skipped.
            string hY = Environment.GetEnvironmentVariable(StringTable.ExportFileVariable());
            // Maps each built block name to its id; this is the set that is cloned on export.
            Dictionary<string, ObjectId> hZ = new();
            // Anchor (x, y) per rule symbol. Entries are written even for rules whose selection
            // turned out empty, so a Ref to such a rule still resolves.
            Dictionary<string, (double, double)> ia = new();
            TransactionContext2 ib;
            using (ib.tr = dB.db.TransactionManager.StartTransaction())
            {
                hW.bt = (BlockTable)ib.tr.GetObject(dB.db.BlockTableId, OpenMode.ForWrite);
                foreach (ObjectId id in hW.bt)
                {
                    BlockTableRecord bT = (BlockTableRecord)ib.tr.GetObject(id, OpenMode.ForRead);
                    if (!bT.IsLayout || bT.Name == BlockTableRecord.ModelSpace) continue;
                    foreach (ObjectId vId in bT)
                    {
                        // Viewport 1 is skipped; the check flags only layout viewports whose
                        // custom scale is below 0.5.
                        if (ib.tr.GetObject(vId, OpenMode.ForRead) is Viewport vp && vp.Number != 1 && vp.CustomScale < 0.5)
                            hX.AppendLine($"{StringTable.LoadString17170()}{((Layout)ib.tr.GetObject(bT.LayoutId, OpenMode.ForRead)).LayoutName}{StringTable.LoadString17171()}{FormatDecimal(vp.CustomScale)}{StringTable.LoadString17172()}");
                    }
                }
                LinetypeTable lt = (LinetypeTable)ib.tr.GetObject(dB.db.LinetypeTableId, OpenMode.ForRead);
                List<LayoutSpec> pp = BuildLibraryRules();
                int iE = 0;
                // Rules that kept at least one entity, with their anchor; only these become
                // blocks.
                List<(LayoutSpec part, List<Entity> fl, double ax, double cy)> ld = new();
                foreach (LayoutSpec part in pp)
                {
                    ExtentsRangeFilter filter = new() { part = part };
                    ClearanceCheck check = new();
                    // Entities are exploded from the rule's block in the Base state; hatch-centre
                    // mode passes true as the extra flag.
                    List<Entity> a = ExplodeBlockToEntities(part.Block, part.Base, part.Mode == StringTable.HatchCenterMode(), ref dB, ref ib, ref hW);
                    List<Entity> sp;
                    double ax, cy;
                    if (part.Mode == StringTable.LookupString16305())
                    {
                        // For this mode the block is also exploded in the rule's State.
                        // FilterMovedNotes is applied both ways, so sp and br come from the two
                        // explodes with their arguments swapped.
                        List<Entity> bp = ExplodeBlockToEntities(part.Block, part.State, false, ref dB, ref ib, ref hW);
                        sp = FilterMovedNotes(bp, a);
                        // The Y-range filter runs only when YMax or YMin is set away from its
                        // double default.
                        if (part.YMax < double.MaxValue || part.YMin > double.MinValue) sp = sp.Where(filter.WithinYRange).ToList();
                        List<Entity> br = FilterMovedNotes(a, bp);
                        var fp = br.Select(Instance.TryGetBounds).Where(Instance.HasSpans).ToList();
                        // A rule with an empty Ref and at least one usable bound takes its anchor
                        // from those bounds; otherwise it falls back to the referenced symbol's
                        // anchor.
                        if (fp.Count > 0 && part.Ref.Length == 0)
                        {
                            ax = fp[0].Item2;
                            cy = fp.Max(Instance.LabelText);
                        }
                        else
                        {
                            // The referenced symbol must already be in ia, so any rule with a Ref
                            // has to come after its target in the rule list; otherwise the build
                            // aborts.
                            if (!ia.TryGetValue(part.Ref, out var r0)) throw new InvalidOperationException(part.Symbol + StringTable.LoadString17173() + part.Ref);
                            ax = r0.Item1;
                            // AtRef, or an empty selection, keeps the reference's y; otherwise y
                            // is the highest top of the selected entities.
                            cy = sp.Count == 0 || part.AtRef ? r0.Item2 : sp.Max(Instance.GetEntityTopY);
                        }
                        hX.AppendLine($"{part.Symbol}{StringTable.LoadString17174()}{sp.Count}{StringTable.GetString10676()}{br.Count}{StringTable.LoadString17175()}{fp.Count}{(fp.Count > 0 ? StringTable.GetString223() + FormatDecimal(fp.Min(Instance.CalcLineName)) + StringTable.RangeSeparator() + FormatDecimal(fp.Max(Instance.CalcResultOf)) : StringTable.GetString30())}{StringTable.CountSuffix()}");
                    }
                    else if (part.Mode == StringTable.HatchCenterMode())
                    {
                        sp = a;
                        // The anchor is the centre of the hatch whose top is highest; with no
                        // hatch it falls back to the top-left corner of the union of all extents.
                        var hl = sp.OfType<Hatch>().OrderByDescending(Instance.GetHatchTopY).FirstOrDefault();
                        if (hl != null)
                        {
                            var of = hl.GeometricExtents;
                            ax = (of.MinPoint.X + of.MaxPoint.X) / 2.0;
                            cy = (of.MinPoint.Y + of.MaxPoint.Y) / 2.0;
                        }
                        else
                        {
                            var hm = sp.Select(Instance.GetExtents).ToList();
                            ax = hm.Min(Instance.GetMinX);
                            cy = hm.Max(Instance.GetMaxY);
                        }
                        hX.AppendLine($"{part.Symbol}{StringTable.LoadString17176()}{sp.Count}");
                    }
                    else if (part.Mode == StringTable.TextBoundsMode())
                    {
                        sp = a.Where(Instance.IsNotText).Where(filter.WithinXYRange).ToList();
                        // First() throws when no entity in the XY range yields a measured bound,
                        // so this mode needs at least one match.
                        var t0 = sp.Select(Instance.TryMeasureBounds).Where(Instance.FirstComponent).OrderByDescending(Instance.GetCalcLineName).First();
                        ax = t0.Item2;
                        cy = t0.Item4;
                        hX.AppendLine($"{part.Symbol}{StringTable.LoadString17177()}{sp.Count}");
                    }
                    else
                    {
                        if (!ia.TryGetValue(part.Ref, out var r0)) throw new InvalidOperationException(part.Symbol + StringTable.LoadString17173() + part.Ref);
                        ax = r0.Item1;
                        // The clearance check is measured from the reference anchor's x, so
                        // entities are kept only relative to that position.
                        check.Threshold = ax;
                        sp = a.Where(filter.WithinYBand).Where(check.IsBeyondClearance).ToList();
                        if (part.Mode == StringTable.HatchFillMode())
                        {
                            sp = sp.OfType<Hatch>().Cast<Entity>().ToList();
                            // Only hatches are kept, and sp[0] throws if none pass the filters; y
                            // is the vertical centre of the first one.
                            Extents3d ei = sp[0].GeometricExtents;
                            cy = (ei.MinPoint.Y + ei.MaxPoint.Y) / 2.0;
                        }
                        else if (part.Symbol == StringTable.ZeroLevelSymbol()) cy = 0;
                        else
                        {
                            var br = sp.Select(Instance.GetBoundingBox).ToList();
                            // y is the midpoint between the lowest bottom and the highest top of
                            // the selection.
                            cy = (br.Min(Instance.GetMinY2) + br.Max(Instance.GetTopY)) / 2.0;
                        }
                        hX.AppendLine($"{part.Symbol}{StringTable.LoadString17178()}{sp.Count}");
                    }
                    // The anchor is stored before the empty check so that later references still
                    // work.
                    ia[part.Symbol] = (ax, cy);
                    if (sp.Count == 0)
                        hX.AppendLine($"{StringTable.BlockLinePrefix()}{part.Symbol}{StringTable.LoadString17179()}");
                    else ld.Add((part, sp, ax, cy));
                }
                // Reference length: the largest Y delta among lines with an X span in the first
                // kept rule that has spans. It comes from source units, so the order of rules
                // decides which symbol sets the scale.
                double lN = ld.First(Instance.HasSpans).fl.OfType<Line>().Where(Instance.HasXSpan).Max(Instance.GetYDelta);
                // Uniform scale that maps lN onto ContactProjection × ModuleMm; for example lN = 5
                // and a target of 2.5 give k = 0.5, so every symbol is halved.
                double k = EkScheme.Ugo.ContactProjection * EkScheme.Ugo.ModuleMm / lN;
                hX.AppendLine($"{StringTable.LoadString17180()}{FormatDecimal(lN)}{StringTable.LoadString17181()}{FormatDecimal(EkScheme.Ugo.ContactProjection * EkScheme.Ugo.ModuleMm)}{StringTable.LoadString17182()}{FormatDecimal(k)}{StringTable.LoadString17183()}");
                foreach (var (part, fl, hO, vA) in ld)
                {
                    string kp = StringTable.SymbolBlockPrefix() + part.Symbol;
                    // Rebuilding clears an existing block's contents in place instead of deleting
                    // the record, so its id stays the same.
                    if (hW.bt.Has(kp))
                        foreach (ObjectId id in (BlockTableRecord)ib.tr.GetObject(hW.bt[kp], OpenMode.ForWrite))
                            ib.tr.GetObject(id, OpenMode.ForWrite).Erase();
                    BlockTableRecord bw;
                    if (!hW.bt.Has(kp))
                    {
                        bw = new BlockTableRecord();
                        bw.Name = kp;
                        bw.Origin = Point3d.Origin;
                    }
                    else bw = (BlockTableRecord)ib.tr.GetObject(hW.bt[kp], OpenMode.ForWrite);
                    {
                        BlockTableRecord bT = bw;
                        {
                            // Only a record created just above has a null id; it is added to the
                            // block table and the transaction here.
                            if (bT.ObjectId.IsNull) { hW.bt.Add(bT); ib.tr.AddNewlyCreatedDBObject(bT, true); }
                            // The rightmost matrix applies first: the anchor is moved to the
                            // origin, and then everything is scaled about it, so the anchor
                            // becomes the block's base point.
                            Matrix3d mp = Matrix3d.Scaling(k, Point3d.Origin) * Matrix3d.Displacement(new Vector3d(-hO, -vA, 0));
                            double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
                            foreach (Entity e in fl)
                            {
                                Entity ent = (Entity)e.Clone();
                                string lt0 = ent.Linetype;
                                // A linetype equal to the layer key is resolved to the source
                                // layer's actual linetype name before the entity leaves that
                                // layer.
                                if (string.Equals(lt0, StringTable.LayerLinetypeKey(), StringComparison.OrdinalIgnoreCase) && ib.tr.GetObject(dB.db.LayerTableId, OpenMode.ForRead) is LayerTable lt1 && lt1.Has(e.Layer))
                                    lt0 = ((LinetypeTableRecord)ib.tr.GetObject(((LayerTableRecord)ib.tr.GetObject(lt1[e.Layer], OpenMode.ForRead)).LinetypeObjectId, OpenMode.ForRead)).Name;
                                ent.TransformBy(mp);
                                // Layer, colour 0 (ByBlock) and lineweight ByBlock are forced so
                                // that each insert takes its look from the reference.
                                ent.Layer = StringTable.GetString342();
                                ent.ColorIndex = 0;
                                ent.LineWeight = LineWeight.ByBlock;
                                // An explicit linetype survives only if it is none of the three
                                // keyword values and exists in this drawing; its scale is
                                // multiplied by k so dashes shrink with the geometry.
                                if (!string.Equals(lt0, StringTable.BlockLinetypeKey(), StringComparison.OrdinalIgnoreCase)
                                        && !string.Equals(lt0, StringTable.LayerLinetypeKey(), StringComparison.OrdinalIgnoreCase)
                                        && !string.Equals(lt0, StringTable.DefaultLinetype(), StringComparison.OrdinalIgnoreCase)
                                        && lt.Has(lt0))
                                { ent.Linetype = lt0; ent.LinetypeScale = ent.LinetypeScale * k; }
                                else ent.Linetype = StringTable.DefaultLinetype();
                                bT.AppendEntity(ent); ib.tr.AddNewlyCreatedDBObject(ent, true);
                                // Extents are read after the transform, so the logged ranges are
                                // in block units around the anchor.
                                Extents3d xe = ent.GeometricExtents;
                                x0 = Math.Min(x0, xe.MinPoint.X); x1 = Math.Max(x1, xe.MaxPoint.X);
                                y0 = Math.Min(y0, xe.MinPoint.Y); y1 = Math.Max(y1, xe.MaxPoint.Y);
                            }
                            hZ[kp] = bT.ObjectId;
                            hX.AppendLine($"{StringTable.BlockLinePrefix()}{kp}{StringTable.LoadString17184()}{FormatDecimal(x0)}{StringTable.RangeSeparator()}{FormatDecimal(x1)}{StringTable.YRangeLabel()}{FormatDecimal(y0)}{StringTable.RangeSeparator()}{FormatDecimal(y1)}{StringTable.LoadString17185()}{string.Join(StringTable.GetString223(), fl.GroupBy(Instance.GetTypeName).Select(Instance.GroupKeyText))}{(fl.OfType<DBText>().Any() || fl.OfType<MText>().Any() ? StringTable.TextListLabel() + string.Join(StringTable.TextListSeparator(), fl.OfType<DBText>().Select(Instance.GetTextString).Concat(fl.OfType<MText>().Select(Instance.GetPlainText))) : StringTable.GetString30())}");
                            BlockTableRecord hM = (BlockTableRecord)ib.tr.GetObject(hW.bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                            // Previews sit in a grid of six columns: x = 100000 + 60·(iE mod 6), y
                            // = −90·(iE / 6). Despite their names, yt holds x and xt holds y. For
                            // iE = 7 the insert lands at (100060, −90).
                            double yt = 100000 + iE % 6 * 60, xt = -(iE / 6) * 90;
                            BlockReference ins = new(new Point3d(yt, xt, 0), bT.ObjectId);
                            hM.AppendEntity(ins); ib.tr.AddNewlyCreatedDBObject(ins, true);
                            Line axis = new(new Point3d(yt - 3, xt, 0), new Point3d(yt + 3, xt, 0)) { ColorIndex = 1 };
                            hM.AppendEntity(axis); ib.tr.AddNewlyCreatedDBObject(axis, true);
                            MText lab = new()
                            {
                                Location = new Point3d(yt, xt - 48, 0), TextHeight = CorridorGapM, Contents = part.Symbol,
                                Attachment = AttachmentPoint.TopCenter
                            };
                            hM.AppendEntity(lab); ib.tr.AddNewlyCreatedDBObject(lab, true);
                            iE++;
                        }
                    }
                }
                // Number of preview rows, rounded up; 7 blocks give 2 rows.
                int af = (iE + 5) / 6;
                // Each logged row frame runs from x 99970 to 100330, which is 360 wide and covers
                // the six 60-unit columns, and from y −90s−55 to −90s+32.
                for (int s = 0; s < af; s++) hX.AppendLine($"{StringTable.FrameLinePrefix()}{FormatDecimal(99970.0)}{StringTable.GetString149()}{FormatDecimal(-s * 90 - 55)}{StringTable.GetString150()}{FormatDecimal(100330.0)}{StringTable.GetString149()}{FormatDecimal(-s * 90 + 32)}{StringTable.LoadString17186()}{s}");
                ib.tr.Commit();
            }
            if (hY != null && hZ.Count > 0)
            {
                using Database target = new(true, true);
                // Only the blocks built in this run are cloned; Replace overwrites same-named
                // records in the fresh target database.
                dB.db.WblockCloneObjects(new ObjectIdCollection(hZ.Values.ToArray()), target.BlockTableId, new IdMapping(),
                    DuplicateRecordCloning.Replace, false);
                target.SaveAs(hY, DwgVersion.AC1027);
                hX.AppendLine($"{StringTable.LoadString17187()}{hZ.Count}{StringTable.LoadString17188()}{hY}");
            }
            // The UCS is reset to world after the build, whether or not an export happened.
            Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
            string d0 = Environment.GetEnvironmentVariable(StringTable.LogFolderVariable());
            // The report goes to the log folder variable, or to the temp path when that is unset
            // or empty, as UTF-8 with a byte-order mark.
            File.WriteAllText(Path.Combine(string.IsNullOrEmpty(d0) ? Path.GetTempPath() : d0, StringTable.LoadString17189()), hX.ToString(), new UTF8Encoding(true));
        } }
    }
}
