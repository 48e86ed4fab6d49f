/*
 * A clickable row made of an optional 16×16 icon followed by a link label, where clicking either
 * one raises TaskClicked with this item as the sender. Setting the image or the text shows or
 * hides that part. Setting the image also moves the label past the icon. Both setters call
 * UpdateMinSize, which makes the control just large enough for its visible parts with 5-pixel
 * padding. OnResize then centres both children vertically.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	internal class TaskItem : UserControl
	{
		public delegate void TaskItemClickedEventHandler(object sender);

		protected PictureBox picImage;

		protected LinkLabelHotKey lblTask;

		protected static uint LeftSpacingWidth;

		protected static uint ControlPaddingWidth;

		protected static uint TopSpacingHeight;

		public Image TaskImage
		{
			get
			{
				return picImage.Image;
			}
			set
			{
				picImage.Visible = value != null;
				picImage.Image = value;
				if (value == null)
				{
					lblTask.Left = picImage.Left;
				}
				else
				{
					// Without an image, the label moves back to the icon's left position.
					lblTask.Left = picImage.Width + picImage.Left + 5;
				}
				UpdateMinSize();
			}
		}

		public string TaskText
		{
			get
			{
				return lblTask.Text;
			}
			set
			{
				lblTask.Visible = !string.IsNullOrEmpty(value);
				lblTask.Text = ((!string.IsNullOrEmpty(value)) ? value : string.Empty);
				UpdateMinSize();
			}
		}

		public event TaskItemClickedEventHandler TaskClicked;

		public TaskItem()
		{
			bool initSuccess = false;
			try
			{
				InitializeComponent();
				UpdateMinSize();
				initSuccess = true;
			}
			finally
			{
				if (!initSuccess)
				{
					Dispose(disposing: true);
				}
			}
		}

		public void UpdateUI()
		{
			// This reloads the system menu font, which may have changed, and refits the control to
			// the label's new size.
			lblTask.Font = SystemFonts.MenuFont;
			UpdateMinSize();
		}

		protected void InitializeComponent()
		{
			lblTask = new LinkLabelHotKey();
			picImage = new PictureBox();
			((ISupportInitialize)picImage).BeginInit();
			base.SuspendLayout();
			base.Controls.Add(picImage);
			base.Controls.Add(lblTask);
			picImage.Name = "picImage";
			picImage.Location = new Point(5, 3);
			picImage.MaximumSize = new Size(16, 16);
			picImage.MinimumSize = new Size(16, 16);
			picImage.Size = new Size(16, 16);
			picImage.TabStop = false;
			picImage.Click += PicImage_Click;
			lblTask.Name = "lblTask";
			lblTask.AutoSize = true;
			lblTask.ActiveLinkColor = Color.Red;
			lblTask.Cursor = Cursors.Hand;
			lblTask.Location = picImage.Location;
			lblTask.Size = new Size(31, 13);
			lblTask.TabIndex = 1;
			lblTask.TabStop = true;
			lblTask.Text = "Task";
			lblTask.VisitedLinkColor = Color.Blue;
			lblTask.Font = SystemFonts.MenuFont;
			lblTask.LinkBehavior = LinkBehavior.HoverUnderline;
			lblTask.LinkClicked += LblTask_LinkClicked;
			base.Name = "TaskItem";
			base.Cursor = Cursors.Hand;
			base.BackColor = Color.Transparent;
			base.DoubleBuffered = true;
			((ISupportInitialize)picImage).EndInit();
			base.ResumeLayout(performLayout: false);
		}

		protected void UpdateMinSize()
		{
			// Example: an image with a label 40 wide and 15 high gives height max(15,16)+6 = 22
			// and width 5+16+5+40+5 = 71.
			Size size = default(Size);
			size.Height = Math.Max(lblTask.Height, picImage.Height);
			size.Height += 6;
			size.Width = 5;
			if (picImage.Image != null)
			{
				size.Width = picImage.Width + size.Width;
				size.Width += 5;
			}
			if (!string.IsNullOrEmpty(lblTask.Text))
			{
				size.Width = lblTask.Width + size.Width;
				size.Width += 5;
			}
			base.MinimumSize = size;
			base.Size = size;
		}

		protected void PicImage_Click(object sender, EventArgs e)
		{
			this.TaskClicked?.Invoke(this);
		}

		protected void LblTask_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.TaskClicked?.Invoke(this);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			picImage.Top = base.Height / 2 - picImage.Height / 2;
			lblTask.Top = base.Height / 2 - lblTask.Height / 2;
		}

		static TaskItem()
		{
			TopSpacingHeight = 3u;
			ControlPaddingWidth = 5u;
			LeftSpacingWidth = 5u;
		}
	}
}
