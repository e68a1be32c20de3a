/*
 * Keeps the playing field as a static grid of cells, each mirrored by a drawing entity whose color
 * shows its content, along with the frame, the score texts and the one falling figure. Append
 * clears color matches, then spawns the next figure or ends the game. Clearing works per cell:
 * three settled cells of one non-default color are flagged, flagged cells are emptied and marked
 * vacated, and settled blocks drop into vacated runs below them.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Windows.Forms;

namespace acadTetris
{
    public static partial class GameField
    {
        public static string gField;
        /// <summary>
        /// Indexed [x, y], with y growing upward from the floor row 0; post marks a settled block,
        /// postDelete a cell emptied by clearing, and canDelete a cell flagged for removal.
        /// </summary>
        public static fragment[,] Cells = new fragment[gvars.FW, gvars.FH];
        /// <summary>
        /// Created once by Append and then reused through Regen; Clear sets it to null so the next
        /// game builds a new one.
        /// </summary>
        public static figure ActiveFigure = null;

        /// <summary>
        /// Draws a random shape code and returns it only if the spawn cells it needs are free, else
        /// -1. Code 0 needs (3,16), 1 adds (4,16), 2 adds (2,16) and (4,16), and 3 adds (4,16) and
        /// (3,17).
        /// </summary>
        public static int CanFigure()
        {
            int Igen = gvars.Rnd.Next(gvars.maxLevel_ImageFigure);
            Point parr = new Point(3, 16);
            if (Cells[parr.x, parr.y].post)
            {
                return -1;
            }
            if (Igen == 1 && Cells[parr.x + 1, parr.y].post)
            {
                return -1;
            }
            if (Igen == 2 && (Cells[parr.x - 1, parr.y].post || Cells[parr.x + 1, parr.y].post))
            {
                return -1;
            }
            if (Igen == 3 && (Cells[parr.x + 1, parr.y].post || Cells[parr.x, parr.y + 1].post))
            {
                return -1;
            }
            return Igen;
        }

        public static bool Append()
        {
            // Clearing comes before the spawn check so that cells it frees can let the next figure
            // in.
            Remove_Elements_Equal_Colors();

            int _Igen = CanFigure();
            if (_Igen == -1)
            {
                // Stopping the timer first keeps ticks from moving the figure while the message
                // box is open.
                gvars.Tmr.Enabled = false;
                MessageBox.Show("Game over!");
                try
                {
                    GameProc.GameEnd();
                }
                catch
                {
                    
                }
                

                return false;
            }   

            if (ActiveFigure == null)
            {
                ActiveFigure = new figure();
            }
            ActiveFigure.Regen(_Igen);
            ActiveFigure.Draw();
            return true;
        }

        /// <summary>
        /// Counts consecutive vacated cells from row y downward, stopping at the first other cell
        /// or below row 0. Example: rows 4 and 3 vacated and row 2 not gives 2.
        /// </summary>
        private static int CountDown(int x, int y)
        {
           
            int cnt = 0;
            while (y >= 0)
            {
                if (!Cells[x, y].postDelete) break;
                
                y--;
                cnt++;
            }
            return cnt;

        }

        /// <summary>
        /// Drops the settled block at (x, y) to the bottom of the vacated run beneath it by
        /// swapping colors in both drawing and grid. Example: a block on row 5 over vacated rows 4
        /// and 3 lands on row 3, and row 5 becomes vacated; cnt counts blocks moved.
        /// </summary>
        public static void fragment_GotoDown(int x, int y,ref int cnt)
        {
            if (Cells[x, y].postDelete) return;
            if (!Cells[x, y].post)
            {
                return;                
            }
            var dy = CountDown(x, y-1);
            if (dy > 0)
            {
                int c1 = acad_func.acadnet_Element_GetColor(Cells[x, y]);
                int c2 = acad_func.acadnet_Element_GetColor(Cells[x, y - dy]);
                acad_func.acadnet_Element_SetColor(Cells[x, y].Handle, c2);
                acad_func.acadnet_Element_SetColor(Cells[x, y - dy].Handle, c1);
                Cells[x, y].color = c2;
                Cells[x, y -dy ].color = c1;
                Cells[x, y].post=false;
                Cells[x, y].postDelete=true;
                Cells[x, y - dy].post = true;
                Cells[x, y - dy].postDelete = false;
                cnt++;
            }
        }

        /// <summary>
        /// Only flags the cells; the flags are written through the ref parameters, and
        /// fragment_delete does the removal.
        /// </summary>
        public static void marker_delete_fragment(ref fragment f1,ref fragment f2,ref fragment f3)
        {
            if (f1.post && f2.post && f3.post)
            {
                var c1 = acad_func.acadnet_Element_GetColor(f1);
                var c2 = acad_func.acadnet_Element_GetColor(f2);
                var c3 = acad_func.acadnet_Element_GetColor(f3);
                if(c1 != gvars.def_Color && c2 != gvars.def_Color && c3 != gvars.def_Color && c1 == c2 && c2 == c3)
                {
                    f1.canDelete = true;
                    f2.canDelete = true;
                    f3.canDelete = true;                    
                }                    
            }            
        }

        /// <summary>
        /// Emptied cells are marked vacated so that fragment_GotoDown can drop blocks into them;
        /// cdel counts removed cells.
        /// </summary>
        public static void fragment_delete(int x, int y,ref int cdel)
        {
            if (Cells[x, y].canDelete)
            {
                Cells[x, y].canDelete = false;
                Cells[x, y].post = false;
                Cells[x, y].color = gvars.def_Color;
                Cells[x, y].postDelete = true;
                acad_func.acadnet_Element_SetColor(Cells[x, y].Handle, gvars.def_Color);
                cdel++;                
            }
        }

        /// <summary>
        /// Repeats the pass until it reports zero, so matches formed by falling blocks clear in the
        /// same call; the total is scored once.
        /// </summary>
        public static void Remove_Elements_Equal_Colors()
        {
            int delCnt = 0;
            while(Remove_Elements_Equal_Colors_do(ref delCnt )>0)
            {
            }
            RefreshScore(delCnt);
        }

        /// <summary>
        /// Adds 2 to the power of the removed count, so three cells give 8 and six give 64, and
        /// raises the best score whenever it is passed.
        /// </summary>
        public static void RefreshScore(int delCnt)
        {
            if (delCnt > 0)
            {
                gvars.DataScore.Score.val += (int)Math.Pow(2, delCnt);
            }
            acad_func.acadnet_Element_SetText(gvars.DataScore.Score.TextHandle, gvars.DataScore.Score.val.ToString());

            if (gvars.DataScore.Score.val > gvars.DataScore.Max.val)
            {
                gvars.DataScore.Max.val = gvars.DataScore.Score.val;
                acad_func.acadnet_Element_SetText(gvars.DataScore.Max.TextHandle,gvars.DataScore.Max.val.ToString());
            }
        }

        /// <summary>
        /// Each cell starts empty with its own polylines at (i, j); if several entities come back,
        /// Handle keeps only the last.
        /// </summary>
        public static void GenerField()
        {
            for (int i = 0; i < gvars.FW; i++)
            {
                for (int j = 0; j < gvars.FH; j++)
                {
                    Point2d[] p2darr =
                    {
                        new Point2d(i,j),
                    };
                    Cells[i, j] = new fragment();
                    Cells[i, j].color = gvars.def_Color;
                    Cells[i, j].canDelete = false;
                    Cells[i, j].postDelete = false;
                    Cells[i, j].post = false;
                    var ent = acad_func.acadnet_Element_Create_Polylines(p2darr, gvars.sc, gvars.def_Color);

                    foreach (Entity e in ent)
                    {
                        Cells[i, j].Handle = acad_func.acadnet_Element_Append(e);
                    }
                }
            }
        }
        /// <summary>
        /// Must run before Append, whose RefreshScore writes to the text handles stored here; the
        /// border sits one unit outside the grid on the left, bottom and right.
        /// </summary>
        public static void Draw_GameField()
        {

            Point2d[] p2darr1 =
            {
                new Point2d(-1,gvars.FH),
                new Point2d(-1,-1),
                new Point2d(gvars.FW,-1),
                new Point2d(gvars.FW,gvars.FH),
            };
            var ent = acad_func.acadnet_Element_Create_Polyline(p2darr1, gvars.frameWidth, gvars.def_Color);
            gField = acad_func.acadnet_Element_Append(ent);

            var txt = acad_func.acadnet_Element_Create_DBText(gvars.DataScore.Max.val.ToString(), new Point(0, gvars.FH), TextHorizontalMode.TextLeft);
            string s1 = acad_func.acadnet_Element_Append(txt);
            gvars.DataScore.Max.TextHandle = s1;
            acad_func.acadnet_Element_SetColor(s1, 30);

            var txt2 = acad_func.acadnet_Element_Create_DBText("0", new Point(6, gvars.FH), TextHorizontalMode.TextRight);
            gvars.DataScore.Score.TextHandle = acad_func.acadnet_Element_Append(txt2);
        }
        /// <summary>
        /// Cells keep their old handles until GenerField rebuilds them.
        /// </summary>
        public static void Clear()
        {
            ActiveFigure = null;
            acad_func.acadnet_Element_Delete(gvars.DataScore.Max.TextHandle);
            acad_func.acadnet_Element_Delete(gvars.DataScore.Score.TextHandle);
            acad_func.acadnet_Element_Delete(gField);
            for (int i = 0; i < gvars.FW; i++)
            {
                for (int j = 0; j < gvars.FH; j++)
                {
                    acad_func.acadnet_Element_Delete(Cells[i, j].Handle);
                }
            }
        }
    }

}
