/*
 * A label used as a tab-like title button. It shows one of four embedded GIF images as its
 * background and draws a blue border over it. Mouse events switch between the normal, hover and
 * down images, while the public Set*Status methods let the owning form set a state directly.
 * MainForm calls SetFocusStatus on every timer tick to mark the selected tab. The images are
 * loaded lazily into static fields that all instances share.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DailyReportApplication
{
    public class DailyReportApplicationTitleButton : Label
    {
        private static object _lockHelper = new object();
        private static Assembly _assembly = typeof(DailyReportApplicationTitleButton).Assembly;
        /// <summary>
        /// A 2-pixel pen shared by all instances for the border that OnPaint draws.
        /// </summary>
        private static Pen _borderPen = new Pen(Color.FromArgb(92, 133, 187), 2);
        private const string _normalImageName = "titlebutton_down.gif";
        private const string _hoverImageName = "titlebutton_hover.gif";
        private const string _downImageName = "titlebutton_normal.gif";
        private const string _focusImageName = "titlebutton_focus.gif";
        private static Image _normalImage;
        private static Image _hoverImage;
        private static Image _downImage;
        private static Image _focusImage;

        public DailyReportApplicationTitleButton()
        {
            this.SetImage(this.NormalImage);
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.BackColor = Color.Transparent;
        }
        #region Private方法
        internal Image NormalImage
        {
            get
            {
                // One lock covers all four images, so loading is serialized across every instance.
                lock (_lockHelper)
                {
                    if (_normalImage == null)
                    {
                        _normalImage = this.GetImageFromResource(_normalImageName);
                    }
                }
                return _normalImage;
            }
        }
        internal Image HoverImage
        {
            get
            {
                lock (_lockHelper)
                {
                    if (_hoverImage == null)
                    {
                        _hoverImage = this.GetImageFromResource(_hoverImageName);
                    }
                }
                return _hoverImage;
            }
        }
        internal Image DownImage
        {
            get
            {
                lock (_lockHelper)
                {
                    if (_downImage == null)
                    {
                        _downImage = this.GetImageFromResource(_downImageName);
                    }
                }
                return _downImage;
            }
        }
        internal Image FocusImage
        {
            get
            {
                lock (_lockHelper)
                {
                    if (_focusImage == null)
                    {
                        _focusImage = this.GetImageFromResource(_focusImageName);
                    }
                }
                return _focusImage;
            }
        }

        private Image GetImageFromResource(string name)
        {
            // Looks up the GIF as namespace plus .Resource. plus the file name, in this type's
            // assembly.
            return Image.FromStream(_assembly.GetManifestResourceStream(GetType().Namespace + ".Resource." + name));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Mouse states overwrite the focus image; on the selected button, the form's timer
            // restores it within about a second.
            this.SetImage(this.HoverImage);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.SetImage(this.NormalImage);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.SetImage(this.DownImage);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.SetImage(this.NormalImage);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The border is drawn after base painting, so it sits on top of the background image
            // and the text.
            e.Graphics.DrawRectangle(_borderPen, this.ClientRectangle);
        }

        private void SetImage(Image image)
        {
            // This sets BackgroundImage, whereas DailyReportApplicationButton sets Image.
            this.BackgroundImage = image;
        }

        /// <summary>
        /// MainForm calls this on the previously selected button when another one is clicked.
        /// </summary>
        public void SetNormalStatus()
        {
            this.SetImage(this.NormalImage);
        }

        public void SetHoverStatus()
        {
            this.SetImage(this.HoverImage);
        }

        public void SetDownStatus()
        {
            this.SetImage(this.DownImage);
        }

        /// <summary>
        /// The form's one-second timer applies this to the selected button; no mouse event here
        /// does.
        /// </summary>
        public void SetFocusStatus()
        {
            this.SetImage(this.FocusImage);
        }
        #endregion
    }
}
