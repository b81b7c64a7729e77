// Stands in for the HZH_Controls package, which no registry here serves: only the members
// that Form4ListViewItem uses.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HZH_Controls.Controls
{
    public interface IListViewItem
    {
        object DataSource { get; set; }
        event EventHandler SelectedItemEvent;
        void SetSelected(bool blnSelected);
    }

    public class UCControlBase : UserControl
    {
        private Color m_fillColor = Color.Transparent;
        private Color m_rectColor = Color.Gray;
        private bool m_isRadius;
        private bool m_isShowRect;

        public Color FillColor { get { return m_fillColor; } set { m_fillColor = value; Invalidate(); } }
        public Color RectColor { get { return m_rectColor; } set { m_rectColor = value; Invalidate(); } }
        public bool IsRadius { get { return m_isRadius; } set { m_isRadius = value; Invalidate(); } }
        public bool IsShowRect { get { return m_isShowRect; } set { m_isShowRect = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
            using (GraphicsPath path = new GraphicsPath())
            {
                if (IsRadius)
                {
                    int intDiameter = 16;
                    path.AddArc(rect.Left, rect.Top, intDiameter, intDiameter, 180, 90);
                    path.AddArc(rect.Right - intDiameter, rect.Top, intDiameter, intDiameter, 270, 90);
                    path.AddArc(rect.Right - intDiameter, rect.Bottom - intDiameter, intDiameter, intDiameter, 0, 90);
                    path.AddArc(rect.Left, rect.Bottom - intDiameter, intDiameter, intDiameter, 90, 90);
                    path.CloseFigure();
                }
                else
                {
                    path.AddRectangle(rect);
                }
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (Brush brush = new SolidBrush(FillColor)) e.Graphics.FillPath(brush, path);
                if (IsShowRect)
                {
                    using (Pen pen = new Pen(RectColor)) e.Graphics.DrawPath(pen, path);
                }
            }
        }
    }
}
