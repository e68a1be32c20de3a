/*
 * Models the falling piece as a 3 by 3 local grid whose center [1, 1] sits on field cell pos, so
 * local (i, j) maps to field (pos.x + i - 1, pos.y + j - 1), and only the center and its four
 * orthogonal neighbours are used. Shape code 0 is one cell, 1 adds a right arm, 2 a left and a
 * right arm, and 3 a right and a top arm. Moves and turns first probe field cells with
 * isPostfragment, then blank the trail and repaint with Draw. Post copies the piece into the field
 * as settled.
 */
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;

namespace acadTetris
{
    public class figure
    {
        /// <summary>
        /// Shape code chosen by GameField.CanFigure.
        /// </summary>
        public int code;
        public Point pos;
        /// <summary>
        /// Degrees, one of 0, 90, 180 or 270; Rotate wraps 360 back to 0.
        /// </summary>
        public int rotation;
        public fragment[,] cells = null;
        public figure()
        {
            this.cells = new fragment[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    cells[i, j] = new fragment();
                    cells[i, j].canDelete = false;
                    cells[i, j].color = gvars.def_Color;
                    cells[i, j].post = false;
                }
            }
        }

        /// <summary>
        /// Puts the piece back at the spawn cell (3, 16) in rotation 0 and gives each arm of the
        /// new shape a color from gvars.GenerColor.
        /// </summary>
        public void Regen(int _code)
        {
            this.pos.x = 3;
            this.pos.y = 16;
            this.code = _code;
            this.ResetColor();
            this.rotation = 0;
            this.cells[1, 1].color = gvars.GenerColor();
            if (code > 0)
            {
                this.cells[2, 1].color = gvars.GenerColor();
            }
            if (code == 2)
            {
                this.cells[0, 1].color = gvars.GenerColor();
            }
            if (code == 3)
            {
                this.cells[1, 2].color = gvars.GenerColor();
            }
        }

