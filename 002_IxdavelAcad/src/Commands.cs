/*
 * Builds two diagnostic text reports from the active drawing and writes each to a file in a
 * configurable folder. WriteTextReport creates MText, DBText, leader and dimension entities inside
 * one transaction, records the angles AutoCAD reports for each, then aborts the transaction so the
 * drawing is left unchanged. ExtendLineAndRenumber takes the first cable line by natural name
 * order and extends its polyline. It then inserts a pole at the new end and renumbers the poles,
 * recording the line's names before and after each step. Both methods pick the output folder the
 * same way and finish by showing the written path to the user.
 */
using System ;
using System . IO ;
using System . Linq ;
using System . Text ;
using Autodesk . AutoCAD . DatabaseServices ;
using Autodesk . AutoCAD . Geometry ;
using Ixdavel . Core . Spec ;
using StringTable = App . Text . StringTable ;

namespace Ixdavel . Acad {

    public partial class Commands {
        private sealed partial class DelegateCache {
            /// <summary>
            /// Caches the key selector for the line sort in ExtendLineAndRenumber; it is null until
            /// the first call, which stores Instance.GetLineName9 here so later calls reuse the
            /// same delegate.
            /// </summary>
            public static System.Func<KlLineRecord , string> SortKeySelector ;

            /// <summary>
            /// Each report row pairs a label from StringTable with an angle, and every angle is
            /// formatted with the same StringTable format. Rotation values are radians converted to
            /// degrees, so Math.PI / 6.0 is reported as 30.
            /// </summary>
            internal void WriteTextReport () {
                // The first row records the angle of the current UCS X axis, as a baseline for the
                // text angles that follow.
                Database db = Commands . Doc . Database ;
                System . Text . StringBuilder report = new System . Text . StringBuilder ( ) ;
                report . AppendLine ( $"{StringTable . bIn ( )}{Commands . GetVectorAngleDegrees ( db . Ucsxdir ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                // Every object created below, including the test block definition, exists only
                // until the Abort at the end of this block.
                using ( Transaction tr = db . TransactionManager . StartTransaction ( ) ) {
                    BlockTableRecord modelSpace = ( BlockTableRecord ) tr . GetObject ( SymbolUtilityServices . GetBlockModelSpaceId ( db ) , OpenMode . ForWrite ) ;
                    MText plainText = new MText ( ) { Contents = StringTable . BzY ( ) , Location = Point3d . Origin , Rotation = 0.0 } ;
                    modelSpace . AppendEntity ( plainText ) ;
                    tr . AddNewlyCreatedDBObject ( plainText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16749 ( )}{Commands . GetVectorAngleDegrees ( plainText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . GetString16750 ( )}{( plainText . Rotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    MText rotatedText = new MText { Contents = StringTable . Bzy ( ) , Rotation = Math . PI / 6.0 } ;
                    modelSpace . AppendEntity ( rotatedText ) ;
                    tr . AddNewlyCreatedDBObject ( rotatedText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16751 ( )}{Commands . GetVectorAngleDegrees ( rotatedText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    MText rotatedAfterAppend = new MText { Contents = StringTable . Cke ( ) } ;
                    modelSpace . AppendEntity ( rotatedAfterAppend ) ;
                    tr . AddNewlyCreatedDBObject ( rotatedAfterAppend , true ) ;
                    // Unlike rotatedText, this entity gets its rotation only after it has been
                    // appended to the database, so the two rows compare setting rotation before
                    // and after appending.
                    rotatedAfterAppend . Rotation = Math . PI / 6.0 ;
                    report . AppendLine ( $"{StringTable . GetString16752 ( )}{Commands . GetVectorAngleDegrees ( rotatedAfterAppend . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    // Sets Direction to the unit vector at 30 degrees instead of setting Rotation,
                    // then reports both Direction and Rotation to show how one follows the other.
                    MText directedText = new MText ( ) { Contents = StringTable . bSP ( ) , Direction = new Vector3d ( Math . Cos ( Math . PI / 6.0 ) , Math . Sin ( Math . PI / 6.0 ) , 0.0 ) } ;
                    modelSpace . AppendEntity ( directedText ) ;
                    tr . AddNewlyCreatedDBObject ( directedText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16753 ( )}{Commands . GetVectorAngleDegrees ( directedText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . GetString16750 ( )}{( directedText . Rotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    BlockTable blockTable = ( BlockTable ) tr . GetObject ( db . BlockTableId , OpenMode . ForWrite ) ;
                    // The name is a StringTable prefix plus the first six characters of a new GUID
                    // string, so each run adds a block with a different name.
                    BlockTableRecord testBlock = new BlockTableRecord { Name = StringTable . GetString16754 ( ) + Guid . NewGuid ( ) . ToString ( StringTable . Text744 ( ) ) [ ..6 ] } ;
                    blockTable . Add ( testBlock ) ;
                    tr . AddNewlyCreatedDBObject ( testBlock , true ) ;
                    MText blockText = new MText { Contents = StringTable . GetString16755 ( ) , Rotation = 0.0 } ;
                    testBlock . AppendEntity ( blockText ) ;
                    tr . AddNewlyCreatedDBObject ( blockText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16756 ( )}{Commands . GetVectorAngleDegrees ( blockText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    DBText singleLineText = new DBText { TextString = StringTable . aYv ( ) , Rotation = 0.0 } ;
                    modelSpace . AppendEntity ( singleLineText ) ;
                    tr . AddNewlyCreatedDBObject ( singleLineText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16757 ( )}{( singleLineText . Rotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    MLeader leader = new MLeader ( ) ;
                    // Database defaults are applied before the content and angle type are set, so
                    // these explicit settings are not replaced by the defaults.
                    leader . SetDatabaseDefaults ( db ) ;
                    leader . ContentType = ContentType . MTextContent ;
                    leader . TextAngleType = TextAngleType . InsertAngle ;
                    MText leaderText = new MText { Contents = StringTable . GetString16758 ( ) } ;
                    leaderText . SetDatabaseDefaults ( db ) ;
                    leaderText . Rotation = Math . PI / 6.0 ;
                    leader . MText = leaderText ;
                    leader . AddLeaderLine ( new Point3d ( 1 , 1 , 0 ) ) ;
                    leader . TextLocation = new Point3d ( 5 , 5 , 0 ) ;
                    modelSpace . AppendEntity ( leader ) ;
                    tr . AddNewlyCreatedDBObject ( leader , true ) ;
                    // The leader's MText is read back after the leader is in the database, and
                    // that object is disposed as soon as its values are read.
                    using ( MText leaderContent = leader . MText )
                        report . AppendLine ( $"{StringTable . GetString16759 ( )}{Commands . GetVectorAngleDegrees ( leaderContent . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . GetString16750 ( )}{( leaderContent . Rotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    // The text is given a 30-degree TextRotation, and the row shows the value read
                    // back after the dimension is appended.
                    RotatedDimension dimension = new RotatedDimension ( 0 , new Point3d ( 0 , 0 , 0 ) , new Point3d ( 10 , 0 , 0 ) , new Point3d ( 5 , 2 , 0 ) , StringTable . ayK ( ) , db . Dimstyle ) { TextRotation = Math . PI / 6.0 } ;
                    modelSpace . AppendEntity ( dimension ) ;
                    tr . AddNewlyCreatedDBObject ( dimension , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16760 ( )}{( dimension . TextRotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    MText locatedText = new MText { Contents = StringTable . GetString16761 ( ) , Location = new Point3d ( 3 , 3 , 0 ) } ;
                    modelSpace . AppendEntity ( locatedText ) ;
                    tr . AddNewlyCreatedDBObject ( locatedText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16762 ( )}{Commands . GetVectorAngleDegrees ( locatedText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    MText defaultBlockText = new MText { Contents = StringTable . GetString16763 ( ) } ;
                    testBlock . AppendEntity ( defaultBlockText ) ;
                    tr . AddNewlyCreatedDBObject ( defaultBlockText , true ) ;
                    report . AppendLine ( $"{StringTable . GetString16764 ( )}{Commands . GetVectorAngleDegrees ( defaultBlockText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                    LineAngularDimension2 angular = new LineAngularDimension2 ( Point3d . Origin , new Point3d ( 10 , 0 , 0 ) , Point3d . Origin , new Point3d ( 0 , 10 , 0 ) , new Point3d ( 5 , 5 , 0 ) , StringTable . GetString30 ( ) , db . Dimstyle ) { TextRotation = Math . PI / 6.0 } ;
                    modelSpace . AppendEntity ( angular ) ;
                    tr . AddNewlyCreatedDBObject ( angular , true ) ;
                    // The dimension block is recomputed first so that Explode returns the text as
                    // it is currently laid out.
                    angular . RecomputeDimensionBlock ( true ) ;
                    DBObjectCollection exploded = new DBObjectCollection ( ) ;
                    angular . Explode ( exploded ) ;
                    // Only MText and DBText pieces add report rows; lines, arrows and other pieces
                    // are skipped.
                    foreach ( DBObject piece in exploded ) {
                        if ( piece is MText explodedMText )
                            report . AppendLine ( $"{StringTable . GetString16765 ( )}{Commands . GetVectorAngleDegrees ( explodedMText . Direction ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                        else if ( piece is DBText explodedText )
                            report . AppendLine ( $"{StringTable . GetString16766 ( )}{( explodedText . Rotation * 180.0 / Math . PI ) . ToString ( StringTable . eW ( ) )}{StringTable . ahK ( )}" ) ;
                        // The exploded pieces are never added to the database, so each one, text
                        // or not, is disposed here.
                        piece . Dispose ( ) ;
                    }

                    // Aborting rolls back every entity and the block created above, so the drawing
                    // is unchanged and only the report keeps the values.
                    tr . Abort ( ) ;
                }

                // An unset or empty environment variable falls back to the system temp folder.
                string configured = Environment . GetEnvironmentVariable ( StringTable . UE ( ) ) ;
                string folder = configured is not null && configured . Length > 0 ? configured : Path . GetTempPath ( ) ;
                File . WriteAllText ( Path . Combine ( folder , StringTable . GetString16767 ( ) ) , report . ToString ( ) , Encoding . UTF8 ) ;
                App . Message ( StringTable . GetString16768 ( ) + Path . Combine ( folder , StringTable . GetString16767 ( ) ) ) ;
            }

            /// <summary>
            /// Both transactions use the same LineNamesReader context, which holds the database,
            /// the settings and the id of the chosen line, so every report row describes the same
            /// polyline.
            /// </summary>
            internal void ExtendLineAndRenumber () {
                Commands . LineNamesReader context = new Commands . LineNamesReader ( ) ;
                context . db = Commands . Doc . Database ;
                context . Settings = ProjectSettings . Load ( context . db ) ;
                StringBuilder report = new StringBuilder ( ) ;
                // Declared outside the first transaction so that the pole insertion in the second
                // transaction uses the same end point that was added to the polyline.
                Point3d newEnd ;
                using ( Transaction tr = context . db . TransactionManager . StartTransaction ( ) ) {
                    // NaturalComparer orders the lines by name, and First throws if the drawing
                    // has no lines.
                    KlLineRecord line = Enumerable . OrderBy ( PoleLayout . AllLines ( context . db , tr ) , SortKeySelector ?? ( SortKeySelector = Instance . GetLineName9 ) , NaturalComparer . Instance ) . First ( ) ;
                    context . id = line . Id ;
                    Polyline polyline = ( Polyline ) tr . GetObject ( context . id , OpenMode . ForWrite ) ;
                    // The unit direction of the last segment runs from the second-to-last vertex
                    // to the end point, so the polyline needs at least two vertices.
                    Vector3d direction = ( polyline . EndPoint - polyline . GetPoint3dAt ( polyline . NumberOfVertices - 2 ) ) . GetNormal ( ) ;
                    // The end point is moved 40 along that direction, converted with ToUnits. If
                    // the end is (100,0), the previous vertex is (60,0) and ToUnits returns 40,
                    // newEnd is (140,0).
                    newEnd = polyline . EndPoint + direction * context . Settings . ToUnits ( 40.0 ) ;
                    // The length is converted with MetersPerUnit when it is set; when it is null
                    // the factor is 1.0 and the raw drawing-unit length is reported. The row also
                    // records the line's names before any change.
                    report . AppendLine ( $"{StringTable . Ta ( )}{line . Name}{StringTable . mV ( )}{( polyline . Length * ( context . Settings . MetersPerUnit ?? 1.0 ) ) . ToString ( StringTable . qB ( ) )}{StringTable . GetString16769 ( )}{context . ReadLineNames ( context . id )}" ) ;
                    // Using NumberOfVertices as the index appends the vertex at the end, and bulge
                    // 0 makes the new segment straight.
                    polyline . AddVertexAt ( polyline . NumberOfVertices , new Point2d ( newEnd . X , newEnd . Y ) , 0.0 , 0.0 , 0.0 ) ;
                    tr . Commit ( ) ;
                }

                // The layers are synced after the first commit, so the second names row shows the
                // state after the extension and before any pole is added.
                Commands . SyncDrawingLayers ( context . db , context . Settings ) ;
                report . AppendLine ( StringTable . GetString16770 ( ) + context . ReadLineNames ( context . id ) ) ;
                using ( Transaction tr = context . db . TransactionManager . StartTransaction ( ) ) {
                    KlLineRecord line = CableLayout . ReadLine ( tr , context . id ) ;
                    // The first pole that context.IsOnLine accepts is used as a template; First
                    // throws if none matches.
                    EnPoleRecord pole = PoleLayout . AllPoles ( context . db , tr ) . First ( context . IsOnLine ) ;
                    // The new pole is placed at the extended end with the template pole's
                    // rotation, and the line is renumbered in the same transaction, so both are
                    // committed together.
                    Commands . InsertPole ( context . db , tr , pole , newEnd , pole . Rotation , context . id , context . Settings ) ;
                    PoleLayout . Renumber ( context . db , tr , line , context . Settings ) ;
                    tr . Commit ( ) ;
                }

                // The layers are synced again so the last names row includes the new pole and the
                // new numbering.
                Commands . SyncDrawingLayers ( context . db , context . Settings ) ;
                report . AppendLine ( StringTable . GetString16771 ( ) + context . ReadLineNames ( context . id ) ) ;
                // Same folder choice as in WriteTextReport: a non-empty environment value,
                // otherwise the temp folder.
                string configured = Environment . GetEnvironmentVariable ( StringTable . UE ( ) ) ;
                string folder = configured is not null && configured . Length > 0 ? configured : Path . GetTempPath ( ) ;
                File . WriteAllText ( Path . Combine ( folder , StringTable . GetString16772 ( ) ) , report . ToString ( ) , Encoding . UTF8 ) ;
                App . Message ( StringTable . GetString16773 ( ) + Path . Combine ( folder , StringTable . GetString16772 ( ) ) ) ;
            }

            /// <summary>
            /// Formats a pole and its distance as one text row: the pole number, the distance in
            /// one StringTable format, then the X and Y position in another, joined by StringTable
            /// separators.
            /// </summary>
            internal string HasSpans ( ( EnPoleRecord Pole , double Distance ) p ) => $"{p . Pole . Number}{StringTable . alZ ( )}{p . Distance . ToString ( StringTable . qB ( ) )}{StringTable . afK ( )}{p . Pole . Position . X . ToString ( StringTable . tl ( ) )}{StringTable . eu ( )}{p . Pole . Position . Y . ToString ( StringTable . tl ( ) )}{StringTable . dd ( )}" ;

            /// <summary>
            /// Used as the sort key for the line ordering in ExtendLineAndRenumber through the
            /// SortKeySelector cache.
            /// </summary>
            internal string GetLineName9 ( KlLineRecord line ) => line . Name ;
        }
    }
}
