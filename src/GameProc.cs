/*
 * Runs a game session in AutoCAD: the TETRIS command loads the best score, installs a system-wide
 * low-level keyboard hook, draws the field, spawns a figure and starts a WinForms timer whose
 * ticks make it fall. Key releases reach the figure through the hook; Q or a blocked spawn leads
 * to GameEnd, which saves the score, stops the timer, unhooks and deletes the drawing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace acadTetris
{
    public static class GameProc
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private static int hHook = 0;

        //These are the hook procedure callback functions used with SetWindowsHookEx.
        public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowsHookEx(int idHook, GameProc.HookProc lpfn, IntPtr hMod, int dwThreadId);

        //Call the next hook in the hook chain. This function is optional. However, it is recommended.
        [DllImport("user32.dll")]
        private static extern int CallNextHookEx(int hhk, int nCode, IntPtr wParam, IntPtr lParam);

        //Uninstalls a hook procedure that was installed in a chain by using the SetWindowsHookEx function.
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);


        /// <summary>
        /// Held in a static field so the garbage collector cannot reclaim the delegate while native
        /// code still calls it.
        /// </summary>
        private static GameProc.HookProc HookProcedure;

        [CommandMethod("TETRIS")]
        public static void COMM_GAME()
        {
            GameStart();
            acad_func.InitVeto();
        }

        /// <summary>
        /// Cells must exist before Append checks the spawn area, and the score texts must exist
        /// before Append's clearing step rewrites them.
        /// </summary>
        private static void GameStart()
        {
            Load_Score();
            gvars.DataScore.Score.val = 0;
            HookInit();
            GameField.Draw_GameField();
            GameField.GenerField();
            GameField.Append();
            StartTimer();
        }

        /// <summary>
        /// The timer is reused across games; GameEnd detaches Tick, so a restart after it attaches
        /// one handler again.
        /// </summary>
        private static void StartTimer()
        {
            if (gvars.Tmr == null)
            {
                gvars.Tmr = new System.Windows.Forms.Timer();
            }

            gvars.Tmr.Tick += new EventHandler(Tick);
            gvars.Tmr.Interval = gvars.trmInt;
            gvars.Tmr.Enabled = true;
        }

        /// <summary>
        /// For a low-level hook, lParam points to a KBDLLHOOKSTRUCT whose first field is the
        /// virtual-key code. Only key releases act, and every message is passed on to the next
        /// hook.
        /// </summary>
        public static int HookProcProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0 && (wParam == (IntPtr)WM_KEYUP))
            {
                Keys code = (Keys)Marshal.ReadInt32(lParam);
                if (IsKeyValid(code))
                {
                    if (code == Keys.Q)
                    {
                        GameEnd();
                    }
                    else
                    {
                        if (GameField.ActiveFigure != null)
                        {
                            GameField.ActiveFigure.modify(code);
                        }
                    }                    
                    
                }

            }
            return CallNextHookEx(GameProc.hHook, nCode, wParam, lParam);
            
        }

        /// <summary>
        /// Escape passes here but matches no direction in figure.Move.
        /// </summary>
        private static bool IsKeyValid(Keys code)
        {

            switch (code)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Q:
                case Keys.Escape:
                    return true;
            }
            return code == gvars.Ksp;
        }

    
        /// <summary>
        /// StopFigure comes from a Move that could not descend; CanDown is rechecked because a
        /// sideways move may have opened the way, and only a piece that still cannot fall is
        /// settled before the next one spawns.
        /// </summary>
        private static void Tick(object sender, System.EventArgs e)
        {
            if (gvars.StopFigure)
            {
                gvars.StopFigure = false;
                if (!GameField.ActiveFigure.CanDown())
                {
                    GameField.ActiveFigure.Post();
                    GameField.Append();
                    
                    return;
                }
            }
            if (GameField.ActiveFigure != null)
            {
                GameField.ActiveFigure.Move(Keys.Down, true);
            }              
           
        }

        /// <summary>
        /// hHook is reset only when unhooking succeeds, so a failed attempt can be retried.
        /// </summary>
        private static void HookKill()
        {
            if (hHook != 0)
            {
                if (UnhookWindowsHookEx(hHook))
                {
                    hHook = 0;
                }

            }

        }

        private static void HookInit()
        {
            if (hHook == 0)
            {
                HookProcedure = new GameProc.HookProc(GameProc.HookProcProc);
                hHook = SetWindowsHookEx(WH_KEYBOARD_LL, HookProcedure, IntPtr.Zero, 0);
            }

        }
        /// <summary>
        /// Reached from the Q key and from Append on game over; detaching Tick keeps the reused
        /// timer from firing it twice in the next game.
        /// </summary>
        public static void GameEnd()
        {
            Save_Score();
            gvars.Tmr.Tick -= Tick;
            gvars.Tmr.Stop();
            acad_func.RemoveVeto();
            if (gvars.Tmr != null)
            {
                gvars.Tmr.Enabled = false;
            }
            HookKill();
            GameField.Clear();            
        }

        /// <summary>
        /// Writes only when the score reaches the stored best; since RefreshScore raises Max to any
        /// higher Score, a record game ends with both equal.
        /// </summary>
        public static void Save_Score()
        {
            if (gvars.DataScore.Score.val >= gvars.DataScore.Max.val)
            {
                acad_func.acadnet_XRecord_Set_String(gvars.AC_TET_RES, "rec1", gvars.DataScore.Score.val.ToString());
            }            
        }
        /// <summary>
        /// Leaves the best score as it was when the stored text does not parse as an integer.
        /// </summary>
        public static void Load_Score()
        {
            string str = acad_func.acadnet_XRecord_Get_String(gvars.AC_TET_RES, "rec1");
            int x = 0;
            if (int.TryParse(str, out x))
            {
                gvars.DataScore.Max.val = x;
            }
            
        }

    }
    public struct Bonus
    {
        public acadTetris.strRef Score;
        public acadTetris.strRef Max;
    }    
    /// <summary>
    /// Handle of a score text entity and the number it shows.
    /// </summary>
    public struct strRef
    {
        public string TextHandle;
        public int val;
    }

}
