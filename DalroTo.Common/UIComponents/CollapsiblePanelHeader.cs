/*
 * Draws a header strip for a collapsible panel. A gradient panel holds a state glyph, an optional
 * extra glyph, a bold caption and a normal caption on the left, plus a help glyph and a help link
 * anchored on the right. Clicking the panel, a left glyph or a caption toggles the collapsed
 * state, swaps the state glyph image and raises Collapsed or Expanded; clicking the help glyph or
 * link raises HelpClicked instead. Each child is found by name through GetControl, and its Tag
 * holds a bool saying whether it should be shown. Setters update those flags and call
 * UpdatePanelHeader, which recomputes the minimum size, scales height for screen DPI and places
 * the visible children.
 */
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

		/// <summary>
		/// Backing delegates for the three events, combined and removed by the accessors below.
		/// </summary>
		private PanelCollapsedEventHandler collapsedHandler;
		private PanelExpandedEventHandler expandedHandler;
		private PanelHelpClickedEventHandler helpClickedHandler;

		/// <summary>
		/// Starts false, matching the expanded image the state glyph gets in InitializeComponent;
		/// only HandleCollapse, Collapse and Expand change it.
		/// </summary>
		protected bool isCollapsed;
		protected bool isCollapseEnabled;
		/// <summary>
		/// Zero means the height follows the content; a positive value becomes the centring height
		/// for every child and a floor for Height.
		/// </summary>
		protected int preferredHeight;
		/// <summary>
		/// Loaded once from resources in InitializeComponent; HandleCollapse swaps imgCollapsed and
		/// imgExpanded into the state glyph.
		/// </summary>
		protected Image imgCollapsed;
		protected Image imgExpanded;
		protected Image imgHelp;

		/// <summary>
		/// VerticalSpacing is added above and below each shown item when the height is computed;
		/// BaseMinHeight is the floor before DPI scaling.
		/// </summary>
		protected const uint VerticalSpacing = 3u;
		protected const uint ControlPadding = 5u;
		protected const uint GlyphHeight = 16u;
		protected const uint GlyphWidth = 16u;
		protected const uint BaseMinHeight = 24u;
		/// <summary>
		/// These names are given to the children in InitializeComponent and used by every lookup,
		/// so changing one in only one place makes the lookups return null.
		/// </summary>
		protected const string PanelName = "gradientPanel";
		protected const string PicStateName = "picStateGlyph";
		protected const string PicAddName = "picAdditionalGlyph";
		protected const string LblBoldName = "lblBoldCaption";
		protected const string LblNormalName = "lblNormalCaption";
		protected const string PicHelpName = "picHelpGlyph";
		protected const string LblHelpName = "lblHelp";

		public event PanelCollapsedEventHandler Collapsed
		{
			// Synchronized locks the instance while the delegate is combined, so two concurrent
			// subscriptions cannot overwrite each other.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				collapsedHandler = (PanelCollapsedEventHandler)System.Delegate.Combine(collapsedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				collapsedHandler = (PanelCollapsedEventHandler)System.Delegate.Remove(collapsedHandler, value);
			}
		}

		[SpecialName]
		protected void raise_Collapsed(object sender)
		{
			// Copied to a local so the null check and the call use the same delegate even if a
			// handler is removed in between.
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
				expandedHandler = (PanelExpandedEventHandler)System.Delegate.Combine(expandedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				expandedHandler = (PanelExpandedEventHandler)System.Delegate.Remove(expandedHandler, value);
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
				helpClickedHandler = (PanelHelpClickedEventHandler)System.Delegate.Combine(helpClickedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				helpClickedHandler = (PanelHelpClickedEventHandler)System.Delegate.Remove(helpClickedHandler, value);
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
				// The gradient panel is a direct child of this control, so it is fetched here
				// rather than through GetControl, which searches inside the panel.
				return ((GradientPanel)base.Controls[PanelName]).GradientEnabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((GradientPanel)base.Controls[PanelName]).GradientEnabled = value;
				Invalidate();
			}
		}

		[DefaultValue(true)]
		public bool ShowStateGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Tag holds the bool flag set in InitializeComponent; the cast throws if anything
				// stores a non-bool Tag.
				return (bool)((PictureBox)GetControl(PicStateName)).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl(PicStateName)).Tag = value;
				UpdatePanelHeader();
			}
		}

		[DefaultValue(false)]
		public bool ShowAdditionalGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (bool)((PictureBox)GetControl(PicAddName)).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl(PicAddName)).Tag = value;
				UpdatePanelHeader();
			}
		}

		public Image AdditionalGlyphImage
		{
			get
			{
				// Sets the image only; whether it shows is governed by ShowAdditionalGlyph.
				return ((PictureBox)GetControl(PicAddName)).Image;
			}
			set
			{
				((PictureBox)GetControl(PicAddName)).Image = value;
			}
		}

		[DefaultValue("BoldCaptionText")]
		public string BoldText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl(LblBoldName)).Text;
			}
			set
			{
				LinkLabelHotKey lblBoldCaption = (LinkLabelHotKey)GetControl(LblBoldName);
				lblBoldCaption.Text = value;
				// A null or empty caption sets the flag to false, so UpdatePanelHeader hides the
				// label and closes its gap.
				lblBoldCaption.Tag = !string.IsNullOrEmpty(value);
				UpdatePanelHeader();
			}
		}

		[DefaultValue("NormalCaptionText")]
		public string NormalText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl(LblNormalName)).Text;
			}
			set
			{
				LinkLabelHotKey lblNormalCaption = (LinkLabelHotKey)GetControl(LblNormalName);
				lblNormalCaption.Text = value;
				lblNormalCaption.Tag = !string.IsNullOrEmpty(value);
				UpdatePanelHeader();
			}
		}

		[DefaultValue(true)]
		public bool ShowHelpGlyph
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (bool)((PictureBox)GetControl(PicHelpName)).Tag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				((PictureBox)GetControl(PicHelpName)).Tag = value;
				UpdatePanelHeader();
			}
		}

		public Image HelpGlyphImage
		{
			get
			{
				return ((PictureBox)GetControl(PicHelpName)).Image;
			}
			set
			{
				((PictureBox)GetControl(PicHelpName)).Image = value;
			}
		}

		[DefaultValue("HelpText")]
		public string HelpText
		{
			get
			{
				return ((LinkLabelHotKey)GetControl(LblHelpName)).Text;
			}
			set
			{
				LinkLabelHotKey lblHelp = (LinkLabelHotKey)GetControl(LblHelpName);
				lblHelp.Text = value;
				lblHelp.Tag = !string.IsNullOrEmpty(value);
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

		/// <summary>
		/// Stored as int; setting 0 returns the header to content-driven height.
		/// </summary>
		public uint PreferredHeight
		{
			get
			{
				return (uint)preferredHeight;
			}
			set
			{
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
				GradientPanel gradientPanel = (GradientPanel)base.Controls[PanelName];
				PictureBox picStateGlyph = (PictureBox)GetControl(PicStateName);
				PictureBox picAdditionalGlyph = (PictureBox)GetControl(PicAddName);
				LinkLabelHotKey lblBoldCaption = (LinkLabelHotKey)GetControl(LblBoldName);
				LinkLabelHotKey lblNormalCaption = (LinkLabelHotKey)GetControl(LblNormalName);
				// The hand cursor marks the header as clickable only while collapsing is enabled.
				System.Windows.Forms.Cursor cursor = (value ? System.Windows.Forms.Cursors.Hand : System.Windows.Forms.Cursors.Default);
				gradientPanel.Cursor = cursor;
				picStateGlyph.Cursor = cursor;
				picAdditionalGlyph.Cursor = cursor;
				lblBoldCaption.AlternateCursor = (value ? null : System.Windows.Forms.Cursors.Default);
				lblNormalCaption.AlternateCursor = (value ? null : System.Windows.Forms.Cursors.Default);
				base.Cursor = cursor;
				// Captions take keyboard focus only while activating them can toggle the panel.
				lblBoldCaption.TabStop = value;
				lblNormalCaption.TabStop = value;
			}
		}

		public CollapsiblePanelHeader()
		{
			// Stays false if InitializeComponent throws, for example for a missing resource image,
			// so the finally block disposes the partly built control before the exception leaves
			// the constructor.
			bool initSuccess = false;
			try
			{
				isCollapsed = false;
				imgCollapsed = null;
				imgExpanded = null;
				imgHelp = null;
				preferredHeight = 0;
				isCollapseEnabled = true;
				InitializeComponent();
				initSuccess = true;
			}
			finally
			{
				if (!initSuccess)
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
			if (!isCollapseEnabled)
			{
				return;
			}
			// Mirror of Collapse: forced to true so the toggle lands on expanded and raises
			// Expanded.
			isCollapsed = true;
			HandleCollapse();
		}

		protected void HandleCollapse()
		{
			// Both click handlers route here, so disabling collapsing makes clicks on the panel,
			// the left glyphs and the captions do nothing.
			if (!isCollapseEnabled)
			{
				return;
			}
			PictureBox picStateGlyph = (PictureBox)GetControl(PicStateName);
			// The state changes before the event is raised, so handlers reading IsCollapsed see
			// the new value. Only the glyph image changes here; nothing is resized.
			if (isCollapsed)
			{
				isCollapsed = false;
				picStateGlyph.Image = imgExpanded;
				raise_Expanded(this);
			}
			else
			{
				isCollapsed = true;
				picStateGlyph.Image = imgCollapsed;
				raise_Collapsed(this);
			}
		}

		/// <summary>
		/// Loads the three images and throws if any is missing, then builds the seven children with
		/// their names, bool Tags and click wiring. Positions here use the current Height, and the
		/// minimum width is the bold caption width plus 26, the normal caption plus 5, the 16-pixel
		/// help glyph plus 5, and the help link plus 10. The closing UpdatePanelHeader call then
		/// replaces those positions.
		/// </summary>
		protected void InitializeComponent()
		{
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DalroTo.Common.UIComponents.Resources", executingAssembly);
			if (resourceManager == null)
			{
				throw new Exception("Resource stream 'DalroTo.Common.UIComponents.Resources' not found.");
			}
			imgCollapsed = (Image)resourceManager.GetObject("CollapsedHorizontal");
			if (imgCollapsed == null)
			{
				throw new Exception("CollapsedHorizontal image not found in resource stream.");
			}
			imgExpanded = (Image)resourceManager.GetObject("ExpandedHorizontal");
			if (imgExpanded == null)
			{
				throw new Exception("ExpandedHorizontal image not found in resource stream.");
			}
			imgHelp = (Image)resourceManager.GetObject("Help");
			if (imgHelp == null)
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
			gradientPanel.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)picStateGlyph).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)picAdditionalGlyph).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)picHelpGlyph).BeginInit();
			this.SuspendLayout();
			gradientPanel.Controls.Add(picStateGlyph);
			gradientPanel.Controls.Add(picAdditionalGlyph);
			gradientPanel.Controls.Add(lblBoldCaption);
			gradientPanel.Controls.Add(lblNormalCaption);
			gradientPanel.Controls.Add(picHelpGlyph);
			gradientPanel.Controls.Add(lblHelp);
			gradientPanel.Cursor = System.Windows.Forms.Cursors.Hand;
			gradientPanel.GradientEnabled = true;
			gradientPanel.Location = new System.Drawing.Point(0, 0);
			gradientPanel.Name = PanelName;
			gradientPanel.TabIndex = 0;
			gradientPanel.Click += new System.EventHandler(ChildControl_Click);
			picStateGlyph.Name = PicStateName;
			picStateGlyph.BackColor = System.Drawing.Color.Transparent;
			picStateGlyph.Cursor = System.Windows.Forms.Cursors.Hand;
			picStateGlyph.Location = new System.Drawing.Point((int)ControlPadding, Height / 2 - (int)GlyphHeight / 2);
			picStateGlyph.MaximumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picStateGlyph.MinimumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picStateGlyph.Size = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picStateGlyph.TabStop = false;
			picStateGlyph.Image = imgExpanded;
			picStateGlyph.Click += new System.EventHandler(ChildControl_Click);
			picStateGlyph.Tag = true;
			picAdditionalGlyph.Name = PicAddName;
			picAdditionalGlyph.BackColor = System.Drawing.Color.Transparent;
			picAdditionalGlyph.Cursor = System.Windows.Forms.Cursors.Hand;
			picAdditionalGlyph.Location = new System.Drawing.Point(picStateGlyph.Left, picStateGlyph.Top);
			picAdditionalGlyph.MaximumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picAdditionalGlyph.MinimumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picAdditionalGlyph.Size = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picAdditionalGlyph.TabStop = false;
			picAdditionalGlyph.Image = null;
			picAdditionalGlyph.Visible = false;
			picAdditionalGlyph.Tag = false;
			picAdditionalGlyph.Click += new System.EventHandler(ChildControl_Click);
			lblBoldCaption.Name = LblBoldName;
			lblBoldCaption.ActiveLinkColor = System.Drawing.Color.Black;
			lblBoldCaption.BackColor = System.Drawing.Color.Transparent;
			lblBoldCaption.LinkColor = System.Drawing.Color.Black;
			lblBoldCaption.VisitedLinkColor = System.Drawing.Color.Black;
			lblBoldCaption.AutoSize = true;
			lblBoldCaption.Cursor = System.Windows.Forms.Cursors.Hand;
			lblBoldCaption.Font = System.Drawing.SystemFonts.CaptionFont;
			lblBoldCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			lblBoldCaption.LinkBehavior = LinkBehavior.NeverUnderline;
			lblBoldCaption.Text = "BoldCaption";
			lblBoldCaption.Tag = true;
			lblBoldCaption.TabIndex = 1;
			lblBoldCaption.TabStop = true;
			lblBoldCaption.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			uint x = (uint)(picAdditionalGlyph.Width + picAdditionalGlyph.Left + (int)ControlPadding);
			int halfLabelHeight = lblBoldCaption.Height / 2;
			lblBoldCaption.Location = new System.Drawing.Point((int)x, Height / 2 - halfLabelHeight);
			uint minWidth = (uint)(lblBoldCaption.Width + 26);
			lblNormalCaption.Name = LblNormalName;
			lblNormalCaption.ActiveLinkColor = System.Drawing.Color.Black;
			lblNormalCaption.BackColor = System.Drawing.Color.Transparent;
			lblNormalCaption.LinkColor = System.Drawing.Color.Black;
			lblNormalCaption.VisitedLinkColor = System.Drawing.Color.Black;
			lblNormalCaption.AutoSize = true;
			lblNormalCaption.Cursor = System.Windows.Forms.Cursors.Hand;
			lblNormalCaption.Font = System.Drawing.SystemFonts.MenuFont;
			lblNormalCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			lblNormalCaption.LinkBehavior = LinkBehavior.NeverUnderline;
			lblNormalCaption.Text = "NormalCaption";
			lblNormalCaption.Tag = true;
			lblNormalCaption.TabIndex = 2;
			lblNormalCaption.TabStop = true;
			lblNormalCaption.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			x = (uint)(lblBoldCaption.Width + lblBoldCaption.Left + (int)ControlPadding);
			halfLabelHeight = lblNormalCaption.Height / 2;
			lblNormalCaption.Location = new System.Drawing.Point((int)x, Height / 2 - halfLabelHeight);
			minWidth = (uint)lblNormalCaption.Width + minWidth + ControlPadding;
			x = (uint)(lblNormalCaption.Width + lblNormalCaption.Left + (int)ControlPadding);
			picHelpGlyph.Name = PicHelpName;
			picHelpGlyph.BackColor = System.Drawing.Color.Transparent;
			picHelpGlyph.Cursor = System.Windows.Forms.Cursors.Hand;
			picHelpGlyph.Location = new System.Drawing.Point((int)x, picAdditionalGlyph.Top);
			picHelpGlyph.MaximumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picHelpGlyph.MinimumSize = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picHelpGlyph.Size = new System.Drawing.Size((int)GlyphWidth, (int)GlyphHeight);
			picHelpGlyph.TabStop = false;
			picHelpGlyph.Image = imgHelp;
			picHelpGlyph.Tag = true;
			picHelpGlyph.Click += new System.EventHandler(ChildControl_Click);
			minWidth = (uint)picHelpGlyph.Width + minWidth + ControlPadding;
			lblHelp.Name = LblHelpName;
			lblHelp.ActiveLinkColor = System.Drawing.Color.Red;
			lblHelp.BackColor = System.Drawing.Color.Transparent;
			lblHelp.LinkColor = System.Drawing.Color.Blue;
			lblHelp.VisitedLinkColor = System.Drawing.Color.Blue;
			lblHelp.AutoSize = true;
			lblHelp.Cursor = System.Windows.Forms.Cursors.Hand;
			lblHelp.Font = System.Drawing.SystemFonts.MenuFont;
			lblHelp.LinkBehavior = LinkBehavior.HoverUnderline;
			lblHelp.Text = "HelpText";
			lblHelp.Tag = true;
			lblHelp.TabIndex = 2;
			lblHelp.TabStop = true;
			lblHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(HotkeyLabel_LinkClicked);
			x = (uint)(picHelpGlyph.Width + picHelpGlyph.Left + (int)ControlPadding);
			halfLabelHeight = lblHelp.Height / 2;
			lblHelp.Location = new System.Drawing.Point((int)x, Height / 2 - halfLabelHeight);
			minWidth = (uint)lblHelp.Width + minWidth + 10;
			this.Name = "CollapsiblePanelHeader";
			this.Controls.Add(gradientPanel);
			DoubleBuffered = true;
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.MinimumSize = new System.Drawing.Size((int)minWidth, (int)BaseMinHeight);
			this.Size = new System.Drawing.Size((int)minWidth, (int)BaseMinHeight);
			gradientPanel.ResumeLayout(false);
			gradientPanel.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)picStateGlyph).EndInit();
			((global::System.ComponentModel.ISupportInitialize)picAdditionalGlyph).EndInit();
			((global::System.ComponentModel.ISupportInitialize)picHelpGlyph).EndInit();
			this.ResumeLayout(false);
			UpdatePanelHeader();
		}

		protected object GetControl(string controlName)
		{
			// A null or empty name returns null without a lookup; an unknown name also yields null
			// from the collection indexer.
			return (string.IsNullOrEmpty(controlName) ? ((object)null) : ((GradientPanel)base.Controls[PanelName]).Controls[controlName]);
		}

		protected override void OnResize(EventArgs e)
		{
			// Every size change relays the children out. UpdatePanelHeader may itself change
			// MinimumSize or Height and so re-enter here.
			base.OnResize(e);
			UpdatePanelHeader();
		}

		protected void UpdatePanelHeader()
		{
			uint x = 0u;
			// Height starts at BaseMinHeight 24 and rises to the tallest shown item plus 3 above
			// and below. A 16-pixel glyph needs 22, so the height stays 24 unless a label is
			// taller than 18.
			System.Drawing.Size size = new System.Drawing.Size(0, (int)BaseMinHeight);
			GradientPanel gradientPanel = (GradientPanel)base.Controls[PanelName];
			PictureBox picStateGlyph = (PictureBox)GetControl(PicStateName);
			PictureBox picAdditionalGlyph = (PictureBox)GetControl(PicAddName);
			LinkLabelHotKey lblBoldCaption = (LinkLabelHotKey)GetControl(LblBoldName);
			LinkLabelHotKey lblNormalCaption = (LinkLabelHotKey)GetControl(LblNormalName);
			PictureBox picHelpGlyph = (PictureBox)GetControl(PicHelpName);
			LinkLabelHotKey lblHelp = (LinkLabelHotKey)GetControl(LblHelpName);
			gradientPanel.Location = new System.Drawing.Point(0, 0);
			// The gradient panel always covers the whole control.
			gradientPanel.Size = Size;
			if ((bool)picStateGlyph.Tag)
			{
				size.Height = System.Math.Max(size.Height, picStateGlyph.Height + 2 * (int)VerticalSpacing);
			}
			if ((bool)picAdditionalGlyph.Tag)
			{
				size.Height = System.Math.Max(size.Height, picAdditionalGlyph.Height + 2 * (int)VerticalSpacing);
			}
			if ((bool)lblBoldCaption.Tag)
			{
				size.Height = System.Math.Max(size.Height, lblBoldCaption.Height + 2 * (int)VerticalSpacing);
			}
			if ((bool)lblNormalCaption.Tag)
			{
				size.Height = System.Math.Max(size.Height, lblNormalCaption.Height + 2 * (int)VerticalSpacing);
			}
			if ((bool)picHelpGlyph.Tag)
			{
				size.Height = System.Math.Max(size.Height, picHelpGlyph.Height + 2 * (int)VerticalSpacing);
			}
			if ((bool)lblHelp.Tag)
			{
				size.Height = System.Math.Max(size.Height, lblHelp.Height + 2 * (int)VerticalSpacing);
			}

			// Scales the height by the desktop's vertical DPI relative to 96; for example 24 at
			// 144 dpi becomes 24 * 144 / 96 = 36. If no device context is returned, no scaling
			// happens.
			IntPtr dC = User32.GetWindowDC(User32.GetDesktopWindow());
			if (dC != IntPtr.Zero)
			{
				int deviceCaps = Gdi32.GetDeviceCaps(dC, Gdi32.LOGPIXELSY);
				User32.ReleaseDC(User32.GetDesktopWindow(), dC);
				if (deviceCaps != 96)
				{
					size.Height = size.Height * deviceCaps / 96;
				}
			}
			// The left group is placed left to right, with x tracking the right edge of the last
			// shown item and 5 pixels before each one. With all items shown, the state glyph sits
			// at 5 (x = 21), the extra glyph at 26 (x = 42), and the bold caption at 47.
			if ((bool)picStateGlyph.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				picStateGlyph.Visible = true;
				picStateGlyph.Location = new System.Drawing.Point((int)ControlPadding, centreHeight / 2 - (int)GlyphHeight / 2);
				x = (uint)(picStateGlyph.Width + (int)ControlPadding);
			}
			else
			{
				// A hidden item does not advance x, so it leaves no gap.
				picStateGlyph.Visible = false;
			}
			if ((bool)picAdditionalGlyph.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				x += ControlPadding;
				picAdditionalGlyph.Visible = true;
				picAdditionalGlyph.Location = new System.Drawing.Point((int)x, centreHeight / 2 - (int)GlyphHeight / 2);
				x = (uint)picAdditionalGlyph.Width + x;
			}
			else
			{
				picAdditionalGlyph.Visible = false;
			}
			if ((bool)lblBoldCaption.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				x += ControlPadding;
				lblBoldCaption.Visible = true;
				lblBoldCaption.Location = new System.Drawing.Point((int)x, centreHeight / 2 - lblBoldCaption.Height / 2);
				x = (uint)lblBoldCaption.Width + x;
			}
			else
			{
				lblBoldCaption.Visible = false;
			}
			if ((bool)lblNormalCaption.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				x += ControlPadding;
				lblNormalCaption.Visible = true;
				lblNormalCaption.Location = new System.Drawing.Point((int)x, centreHeight / 2 - lblNormalCaption.Height / 2);
				x = (uint)lblNormalCaption.Width + x;
			}
			else
			{
				lblNormalCaption.Visible = false;
			}

			// Each shown help item adds its width plus 5. The minimum width is the end of the left
			// group, plus this right group, plus 5 trailing pixels.
			uint helpLinkWidth = (((bool)lblHelp.Tag) ? ((uint)(lblHelp.Width + (int)ControlPadding)) : 0);
			uint rightGroupWidth = (((bool)picHelpGlyph.Tag) ? ((uint)(picHelpGlyph.Width + (int)ControlPadding)) : 0) + helpLinkWidth;
			size.Width = (int)(x + rightGroupWidth + ControlPadding);

			// The help glyph and the help link are anchored to the right edge. For example, with
			// Width 300, a 16-pixel glyph and a 60-pixel link, rightGroupWidth = 21 + 65 = 86,
			// rightX = 209, and the glyph lands at x = 214.
			uint rightX = (uint)Width - ControlPadding - rightGroupWidth;

			if ((bool)picHelpGlyph.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				rightX = rightX + ControlPadding;
				picHelpGlyph.Visible = true;
				picHelpGlyph.Location = new System.Drawing.Point((int)rightX, centreHeight / 2 - (int)GlyphHeight / 2);
				rightX = (uint)picHelpGlyph.Width + rightX;
			}
			else
			{
				picHelpGlyph.Visible = false;
			}
			if ((bool)lblHelp.Tag)
			{
				int centreHeight = ((preferredHeight > 0) ? preferredHeight : size.Height);
				lblHelp.Visible = true;
				lblHelp.Location = new System.Drawing.Point((int)rightX + (int)ControlPadding, centreHeight / 2 - lblHelp.Height / 2);
			}
			else
			{
				lblHelp.Visible = false;
			}
			// MinimumSize keeps the header from shrinking below its content. With no preferred
			// height, a taller header shrinks to the content height; otherwise Height is raised to
			// preferredHeight, and a taller Height is kept.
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
				if (Height <= preferredHeight)
				{
					Height = preferredHeight;
				}
			}
			Invalidate();
		}

		/// <summary>
		/// Handles Click for the gradient panel and all three picture boxes: the help glyph raises
		/// HelpClicked, and any other sender toggles.
		/// </summary>
		protected void ChildControl_Click(object sender, System.EventArgs e)
		{
			if (sender == GetControl(PicHelpName))
			{
				raise_HelpClicked(this);
			}
			else
			{
				HandleCollapse();
			}
		}

		/// <summary>
		/// Same routing for the three links: the help link raises HelpClicked, and either caption
		/// toggles.
		/// </summary>
		protected void HotkeyLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (sender == GetControl(LblHelpName))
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
			// fontChanged records a font change. Only font changes alter label sizes, so a colour-only
			// change skips the relayout.
			bool fontChanged = false;

			LinkLabelHotKey lblBoldCaption = (LinkLabelHotKey)GetControl(LblBoldName);
			LinkLabelHotKey lblNormalCaption = (LinkLabelHotKey)GetControl(LblNormalName);
			LinkLabelHotKey lblHelp = (LinkLabelHotKey)GetControl(LblHelpName);
			// The system fonts are reapplied on every paint so the header follows changes the user
			// makes to the system fonts. Each getter makes a new font: the ones only compared are
			// disposed.
			using System.Drawing.Font captionFont = System.Drawing.SystemFonts.CaptionFont;
			using System.Drawing.Font menuFont = System.Drawing.SystemFonts.MenuFont;
			if (!lblBoldCaption.Font.Equals(captionFont))
			{
				lblBoldCaption.Font = System.Drawing.SystemFonts.CaptionFont;
				fontChanged = true;
			}
			if (lblBoldCaption.LinkColor != System.Drawing.SystemColors.ControlText)
			{
				lblBoldCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			}
			if (!lblNormalCaption.Font.Equals(menuFont))
			{
				lblNormalCaption.Font = System.Drawing.SystemFonts.MenuFont;
				fontChanged = true;
			}
			if (lblNormalCaption.LinkColor != System.Drawing.SystemColors.ControlText)
			{
				lblNormalCaption.LinkColor = System.Drawing.SystemColors.ControlText;
			}
			// The help label's font only decides whether to relayout: if it already matches and
			// neither caption font changed, painting ends without relayout; otherwise the font is
			// reset and the layout is redone.
			if (lblHelp.Font.Equals(menuFont))
			{
				if (!fontChanged)
				{
					return;
				}
			}
			else
			{
				lblHelp.Font = System.Drawing.SystemFonts.MenuFont;
			}
			UpdatePanelHeader();
		}
	}
}
