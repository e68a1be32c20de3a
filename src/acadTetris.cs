/*
 * AutoCAD drawing helpers for a Tetris-style game, plus the constants, shared state and cell
 * record they work with. Polylines and text are built in memory, then appended to model space.
 * After that they are tracked only by their hex handle string, which HandleToID turns back into an
 * ObjectId for later recolouring, retexting, reading or erasing. Each database helper locks the
 * active document and runs and commits its own transaction, and the drawing helpers then flush
 * graphics so changes show at once. Strings can also be kept in Xrecords under a named dictionary
 * in the drawing's named objects dictionary.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace acadTetris
{
    public static class acad_func
    {
        /// <summary>
        /// Parses H as hexadecimal, so "1A3" becomes 419, and looks up the ObjectId without
        /// creating one. Text that is not valid hex throws a FormatException; the delete, recolour,
        /// retext and lookup helpers catch it.
        /// </summary>
        public static ObjectId HandleToID(string H, Database db)
        {
            long val = Convert.ToInt64(H, 16);
            Handle hd = new Handle(val);
            return db.GetObjectId(false, hd, 0);
        }

        /// <summary>
        /// Each call adds one more subscription, and each RemoveVeto call takes one away, so the
        /// two calls should be paired.
        /// </summary>
        public static void InitVeto()
        {
            DocumentCollection dm = AcAp.DocumentManager;
            dm.DocumentLockModeChanged += new DocumentLockModeChangedEventHandler(doc_DocumentLockModeChanged);
        }
        public static void RemoveVeto()
        {
            DocumentCollection dm = AcAp.DocumentManager;
            dm.DocumentLockModeChanged -= new DocumentLockModeChangedEventHandler(doc_DocumentLockModeChanged);
        }

        /// <summary>
        /// Vetoes a lock-mode change when its global command name equals gvars.AC_COMM, ignoring
        /// case; other commands pass through.
        /// </summary>
        private static void doc_DocumentLockModeChanged(
            object sender,
            DocumentLockModeChangedEventArgs e
        )
        {
            if (string.Compare(
                    e.GlobalCommandName,
                    gvars.AC_COMM,
                    true
                ) == 0)
                e.Veto();
        }


        /// <summary>
        /// Yields null instead of throwing when the document manager cannot be reached, and callers
        /// treat null as "nothing to do".
        /// </summary>
        public static Document acadnet_ActiveDoc()
        { try{
            return  AcAp.DocumentManager.MdiActiveDocument;            
            } catch {return null;} }

        /// <summary>
        /// Turns each point into one filled square cell: a vertical two-vertex segment of length w
        /// drawn with width w. For point (3,5) and w=1 the vertices are (3,5.5) and (3,4.5), which
        /// covers x 2.5 to 3.5 and y 4.5 to 5.5. The list keeps the input order.
        /// </summary>
        public static List<Polyline> acadnet_Element_Create_Polylines(Point2d[] pnts, double w, int col)
        {
            List<Polyline> PLS = new List<Polyline>();
            for (int i = 0; i < pnts.Length; i++)
            {
                Point2d[] points = new Point2d[]
                {
                    new Point2d(pnts[i].X, pnts[i].Y + w/2),
                    new Point2d(pnts[i].X, pnts[i].Y - w/2)
                };
                PLS.Add(acadnet_Element_Create_Polyline(points, w, col));
            }
            return PLS;
        }
        /// <summary>
        /// Each vertex is inserted at index 0, so the vertex order ends up reversed relative to
        /// pnts. Every segment has bulge 0 and constant width w at both ends.
        /// </summary>
        public static Polyline acadnet_Element_Create_Polyline(Point2d[] pnts, double w, int col)
        {
            Polyline p = new Polyline(); p.ColorIndex = col;
            {
                for (int i = 0; i < pnts.Length; i++)
                {
                    p.AddVertexAt(0, pnts[i], 0, w, w);
                }
                return p;
            }
        }
        /// <summary>
        /// Adds the entity to model space and returns its handle as a string, which is the key the
        /// other helpers use. It returns "" for a null entity or when there is no active document,
        /// and in those cases nothing is added.
        /// </summary>
        public static string acadnet_Element_Append(Entity elem)
        {
            if (elem == null) return "";
            Document doc = acadnet_ActiveDoc(); if (doc == null) return "";
            Database db = doc.Database;
            string hndl = "";
            using (DocumentLock loc = doc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace],
                    OpenMode.ForWrite) as BlockTableRecord;
                    btr.AppendEntity(elem);
                    trans.AddNewlyCreatedDBObject(elem, true);
                    // The handle is read after the entity has been appended and added to the
                    // transaction, so the database has given it one by this point.
                    hndl = elem.Handle.ToString();
                    elem.RecordGraphicsModified(true);
                    trans.Commit();
                }
                db.TransactionManager.QueueForGraphicsFlush();
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
            return hndl;
        }
        /// <summary>
        /// Returns the midpoint of the box spanned by vertices 0 and 1, which is the cell centre
        /// for polylines from the method above. For vertices (3,4.5) and (3,5.5) the half-sizes are
        /// 0 and 0.5, the minimum corner is (3,4.5), and the result is (3,5). The polyline needs at
        /// least two vertices.
        /// </summary>
        public static Point2d acadnet_Polyline_getCenter(Polyline pl)
        {
            double w, h, x, y;
            w = Math.Abs(pl.GetPoint2dAt(0).X - pl.GetPoint2dAt(1).X) / 2;
            h = Math.Abs(pl.GetPoint2dAt(0).Y - pl.GetPoint2dAt(1).Y) / 2;
            x = Math.Min(pl.GetPoint2dAt(0).X, pl.GetPoint2dAt(1).X);
            y = Math.Min(pl.GetPoint2dAt(0).Y, pl.GetPoint2dAt(1).Y);
            return new Point2d(x + w, y + h);
        }
        /// <summary>
        /// Returns null for a null or empty handle, when there is no active document, or when the
        /// lookup throws. Otherwise it returns the entity opened for read in a transaction that is
        /// committed before the entity is returned.
        /// </summary>
        public static Entity acadnet_Element_GetByHandle(string H)
        {
            if (H == null) return null;
            if (H != "")
            {
                Document doc = acadnet_ActiveDoc(); if (doc == null) return null;
                Database db = doc.Database;
                using (DocumentLock loc = doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        Entity nd = null;
                        try { nd = trans.GetObject(HandleToID(H, db), OpenMode.ForRead, false) as Entity; }
                        catch { }
                        trans.Commit();
                        return nd;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// pos is this namespace's integer Point, not a drawing point. The text height is fixed at
        /// 0.5.
        /// </summary>
        public static DBText acadnet_Element_Create_DBText(string s, Point pos, TextHorizontalMode THm)
        {
            DBText tx = new DBText();
            tx.TextString = s;
            tx.Height = 0.5;
            tx.HorizontalMode = THm;
            tx.Position = new Point3d(pos.x, pos.y, 0);
            // Text that is not left-aligned is placed by its alignment point, so that point is set
            // equal to the position to keep the text where pos says.
            if (THm != TextHorizontalMode.TextLeft)
            {
                tx.AlignmentPoint = tx.Position;
            }
            // If the style cannot be found or created, the text keeps the drawing's current style.
            try
            {
                tx.TextStyleId = acadnet_FontStyle_Add("acad_tetcolor");
            }
            catch { }
            return tx;
        }

        /// <summary>
        /// Reuses the style if StName already exists; otherwise it creates one with an Arial font
        /// descriptor and returns the new id. Unlike the other helpers it does not check for a
        /// missing document, so the lookup throws when there is none.
        /// </summary>
        public static ObjectId acadnet_FontStyle_Add(string StName)
        {
            ObjectId STyleId;
            Document acDoc = acadnet_ActiveDoc();
            Database acCurDb = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
                {
                    TextStyleTable txtst = trans.GetObject(acCurDb.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;

                    TextStyleTableRecord txtStyleRecord = new TextStyleTableRecord();
                    if (txtst.Has(StName))
                    {
                        STyleId = txtst[StName];
                    }
                    else
                    {
                        txtStyleRecord.Name = StName;
                        txtst.Add(txtStyleRecord);
                        txtStyleRecord.Font = new Autodesk.AutoCAD.GraphicsInterface.FontDescriptor("Arial", true, false, 1, 0);
                        trans.AddNewlyCreatedDBObject(txtStyleRecord, true);
                        STyleId = txtStyleRecord.ObjectId;
                    }
                    trans.Commit();
                }
            }
            return STyleId;
        }

        /// <summary>
        /// Returns the entity's colour index, or -1 when there is no document or the handle
        /// resolves to nothing. The handle lookup runs its own lock and transaction inside the ones
        /// opened here.
        /// </summary>
        public static int acadnet_Element_GetColor(fragment f)
        {
            Document doc = acadnet_ActiveDoc(); if (doc == null) return -1;
            using (DocumentLock loc = doc.LockDocument())
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                Entity Ent = acadnet_Element_GetByHandle(f.Handle);
                if (Ent != null)
                {
                    return Ent.ColorIndex;
                }
            }
            return -1;
        }
        /// <summary>
        /// Erases the entity with the given handle. Any failure (bad hex, unknown handle) is
        /// swallowed, and the transaction is still committed and graphics flushed.
        /// </summary>
        public static void acadnet_Element_Delete(string H)
        {
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return;
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity nd = trans.GetObject(HandleToID(H, db), OpenMode.ForWrite) as Entity;
                        if (nd != null)
                        {
                            nd.Erase();
                        }
                    }
                    catch { }
                    trans.Commit();
                }
                db.TransactionManager.QueueForGraphicsFlush();
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
        }
        /// <summary>
        /// Sets the colour index of the entity behind H and marks its graphics as changed so the
        /// redraw picks it up. Lookup failures are ignored.
        /// </summary>
        public static void acadnet_Element_SetColor(string H, int col)
        {
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return;
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity nd = trans.GetObject(HandleToID(H, db), OpenMode.ForWrite) as Entity;
                        if (nd != null)
                        {
                            nd.ColorIndex = col;
                            nd.RecordGraphicsModified(true);
                        }
                    }
                    catch { }
                    trans.Commit();
                }
                db.TransactionManager.QueueForGraphicsFlush();
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
        }
        /// <summary>
        /// Only DBText entities can be changed. For any other entity the cast gives null, the
        /// assignment throws, and the catch leaves the drawing unchanged.
        /// </summary>
        public static void acadnet_Element_SetText(string H, string s)
        {
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return;
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Entity nd = trans.GetObject(HandleToID(H, db), OpenMode.ForWrite) as Entity;
                        if (nd != null)
                        {
                            (nd as DBText).TextString = s;
                            nd.RecordGraphicsModified(true);
                        }
                    }
                    catch { }
                    trans.Commit();
                }
                db.TransactionManager.QueueForGraphicsFlush();
                Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            }
        }

        /// <summary>
        /// Creates an empty dictionary under dict_Name in the named objects dictionary if none
        /// exists. The parent is upgraded to write mode only when something is added.
        /// </summary>
        public static void acadnet_add_dict(string dict_Name)
        {
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return;
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    DBDictionary newDict;
                    DBDictionary acLyDict =
                    trans.GetObject(db.NamedObjectsDictionaryId,
                    OpenMode.ForRead) as DBDictionary;
                    if (!acLyDict.Contains(dict_Name))
                    {
                        newDict = new DBDictionary();
                        acLyDict.UpgradeOpen();
                        acLyDict.SetAt(dict_Name, newDict);
                        trans.AddNewlyCreatedDBObject(newDict, true);
                    }
                    trans.Commit();
                }
            }
        }
        /// <summary>
        /// Makes sure the dictionary exists in a separate transaction first, then replaces any
        /// record under keyRec with a new Xrecord holding val as a single text value.
        /// </summary>
        public static void acadnet_XRecord_Set_String(string dictName, string keyRec, string val)
        {
            acadnet_add_dict(dictName);
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return;
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    DBDictionary acLyDict =  trans.GetObject(db.NamedObjectsDictionaryId,
                    OpenMode.ForWrite) as DBDictionary ;
                    if (acLyDict.Contains(dictName))
                    {

                        DBDictionary dbDict = trans.GetObject(acLyDict.GetAt(dictName), OpenMode.ForWrite) as DBDictionary;
                        Xrecord xRec = new Xrecord();
                        TypedValue[] tdv = new TypedValue[1] { new TypedValue((int)DxfCode.Text, val) };
                        xRec.Data = new ResultBuffer(tdv);
                        dbDict.UpgradeOpen();
                        if (dbDict.Contains(keyRec))
                        { dbDict.Remove(keyRec); }
                        dbDict.SetAt(keyRec, xRec);
                        trans.AddNewlyCreatedDBObject(xRec, true);
                    }
                    trans.Commit();
                }
            }
        }
        /// <summary>
        /// Returns the first value of the Xrecord as a string. It returns "" when there is no
        /// document, no such dictionary, or no such key.
        /// </summary>
        public static string acadnet_XRecord_Get_String(string dictName, string keyRec)
        {
            Document acDoc = acadnet_ActiveDoc(); if (acDoc == null) return "";
            Database db = acDoc.Database;
            using (DocumentLock loc = acDoc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    DBDictionary acLyDict =  trans.GetObject(db.NamedObjectsDictionaryId,
                    OpenMode.ForRead) as DBDictionary ;
                    if (acLyDict.Contains(dictName))
                    {
                        DBDictionary dbDict = trans.GetObject(acLyDict.GetAt(dictName), OpenMode.ForRead) as DBDictionary;
                        if (dbDict.Contains(keyRec))
                        {
                            Xrecord xRec = trans.GetObject(dbDict.GetAt(keyRec), OpenMode.ForRead) as Xrecord;
                            ResultBuffer data = xRec.Data;
                            TypedValue[] tdv = data.AsArray();
                            return tdv[0].Value.ToString();
                        }
                    }
                    trans.Commit();
                }
            }
            return "";
        }
    }

    /// <summary>
    /// An integer grid coordinate; it is used here to place text.
    /// </summary>
    public struct Point
    {
        public int x;
        public int y;
        public Point(int _x, int _y)
        {
            x = _x; y = _y;
        }
    }
    /// <summary>
    /// Constants and mutable static state shared across the game; the fields marked static rather
    /// than const can be changed at run time by any caller.
    /// </summary>
    public static class gvars
    {
        public const string AC_TET_RES = "acad_tet_color_result";
        public const string AC_COMM = "TETRIS";
        public const int def_Color = 7;
        public const int w = 1, FW = 7, FH = 18;
        public const double sc = 0.9, frameWidth = 0.4;
        public static string gField;
        public static Bonus DataScore;
        public static Timer Tmr;
        public static int trmInt = 1000, maxLevel_ImageFigure = 4, maxLevel_ColorFigure = 6;
        /// <summary>
        /// One shared random generator, so successive calls give different values instead of
        /// repeated seeds.
        /// </summary>
        public static System.Random Rnd = new Random();
        public static Keys Ksp = Keys.Space;
        /// <summary>
        /// Rnd.Next(7) gives 0 to 6, and subtracting 0.01 and truncating toward zero maps 0 and 1
        /// both to 0 and k to k-1 otherwise. After adding 1 the result is 1 to 6, with 1 twice as
        /// likely (2 in 7) as each other colour.
        /// </summary>
        public static int GenerColor()
        {
            return 1 + (int)Math.Truncate((Rnd.Next(maxLevel_ColorFigure + 1) - 0.01));
        }
        public static bool StopFigure = false;

        /// <summary>
        /// Rotates the three values: a takes c, b takes a, c takes b. For example (1,2,3) becomes
        /// (3,1,2).
        /// </summary>
        public static void swap123(ref int a, ref int b, ref int c)
        {
            swapint(ref b, ref c); swapint(ref a, ref b);
        }
        public static void swapint(ref int a, ref int b)
        {
            int t = a; a = b; b = t;
        }
    }
    /// <summary>
    /// One game cell: the handle of the entity drawing it, its colour, and status flags.
    /// </summary>
    public class fragment
    {
        public string Handle;
        public int color;
        public bool post, canDelete, postDelete;
        /// <summary>
        /// A cell counts as visible unless its colour is the default 7 or 0.
        /// </summary>
        public bool visible()
        {
            return (color != gvars.def_Color && color != 0);
        }
    }
}
