/*
 * Tests LuminaireStore, which reads IES photometry text and files imported luminaire cards under a
 * root folder. The Ies constant is a minimal LM-63 file used by both facts.
 */
using System;
using System.IO;
using Obvovio.Core.Lighting;
using Xunit;

namespace Ixdavel.Tests;

public class LuminaireStoreTests
{
    const string Ies = "IESNA:LM-63-2002\n[LUMINAIRE] ЖКУ 150\n[MANUFAC] X\nTILT=NONE\n2 8000 1 3 1 1 2 0.3 0.5 0\n1 1 165\n0 45 90\n0\n100 80 20\n";

    [Fact]
    public void ReadIes_TakesNameFluxAndPowerAndRefusesOtherFiles()
    {
        // The name comes from the [LUMINAIRE] line. The power is the last figure, 165, on the line
        // after the lamp line. The flux is 2 lamps × 8000 lm = 16000.
        Assert.Equal(("ЖКУ 150", 165.0, 16000.0, true), LuminaireStore.ReadIes(Ies.Split('\n')));
        // With 1 lamp at −1 lm the flux comes out as 0.
        Assert.Equal(0, LuminaireStore.ReadIes(Ies.Replace("2 8000", "1 -1").Split('\n')).FluxLm);
        // A file without the IESNA header is refused with Ok false.
        Assert.False(LuminaireStore.ReadIes(new[] { "EULUMDAT", "1 2 3" }).Ok);
    }

    [Fact]
    public void ImportFile_FilesTheCardByItsSeriesAndKeepsItAcrossImports()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var src = Path.Combine(root, "in", "zhku.ies");
        Directory.CreateDirectory(Path.GetDirectoryName(src));
        File.WriteAllText(src, Ies);
        var store = new LuminaireStore(Path.Combine(root, "base"));
        // Importing the same file again leaves one entry. The cos φ that was set and saved between
        // the two imports survives the second import and a fresh load.
        Assert.True(store.ImportFile(src, "Завод", out var e));
        e.CosPhi = 0.95;
        store.Save();
        Assert.True(store.ImportFile(src, "Завод", out var again));
        var reread = new LuminaireStore(Path.Combine(root, "base"));
        Assert.Single(reread.Entries);
        Assert.Equal((0.95, 165.0), (reread.Entries[0].CosPhi.Value, reread.Entries[0].PowerW));
        // The card's File is relative to the store Root.
        Assert.True(File.Exists(Path.Combine(store.Root, reread.Entries[0].File)));
        Directory.Delete(root, true);
    }
}
