// Stand-in for Emgu.CV.UI.ImageBox (outside library): a WinForms PictureBox that shows an Emgu
// image at a zoom scale, with scroll bars to pan and the mouse wheel to zoom.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Emgu.CV.UI
{
    public class ImageBox : PictureBox
    {
        public enum FunctionalModeOption
        {
            Minimum = 0,
            PanAndZoom = 2,
            Everything = 3
        }

        private IImage _Image;
        private Bitmap _Bitmap;
        private double _ZoomScale = 1;

        public ImageBox()
        {
            HorizontalScrollBar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
            VerticalScrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
            HorizontalScrollBar.ValueChanged += (s, e) => Invalidate();
            VerticalScrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(HorizontalScrollBar);
            Controls.Add(VerticalScrollBar);
            DoubleBuffered = true;
        }

        public event EventHandler OnZoomScaleChange;

        public FunctionalModeOption FunctionalMode { get; set; } = FunctionalModeOption.Everything;

        /// <summary>
        /// The scroll values are image pixels: the left/top image pixel shown.
        /// </summary>
        public HScrollBar HorizontalScrollBar { get; }
        public VScrollBar VerticalScrollBar { get; }

        public double ZoomScale => _ZoomScale;

        /// <summary>
        /// The image shown; the box keeps its own bitmap copy, so the caller may go on using it.
        /// </summary>
        public new IImage Image
        {
            get => _Image;
            set
            {
                // Frames arrive on the camera thread: the image is kept at once, the drawing
                // moves to the control's thread.
                _Image = value;
                Bitmap _New = value?.Bitmap;
                if (InvokeRequired) BeginInvoke(new Action(() => _SetBitmap(_New)));
                else _SetBitmap(_New);
            }
        }

        private void _SetBitmap(Bitmap NewBitmap)
        {
            Bitmap _Old = _Bitmap;
            _Bitmap = NewBitmap;
            _Old?.Dispose();
            _SetScrollBars();
            Invalidate();
        }

        /// <summary>
        /// Keeps the image pixel under FixPoint (control coordinates) in place.
        /// </summary>
        public void SetZoomScale(double ZoomScale, Point FixPoint)
        {
            if (ZoomScale <= 0 || ZoomScale == _ZoomScale) return;
            double _Px = HorizontalScrollBar.Value + FixPoint.X / _ZoomScale;
            double _Py = VerticalScrollBar.Value + FixPoint.Y / _ZoomScale;
            _ZoomScale = ZoomScale;
            _SetScrollBars();
            _SetScroll(HorizontalScrollBar, (int)(_Px - FixPoint.X / _ZoomScale));
            _SetScroll(VerticalScrollBar, (int)(_Py - FixPoint.Y / _ZoomScale));
            Invalidate();
            OnZoomScaleChange?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (FunctionalMode != FunctionalModeOption.PanAndZoom && FunctionalMode != FunctionalModeOption.Everything) return;
            SetZoomScale(e.Delta > 0 ? _ZoomScale * 2 : _ZoomScale / 2, e.Location);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            _SetScrollBars();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.Clear(BackColor);
            if (_Bitmap == null) return;
            pe.Graphics.InterpolationMode = _ZoomScale >= 1 ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
            pe.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            pe.Graphics.DrawImage(_Bitmap,
                new RectangleF((float)(-HorizontalScrollBar.Value * _ZoomScale), (float)(-VerticalScrollBar.Value * _ZoomScale),
                    (float)(_Bitmap.Width * _ZoomScale), (float)(_Bitmap.Height * _ZoomScale)));
        }

        /// <summary>
        /// A bar shows only when the zoomed image is larger than the box; its range is the hidden
        /// part of the image in image pixels.
        /// </summary>
        private void _SetScrollBars()
        {
            Size _S = _Bitmap?.Size ?? Size.Empty;
            _SetBar(HorizontalScrollBar, _S.Width, ClientSize.Width);
            _SetBar(VerticalScrollBar, _S.Height, ClientSize.Height);
        }

        private void _SetBar(ScrollBar Bar, int ImageSize, int ClientSize)
        {
            int _Visible = (int)(ClientSize / _ZoomScale);
            Bar.Visible = ImageSize > _Visible;
            if (!Bar.Visible)
            {
                Bar.Value = 0;
                return;
            }
            Bar.Minimum = 0;
            Bar.LargeChange = Math.Max(1, _Visible);
            Bar.Maximum = ImageSize - 1;
            _SetScroll(Bar, Bar.Value);
        }

        private static void _SetScroll(ScrollBar Bar, int Value)
        {
            int _Max = Math.Max(0, Bar.Maximum - Bar.LargeChange + 1);
            Bar.Value = Math.Max(0, Math.Min(Value, _Max));
        }
    }
}