        /// <summary>
        /// Besides clearing the local colors, this repaints to default any unsettled field cell in
        /// the block around the spawn point, x 2 to 4 and y 15 to 17, which needs FW of at least 5
        /// and FH of at least 18.
        /// </summary>
        public void ResetColor()
        {
            Point parr = new Point(3, 16);
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    cells[i, j].color = gvars.def_Color;
                    fragment ff=GameField.Cells[parr.x + i - 1, parr.y + j - 1];
                    if (!ff.post)
                    {
                        GameField.Cells[parr.x + i - 1, parr.y + j - 1].color = gvars.def_Color;
                        acad_func.acadnet_Element_SetColor(ff.Handle, ff.color);
                    }
                }
            }
        }

        /// <summary>
        /// Single-cell pieces do not turn. Otherwise the cross is blanked on the field except for
        /// settled or off-grid cells, the angle steps by 90, and arm colors move around the center:
        /// for code 1 the arm goes right, top, left, bottom in turn, and for code 2 the line
        /// alternates between horizontal at 0 and 180 and vertical at 90 and 270.
        /// </summary>
        public void Rotate()
        {
            if(code==0)return;
            if (!this.CanRotate())
            {
                return;
            }
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    if (IsCrossCell(i, j) && !this.isPostfragment(pos.x + i - 1, pos.y + j - 1))
                    {
                        GameField.Cells[pos.x + i - 1, pos.y + j - 1].color = gvars.def_Color;
                        acad_func.acadnet_Element_SetColor(GameField.Cells[pos.x + i - 1, pos.y + j - 1].Handle, gvars.def_Color);
                    }
                }
            }
            this.rotation += 90;
            if (this.rotation == 360)
            {
                this.rotation = 0;
            }
            if (this.code == 2)
            {
                if (this.rotation == 90 || this.rotation == 270)
                {
                    gvars.swapint(ref cells[2, 1].color, ref cells[1, 2].color);
                    gvars.swapint(ref cells[0, 1].color, ref cells[1, 0].color);
                }
                else
                {
                    gvars.swapint(ref cells[1, 2].color, ref cells[0, 1].color);
                    gvars.swapint(ref cells[1, 0].color, ref cells[2, 1].color);
                }
            }
            else if (this.code == 1)
            {
                if (this.rotation == 90)
                {
                    gvars.swapint(ref cells[2, 1].color, ref cells[1, 2].color);
                }
                if (this.rotation == 180)
                {
                    gvars.swapint(ref cells[1, 2].color, ref cells[0, 1].color);
                }
                if (this.rotation == 270)
                {
                    gvars.swapint(ref cells[0, 1].color, ref cells[1, 0].color);
                }
                if (this.rotation == 0)
                {
                    gvars.swapint(ref cells[1, 0].color, ref cells[2, 1].color);
                }
            }
            else if (this.code == 3)
            {
                if (this.rotation == 90)
                {
                    gvars.swap123(ref cells[2, 1].color, ref cells[1, 2].color, ref cells[0, 1].color);
                }
                if (this.rotation == 180)
                {
                    gvars.swap123(ref cells[1, 2].color, ref cells[0, 1].color, ref cells[1, 0].color);
                }
                if (this.rotation == 270)
                {
                    gvars.swap123(ref cells[0, 1].color, ref cells[1, 0].color, ref cells[2, 1].color);
                }
                if (this.rotation == 0)
                {
                    gvars.swap123(ref cells[1, 0].color, ref cells[2, 1].color, ref cells[1, 2].color);
                }
            }
            this.Draw();
        }

        /// <summary>
        /// Out-of-range indices throw inside the try and count as settled, so walls and the floor
        /// block the piece like landed blocks. Example: with pos.x 0, probing x -1 gives true and
        /// CanLeft fails.
        /// </summary>
        public bool isPostfragment(int x, int y)
        {
            try
            {
                return GameField.Cells[x, y].post;
            }
            catch
            {
                return true;
            }
            
        }

        /// <summary>
        /// Probes cells chosen by shape and current angle. For code 2 at 0 or 180 these are the
        /// cells above and below the center, otherwise the cells left and right of it; for code 1
        /// it is top, left, bottom or right for 0, 90, 180 or 270; for code 3 it is left, bottom,
        /// right or top.
        /// </summary>
        public bool CanRotate()
        {
            Point parr = new Point(this.pos.x, this.pos.y);
            if (this.code == 2)
            {
                int i;
                if (rotation == 0 || rotation == 180)
                {
                    i = 1;
                }
                else
                {
                    i = 0;
                }
                int j;
                if (rotation == 90 || rotation == 270)
                {
                    j = 1;
                }
                else
                {
                    j = 0;
                }
                return !this.isPostfragment(parr.x + j, parr.y + i) && !this.isPostfragment(parr.x - j, parr.y - i);
            }
            if (this.code == 1)
            {
                if (this.rotation == 0)
                {
                    parr.y++;
                }
                if (this.rotation == 90)
                {
                    parr.x--;
                }
                if (this.rotation == 180)
                {
                    parr.y--;
                }
                if (this.rotation == 270)
                {
                    parr.x++;
                }
            }
            else if (code == 3)
            {
                if (this.rotation == 0)
                {
                    parr.x--;
                }
                if (this.rotation == 90)
                {
                    parr.y--;
                }
                if (this.rotation == 180)
                {
                    parr.x++;
                }
                if (this.rotation == 270)
                {
                    parr.y++;
                }
            }
            return !this.isPostfragment(parr.x, parr.y);            
        }        

        /// <summary>
        /// Probes, for each row of the piece, the cell just past its left edge: two left of the
        /// center when the left arm is visible, else one, plus one left of the top and bottom arms
        /// when they are visible. CanRight mirrors this, and CanDown does the same one row below.
        /// </summary>
        public bool CanLeft()
        {
            bool _a = cells[0, 1].visible() ? !this.isPostfragment(this.pos.x - 2, this.pos.y) : !this.isPostfragment(pos.x-1, this.pos.y);
            var _b = cells[1, 2].visible() ? !this.isPostfragment(this.pos.x - 1, pos.y + 1) : true;
            var _c = cells[1, 0].visible() ? !this.isPostfragment(this.pos.x - 1, pos.y - 1) : true;
            if (_a && _b && _c)
            {
                return true;
            }
            return false;
        }

        public bool CanRight()
        {
            bool _a = cells[2, 1].visible() ? !this.isPostfragment(this.pos.x + 2, this.pos.y) : !this.isPostfragment(this.pos.x + 1, this.pos.y);
            var _b = cells[1, 2].visible() ? !this.isPostfragment(this.pos.x + 1, pos.y + 1) : true;
            var _c = cells[1, 0].visible() ? !this.isPostfragment(this.pos.x + 1, pos.y - 1) : true;
            if (_a && _b && _c)
            {
                return true;
            }
            return false;
        }

        public bool CanDown()
        {
            bool _a = cells[1, 0].visible() ? !isPostfragment(pos.x , pos.y-2) :!isPostfragment(pos.x, pos.y-1) ;
            var _b = cells[0, 1].visible() ? !isPostfragment(pos.x - 1, pos.y-1) : true;
            var _c = cells[2, 1].visible() ? !isPostfragment(pos.x + 1, pos.y-1) : true;
            return _a && _b && _c;
        }

        /// <summary>
        /// All three permissions are computed from the position before any shift. Ksp drops the
        /// piece with GoToDown and sets StopFigure; otherwise a downward step needs auto, which
        /// only Tick passes, and is skipped once StopFigure is set, leaving Tick to decide whether
        /// the piece settles. Example: Tick's Move(Keys.Down, true) on a piece that can fall lowers
        /// it one row and repaints it.
        /// </summary>
        public void Move(Keys code,bool auto)
        {
           
            bool _L = (CanLeft() && code == Keys.Left);
            bool _R = (CanRight() && code == Keys.Right);
            bool _D = (CanDown() && (code==gvars.Ksp?true:auto));
            if (!CanDown())
            {
                gvars.StopFigure = true;
            }
            if (_L)
            {
                pos.x--;
            }
            if (_R)
            {
                pos.x++;
            }
            if (code == gvars.Ksp)
            {
                GoToDown();
                gvars.StopFigure = true;
            }            
            if (_D && gvars.StopFigure==false)
            {
                pos.y--;
            }
            post_move(_L, _R, _D);
        }
        /// <summary>
        /// Steps down one row at a time so that the trail is blanked after each step.
        /// </summary>
        private void GoToDown()
        {
            while (CanDown())
            {
                pos.y--;
                post_move(false, false, true);
            }
        }
        /// <summary>
        /// Blanks unsettled field cells offset from the position on the side the piece came from,
        /// then repaints it with Draw; indices past the grid throw and are skipped by the empty
        /// catch.
        /// </summary>
        private void post_move(bool CL,bool CR,bool CD)
        {
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    
                    try
                    {
                       
                            if (CL)
                            {
                                if (!GameField.Cells[pos.x + i  + 1, pos.y + j   - 1].post)
                                {
                                    GameField.Cells[pos.x + i + 1, pos.y + j - 1].color = gvars.def_Color;
                                    acad_func.acadnet_Element_SetColor(GameField.Cells[pos.x + i + 1, pos.y + j - 1].Handle, gvars.def_Color);
                                    GameField.Cells[pos.x, pos.y + j - 1].color = this.cells[i, j].color;
                                }
                            }
                            else if (CR)
                            {
                                if (!GameField.Cells[pos.x - i - 1, pos.y + j - 1].post )
                                {
                                    GameField.Cells[pos.x - i - 1, pos.y + j - 1].color = gvars.def_Color;
                                    acad_func.acadnet_Element_SetColor(GameField.Cells[pos.x - i - 1, pos.y + j - 1].Handle, gvars.def_Color);
                                    GameField.Cells[pos.x, pos.y + j - 1].color = this.cells[i, j].color;
                                }
                            }
                            if (CD && !GameField.Cells[pos.x + i - 1, pos.y + j + 1].post)
                            {
                                GameField.Cells[pos.x + i - 1, pos.y + j + 1].color = gvars.def_Color;
                                acad_func.acadnet_Element_SetColor(GameField.Cells[pos.x + i - 1, pos.y + j + 1].Handle, gvars.def_Color);
                                GameField.Cells[pos.x, pos.y + j - 1].color = this.cells[i, j].color;
                            }
                        
                    }
                    catch
                    {

                    }
                    
                }
            }
            Draw();
        }

        /// <summary>
        /// Up turns the piece; any other key is a manual move, so it goes down only for Ksp.
        /// </summary>
        public void modify(Keys code)
        {
            if (Keys.Up == code)
            {
                Rotate();
                return;
            }
            Move(code, false);
        }

        /// <summary>
        /// True for the center and its four orthogonal neighbours; the four corners are never drawn
        /// or settled.
        /// </summary>
        public bool IsCrossCell(int i, int j)
        {
            if (i == 2 && j == 1)
            {
                return true;
            }
            if (i == 0 && j == 1)
            {
                return true;
            }
            if (i == 1 && j == 0)
            {
                return true;
            }
            if (i == 1 && j == 1)
            {
                return true;
            }
            if (i == 1 && j == 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks as settled each in-grid field cell under a visible arm that is itself visible
        /// there and not yet settled; cells with y below 0 or x outside the grid are skipped.
        /// </summary>
        public void Post()
        {
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    if(IsCrossCell(i,j) && cells[i,j].visible())
                    {
                            int x1 = pos.x + i - 1;
                            int y1 = pos.y + j - 1;
                            if (x1 >= 0 && x1 < gvars.FW && y1 >= 0)
                            {
                                fragment frag = GameField.Cells[x1, y1];
                                if (!frag.post && frag.visible())
                                {
                                    GameField.Cells[x1, y1].post = true;
                                }
                            }
                        }
                                               
                }
            }
        }

        /// <summary>
        /// Paints every colored arm onto in-grid field cells that are not settled, updating both
        /// the grid color and the drawing entity; settled cells keep their own color.
        /// </summary>
        public void Draw()
        {
            for (int i = 0; i <= 2; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    if (IsCrossCell(i, j) && cells[i, j].color != gvars.def_Color)
                    {
                        int x1 = pos.x + i - 1;
                        int y1 = pos.y + j - 1;
                        if (x1 >= 0 && x1 < gvars.FW && y1 >= 0)
                        {
                            fragment frag = GameField.Cells[x1, y1];
                            if(!frag.post)
                            {
                                GameField.Cells[x1, y1].color = this.cells[i, j].color;
                                acad_func.acadnet_Element_SetColor(frag.Handle, frag.color);
                            }                            
                        }
                    }
                }
            }
        }

    }

}
