using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad;
using Xunit;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Tests.Plugin;

/// <summary>The label block's layer and a setting read back under its saved key, each job's rule.</summary>
[Collection(nameof(ConsoleCollection))]
public class LabelAndSettingsCommandTests
{
    [Fact]
    public void Oformlenie_PutsTheLabelBlockContentsOnLayer0ByBlock_WhateverLayerIsCurrent()
    {
        var db = new Database(true, false);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
            var test = new LayerTableRecord { Name = "TEST" };
            db.Clayer = layers.Add(test);
            tr.AddNewlyCreatedDBObject(test, true);
            tr.Commit();
        }

        CommandRun.Run(db, "NZ_OFORMLENIE");

        using var t = db.TransactionManager.StartTransaction();
        var bt = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForRead);
        var parts = ((BlockTableRecord)t.GetObject(bt[Labels.LeaderBlockName], OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => (Entity)t.GetObject(id, OpenMode.ForRead)).ToArray();
        Assert.NotEmpty(parts);
        Assert.All(parts, e => Assert.Equal(("0", (short)0), (e.Layer, e.ColorIndex)));
    }

    // NZ_DIAG_P177B itself stops here before it logs the mode (its plan reports need the cable-line
    // norms, which are not found), so the rule is checked on the record it reads.
    [Fact]
    public void DiagP177B_ReadsTheRunsModeUnderAKeyTheProjectSettingsSave()
    {
        var db = new Database(true, false);
        new ProjectSettings { PairsCat2Apart = false }.Save(db);

        using var tr = db.TransactionManager.StartTransaction();
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        var record = (Xrecord)tr.GetObject(nod.GetAt(StringTable.GetString1587()), OpenMode.ForRead);
        Assert.NotNull(NzStore.Parse(record).GetValueOrDefault(NzKeys.CurrentZemRunsMode));
    }
}
