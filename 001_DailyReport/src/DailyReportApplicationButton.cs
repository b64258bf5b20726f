/*
 * A label that acts as an image button by swapping its Image on mouse enter, leave, down and up.
 * The three bitmaps come from resources embedded in the assembly. They are loaded lazily into
 * static fields, so every instance of this type reuses one Image object per state.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DailyReportApplication
{
    public class DailyReportApplicationButton : Label
	{
		/// <summary>
		/// Guards the three lazy loads so that two threads can't both load the same bitmap.
		/// </summary>
		private static object _lockHelper = new object();
		private static Assembly _assembly = typeof(DailyReportApplicationButton).Assembly;
		private const string _normalImageName = "button_down.bmp";
		private const string _hoverImageName = "button_hover.bmp";
		private const string _downImageName = "button_normal.bmp";
		private static Image _normalImage;
		private static Image _hoverImage;
		private static Image _downImage;

        public DailyReportApplicationButton()
        {
            // Reading NormalImage here triggers the first lazy load, so a resource problem
            // surfaces as soon as a button is constructed.
            this.SetImage(this.NormalImage);
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.BackColor = Color.Transparent;
            this.Size = new Size(71, 22);
        }
		#region Private方法
		internal Image NormalImage
		{
			get
			{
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

		private Image GetImageFromResource(string name)
		{
			// The resource name is the namespace, then .Resource., then the file name, so the
			// bitmap must be embedded under that path in this type's assembly.
			return Image.FromStream(_assembly.GetManifestResourceStream(GetType().Namespace + ".Resource." + name));
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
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
			// Mouse up always goes back to the normal image, even while the pointer stays over the
			// button, and the hover image returns only on the next enter.
			this.SetImage(this.NormalImage);
		}

		private void SetImage(Image image)
		{
			this.Image = image;
		}
		#endregion
	}
}
