/*
 * Modal progress dialog driven by its caller through write-mostly properties. The caller pushes
 * ProgressValue, and when the bar reaches its Maximum the private finished event disables the
 * button, pauses 200 ms and sets DialogResult to OK, which closes a form shown modally. A Cancel
 * click, or a user close before OK is set, raises CancelButtonPressedEvent so subscribers can stop
 * their work.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace DalroTo.DotPrint.MiroLin
{
	public partial class FormProgress : Form
	{
		public FormProgress()
		{
			// If InitializeComponent or a subscription throws, the flag stays false and the
			// half-built controls are disposed before the exception leaves.
			bool constructed = false;
			try
			{
				this.InitializeComponent();
				this.ProcessFinishedEvent += this.OnProcessFinishedEvent;
				this.CancelButtonPressedEvent += this.OnCancelButtonPressedEvent;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public Color TopPanelColor
		{
			set
			{
				
			}
		}

		public Color TopPanelFontColor
		{
			set
			{
				this.laTitle.ForeColor = value;
			}
		}

		public string TitleText
		{
			set
			{
				this.laTitle.Text = value;
			}
		}

		public string ButtonText
		{
			set
			{
				this.btnCancel.Text = value;
			}
		}

		public bool EnableButton
		{
			get
			{
				return this.btnCancel.Enabled;
			}
			set
			{
				this.btnCancel.Enabled = value;
			}
		}

		public int MaxValue
		{
			get
			{
				return this.progressBar.Maximum;
			}
			set
			{
				this.progressBar.Maximum = value;
			}
		}

		public ProgressBarStyle ProgressBarStyle
		{
			get
			{
				return this.progressBar.Style;
			}
			set
			{
				this.progressBar.Style = value;
			}
		}

		public string MessageText
		{
			set
			{
				
			}
		}

		public int ProgressValue
		{
			set
			{
				// ProgressBar rejects values outside Minimum..Maximum, so with MaxValue 100,
				// setting 101 throws before the check below runs.
				this.progressBar.Value = value;
				// Only an exact hit on Maximum finishes, so setting 100 twice with MaxValue 100
				// raises the finished event twice.
				if (this.progressBar.Value == this.progressBar.Maximum)
				{
					this.ProcessFinishedEvent?.Invoke(this, new EventArgs());
				}
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			this.Refresh();
			// Disabling the button stops a second click from raising the cancel event again.
			this.btnCancel.Enabled = false;
			this.CancelButtonPressedEvent?.Invoke(this, new EventArgs());
		}

		private void OnProcessFinishedEvent(object sender, EventArgs e)
		{
			this.Refresh();
			this.btnCancel.Enabled = false;
			// Blocks the UI thread briefly so the full bar stays visible before the dialog closes.
			Thread.Sleep(200);
			// Because DialogResult is now OK, the closing handler does not treat this close as a
			// cancel.
			base.DialogResult = DialogResult.OK;
		}

		private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing the dialog by hand cancels the work, as the Cancel button does.
			if (e.CloseReason == CloseReason.UserClosing && base.DialogResult != DialogResult.OK)
			{
				this.CancelButtonPressedEvent?.Invoke(this, new EventArgs());
			}
		}

		private void OnCancelButtonPressedEvent(object sender, EventArgs e)
		{
			
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Shrinking by one pixel keeps the right and bottom edges inside the client area, so a
			// 300x100 client gets a 299x99 border.
			Rectangle clientRectangle = new Rectangle(base.ClientRectangle.Location, new Size(base.ClientRectangle.Width - 1, base.ClientRectangle.Height - 1));
			using (Pen pen = new Pen(Color.FromArgb(92, 145, 206), 1.5f))
			{
				e.Graphics.DrawRectangle(pen, clientRectangle);
			}
		}
	}
}
