using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private sealed partial class DelegateCache
        {
            /// <summary>Пишет в журнал положение подписей щитов и связанных с ними блоков.</summary>
            internal void ExportAllLabels()
            {
                Commands.ExportContext3 context = new Commands.ExportContext3();
                context.Database = Commands.Doc.Database;
                // A missing or non-string system variable falls back to the default text.
                string variable = Application.GetSystemVariable(StringTable.UserVariableName()) as string ?? StringTable.GetString30();
                // title is the text before the first colon, or the whole value when there is no
                // colon.
                string title = variable.Split(':')[0];
                // mode is everything after the first colon, so it can itself contain colons. It is
                // empty-string fallback text when there is no colon.
                string mode = variable.Contains(':') ? variable.Substring(variable.IndexOf(':') + 1) : StringTable.GetString30();

                if (mode.StartsWith(StringTable.LookupString16466(), StringComparison.Ordinal))
                {
                    using (Transaction tr = context.Database.TransactionManager.StartTransaction())
                    {
                        // The text from the sixth character of mode on is read as degrees in
                        // invariant culture and turned into radians, so "…90" gives π/2. A
                        // non-numeric tail throws here, before any board is rotated, and the
                        // uncommitted transaction is then discarded.
                        double angle = double.Parse(mode.Substring(5), CultureInfo.InvariantCulture) * Math.PI / 180d;
                        foreach (VruRecord record in DistributionBoard.All(context.Database, tr))
                        {
                            SymbolGrips.ApplyRotation((BlockReference)tr.GetObject(record.Id, OpenMode.ForWrite), angle);
                        }
                        tr.Commit();
                    }
                }
                // The database sync runs unless mode equals this exact value. Its name filter
                // accepts everything, and its progress and warning callbacks do nothing.
                if (mode != StringTable.LookupString16467())
                {
                    LiveSync.SyncDatabase(
                        context.Database,
                        NameFilter ?? (NameFilter = Instance.AcceptAll2),
                        OnProgress ?? (OnProgress = Instance.OnProgressReported),
                        OnWarning ?? (OnWarning = Instance.OnWarningReported),
                        null);
                }

                StringBuilder log = new StringBuilder();
                context.Transaction = context.Database.TransactionManager.StartTransaction();
                try
                {
                    // ToDictionary throws if two records share an Id.
                    Dictionary<ObjectId, VruRecord> boards = DistributionBoard.All(context.Database, context.Transaction)
                        .ToDictionary(RecordId ?? (RecordId = Instance.GetRecordId));
                    log.AppendLine(string.Concat(
                        title,
                        StringTable.LookupString16468(),
                        boards.Count.ToString(),
                        StringTable.CountSuffix(),
                        string.Join(StringTable.ItemSeparator(), boards.Values.Select(context.FormatVruLabel))));

                    foreach (ObjectId id in (BlockTableRecord)context.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(context.Database), OpenMode.ForRead))
                    {
                        Commands.LabelContext labelContext = new Commands.LabelContext();
                        labelContext.Formatter = context;
                        // Filtering on the DXF class name skips non-insert entities without
                        // opening them.
                        if (id.ObjectClass.DxfName != StringTable.InsertDxfName()) continue;
                        BlockReference label = context.Transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (label == null) continue;
                        Dictionary<string, string> data = NzStore.Read(context.Transaction, label);
                        // A label with no NzStore data is skipped here too, so data is non-null
                        // further down.
                        if (data?.GetValueOrDefault(StringTable.KindKey()) != StringTable.LabelKindValue()) continue;
                        labelContext.owner = NzStore.ReadLink(context.Transaction, label);
                        // Only labels linked to a board found above are logged.
                        if (labelContext.owner.IsNull || !boards.ContainsKey(labelContext.owner)) continue;

                        BlockReference board = (BlockReference)context.Transaction.GetObject(labelContext.owner, OpenMode.ForRead);
                        Point3d? tip = Labels.GetTipPoint(label);
                        (double, double)? polar = Labels.GetTipPolar(label);
                        string boardExtents;
                        try
                        {
                            Extents3d extents = board.GeometricExtents;
                            boardExtents = string.Concat(StringTable.LookupString16469(), Commands.FormatPoint2(extents.MinPoint), StringTable.RangeSeparator(), Commands.FormatPoint2(extents.MaxPoint));
                        }
                        catch
                        {
                            boardExtents = StringTable.LookupString16470();
                        }
                        BlockTableRecord blockRecord = (BlockTableRecord)context.Transaction.GetObject(board.BlockTableRecord, OpenMode.ForRead);

                        string tipText = tip.HasValue ? Commands.FormatPoint2(tip.Value) : StringTable.MissingValue();
                        // The distance is measured in the XY plane only. A tip at (3, 4) with the
                        // board at (0, 0) gives 5.
                        string tipDistance = tip.HasValue
                            ? new Point2d(tip.Value.X, tip.Value.Y).GetDistanceTo(new Point2d(board.Position.X, board.Position.Y)).ToString(StringTable.DistanceFormat())
                            : StringTable.MissingValue();
                        double? polarLength = polar?.Item1;
                        // NaN marks a label with no polar tip.
                        double polarAngle = polar.HasValue ? polar.Value.Item2 * 180d / Math.PI : double.NaN;

                        // Null parts, such as a missing polar length or a missing data key, come
                        // out as empty text in string.Concat.
                        string line = string.Concat(new[]
                        {
                            title,
                            StringTable.LookupString16471(),
                            board.Handle.ToString(),
                            StringTable.SpaceSeparator(),
                            DistributionBoard.Caption(boards[labelContext.owner]),
                            StringTable.LookupString16472(),
                            blockRecord.Name,
                            StringTable.LookupString16473(),
                            Commands.FormatPoint2(board.Position),
                            StringTable.LookupString16474(),
                            Commands.ToDegrees(board.Rotation).ToString(StringTable.AngleFormat()),
                            StringTable.ExtentsFieldLabel(),
                            boardExtents,
                            StringTable.FieldCloser(),
                            StringTable.LabelSectionHeader(),
                            label.Handle.ToString(),
                            StringTable.GetString53(),
                            Commands.FormatPoint2(label.Position),
                            StringTable.LookupString16474(),
                            Commands.ToDegrees(label.Rotation).ToString(StringTable.AngleFormat()),
                            StringTable.LookupString16475(),
                            (Labels.IsFlippedFlagSet(label) ? 1 : 0).ToString(),
                            StringTable.LookupString16476(),
                            label.ScaleFactors.X.ToString(StringTable.DistanceFormat()),
                            StringTable.FieldCloser(),
                            StringTable.TipFieldLabel(),
                            tipText,
                            StringTable.LookupString16477(),
                            tipDistance,
                            StringTable.LookupString16478(),
                            polarLength?.ToString(StringTable.DistanceFormat()),
                            StringTable.AngleFieldLabel(),
                            polarAngle.ToString(StringTable.AngleFormat()),
                            StringTable.LookupString16479(),
                            StringTable.LookupString16480(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey1()),
                            StringTable.GetString149(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey2()),
                            StringTable.LookupString16481(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey3()),
                            StringTable.GetString149(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey4()),
                            StringTable.LookupString16482(),
                            data.GetValueOrDefault(StringTable.LabelFieldKey5()),
                            StringTable.FieldCloser(),
                        });

                        // All lines are enumerated again for each label and filtered by the owner
                        // set on labelContext.
                        IEnumerable<string> lineNames = Ixdavel.Acad.CableLayout.AllLines(context.Database, context.Transaction)
                            .Where(labelContext.IsOwnedPolyline)
                            .Select(context.NameFormatter ?? (context.NameFormatter = context.FormatLineLabel));
                        log.AppendLine(string.Concat(line, StringTable.LookupString16483(), string.Join(StringTable.GetString223(), lineNames)));
                    }
                    context.Transaction.Commit();
                }
                finally
                {
                    context.Transaction?.Dispose();
                }

                string folder = Environment.GetEnvironmentVariable(StringTable.LogFolderVariable());
                // The whole log is built in memory and appended in one write, so an earlier
                // exception writes nothing. The file goes to the folder named by the environment
                // variable, or to the temp folder when that is unset or empty.
                File.AppendAllText(
                    Path.Combine(!string.IsNullOrEmpty(folder) ? folder : Path.GetTempPath(), StringTable.LookupString16484()),
                    log.ToString(),
                    new UTF8Encoding(true));
            }
        }
    }
}
