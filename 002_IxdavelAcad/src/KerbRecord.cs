/*
 * Mutable record of one kerb: object id, point list, and place, build and curb settings defaulting
 * to Kerb constants.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad;

public sealed class KerbRecord
{
    public ObjectId Id { get; set; }
    public List<Pt> Points { get; } = [];
    public string Place { get; set; } = Kerb.PlaceAlongline;
    public string Build { get; set; } = Kerb.BuildComplete;
    public string Curb { get; set; } = Kerb.CurbNone;
}
