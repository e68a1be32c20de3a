using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace acadTetris.Tests
{
    public class GameTests : IDisposable
    {
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, UIntPtr dwExtraInfo);

        public GameTests()
        {
            // Each test starts with a fresh score, a 1000 ms tick and a cleared best-score record,
            // so no earlier run leaks in.
            gvars.DataScore = new Bonus();
            gvars.trmInt = 1000;
            acad_func.acadnet_XRecord_Set_String(gvars.AC_TET_RES, "rec1", "");
        }

        public void Dispose()
        {
            // Ends only a running game, so that the next test starts from an empty drawing.
            if (GameField.ActiveFigure != null) GameProc.GameEnd();
        }

        private static void Run(string command)
        {
            AcAp.DocumentManager.MdiActiveDocument.SendStringToExecute(command + "\n", true, false, false);
        }

        private static void Press(Keys key, int flags = 2)
        {
            // Flag 2 sends only a key release, and flag 0 only a key press; the game moves the
            // figure on release, so a bare press leaves it where it was.
            keybd_event((byte)key, 0, flags, UIntPtr.Zero);
        }

        private static List<Entity> Entities()
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                var ms = (BlockTableRecord)trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                // ToList forces every read while the transaction is still open, because Select is
                // lazy.
                return ms.Select(id => (Entity)trans.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// Timer ticks only arrive through the message loop, so this pumps messages until the
        /// condition holds or 60 seconds pass.
        /// </summary>
        private static bool Pump(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 60)
            {
                Application.DoEvents();
            }
            return done();
        }

        private static int Color(int x, int y)
        {
            return acad_func.acadnet_Element_GetColor(GameField.Cells[x, y]);
        }

        /// <summary>
        /// Sets the model and the drawn entity together, because Color reads the entity and
        /// matching reads the model.
        /// </summary>
        private static void Land(int x, int y, int color)
        {
            GameField.Cells[x, y].post = true;
            GameField.Cells[x, y].color = color;
            acad_func.acadnet_Element_SetColor(GameField.Cells[x, y].Handle, color);
        }

        private static void LandLine(int x, int y, int dx, int dy, int color)
        {
            // Three cells in a row, stepping by (dx, dy), is the shortest line that matches.
            for (int k = 0; k < 3; k++)
            {
                Land(x + k * dx, y + k * dy, color);
            }
        }

        private static string Text(string handle)
        {
            return ((DBText)acad_func.acadnet_Element_GetByHandle(handle)).TextString;
        }

        [Fact]
        public void Start_DrawsTheFieldAndAFigureAndStartsTheTimer()
        {
            Run("tetris");
            var lines = Entities().OfType<Polyline>().ToList();
            var texts = Entities().OfType<DBText>().ToList();
            Assert.Single(lines, p => p.NumberOfVertices == 4 && p.GetStartWidthAt(0) == 0.4);
            Assert.Equal(126, lines.Count(p => p.NumberOfVertices == 2 && p.GetStartWidthAt(0) == 0.9));
            Assert.Equal(new[] { "0", "0" }, texts.Select(t => t.TextString));
            Assert.Equal(30, ((Entity)acad_func.acadnet_Element_GetByHandle(gvars.DataScore.Max.TextHandle)).ColorIndex);
            Assert.Equal(3, GameField.ActiveFigure.pos.x);
            Assert.Equal(16, GameField.ActiveFigure.pos.y);
            Assert.NotEqual(7, Color(3, 16));
            Assert.True(gvars.Tmr.Enabled);
            Assert.Equal(1000, gvars.Tmr.Interval);
        }

        [Fact]
        public void Falling_FigureLandsAtTheBottomAndTheNextAppears()
        {
            gvars.trmInt = 10;
            Run("TETRIS");
            GameField.ActiveFigure.Regen(1);
            GameField.ActiveFigure.Draw();
            int color = Color(3, 16);
            Assert.True(Pump(() => GameField.Cells[3, 0].post));
            Assert.Equal(color, Color(3, 0));
            Assert.True(GameField.ActiveFigure.pos.y > 1);
            Assert.Contains(GameField.Cells.Cast<fragment>(), f => !f.post && f.visible());
        }

        [Fact]
        public void Keys_MoveRotateAndDropTheFigure()
        {
            Run("TETRIS");
            figure fig = GameField.ActiveFigure;
            fig.Regen(1);
            fig.Draw();
            int centre = fig.cells[1, 1].color, right = fig.cells[2, 1].color;
            Press(Keys.Left, 0);
            Assert.Equal(3, fig.pos.x);
            Press(Keys.Left);
            Assert.Equal(new[] { centre, right, 7 }, new[] { Color(2, 16), Color(3, 16), Color(4, 16) });
            Press(Keys.Right);
            Press(Keys.Up);
            // Up rotates the figure, moving the right cell from (4,16) to (3,17) above the centre.
            Assert.Equal(new[] { centre, right, 7 }, new[] { Color(3, 16), Color(3, 17), Color(4, 16) });
            Press(Keys.Space);
            Assert.Equal(0, fig.pos.y);
            Assert.Equal(new[] { centre, right, 7 }, new[] { Color(3, 0), Color(3, 1), Color(3, 16) });
        }

        [Fact]
        public void Matching_ThreeInARowVanishAndTheCellAboveFalls()
        {
            Run("TETRIS");
            LandLine(0, 0, 1, 0, 1);
            Land(1, 1, 2);
            GameField.Remove_Elements_Equal_Colors();
            // The three colour-1 cells vanish to colour 7, which marks an empty cell, and the
            // colour-2 cell above drops from (1,1) to (1,0).
            Assert.Equal(new[] { 7, 2, 7, 7 }, new[] { Color(0, 0), Color(1, 0), Color(2, 0), Color(1, 1) });
            Assert.Equal(new[] { false, true, false, false }, new[] { GameField.Cells[0, 0].post, GameField.Cells[1, 0].post, GameField.Cells[2, 0].post, GameField.Cells[1, 1].post });
            Assert.DoesNotContain(GameField.Cells.Cast<fragment>(), f => f.postDelete);
            Assert.Equal("8", Text(gvars.DataScore.Score.TextHandle));
            Assert.Equal("8", Text(gvars.DataScore.Max.TextHandle));
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 1)]
        [InlineData(1, -1)]
        public void Matching_ColumnsAndDiagonalsVanishButNotUnlandedCells(int dx, int dy)
        {
            Run("TETRIS");
            LandLine(2, 5, dx, dy, 4);
            // Cell (2,0) gets colour 5 but is not marked landed, so row 0 holds no match and all
            // three of its cells must keep colour 5.
            Land(0, 0, 5);
            Land(1, 0, 5);
            GameField.Cells[2, 0].color = 5;
            acad_func.acadnet_Element_SetColor(GameField.Cells[2, 0].Handle, 5);
            GameField.Remove_Elements_Equal_Colors();
            Assert.Equal(new[] { 7, 7, 7 }, new[] { Color(2, 5), Color(2 + dx, 5 + dy), Color(2 + 2 * dx, 5 + 2 * dy) });
            Assert.Equal(new[] { 5, 5, 5 }, new[] { Color(0, 0), Color(1, 0), Color(2, 0) });
            Assert.Equal(8, gvars.DataScore.Score.val);
        }

        [Fact]
        public void Matching_LinesThatTheFallMakesVanishToo()
        {
            Run("TETRIS");
            LandLine(0, 0, 1, 0, 1);
            Land(3, 0, 2);
            Land(1, 1, 2);
            Land(2, 1, 2);
            GameField.Remove_Elements_Equal_Colors();
            Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(7, Color(x, 0)));
            // The first match scores 8, and the line that forms after cell (1,1) falls brings the
            // total to 64.
            Assert.Equal("64", Text(gvars.DataScore.Score.TextHandle));
        }

        [Fact]
        public void Quit_ErasesTheGameStopsTheTimerAndSavesTheScore()
        {
            Run("TETRIS");
            Press(Keys.Q);
            Assert.Empty(Entities());
            Assert.False(gvars.Tmr.Enabled);
            Assert.Null(GameField.ActiveFigure);
            Assert.Equal("0", acad_func.acadnet_XRecord_Get_String(gvars.AC_TET_RES, "rec1"));
        }

        [Fact]
        public void GameOver_ShowsTheMessageAndEndsTheGame()
        {
            gvars.trmInt = 1;
            // Closes every open form each 20 ms and counts them, so exactly one game-over message
            // may appear.
            var closer = new Timer { Interval = 20 };
            int shown = 0;
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown++;
                    box.Close();
                }
            };
            closer.Start();
            Run("TETRIS");
            Assert.True(Pump(() => GameField.ActiveFigure == null));
            closer.Stop();
            Assert.Equal(1, shown);
            Assert.True(GameField.Cells[3, 16].post || GameField.Cells[2, 16].post || GameField.Cells[4, 16].post || GameField.Cells[3, 17].post);
            Assert.Empty(Entities());
            Assert.False(gvars.Tmr.Enabled);
        }

        [Fact]
        public void BestScore_NextGameShowsTheBestScoreOfTheDrawing()
        {
            Run("TETRIS");
            LandLine(0, 0, 1, 0, 3);
            GameField.Remove_Elements_Equal_Colors();
            Press(Keys.Q);
            // A new Bonus drops the in-memory score, so the 8 shown next must come from the record
            // saved in the drawing.
            gvars.DataScore = new Bonus();
            Run("TETRIS");
            Assert.Equal("8", Text(gvars.DataScore.Max.TextHandle));
        }

        [Fact]
        public void Veto_TetrisIsRefusedWhileAGameRuns()
        {
            Run("TETRIS");
            int count = Entities().Count;
            figure fig = GameField.ActiveFigure;
            // A second start while a game runs must add no entities and keep the same figure.
            Run("TETRIS");
            Assert.Equal(count, Entities().Count);
            Assert.Same(fig, GameField.ActiveFigure);
            Press(Keys.Q);
            Run("TETRIS");
            Assert.Equal(count, Entities().Count);
        }
    }
}
