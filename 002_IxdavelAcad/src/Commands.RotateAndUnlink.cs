/*
 * Rotates drawing labels toward a view angle, strips a stored data entry from chosen objects and
 * the labels linked to them, and gathers drawing texts for checking. All three routines work
 * inside a transaction the caller supplies and report their result as a string or list.
 * RotateLabels reads each model-space object's record through NzStore, filters it by the selection
 * or by a link to it, then turns it according to its kind and counts each change. EraseLabelData
 * uses the same records and links across every layout block, while CollectDrawingTexts feeds each
 * text it finds to AddUnsafeCharWarning. The command methods hand their delegates to ErrorLog.Run.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{

    // Поворачивает подписи, символы и тексты пространства модели под угол вида;
    // chosen ограничивает набор объектов (null — весь чертёж).
    internal static string RotateLabels(Database db, Transaction tr, ProjectSettings settings,
        System.Collections.Generic.ICollection<ObjectId> chosen, double angle)
    {
        // The target angle angle is kept in state and passed by ref to every IsAxisAligned check.
        // Every rotation aims at state.thickness.
        AngleState state;
        // Angles here are in radians, as Matrix3d.Rotation and the π-based tests below use them.
        state.thickness = angle;
        // With no selection both sets stay null and the filter lets every object through. chosenHandles is
        // only read when chosenSet is not null.
        var chosenSet = chosen == null ? null : new System.Collections.Generic.HashSet<ObjectId>(chosen);
        // Handles are kept as strings so that a ph record, which stores a handle as text under the
        // Text1033 key, can be matched against the selection.
        var chosenHandles = chosenSet == null ? null : new System.Collections.Generic.HashSet<string>(chosenSet.Select<ObjectId, string>((id) => id.Handle.ToString()));
        var leaders = 0;
        var blocks = 0;
        var flipped = 0;
        var texts = 0;
        // The ids are gathered into a list before any object is opened for write. If model space
        // does not open as a BlockTableRecord, the enumerator stays null and the loop is skipped.
        System.Collections.Generic.IEnumerator<ObjectId> idEnumerator = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) is BlockTableRecord modelSpace
            ? modelSpace.Cast<ObjectId>().ToList().GetEnumerator()
            : null;
        // The finally block disposes the enumerator even when an object fails partway through the
        // scan.
        try {
            while (idEnumerator != null && idEnumerator.MoveNext())
            {
                var objectId = idEnumerator.Current;
                // Erased objects are skipped, and only objects that have an extension dictionary
                // are passed on to NzStore.Read.
                if (!objectId.IsErased && tr.GetObject(objectId, OpenMode.ForRead) is { ExtensionDictionary: var extDictId } dbObject && !extDictId.IsNull)
                {
                    var dictionary = NzStore.Read(tr, dbObject);
                    // A null result means the object carries no record, so the object is left
                    // alone.
                    if (dictionary != null)
                    {
                        // A missing kind is replaced by the GetString30 value, so the comparisons
                        // below never see null.
                        var kind = dictionary.GetValueOrDefault<string, string>(StringTable.Nw()) ?? StringTable.GetString30();
                        // Objects of kind lI or aPg are never turned, whatever the selection.
                        if (!(kind == StringTable.lI() || kind == StringTable.aPg()))
                        {
                            var linkId = NzStore.ReadLink(tr, dbObject);
                            // Because && binds tighter than ||, the last test reads as: the kind
                            // is ph and its stored handle is among the chosen handles.
                            if (chosenSet == null || chosenSet.Contains(objectId) || chosenSet.Contains(linkId) ||
                                kind == StringTable.ph() && chosenHandles.Contains(dictionary.GetValueOrDefault<string, string>(StringTable.Text1033()) ?? StringTable.GetString30()))
                            {
                                switch (dbObject)
                                {
                                    case BlockReference blockReference:
                                        // Leader blocks are left to Labels.A, and the count goes
                                        // up only when it returns true.
                                        if (Labels.IsLeader(tr, blockReference))
                                        {
                                            if (Labels.A(tr, blockReference, state.thickness))
                                                ++leaders;
                                        }
                                        else
                                        {
                                            var br = blockReference;
                                            if (kind == StringTable.aiF())
                                            {
                                                if (!IsAxisAligned(br.Rotation, state.thickness))
                                                {
                                                    TpRecord tpRecord;
                                                    // The block is turned only when FeedChecks holds a
                                                    // record for it and that record is not marked
                                                    // ManualRotation. The record is written back after
                                                    // the turn.
                                                    if ((tpRecord = FeedChecks.Read(tr, objectId)) != null && !tpRecord.ManualRotation)
                                                    {
                                                        br.UpgradeOpen();
                                                        // Turning by the difference about the insertion
                                                        // point leaves Position unchanged. For example, with
                                                        // Rotation 0.3 and a target of 1.0 the block turns
                                                        // by 0.7, ending at 1.0.
                                                        br.TransformBy(Matrix3d.Rotation(state.thickness - br.Rotation, Vector3d.ZAxis, br.Position));
                                                        FeedChecks.Write(db, tr, tpRecord, settings);
                                                        ++blocks;
                                                    }
                                                }
                                            }
                                            else if (kind == StringTable.aif())
                                            {
                                                var vruRecord = DistributionBoard.Read(tr, objectId);
                                                if (vruRecord != null)
                                                {
                                                    var viewAngle = vruRecord.ViewAngle;
                                                    // A missing SymbolRotation is treated as 0.
                                                    var symbolRotation = vruRecord.SymbolRotation ?? 0.0;
                                                    // viewAligned means the stored view angle already points the
                                                    // same way as the target. Testing sin alone would
                                                    // also accept the opposite direction, so cos must be
                                                    // positive too.
                                                    bool viewAligned = Math.Abs(Math.Sin(viewAngle - state.thickness)) < 1e-09 && Math.Cos(viewAngle - state.thickness) > 0.0;
                                                    // followsRotation means the symbol follows its stored rotation
                                                    // (parallel either way, not set by hand). parallelToTarget
                                                    // means the symbol is already parallel to the
                                                    // target, either way.
                                                    var followsRotation = !vruRecord.ManualRotation && Math.Abs(Math.Sin(br.Rotation - symbolRotation)) < 9.9999999999999995E-07;
                                                    var parallelToTarget = Math.Abs(Math.Sin(br.Rotation - state.thickness)) < 9.9999999999999995E-07;
                                                    // The object is skipped only when the view angle
                                                    // already matches and the symbol either needs no
                                                    // turn or is not following its stored rotation. If
                                                    // the view angle differs but the symbol was rotated
                                                    // by hand, only ViewAngle changes, and the block is
                                                    // still counted.
                                                    if (!(viewAligned && (parallelToTarget || !followsRotation)))
                                                    {
                                                        if (followsRotation && !parallelToTarget)
                                                        {
                                                            // A symbol sitting half a turn from its stored
                                                            // rotation keeps that half turn. For example, with
                                                            // SymbolRotation 0, Rotation π and a target of 0.5,
                                                            // Rotation becomes NormalizeAngle(0.5 + π) and
                                                            // SymbolRotation becomes 0.5.
                                                            var flippedSymbol = Math.Cos(br.Rotation - symbolRotation) < 0.0;
                                                            br.UpgradeOpen();
                                                            br.Rotation = DrawingMath.NormalizeAngle(state.thickness + (flippedSymbol ? Math.PI : 0.0));
                                                            vruRecord.SymbolRotation = state.thickness;
                                                        }
                                                        vruRecord.ViewAngle = state.thickness;
                                                        // The record is written whenever the block is
                                                        // counted, including when only ViewAngle changed.
                                                        DistributionBoard.Write(db, tr, vruRecord, settings);
                                                        ++blocks;
                                                    }
                                                }
                                            }
                                            else if (kind == StringTable.aPH() || kind == StringTable.aPh() || kind == StringTable.aPI())
                                            {
                                                // Blocks of kinds aPH, aPh and aPI turn about their
                                                // own insertion point, and they have no
                                                // manual-rotation check.
                                                if (!IsAxisAligned(br.Rotation, state.thickness))
                                                {
                                                    br.UpgradeOpen();
                                                    br.TransformBy(Matrix3d.Rotation(state.thickness - br.Rotation, Vector3d.ZAxis, br.Position));
                                                    ++blocks;
                                                }
                                            }
                                            else if ((kind == StringTable.aoz() || kind == StringTable.aPi()) && !IsAxisAligned(br.Rotation, state.thickness))
                                            {
                                                Point3d pivot;
                                                // The pivot is the linked block's position when the
                                                // link is set, not erased and opens as a
                                                // BlockReference. Otherwise it is the label's own
                                                // position, so a label linked to a block swings
                                                // around that block.
                                                switch (linkId.IsNull || linkId.IsErased ? null : tr.GetObject(linkId, OpenMode.ForRead)) {
                                                    case BlockReference linked:
                                                        pivot = linked.Position;
                                                        break;
                                                    default:
                                                        pivot = br.Position;
                                                        break;
                                                }
                                                var position = pivot;
                                                br.UpgradeOpen();
                                                br.TransformBy(Matrix3d.Rotation(state.thickness - br.Rotation, Vector3d.ZAxis, position));
                                                ++blocks;
                                            }
                                        }
                                        break;
                                    case DBText dbText:
                                        if (kind == StringTable.aPJ() && !IsAxisAligned(dbText.Rotation, state.thickness))
                                        {
                                            dbText.UpgradeOpen();
                                            // The text is turned about its alignment point (its
                                            // position when left-justified), so that point stays put.
                                            dbText.TransformBy(Matrix3d.Rotation(state.thickness - dbText.Rotation, Vector3d.ZAxis, dbText.IsDefaultAlignment ? dbText.Position : dbText.AlignmentPoint));
                                            ++texts;
                                        }
                                        break;
                                    case MLeader mleader:
                                        // The MText taken from the leader is edited, assigned back
                                        // through the MText property, and then disposed by the
                                        // using block.
                                        using (var mtext = mleader.MText)
                                        {
                                            if (!IsAxisAligned(DrawingMath.GetTextAngle(mtext), state.thickness))
                                            {
                                                // TextLocation is saved before the text is
                                                // reassigned and restored afterward, so the label
                                                // keeps its place on the drawing.
                                                var textLocation = mleader.TextLocation;
                                                mleader.UpgradeOpen();
                                                // With InsertAngle, the leader uses the angle set on
                                                // the text itself.
                                                mleader.TextAngleType = TextAngleType.InsertAngle;
                                                DrawingMath.SetTextAngle(mtext, state.thickness);
                                                mleader.MText = mtext;
                                                mleader.TextLocation = textLocation;
                                                ++texts;
                                            }
                                        }
                                        break;
                                    case MText mtext:
                                        if (kind == StringTable.aPj())
                                        {
                                            var polyline = !linkId.IsNull && !linkId.IsErased ? tr.GetObject(linkId, OpenMode.ForRead) as Polyline : null;
                                            Point3d location;
                                            try
                                            {
                                                // GeometricExtents can throw, so the catch falls
                                                // back to Location. For extents from (0,0) to
                                                // (10,4), the centre is (5,2).
                                                var extents = mtext.GeometricExtents;
                                                location = extents.MinPoint + (extents.MaxPoint - extents.MinPoint) / 2.0;
                                            }
                                            catch
                                            {
                                                location = mtext.Location;
                                            }
                                            var pt = polyline == null
                                                ? location
                                                : polyline.GetClosestPointTo(new Point3d(location.X, location.Y, polyline.Elevation), false);
                                            // Without a polyline, the text simply aims at the
                                            // target angle. With one, CableLayout.TkAngle derives
                                            // the angle from the curve at pt.
                                            var textAngle = polyline != null ? CableLayout.TkAngle(polyline, pt, state.thickness, settings) : state.thickness;
                                            // Unlike IsAxisAligned, this test needs the same
                                            // direction, so a text lying at textAngle + π is still
                                            // turned.
                                            if (!(Math.Abs(Math.Sin(DrawingMath.GetTextAngle(mtext) - textAngle)) < 9.9999999999999995E-07 && Math.Cos(DrawingMath.GetTextAngle(mtext) - textAngle) > 0.0))
                                            {
                                                mtext.UpgradeOpen();
                                                if (polyline != null)
                                                {
                                                    // With a polyline, the text is anchored at its
                                                    // middle and placed by TkPlace at angle textAngle.
                                                    mtext.Attachment = AttachmentPoint.MiddleCenter;
                                                    // TkPlace receives the text content and height so
                                                    // that it can work out the new middle-centre
                                                    // location.
                                                    mtext.Location = CableLayout.TkPlace(polyline, pt, mtext.Text, state.thickness, settings, mtext.TextHeight, textAngle);
                                                }
                                                DrawingMath.SetTextAngle(mtext, textAngle);
                                                // The record is rewritten with the same tag and
                                                // link. It keeps the GetString191 value and stores
                                                // textAngle in invariant culture, so it reads back the
                                                // same on any locale.
                                                NzStore.Write(tr, mtext, StringTable.aPj(),
                                                    new System.Collections.Generic.Dictionary<string, string>
                                                    {
                                                        [StringTable.GetString191()] = dictionary.GetValueOrDefault<string, string>(StringTable.GetString191()) ?? StringTable.GetString30(),
                                                        [StringTable.aPK()] = textAngle.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)
                                                    }, linkId);
                                                ++texts;
                                            }
                                        }
                                        else if (kind == StringTable.ph())
                                        {
                                            // The difference is brought into (-π, π]. For example,
                                            // a text angle of 3.5 with a target of 0.2 gives 3.3,
                                            // which becomes 3.3 − 2π ≈ −2.98.
                                            var d = DrawingMath.GetTextAngle(mtext) - state.thickness;
                                            while (d > Math.PI)
                                                d -= 2.0 * Math.PI;
                                            while (d <= -Math.PI)
                                                d += 2.0 * Math.PI;

                                            // The bounds are π/2 ± 1e-9. A difference of exactly
                                            // −π/2 counts as upside down, while exactly +π/2 does
                                            // not. In the example above, −2.98 is flipped.
                                            if (d > 1.5707963277948966 || d <= -1.5707963257948965)
                                            {
                                                Point3d center;
                                                try
                                                {
                                                    var extents = mtext.GeometricExtents;
                                                    center = extents.MinPoint + (extents.MaxPoint - extents.MinPoint) / 2.0;
                                                }
                                                catch
                                                {
                                                    center = mtext.Location;
                                                }
                                                mtext.UpgradeOpen();
                                                // A half turn about the text's centre makes it read
                                                // upright while it stays in the same place. The
                                                // example text then lies at about 0.36, a difference
                                                // of about 0.16.
                                                mtext.TransformBy(Matrix3d.Rotation(Math.PI, Vector3d.ZAxis, center));
                                                ++flipped;
                                            }
                                        }
                                        else if (!IsAxisAligned(DrawingMath.GetTextAngle(mtext), state.thickness))
                                        {
                                            mtext.UpgradeOpen();
                                            DrawingMath.SetTextAngle(mtext, state.thickness);
                                            ++texts;
                                        }
                                        break;
                                    case Dimension dimension:
                                        // Only line angular dimensions carrying a ph record have
                                        // their text rotation set. Other dimensions are not
                                        // touched.
                                        if (kind == StringTable.ph() && dimension is LineAngularDimension2 && !IsAxisAligned(dimension.TextRotation, state.thickness))
                                        {
                                            dimension.UpgradeOpen();
                                            dimension.TextRotation = state.thickness;
                                            ++texts;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        finally {
            if (idEnumerator != null)
                idEnumerator.Dispose();
        }
        // When nothing changed, the message differs depending on whether a selection was given or
        // the whole drawing was scanned.
        if (leaders + blocks + flipped + texts == 0)
        {
            if (chosen != null)
                return StringTable.aPk();
            return StringTable.aPL();
        }
        // Only nonzero counts are listed, in the order leaders, blocks, texts, flipped.
        var parts = new System.Collections.Generic.List<string>();
        string message;
        if (leaders > 0)
            parts.Add($"{StringTable.aPl()}{leaders}");
        if (blocks > 0)
            parts.Add($"{StringTable.aPM()}{blocks}");
        if (texts > 0)
            parts.Add($"{StringTable.aPm()}{texts}");
        if (flipped > 0)
            parts.Add($"{StringTable.aPN()}{flipped}");
        message = StringTable.aPn() + string.Join(StringTable.GetString223(), (System.Collections.Generic.IEnumerable<string>)parts) + StringTable.aPO();
        return message;
    }

    /// <summary>
    /// UsePickSet lets the command pick up objects already selected before it starts, and
    /// ErrorLog.Run wraps the delegate under the aPo title.
    /// </summary>
    [CommandMethod("NZ_OTVYAZAT", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void UnlinkCommand()
        => ErrorLog.Run(StringTable.aPo(), DelegateCache.Instance.ExportSelectedLabels);

    // Удаляет запись данных у всех объектов листов (all) или у выбранных объектов
    // и у подписей, связанных с ними.
    internal static string EraseLabelData(Database db, Transaction tr,
        System.Collections.Generic.IEnumerable<ObjectId> ids, bool all)
    {
        // Erased ids are dropped before matching, and duplicate ids collapse into a single entry
        // in the set.
        var chosenSet = new System.Collections.Generic.HashSet<ObjectId>(ids.Where<ObjectId>((id) => !id.IsErased));
        var chosenHandles = new System.Collections.Generic.HashSet<string>(chosenSet.Select<ObjectId, string>((id) => id.Handle.ToString()));
        var direct = 0;
        var linkedCount = 0;
        var layouts = new System.Collections.Generic.List<ObjectId>();
        // Layout block records are gathered first, model space included, since IsLayout is set for
        // it as well as for paper-space layouts.
        foreach (
            ObjectId objectId in (SymbolTable) tr.GetObject(db.BlockTableId, OpenMode.ForRead))
        {
            var blockTableRecord = (BlockTableRecord) tr.GetObject(objectId, OpenMode.ForRead);
            if (blockTableRecord.IsLayout)
                layouts.Add(objectId);
        }
        // Every erasure below happens inside the using scope of SymbolEdits.Program().
        using (SymbolEdits.Program()) {
            foreach (var layoutId in layouts)
            {
                foreach (ObjectId entityId in (BlockTableRecord) tr.GetObject(layoutId, OpenMode.ForRead))
                {
                    if (!entityId.IsErased && tr.GetObject(entityId, OpenMode.ForRead) is { ExtensionDictionary: var extDictId } dbObject && !extDictId.IsNull)
                    {
                        var dictionary = NzStore.Read(tr, dbObject);
                        if (dictionary != null)
                        {
                            // chosenDirectly is set when the record goes for the object's own sake, either
                            // because all were asked for or because it was chosen.
                            var chosenDirectly = all || chosenSet.Contains(entityId);
                            var linked = false;
                            if (!chosenDirectly)
                            {
                                // A link to a chosen object counts only for the kinds listed
                                // below. A record with no kind is never matched by link.
                                linked = chosenSet.Contains(NzStore.ReadLink(tr, dbObject));
                                if (linked)
                                {
                                    var kind = dictionary.GetValueOrDefault<string, string>(StringTable.Nw());
                                    linked = kind != null &&
                                             (kind == StringTable.aoz() || kind == StringTable.aoZ() || kind == StringTable.GetString67() ||
                                              kind == StringTable.aPa() || kind == StringTable.aPP() || kind == StringTable.aPA() ||
                                              kind == StringTable.Wq() || kind == StringTable.WQ());
                                }
                                // A ph record is also matched when its stored handle belongs to a
                                // chosen object, whether or not its link matches.
                                linked = linked ||
                                         dictionary.GetValueOrDefault<string, string>(StringTable.Nw()) == StringTable.ph() &&
                                         chosenHandles.Contains(dictionary.GetValueOrDefault<string, string>(StringTable.Text1033()) ?? StringTable.GetString30());
                            }
                            if (chosenDirectly || linked)
                            {
                                var extDict = (DBDictionary) tr.GetObject(dbObject.ExtensionDictionary, OpenMode.ForWrite);
                                // Only objects that actually hold the Qu entry are counted. The
                                // entry object is erased first and then its key is removed from
                                // the dictionary.
                                if (extDict.Contains(StringTable.Qu()))
                                {
                                    tr.GetObject(extDict.GetAt(StringTable.Qu()), OpenMode.ForWrite).Erase();
                                    extDict.Remove(StringTable.Qu());
                                    // An object chosen directly is counted as direct even if it is
                                    // also linked to another chosen object.
                                    if (chosenDirectly)
                                        ++direct;
                                    else
                                        ++linkedCount;
                                }
                            }
                        }
                    }
                }
            }
        }
        if (direct + linkedCount == 0)
            return StringTable.aPp();
        // For example, with 3 direct and 2 linked removals, the message gives the total 5 and then
        // the split 3 and 2. With no linked removals, the split part is the GetString30 value.
        var totalText = $"{StringTable.aPQ()}{direct + linkedCount}";
        var splitText = linkedCount <= 0
            ? StringTable.GetString30()
            : $"{StringTable.aPq()}{direct}{StringTable.aPR()}{linkedCount}{StringTable.dd()}";
        return totalText + splitText + StringTable.aPr();
    }

    // Собирает тексты всех блоков чертежа: тексты, выноски, ячейки таблиц и атрибуты.
    internal static System.Collections.Generic.List<string> CollectDrawingTexts(Database db, Transaction tr)
    {
        // TextCollector only carries the list that every call below appends to.
        TextCollector collector;
        collector.list = new System.Collections.Generic.List<string>();
        foreach (ObjectId btrId in (SymbolTable) tr.GetObject(db.BlockTableId, OpenMode.ForRead))
        {
            var blockTableRecord = (BlockTableRecord) tr.GetObject(btrId, OpenMode.ForRead);
            // Block records from external references and dependent block records are skipped, so
            // only the drawing's own blocks are read.
            if (!blockTableRecord.IsFromExternalReference && !blockTableRecord.IsDependent)
            {
                foreach (ObjectId entityId in blockTableRecord)
                {
                    if (!entityId.IsErased)
                    {
                        // Each location is the block name followed by the Text775 separator and
                        // the entity handle, so every reported text can be traced back to its
                        // entity.
                        var location = $"{blockTableRecord.Name}{StringTable.Text775()}{entityId.Handle}";
                        switch (tr.GetObject(entityId, OpenMode.ForRead))
                        {
                            case MText mtext:
                                AddUnsafeCharWarning(location, mtext.Text, collector.list);
                                continue;
                            case DBText dbText:
                                AddUnsafeCharWarning(location, dbText.TextString, collector.list);
                                continue;
                            case MLeader mleader:
                                // Leaders whose content is not MText are skipped. For the rest,
                                // the ?. passes null on when the leader has no MText.
                                if (mleader.ContentType != ContentType.MTextContent)
                                    continue;
                                using (var mtext = mleader.MText)
                                {
                                    AddUnsafeCharWarning(location, mtext?.Text, collector.list);
                                    continue;
                                }
                            case Table table:
                                // Each table cell is checked, with its row and column appended to
                                // the location.
                                for (var row = 0; row < table.Rows.Count; ++row)
                                {
                                    for (var column = 0; column < table.Columns.Count; ++column)
                                    {
                                        AddUnsafeCharWarning($"{location}{StringTable.aPS()}{row}{StringTable.GetString149()}{column}",
                                            table.Cells[row, column].TextString, collector.list);
                                    }
                                }
                                continue;
                            case BlockReference blockReference:
                                // Attribute texts share the block's location plus the aPs suffix.
                                // Multiline attributes are read through MTextAttribute.
                                foreach (ObjectId attId in blockReference.AttributeCollection)
                                {
                                    if (tr.GetObject(attId, OpenMode.ForRead) is AttributeReference attr)
                                    {
                                        AddUnsafeCharWarning(location + StringTable.aPs(),
                                            attr.IsMTextAttribute ? attr.MTextAttribute.Text : attr.TextString, collector.list);
                                    }
                                }
                                continue;
                        }
                    }
                }
            }
        }
        // The list holds only what AddUnsafeCharWarning added to collector.
        return collector.list;
    }

    /// <summary>
    /// Each diagnostic command runs one report delegate through ErrorLog.Run under its own title
    /// string.
    /// </summary>
    [CommandMethod("NZ_DIAG_P155")]
    public void DiagP155() => ErrorLog.Run(StringTable.aPT(), DelegateCache.Instance.ExportAllLabels);

    [CommandMethod("NZ_DIAG_P158")]
    public void DiagP158() => ErrorLog.Run(StringTable.aPt(), DelegateCache.Instance.ExportLineReport);

    [CommandMethod("NZ_DIAG_P159")]
    public void DiagP159() => ErrorLog.Run(StringTable.aPU(), DelegateCache.Instance.ExportSpanReport);

    [CommandMethod("NZ_DIAG_P160")]
    public void DiagP160() => ErrorLog.Run(StringTable.aPu(), ExportPlanReport);

    [CommandMethod("NZ_DIAG_GLYPHS")]
    public void DiagGlyphs() => ErrorLog.Run(StringTable.aPV(), ExportNameList);

    [CommandMethod("NZ_DIAG_P134")]
    public void DiagP134() => ErrorLog.Run(StringTable.aPv(), DelegateCache.Instance.ExportCableReport);
    
}
