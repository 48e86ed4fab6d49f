using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DalroTo.Common.Native;

namespace DalroTo.Common.UIComponents
{
	/// <summary>
	/// Summary description for CollapsiblePanelHeader.
	/// </summary>
	internal class CollapsiblePanelHeader : System.Windows.Forms.UserControl
	{
		public delegate void PanelCollapsedEventHandler(object sender);

		public delegate void PanelExpandedEventHandler(object sender);

		public delegate void PanelHelpClickedEventHandler(object sender);

		private PanelCollapsedEventHandler collapsedHandler;
		private PanelExpandedEventHandler expandedHandler;
		private PanelHelpClickedEventHandler helpClickedHandler;

		protected bool isCollapsed;
		protected bool isCollapseEnabled;
		protected int preferredHeight;
		protected Image imgCollapsed;
		protected Image imgExpanded;
		protected Image imgHelp;

		protected const uint VerticalSpacing = 3u;
		protected const uint ControlPadding = 5u;
		protected const uint GlypHeight = 16u;
		protected const uint GlypWidth = 16u;
		protected const uint BaseMinHeight = 24u;
		protected const string PanelName = "gradientPanel";
		protected const string PicStateName = "picStateGlyph";
		protected const string PicAddName = "picAdditionalGlyph";
		protected const string LblBoldName = "lblBoldCaption";
		protected const string LblNormalName = "lblNormalCaption";
		protected const string PicHelpName = "picHelpGlyph";
		protected const string LblHelpName = "lblHelp";

		public event PanelCollapsedEventHandler Collapsed
		{
			// Add and remove lock the instance, so concurrent subscriptions are not lost by the
			// combine-and-assign.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				collapsedHandler = (PanelCollapsedEventHandler)System.Delegate.Combine((Delegate)collapsedHandler, (Delegate)value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				collapsedHandler = (PanelCollapsedEventHandler)System.Delegate.Remove((Delegate)collapsedHandler, (Delegate)value);
			}
		}

		[SpecialName]
		protected void raise_Collapsed(object sender)
		{
			// The delegate is copied to a local first, so a handler removed on another thread
			// cannot null it between the check and the call.
			PanelCollapsedEventHandler collapsed = collapsedHandler;
			if (collapsed != null)
			{
				collapsed(sender);
			}
		}

