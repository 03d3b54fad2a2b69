/*
 * Proportional resizing for forms. setTag stores each control's original width, height, left, top
 * and font size in its Tag as a semicolon-separated string, recursing into child controls.
 * ReWinformLayout rescales every tagged control by the ratio of the current form size to the
 * recorded x and y. setTag must have run, and x and y must be set, before ReWinformLayout has any
 * effect.
 */
using Sunny.UI;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BraneTec.form
{
    /// <summary>
    /// 窗体缩放：setTag 记录控件初始尺寸，ReWinformLayout 按窗体大小等比缩放
    /// </summary>
    public class BaseForm : UIForm
    {
        //窗体初始宽高
        public float x;
        public float y;

        public void setTag(Control cons)
        {
            foreach (Control con in cons.Controls)
            {
                con.Tag = con.Width + ";" + con.Height + ";" + con.Left + ";" + con.Top + ";" + con.Font.Size;
                if (con.Controls.Count > 0)
                {
                    setTag(con);
                }
            }
        }

        public void ReWinformLayout()
        {
            // While x or y is still zero nothing is scaled, which avoids infinite ratios.
            if (x > 0 && y > 0)
            {
                setControls(Width / x, Height / y, this);
            }
        }

        private void setControls(float newx, float newy, Control cons)
        {
            foreach (Control con in cons.Controls)
            {
                // Controls without a string Tag keep their size, but their children are still
                // visited.
                if (con.Tag is string tag)
                {
                    string[] mytag = tag.Split(';');
                    con.Width = (int)(float.Parse(mytag[0]) * newx);
                    con.Height = (int)(float.Parse(mytag[1]) * newy);
                    con.Left = (int)(float.Parse(mytag[2]) * newx);
                    con.Top = (int)(float.Parse(mytag[3]) * newy);
                    // Font size follows the vertical ratio only, e.g. a 12 pt font on a form grown
                    // from 600 to 900 high becomes 18 pt.
                    con.Font = new Font(con.Font.Name, float.Parse(mytag[4]) * newy, con.Font.Style, con.Font.Unit);
                }
                if (con.Controls.Count > 0)
                {
                    setControls(newx, newy, con);
                }
            }
        }
    }
}
