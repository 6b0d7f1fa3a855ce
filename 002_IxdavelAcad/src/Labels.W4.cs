using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// Поворачивает выноску к углу <paramref name="angle"/> вокруг точки вставки; остриё остаётся на
    /// месте (оно хранится от вставки в мировых координатах). true, если выноска повёрнута.
    /// </summary>
    public static bool A(Transaction tr, BlockReference br, double angle)
    {
        if (!IsLeader(tr, br)) return false;
        if (Math.Abs(Math.Sin(br.Rotation - angle)) < 1e-9 && Math.Cos(br.Rotation - angle) > 0) return false;
        if (!br.IsWriteEnabled) br.UpgradeOpen();
        br.TransformBy(Matrix3d.Rotation(angle - br.Rotation, Vector3d.ZAxis, br.Position));
        return true;
    }
}
