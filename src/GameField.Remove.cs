namespace acadTetris
{
    public static partial class GameField
    {
        public static int Remove_Elements_Equal_Colors_do(ref int delCnt)
        {
            for (int i = 0; i < gvars.FW; i++)
            {
                for (int j = 0; j < gvars.FH; j++)
                {
                    if (i < gvars.FW - 2)
                    {
                        marker_delete_fragment(ref Cells[i, j], ref Cells[i + 1, j], ref Cells[i + 2, j]);
                    }
                    if (j < gvars.FH - 2)
                    {
                        marker_delete_fragment(ref Cells[i, j], ref Cells[i, j + 1], ref Cells[i, j + 2]);
                    }
                    if (i < gvars.FW - 2 && j < gvars.FH - 2)
                    {
                        marker_delete_fragment(ref Cells[i, j], ref Cells[i + 1, j + 1], ref Cells[i + 2, j + 2]);
                    }
                    if (i < gvars.FW - 2 && j > 1)
                    {
                        marker_delete_fragment(ref Cells[i, j], ref Cells[i + 1, j - 1], ref Cells[i + 2, j - 2]);
                    }
                }
            }
            int cnt = 0;
            for (int i = 0; i < gvars.FW; i++)
            {
                for (int j = 0; j < gvars.FH; j++)
                {
                    fragment_delete(i, j, ref cnt);
                }
            }
            int moved = 0;
            for (int j = 0; j < gvars.FH; j++)
            {
                for (int i = 0; i < gvars.FW; i++)
                {
                    fragment_GotoDown(i, j, ref moved);
                }
            }
            foreach (fragment f in Cells)
            {
                f.postDelete = false;
            }
            delCnt += cnt;
            return cnt;
        }
    }
}
