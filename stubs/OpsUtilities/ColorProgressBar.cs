// Stand-in for the maker's OpsUtilities library, which can't be had: a small progress bar control
// written from what SendToHub5's forms call. It paints its border and the filled share of its range.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OpsUtilities
{
    public class ColorProgressBar : Control
    {
        public enum FillStyles { Default, Solid }

        private int _minimum = 0;
        private int _maximum = 100;
        private int _value = 0;
        private int _step = 10;
        private Color _fromColor = Color.Orange;
        private Color _toColor = Color.Yellow;
        private Color _borderColor = Color.Black;
        private FillStyles _fillStyle = FillStyles.Default;

        public ColorProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; Invalidate(); }
        }

        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Invalidate(); }
        }

        /// <summary>
        /// Kept within Minimum and Maximum.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set { _value = Math.Max(_minimum, Math.Min(_maximum, value)); Invalidate(); }
        }

        public int Step
        {
            get { return _step; }
            set { _step = value; }
        }

        public Color FromColor
        {
            get { return _fromColor; }
            set { _fromColor = value; Invalidate(); }
        }

        public Color ToColor
        {
            get { return _toColor; }
            set { _toColor = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        /// <summary>
        /// Solid fills in FromColor; Default fills with a FromColor-to-ToColor gradient.
        /// </summary>
        public FillStyles FillStyle
        {
            get { return _fillStyle; }
            set { _fillStyle = value; Invalidate(); }
        }

        public void PerformStep()
        {
            Value = _value + _step;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int range = _maximum - _minimum;
            int width = range > 0 ? (int)((long)(Width - 2) * (_value - _minimum) / range) : 0;
            if (width > 0 && Height > 2)
            {
                Rectangle fill = new Rectangle(1, 1, width, Height - 2);
                Brush brush = _fillStyle == FillStyles.Solid
                    ? (Brush)new SolidBrush(_fromColor)
                    : new LinearGradientBrush(new Rectangle(1, 1, Width - 2, Height - 2), _fromColor, _toColor, LinearGradientMode.Horizontal);
                using (brush)
                {
                    e.Graphics.FillRectangle(brush, fill);
                }
            }
            using (Pen pen = new Pen(_borderColor))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