		public event PanelExpandedEventHandler Expanded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				expandedHandler = (PanelExpandedEventHandler)System.Delegate.Combine((Delegate)expandedHandler, (Delegate)value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				expandedHandler = (PanelExpandedEventHandler)System.Delegate.Remove((Delegate)expandedHandler, (Delegate)value);
			}
		}

		[SpecialName]
		protected void raise_Expanded(object sender)
		{
			PanelExpandedEventHandler expanded = expandedHandler;
			if (expanded != null)
			{
				expanded(sender);
			}
		}

		public event PanelHelpClickedEventHandler HelpClicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				helpClickedHandler = (PanelHelpClickedEventHandler)System.Delegate.Combine((Delegate)helpClickedHandler, (Delegate)value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				helpClickedHandler = (PanelHelpClickedEventHandler)System.Delegate.Remove((Delegate)helpClickedHandler, (Delegate)value);
			}
		}

		[SpecialName]
		protected void raise_HelpClicked(object sender)
		{
			PanelHelpClickedEventHandler helpClicked = helpClickedHandler;
			if (helpClicked != null)
			{
				helpClicked(sender);
			}
		}

		[DefaultValue(true)]
		public bool GradientEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return ((GradientPanel)base.Controls["gradientPanel"]).GradientEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((GradientPanel)base.Controls["gradientPanel"]).GradientEnabled = value;
				// The panel paints the gradient, so the header is repainted to show the change.
				Invalidate();
			}
		}

		[DefaultValue(true)]
		public bool ShowStateGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (bool)((PictureBox)GetControl("picStateGlyph")).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl("picStateGlyph")).Tag = value;
				UpdatePanelHeader();
			}
		}

		[DefaultValue(false)]
		public bool ShowAdditionalGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (bool)((PictureBox)GetControl("picAdditionalGlyph")).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl("picAdditionalGlyph")).Tag = value;
				UpdatePanelHeader();
			}
		}

		public Image AdditionalGlyphImage
		{
			get
			{
				return ((PictureBox)GetControl("picAdditionalGlyph")).Image;
			}
			set
			{
				((PictureBox)GetControl("picAdditionalGlyph")).Image = value;
			}
		}

		[DefaultValue("BoldCaptionText")]
		public string BoldText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl("lblBoldCaption")).Text;
			}
			set
			{
				LinkLabelHotKey linkLabelHotKey = (LinkLabelHotKey)GetControl("lblBoldCaption");
				linkLabelHotKey.Text = value;
				// The caption is shown only when its text is non-empty, so null or empty text
				// hides it and closes the gap in the layout.
				linkLabelHotKey.Tag = !string.IsNullOrEmpty(value);
				UpdatePanelHeader();
			}
		}

		[DefaultValue("NormalCaptionText")]
		public string NormalText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl("lblNormalCaption")).Text;
			}
			set
			{
				LinkLabelHotKey linkLabelHotKey = (LinkLabelHotKey)GetControl("lblNormalCaption");
				linkLabelHotKey.Text = value;
				linkLabelHotKey.Tag = !string.IsNullOrEmpty(value);
				UpdatePanelHeader();
			}
		}

		[DefaultValue(true)]
		public bool ShowHelpGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (bool)((PictureBox)GetControl("picHelpGlyph")).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl("picHelpGlyph")).Tag = value;
				UpdatePanelHeader();
			}
		}

		public Image HelpGlyphImage
		{
			get
			{
				return ((PictureBox)GetControl("picHelpGlyph")).Image;
			}
			set
			{
				((PictureBox)GetControl("picHelpGlyph")).Image = value;
			}
		}

		[DefaultValue("HelpText")]
		public string HelpText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl("lblHelp")).Text;
			}
			set
			{
				LinkLabelHotKey linkLabelHotKey = (LinkLabelHotKey)GetControl("lblHelp");
				linkLabelHotKey.Text = value;
				linkLabelHotKey.Tag = !string.IsNullOrEmpty(value);
				UpdatePanelHeader();
			}
		}

		public bool IsCollapsed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return isCollapsed;
			}
		}

		public uint PreferredHeight
		{
			get
			{
				return (uint)preferredHeight;
			}
			set
			{
				// A value above int.MaxValue turns negative here. The layout then treats it like
				// zero when centring, but it still counts as a preferred height when sizing.
				preferredHeight = (int)value;
				UpdatePanelHeader();
			}
		}

		[DefaultValue(true)]
		public bool CollapseEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return isCollapseEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				isCollapseEnabled = value;
				GradientPanel gradientPanel = (GradientPanel)base.Controls["gradientPanel"];
				PictureBox pictureBox = (PictureBox)GetControl("picStateGlyph");
				PictureBox pictureBox2 = (PictureBox)GetControl("picAdditionalGlyph");
				LinkLabelHotKey linkLabelHotKey = (LinkLabelHotKey)GetControl("lblBoldCaption");
				LinkLabelHotKey linkLabelHotKey2 = (LinkLabelHotKey)GetControl("lblNormalCaption");
				// Disabling collapse removes the hand cursor and takes the captions out of the tab
				// order, because clicking them would no longer do anything.
				System.Windows.Forms.Cursor cursor = (value ? System.Windows.Forms.Cursors.Hand : System.Windows.Forms.Cursors.Default);
				gradientPanel.Cursor = cursor;
				pictureBox.Cursor = cursor;
				pictureBox2.Cursor = cursor;
				// A null AlternateCursor lets the link label use its own cursor. Default overrides
				// it while collapsing is disabled.
				linkLabelHotKey.AlternateCursor = (value ? null : System.Windows.Forms.Cursors.Default);
				linkLabelHotKey2.AlternateCursor = (value ? null : System.Windows.Forms.Cursors.Default);
				base.Cursor = cursor;
				linkLabelHotKey.TabStop = value;
				linkLabelHotKey2.TabStop = value;
			}
		}

		public CollapsiblePanelHeader()
		{
			// InitializeComponent throws when a resource image is missing. The partly built
			// control is then disposed before the exception leaves the constructor.
			bool flag = false;
			try
			{
				isCollapsed = false;
				imgCollapsed = null;
				imgExpanded = null;
				imgHelp = null;
				preferredHeight = 0;
				isCollapseEnabled = true;
				InitializeComponent();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					Dispose(true);
				}
			}
		}

		public void Collapse()
		{
			// HandleCollapse toggles the state, so it is first forced to the opposite value.
			// Setting false here makes the toggle land on collapsed and raise Collapsed. If
			// collapsing is disabled, nothing changes and no event is raised.
			if (!isCollapseEnabled)
			{
				return;
			}
			isCollapsed = false;
			HandleCollapse();
		}

		public void Expand()
		{
			// Set to true so that the toggle in HandleCollapse lands on expanded and raises
			// Expanded.
			if (!isCollapseEnabled)
			{
				return;
			}
			isCollapsed = true;
			HandleCollapse();
		}

		/// <summary>
		/// Toggles the collapsed state, swaps the state glyph image and raises the matching event.
		/// It does nothing while CollapseEnabled is false.
		/// </summary>
		protected void HandleCollapse()
		{
			if (!isCollapseEnabled)
			{
				return;
			}
			PictureBox pictureBox = (PictureBox)GetControl("picStateGlyph");
			if (isCollapsed)
			{
				isCollapsed = false;
				pictureBox.Image = imgExpanded;
				raise_Expanded(this);
			}
			else
			{
				isCollapsed = true;
				pictureBox.Image = imgCollapsed;
				raise_Collapsed(this);
			}
		}

		protected void InitializeComponent()
		{
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DalroTo.Common.UIComponents.Resources", executingAssembly);
			if ((object)resourceManager == null)
			{
				throw new Exception("Resource stream 'DalroTo.Common.UIComponents.Resources' not found.");
			}
			Image image = (Image)resourceManager.GetObject("CollapsedHorizontal");
			imgCollapsed = image;
			if ((object)image == null)
			{
				throw new Exception("CollapsedHorizontal image not found in resource stream.");
			}
			Image image2 = (Image)resourceManager.GetObject("ExpandedHorizontal");
			imgExpanded = image2;
			if ((object)image2 == null)
			{
				throw new Exception("ExpandedHorizontal image not found in resource stream.");
			}
			Image image3 = (Image)resourceManager.GetObject("Help");
			imgHelp = image3;
			if ((object)image3 == null)
			{
				throw new Exception("Help image not found in resource stream.");
			}
			GradientPanel gradientPanel = new GradientPanel();
			PictureBox picStateGlyph = new PictureBox();
			PictureBox picAdditionalGlyph = new PictureBox();
			LinkLabelHotKey lblBoldCaption = new LinkLabelHotKey();
			LinkLabelHotKey lblNormalCaption = new LinkLabelHotKey();
			PictureBox picHelpGlyph = new PictureBox();
			LinkLabelHotKey lblHelp = new LinkLabelHotKey();
			((Control)gradientPanel).SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)picStateGlyph).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)picAdditionalGlyph).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)picHelpGlyph).BeginInit();
			((Control)this).SuspendLayout();
			((Control)gradientPanel).Controls.Add(picStateGlyph);
			((Control)gradientPanel).Controls.Add(picAdditionalGlyph);
			((Control)gradientPanel).Controls.Add(lblBoldCaption);
			((Control)gradientPanel).Controls.Add(lblNormalCaption);
			((Control)gradientPanel).Controls.Add(picHelpGlyph);
			((Control)gradientPanel).Controls.Add(lblHelp);
			((Control)gradientPanel).Cursor = System.Windows.Forms.Cursors.Hand;
			gradientPanel.GradientEnabled = true;
			((Control)gradientPanel).Location = new System.Drawing.Point(0, 0);
			((Control)gradientPanel).Name = "gradientPanel";
			((Control)gradientPanel).TabIndex = 0;
			((Control)gradientPanel).Click += new System.EventHandler(ChildControl_Click);
			((Control)picStateGlyph).Name = "picStateGlyph";
			((Control)picStateGlyph).BackColor = System.Drawing.Color.Transparent;
			((Control)picStateGlyph).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)picStateGlyph).Location = new System.Drawing.Point(5, Height / 2 - 8);
			((Control)picStateGlyph).MaximumSize = new System.Drawing.Size(16, 16);
			((Control)picStateGlyph).MinimumSize = new System.Drawing.Size(16, 16);
			((Control)picStateGlyph).Size = new System.Drawing.Size(16, 16);
			picStateGlyph.TabStop = false;
			picStateGlyph.Image = imgExpanded;
			((Control)picStateGlyph).Click += new System.EventHandler(ChildControl_Click);
			((Control)picStateGlyph).Tag = true;
			((Control)picAdditionalGlyph).Name = "picAdditionalGlyph";
			((Control)picAdditionalGlyph).BackColor = System.Drawing.Color.Transparent;
			((Control)picAdditionalGlyph).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)picAdditionalGlyph).Location = new System.Drawing.Point(((Control)picStateGlyph).Left, ((Control)picStateGlyph).Top);
			((Control)picAdditionalGlyph).MaximumSize = new System.Drawing.Size(16, 16);
			((Control)picAdditionalGlyph).MinimumSize = new System.Drawing.Size(16, 16);
			((Control)picAdditionalGlyph).Size = new System.Drawing.Size(16, 16);
			picAdditionalGlyph.TabStop = false;
			picAdditionalGlyph.Image = null;
			((Control)picAdditionalGlyph).Visible = false;
			((Control)picAdditionalGlyph).Tag = false;
			((Control)picAdditionalGlyph).Click += new System.EventHandler(ChildControl_Click);
			((Control)lblBoldCaption).Name = "lblBoldCaption";
			lblBoldCaption.ActiveLinkColor = System.Drawing.Color.Black;
			((Control)lblBoldCaption).BackColor = System.Drawing.Color.Transparent;
			lblBoldCaption.LinkColor = System.Drawing.Color.Black;
			lblBoldCaption.VisitedLinkColor = System.Drawing.Color.Black;
			((Label)lblBoldCaption).AutoSize = true;
			((Control)lblBoldCaption).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)lblBoldCaption).Font = System.Drawing.SystemFonts.CaptionFont;
			lblBoldCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			lblBoldCaption.LinkBehavior = LinkBehavior.NeverUnderline;
			lblBoldCaption.Text = "BoldCaption";
			((Control)lblBoldCaption).Tag = true;
			((Control)lblBoldCaption).TabIndex = 1;
			lblBoldCaption.TabStop = true;
			lblBoldCaption.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			uint num = (uint)(((Control)picAdditionalGlyph).Width + ((Control)picAdditionalGlyph).Left + 5);
			int num2 = ((Control)lblBoldCaption).Height / 2;
			((Control)lblBoldCaption).Location = new System.Drawing.Point((int)num, Height / 2 - num2);
			uint num3 = (uint)(((Control)lblBoldCaption).Width + 26);
			((Control)lblNormalCaption).Name = "lblNormalCaption";
			lblNormalCaption.ActiveLinkColor = System.Drawing.Color.Black;
			((Control)lblNormalCaption).BackColor = System.Drawing.Color.Transparent;
			lblNormalCaption.LinkColor = System.Drawing.Color.Black;
			lblNormalCaption.VisitedLinkColor = System.Drawing.Color.Black;
			((Label)lblNormalCaption).AutoSize = true;
			((Control)lblNormalCaption).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)lblNormalCaption).Font = System.Drawing.SystemFonts.MenuFont;
			lblNormalCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			lblNormalCaption.LinkBehavior = LinkBehavior.NeverUnderline;
			lblNormalCaption.Text = "NormalCaption";
			((Control)lblNormalCaption).Tag = true;
			((Control)lblNormalCaption).TabIndex = 2;
			lblNormalCaption.TabStop = true;
			lblNormalCaption.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			num = (uint)(((Control)lblBoldCaption).Width + ((Control)lblBoldCaption).Left + 5);
			num2 = ((Control)lblNormalCaption).Height / 2;
			((Control)lblNormalCaption).Location = new System.Drawing.Point((int)num, Height / 2 - num2);
			num3 = (uint)((Control)lblNormalCaption).Width + num3 + 5;
			num = (uint)(((Control)lblNormalCaption).Width + ((Control)lblNormalCaption).Left + 5);
			((Control)picHelpGlyph).Name = "picHelpGlyph";
			((Control)picHelpGlyph).BackColor = System.Drawing.Color.Transparent;
			((Control)picHelpGlyph).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)picHelpGlyph).Location = new System.Drawing.Point((int)num, ((Control)picAdditionalGlyph).Top);
			((Control)picHelpGlyph).MaximumSize = new System.Drawing.Size(16, 16);
			((Control)picHelpGlyph).MinimumSize = new System.Drawing.Size(16, 16);
			((Control)picHelpGlyph).Size = new System.Drawing.Size(16, 16);
			picHelpGlyph.TabStop = false;
			picHelpGlyph.Image = imgHelp;
			((Control)picHelpGlyph).Tag = true;
			((Control)picHelpGlyph).Click += new System.EventHandler(ChildControl_Click);
			num3 = (uint)((Control)picHelpGlyph).Width + num3 + 5;
			((Control)lblHelp).Name = "lblHelp";
			lblHelp.ActiveLinkColor = System.Drawing.Color.Red;
			((Control)lblHelp).BackColor = System.Drawing.Color.Transparent;
			lblHelp.LinkColor = System.Drawing.Color.Blue;
			lblHelp.VisitedLinkColor = System.Drawing.Color.Blue;
			((Label)lblHelp).AutoSize = true;
			((Control)lblHelp).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)lblHelp).Font = System.Drawing.SystemFonts.MenuFont;
			lblHelp.LinkBehavior = LinkBehavior.HoverUnderline;
			lblHelp.Text = "HelpText";
			((Control)lblHelp).Tag = true;
			((Control)lblHelp).TabIndex = 2;
			lblHelp.TabStop = true;
			lblHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			num = (uint)(((Control)picHelpGlyph).Width + ((Control)picHelpGlyph).Left + 5);
			num2 = ((Control)lblHelp).Height / 2;
			((Control)lblHelp).Location = new System.Drawing.Point((int)num, Height / 2 - num2);
			num3 = (uint)((Control)lblHelp).Width + num3 + 10;
			((Control)this).Name = "CollapsiblePanelHeader";
			((Control)this).Controls.Add(gradientPanel);
			DoubleBuffered = true;
			((Control)this).Cursor = System.Windows.Forms.Cursors.Hand;
			((Control)this).MinimumSize = new System.Drawing.Size((int)num3, 24);
			((Control)this).Size = new System.Drawing.Size((int)num3, 24);
			((Control)gradientPanel).ResumeLayout(false);
			((Control)gradientPanel).PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)picStateGlyph).EndInit();
			((global::System.ComponentModel.ISupportInitialize)picAdditionalGlyph).EndInit();
			((global::System.ComponentModel.ISupportInitialize)picHelpGlyph).EndInit();
			((Control)this).ResumeLayout(false);
			UpdatePanelHeader();
		}

		protected object GetControl(string controlName)
		{
			// An empty name yields null. A name that no child has also yields null, so callers
			// that cast and dereference will fail on a misspelt name.
			return (string.IsNullOrEmpty(controlName) ? ((object)null) : ((Control)((GradientPanel)base.Controls["gradientPanel"]).Controls[controlName]));
		}

		/// <summary>
		/// Layout depends on Width, because the help parts are right-aligned, so every resize lays
		/// the header out again.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdatePanelHeader();
		}

		protected void UpdatePanelHeader()
		{
			uint num = 0u;
			System.Drawing.Size size = new System.Drawing.Size(0, 24);
			GradientPanel gradientPanel = (GradientPanel)base.Controls["gradientPanel"];
			PictureBox pictureBox = (PictureBox)GetControl("picStateGlyph");
			PictureBox pictureBox2 = (PictureBox)GetControl("picAdditionalGlyph");
			LinkLabelHotKey linkLabelHotKey = (LinkLabelHotKey)GetControl("lblBoldCaption");
			LinkLabelHotKey linkLabelHotKey2 = (LinkLabelHotKey)GetControl("lblNormalCaption");
			PictureBox pictureBox3 = (PictureBox)GetControl("picHelpGlyph");
			LinkLabelHotKey linkLabelHotKey3 = (LinkLabelHotKey)GetControl("lblHelp");
			((Control)gradientPanel).Location = new System.Drawing.Point(0, 0);
			((Control)gradientPanel).Size = Size;
			// Each child's Tag holds a boxed bool meaning "show this part". The unboxing casts
			// throw if a Tag is ever set to anything other than a bool.
			if ((bool)((Control)pictureBox).Tag)
			{
				// The header is at least 24 pixels tall, and at least 6 pixels taller than any
				// visible part, which leaves 3 pixels above and below.
				size.Height = System.Math.Max(size.Height, ((Control)pictureBox).Height + 6);
			}
			if ((bool)((Control)pictureBox2).Tag)
			{
				size.Height = System.Math.Max(size.Height, ((Control)pictureBox2).Height + 6);
			}
			if ((bool)((Control)linkLabelHotKey).Tag)
			{
				size.Height = System.Math.Max(size.Height, ((Control)linkLabelHotKey).Height + 6);
			}
			if ((bool)((Control)linkLabelHotKey2).Tag)
			{
				size.Height = System.Math.Max(size.Height, ((Control)linkLabelHotKey2).Height + 6);
			}
			if ((bool)((Control)pictureBox3).Tag)
			{
				size.Height = System.Math.Max(size.Height, ((Control)pictureBox3).Height + 6);
			}
			if ((bool)((Control)linkLabelHotKey3).Tag)
			{
				size.Height = System.Math.Max(size.Height, ((Control)linkLabelHotKey3).Height + 6);
			}

			// The computed height is scaled by the desktop's vertical DPI relative to 96. For
			// example, 24 at 144 DPI becomes 24 * 144 / 96 = 36. If no device context is
			// available, the height stays unscaled.
			IntPtr dC = User32.GetWindowDC(User32.GetDesktopWindow());
			if (dC != IntPtr.Zero)
			{
				int deviceCaps = Gdi32.GetDeviceCaps(dC, Gdi32.LOGPIXELSY);
				// The DC is released straight after the query so it is not held across the rest of
				// the layout.
				User32.ReleaseDC(User32.GetDesktopWindow(), dC);
				if (deviceCaps != 96)
				{
					size.Height = size.Height * deviceCaps / 96;
				}
			}
			if ((bool)((Control)pictureBox).Tag)
			{
				// A positive PreferredHeight takes over from the computed height as the line that
				// parts are centred on. 16-pixel glyphs are centred with the offset of 8.
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				((Control)pictureBox).Visible = true;
				((Control)pictureBox).Location = new System.Drawing.Point(5, num3 / 2 - 8);
				num = (uint)(((Control)pictureBox).Width + 5);
			}
			else
			{
				((Control)pictureBox).Visible = false;
			}
			if ((bool)((Control)pictureBox2).Tag)
			{
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				// Each visible part after the first is separated by the 5-pixel padding. Hidden
				// parts take no space.
				num += 5;
				((Control)pictureBox2).Visible = true;
				((Control)pictureBox2).Location = new System.Drawing.Point((int)num, num3 / 2 - 8);
				num = (uint)((Control)pictureBox2).Width + num;
			}
			else
			{
				((Control)pictureBox2).Visible = false;
			}
			if ((bool)((Control)linkLabelHotKey).Tag)
			{
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				num += 5;
				((Control)linkLabelHotKey).Visible = true;
				((Control)linkLabelHotKey).Location = new System.Drawing.Point((int)num, num3 / 2 - ((Control)linkLabelHotKey).Height / 2);
				num = (uint)((Control)linkLabelHotKey).Width + num;
			}
			else
			{
				((Control)linkLabelHotKey).Visible = false;
			}
			if ((bool)((Control)linkLabelHotKey2).Tag)
			{
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				num += 5;
				((Control)linkLabelHotKey2).Visible = true;
				((Control)linkLabelHotKey2).Location = new System.Drawing.Point((int)num, num3 / 2 - ((Control)linkLabelHotKey2).Height / 2);
				num = (uint)((Control)linkLabelHotKey2).Width + num;
			}
			else
			{
				((Control)linkLabelHotKey2).Visible = false;
			}

			uint num4 = (((bool)((Control)linkLabelHotKey3).Tag) ? ((uint)(((Control)linkLabelHotKey3).Width + 5)) : 0);
			uint num5 = (((bool)((Control)pictureBox3).Tag) ? ((uint)(((Control)pictureBox3).Width + 5)) : 0) + num4;
			// The minimum width covers the left group, the right group and a final 5-pixel margin.
			size.Width = (int)(num + num5 + 5);

			// Unsigned wraparound: adding 0xFFFFFFFB is the same as subtracting 5, so num6 = Width
			// - 5 - num5. The help glyph and the help link are anchored to the right edge. For
			// example, with Width 300, a 16-pixel glyph and a 60-pixel link, num5 = 21 + 65 = 86,
			// num6 = 209, and the glyph lands at x = 214.
			uint num6 = (uint)Width + (0xFFFFFFFBu - num5);

			if ((bool)((Control)pictureBox3).Tag)
			{
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				num6 = num6 + 5;
				((Control)pictureBox3).Visible = true;
				((Control)pictureBox3).Location = new System.Drawing.Point((int)num6, num3 / 2 - 8);
				num6 = (uint)((Control)pictureBox3).Width + num6;
			}
			else
			{
				((Control)pictureBox3).Visible = false;
			}
			if ((bool)((Control)linkLabelHotKey3).Tag)
			{
				int num2 = preferredHeight;
				int num3 = ((num2 > 0) ? num2 : size.Height);
				((Control)linkLabelHotKey3).Visible = true;
				((Control)linkLabelHotKey3).Location = new System.Drawing.Point((int)num6 + 5, num3 / 2 - ((Control)linkLabelHotKey3).Height / 2);
			}
			else
			{
				((Control)linkLabelHotKey3).Visible = false;
			}
			// Without a preferred height, the control only shrinks to the computed height. With
			// one, it only grows up to that height and is never reduced.
			MinimumSize = size;
			if (preferredHeight == 0)
			{
				if (Height > size.Height)
				{
					Height = size.Height;
				}
			}
			else
			{
				int num2 = preferredHeight;
				if (Height <= num2)
				{
					Height = num2;
				}
			}
			Invalidate();
		}

		protected void ChildControl_Click(object sender, System.EventArgs e)
		{
			// A click on the help glyph raises HelpClicked. A click anywhere else on the header
			// toggles the collapsed state.
			if (sender == GetControl("picHelpGlyph"))
			{
				raise_HelpClicked(this);
			}
			else
			{
				HandleCollapse();
			}
		}

		protected void HotkeyLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The help link raises HelpClicked. The two caption links toggle the collapsed state.
			if (sender == GetControl("lblHelp"))
			{
				raise_HelpClicked(this);
			}
			else
			{
				HandleCollapse();
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			// flag records a font change. Only font changes alter label sizes, so a colour-only
			// change skips the relayout.
			bool flag = false;

			LinkLabelHotKey linkLabel = (LinkLabelHotKey)GetControl("lblBoldCaption");
			LinkLabelHotKey linkLabel2 = (LinkLabelHotKey)GetControl("lblNormalCaption");
			LinkLabelHotKey linkLabel3 = (LinkLabelHotKey)GetControl("lblHelp");
			// The system fonts are reapplied on every paint so the header follows changes the user
			// makes to the system fonts. Each getter makes a new font: the ones only compared are
			// disposed.
			using System.Drawing.Font captionFont = System.Drawing.SystemFonts.CaptionFont;
			using System.Drawing.Font menuFont = System.Drawing.SystemFonts.MenuFont;
			if (!((Control)linkLabel).Font.Equals(captionFont))
			{
				((Control)linkLabel).Font = System.Drawing.SystemFonts.CaptionFont;
				flag = true;
			}
			if (linkLabel.LinkColor != System.Drawing.SystemColors.ControlText)
			{
				linkLabel.LinkColor = System.Drawing.SystemColors.ControlText;
			}
			if (!((Control)linkLabel2).Font.Equals(menuFont))
			{
				((Control)linkLabel2).Font = System.Drawing.SystemFonts.MenuFont;
				flag = true;
			}
			if (linkLabel2.LinkColor != System.Drawing.SystemColors.ControlText)
			{
				linkLabel2.LinkColor = System.Drawing.SystemColors.ControlText;
			}
			if (((Control)linkLabel3).Font.Equals(menuFont))
			{
				if (!flag)
				{
					return;
				}
			}
			else
			{
				((Control)linkLabel3).Font = System.Drawing.SystemFonts.MenuFont;
			}
			// A relayout happens only when a font was replaced. UpdatePanelHeader invalidates the
			// control, so the next paint finds the fonts equal and stops.
			UpdatePanelHeader();
		}
	}
}
