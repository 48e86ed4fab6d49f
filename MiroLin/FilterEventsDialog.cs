/*
 * Keeps a filter with level, event number and time period settings in sync with a set of form
 * controls. The constructor builds the controls, then PostInitializeComponent sets their ranges
 * and default unit. The caller loads a filter with SetFilter, shows the form, and reads the result
 * back with GetFilter. The per-control getters and setters give direct access to single fields.
 * The three level checkboxes map to the filter's *FilterDisabled flags. The time-period checkbox
 * enables or disables the count and unit controls.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;



namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Modal dialog that edits a TPFilter: level checkboxes, an event number and an optional time
	/// period given as a count plus a unit index.
	/// </summary>
	public class FilterEventsDialog : Form
	{
		private PictureBox pictureBox_MainIcon;
		private Label label_Header;
		private Label label_Levels;
		private CheckBox checkBox_Warning;
		private CheckBox checkBox_Error;
		private CheckBox checkBox_Information;
		private Label label_EventIDs;
		private TextBox textBox_EventIDs;
		private ComboBox comboBox_TimePeriod;
		private NumericUpDown numericUpDown_TimePeriod;
		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Button button_Cancel;
		private GroupBox groupBox1;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Created once and reused: SetFilter loads it and GetFilter writes the controls into it
		/// before copying it out.
		/// </summary>
		private readonly TPFilter m_Filter;
		private CheckBox CB_TimePeriod;

		/// <summary>
		/// If any setup step throws, the partly built form is disposed before the exception leaves
		/// the constructor, so a failed dialog holds no window handle.
		/// </summary>
		public FilterEventsDialog()
		{
			m_Filter = new TPFilter();
			// Becomes true only after both setup steps return, so the finally block disposes the
			// form only when setup threw.
			bool fSuccess = false;
			try
			{
				DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 16, "Entering FilterEventsDialog::FilterEventsDialog" );
				InitializeComponent();

				// Must follow InitializeComponent, because it touches controls that only exist
				// once that call has run.
				PostInitializeComponent();
				fSuccess = true;
			}
			finally
			{
				if (!fSuccess)
					base.Dispose(true);

			}
		}


		/// <summary>
		/// Called only from Dispose(true); it disposes the components container when one is
		/// present.
		/// </summary>
		private void ReleaseComponents()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 27, "Entering FilterEventsDialog::~FilterEventsDialog" );
			if (components != null)
			{
				components.Dispose();
			}
		}

		/// <summary>
		/// base.Dispose runs in a finally block, so the form's own resources are released even if
		/// ReleaseComponents throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		public void SetErrorCheckBoxState(bool state)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 95, "Entering FilterEventsDialog::SetErrorCheckBoxState" );
			checkBox_Error.Checked = state;
		}
		
		public void SetWarningCheckBoxState(bool state)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 104, "Entering FilterEventsDialog::SetWarningCheckBoxState" );
			checkBox_Warning.Checked = state;
		}

		public void SetInformationCheckBoxState(bool state)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 113, "Entering FilterEventsDialog::SetInformationCheckBoxState" );
			checkBox_Information.Checked = state;
		}

		public bool GetErrorCheckBoxState()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 68, "Entering FilterEventsDialog::GetErrorCheckBoxState" );
			return checkBox_Error.Checked;
		}

		public bool GetWarningCheckBoxState()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 77, "Entering FilterEventsDialog::GetWarningCheckBoxState" );
			return checkBox_Warning.Checked;
		}

		public bool GetInformationCheckBoxState()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 86, "Entering FilterEventsDialog::GetInformationCheckBoxState" );
			return checkBox_Information.Checked;
		}

		/// <summary>
		/// Unlike SetFilter, this does not clamp the value. A value outside the 1 to 999 range set
		/// in PostInitializeComponent makes NumericUpDown throw.
		/// </summary>
		public void SetTimeSpan(int TimeSpan)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 129, "Entering FilterEventsDialog::SetTimeSpan" );
			numericUpDown_TimePeriod.Value = new decimal(TimeSpan);
		}

		/// <summary>
		/// The list holds six items, so valid indexes are -1 to 5, where -1 clears the selection.
		/// Any other index throws.
		/// </summary>
		public void SetTimeUnit(int TimeUnit)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 138, "Entering FilterEventsDialog::SetTimeUnit" );
			comboBox_TimePeriod.SelectedIndex = TimeUnit;
		}

		public int GetTimeSpan()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 147, "Entering FilterEventsDialog::GetTimeSpan" );
			return (int) numericUpDown_TimePeriod.Value;
		}

		public int GetTimeUnit()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 156, "Entering FilterEventsDialog::GetTimeUnit" );
			// Returns -1 only if the selection was cleared. PostInitializeComponent selects index
			// 1, so the value is otherwise 0 to 5.
			return comboBox_TimePeriod.SelectedIndex;
		}

		public bool GetTimeSpanActivate()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 194, "Entering FilterEventsDialog::GetTimeSpanActivate" );
			return CB_TimePeriod.Checked;
		}

		/// <summary>
		/// The enabled states are set here as well as in CB_TimePeriod_CheckedChanged, because that
		/// event does not fire when Checked already equals value.
		/// </summary>
		public void SetTimeSpanActivate(bool value)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 203, "Entering FilterEventsDialog::SetTimeSpanActivate" );
			CB_TimePeriod.Checked = value;
			comboBox_TimePeriod.Enabled = value;
			numericUpDown_TimePeriod.Enabled = value;
		}

		public void SetEventIDStr(string EventIDStr)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 165, "Entering FilterEventsDialog::SetEventIDStr" );
			textBox_EventIDs.Text = EventIDStr;
		}

		public string GetEventIDStr()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 174, "Entering FilterEventsDialog::GetEventIDStr()" );
			return textBox_EventIDs.Text;
		}

		/// <summary>
		/// The controls are filled from m_Filter after Assign, not from filter. A checked level box
		/// shows that level's filter as disabled. For example, a stored TimeSpan of 0 and TimeUnit
		/// of -1 show as 1 with index 3 selected.
		/// </summary>
		public void SetFilter(TPFilter filter)
		{
			TPFilter unusedCopy = default(TPFilter);
			m_Filter.Assign(ref unusedCopy, filter);
			checkBox_Error.Checked = m_Filter.ErrorFilterDisabled;
			checkBox_Warning.Checked = m_Filter.WarningFilterDisabled;
			checkBox_Information.Checked = m_Filter.InformationFilterDisabled;
			int TimeSpan = m_Filter.TimeSpan;
			int span;
			// The up-down control's minimum is 1, so a stored span below 1 is raised to 1 here;
			// assigning a value out of range would throw.
			if (TimeSpan < 1)
			{
				span = 1;
			}
			else
			{
				span = TimeSpan;
			}
			numericUpDown_TimePeriod.Value = new decimal(span);
			int TimeUnit = m_Filter.TimeUnit;
			int unit;
			// A negative unit means none was stored and falls back to index 3. An index at or
			// above the six items would still throw.
			if (TimeUnit < 0)
			{
				unit = 3;
			}
			else
			{
				unit = TimeUnit;
			}
			comboBox_TimePeriod.SelectedIndex = unit;
			// Setting Checked raises CheckedChanged, but the enabled states are also set directly
			// so they hold even when the value does not change and no event fires.
			CB_TimePeriod.Checked = m_Filter.TimeSpanActive;
			comboBox_TimePeriod.Enabled = m_Filter.TimeSpanActive;
			numericUpDown_TimePeriod.Enabled = m_Filter.TimeSpanActive;
			long eventID = m_Filter.EventID;
			// A negative event number means no filter and shows as an empty box.
			if (eventID >= 0L)
			{
				// For example, an event number of 4 appears as "4", which long.Parse in GetFilter
				// turns back into 4.
				textBox_EventIDs.Text = eventID.ToString();
			}
			else
			{
				textBox_EventIDs.Text = "";
			}
		}

		/// <summary>
		/// Copies the controls into the held filter and hands the caller a new TPFilter built from
		/// it, so the caller's instance is not the dialog's own.
		/// </summary>
		public void GetFilter(ref TPFilter filter)
		{
			// Mirrors SetFilter: each checked box is stored as that level's filter being disabled.
			m_Filter.ErrorFilterDisabled = checkBox_Error.Checked;
			m_Filter.WarningFilterDisabled = checkBox_Warning.Checked;
			m_Filter.InformationFilterDisabled = checkBox_Information.Checked;
			// The control's range is 1 to 999, so the cast to int cannot overflow.
			m_Filter.TimeSpan = (int) numericUpDown_TimePeriod.Value;
			m_Filter.TimeUnit = comboBox_TimePeriod.SelectedIndex;
			m_Filter.TimeSpanActive = CB_TimePeriod.Checked;
			// The key filter admits only digits, but pasted text, an empty box or a number too
			// large for long still fail to parse; each of these becomes -1, meaning no event
			// filter.
			try
			{
				m_Filter.EventID = long.Parse(textBox_EventIDs.Text);
			}
			catch (Exception)
			{
				m_Filter.EventID = -1L;
			}
			// The caller's reference is replaced with the new copy, so later changes to m_Filter
			// do not reach it.
			filter = new TPFilter(m_Filter);
		}

		/// <summary>
		/// Texts, sizes and positions come from the form's resources through ApplyResources. The
		/// time-unit list is filled from six resource strings in order, so each index a filter
		/// stores depends on that order.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DalroTo.DotPrint.MiroLin.FilterEventsDialog));
			this.pictureBox_MainIcon = new PictureBox();
			this.label_Header = new Label();
			this.label_Levels = new Label();
			this.checkBox_Warning = new CheckBox();
			this.checkBox_Error = new CheckBox();
			this.checkBox_Information = new CheckBox();
			this.label_EventIDs = new Label();
			this.textBox_EventIDs = new TextBox();
			this.comboBox_TimePeriod = new ComboBox();
			this.numericUpDown_TimePeriod = new NumericUpDown();
			this.button_OK = new System.Windows.Forms.Button();
			this.button_Cancel = new System.Windows.Forms.Button();
			this.groupBox1 = new GroupBox();
			this.CB_TimePeriod = new CheckBox();
			((ISupportInitialize) this.pictureBox_MainIcon).BeginInit();
			((ISupportInitialize) this.numericUpDown_TimePeriod).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			this.pictureBox_MainIcon.AccessibleDescription = null;
			this.pictureBox_MainIcon.AccessibleName = null;
			resources.ApplyResources(this.pictureBox_MainIcon, "pictureBox_MainIcon");
			this.pictureBox_MainIcon.BackColor = SystemColors.Window;
			this.pictureBox_MainIcon.BackgroundImage = null;
			this.pictureBox_MainIcon.Font = null;
			this.pictureBox_MainIcon.ImageLocation = null;
			this.pictureBox_MainIcon.Name = "pictureBox_MainIcon";
			this.pictureBox_MainIcon.TabStop = false;
			this.label_Header.AccessibleDescription = null;
			this.label_Header.AccessibleName = null;
			resources.ApplyResources(this.label_Header, "label_Header");
			this.label_Header.Font = null;
			this.label_Header.Name = "label_Header";
			this.label_Levels.AccessibleDescription = null;
			this.label_Levels.AccessibleName = null;
			resources.ApplyResources(this.label_Levels, "label_Levels");
			this.label_Levels.Font = null;
			this.label_Levels.Name = "label_Levels";
			this.checkBox_Warning.AccessibleDescription = null;
			this.checkBox_Warning.AccessibleName = null;
			resources.ApplyResources(this.checkBox_Warning, "checkBox_Warning");
			this.checkBox_Warning.BackgroundImage = null;
			this.checkBox_Warning.Font = null;
			this.checkBox_Warning.Name = "checkBox_Warning";
			this.checkBox_Warning.UseVisualStyleBackColor = true;
			this.checkBox_Error.AccessibleDescription = null;
			this.checkBox_Error.AccessibleName = null;
			resources.ApplyResources(this.checkBox_Error, "checkBox_Error");
			this.checkBox_Error.BackgroundImage = null;
			this.checkBox_Error.Font = null;
			this.checkBox_Error.Name = "checkBox_Error";
			this.checkBox_Error.UseVisualStyleBackColor = true;
			this.checkBox_Information.AccessibleDescription = null;
			this.checkBox_Information.AccessibleName = null;
			resources.ApplyResources(this.checkBox_Information, "checkBox_Information");
			this.checkBox_Information.BackgroundImage = null;
			this.checkBox_Information.Font = null;
			this.checkBox_Information.Name = "checkBox_Information";
			this.checkBox_Information.UseVisualStyleBackColor = true;
			this.label_EventIDs.AccessibleDescription = null;
			this.label_EventIDs.AccessibleName = null;
			resources.ApplyResources(this.label_EventIDs, "label_EventIDs");
			this.label_EventIDs.Font = null;
			this.label_EventIDs.Name = "label_EventIDs";
			this.textBox_EventIDs.AccessibleDescription = null;
			this.textBox_EventIDs.AccessibleName = null;
			resources.ApplyResources(this.textBox_EventIDs, "textBox_EventIDs");
			this.textBox_EventIDs.BackgroundImage = null;
			this.textBox_EventIDs.Font = null;
			this.textBox_EventIDs.Name = "textBox_EventIDs";
			this.textBox_EventIDs.KeyPress += new KeyPressEventHandler(this.textBox_EventIDs_KeyPress);
			this.comboBox_TimePeriod.AccessibleDescription = null;
			this.comboBox_TimePeriod.AccessibleName = null;
			resources.ApplyResources(this.comboBox_TimePeriod, "comboBox_TimePeriod");
			this.comboBox_TimePeriod.BackgroundImage = null;
			this.comboBox_TimePeriod.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_TimePeriod.Font = null;
			this.comboBox_TimePeriod.FormattingEnabled = true;
			this.comboBox_TimePeriod.Items.AddRange(new object[]
			{
				resources.GetString("comboBox_TimePeriod.Items"),
				resources.GetString("comboBox_TimePeriod.Items1"),
				resources.GetString("comboBox_TimePeriod.Items2"),
				resources.GetString("comboBox_TimePeriod.Items3"),
				resources.GetString("comboBox_TimePeriod.Items4"),
				resources.GetString("comboBox_TimePeriod.Items5")
			});
			this.comboBox_TimePeriod.Name = "comboBox_TimePeriod";
			this.comboBox_TimePeriod.SelectedIndexChanged += new EventHandler(this.comboBox_TimePeriod_SelectedIndexChanged);
			this.numericUpDown_TimePeriod.AccessibleDescription = null;
			this.numericUpDown_TimePeriod.AccessibleName = null;
			resources.ApplyResources(this.numericUpDown_TimePeriod, "numericUpDown_TimePeriod");
			this.numericUpDown_TimePeriod.Font = null;
			this.numericUpDown_TimePeriod.Name = "numericUpDown_TimePeriod";
			this.numericUpDown_TimePeriod.Value = new decimal(new int[] { 24, 0, 0, 0 });
			this.button_OK.AccessibleDescription = null;
			this.button_OK.AccessibleName = null;
			resources.ApplyResources(this.button_OK, "button_OK");
			this.button_OK.BackgroundImage = null;
			this.button_OK.Font = null;
			this.button_OK.Name = "button_OK";
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new EventHandler(this.button_OK_Click);
			this.button_Cancel.AccessibleDescription = null;
			this.button_Cancel.AccessibleName = null;
			resources.ApplyResources(this.button_Cancel, "button_Cancel");
			this.button_Cancel.BackgroundImage = null;
			this.button_Cancel.DialogResult = DialogResult.Cancel;
			this.button_Cancel.Font = null;
			this.button_Cancel.Name = "button_Cancel";
			this.button_Cancel.UseVisualStyleBackColor = true;
			this.button_Cancel.Click += new EventHandler(this.button_Cancel_Click);
			this.groupBox1.AccessibleDescription = null;
			this.groupBox1.AccessibleName = null;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.BackgroundImage = null;
			this.groupBox1.Controls.Add(this.CB_TimePeriod);
			this.groupBox1.Controls.Add(this.numericUpDown_TimePeriod);
			this.groupBox1.Controls.Add(this.comboBox_TimePeriod);
			this.groupBox1.Font = null;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			this.CB_TimePeriod.AccessibleDescription = null;
			this.CB_TimePeriod.AccessibleName = null;
			resources.ApplyResources(this.CB_TimePeriod, "CB_TimePeriod");
			this.CB_TimePeriod.BackgroundImage = null;
			this.CB_TimePeriod.Font = null;
			this.CB_TimePeriod.Name = "CB_TimePeriod";
			this.CB_TimePeriod.UseVisualStyleBackColor = true;
			this.CB_TimePeriod.CheckedChanged += new EventHandler(this.CB_TimePeriod_CheckedChanged);
			this.AcceptButton = this.button_OK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.BackgroundImage = null;
			this.CancelButton = this.button_Cancel;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button_Cancel);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.textBox_EventIDs);
			this.Controls.Add(this.label_EventIDs);
			this.Controls.Add(this.checkBox_Information);
			this.Controls.Add(this.checkBox_Error);
			this.Controls.Add(this.checkBox_Warning);
			this.Controls.Add(this.label_Levels);
			this.Controls.Add(this.label_Header);
			this.Controls.Add(this.pictureBox_MainIcon);
			this.Font = null;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterEventsDialog";
			((ISupportInitialize) this.pictureBox_MainIcon).EndInit();
			((ISupportInitialize) this.numericUpDown_TimePeriod).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Runs after InitializeComponent so these limits replace the designer ones; with 999 as
		/// the maximum, the designer default of 24 stays in range.
		/// </summary>
		private void PostInitializeComponent()
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 39, "Entering FilterEventsDialog::PostInitializeComponent" );
			comboBox_TimePeriod.SelectedIndex = 1;
			numericUpDown_TimePeriod.Maximum = 999;
			numericUpDown_TimePeriod.Minimum = 1;
		}

		/// <summary>
		/// The button is also the AcceptButton, so Enter reaches this handler. Setting DialogResult
		/// on a form shown with ShowDialog closes it.
		/// </summary>
		private void button_OK_Click(object sender, EventArgs e)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 50, "Entering FilterEventsDialog::button_OK_Click" );

			base.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The button already carries DialogResult.Cancel and is the CancelButton, so Escape gives
		/// the same result.
		/// </summary>
		private void button_Cancel_Click(object sender, EventArgs e)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 59, "Entering FilterEventsDialog::button_Cancel_Click" );
			base.DialogResult = DialogResult.Cancel;
		}

		private void comboBox_TimePeriod_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Blocks every key that is neither a digit nor a control character, so Backspace and
		/// clipboard shortcuts still work.
		/// </summary>
		private void textBox_EventIDs_KeyPress(object sender, KeyPressEventArgs e)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 182, "Entering FilterEventsDialog::textBox_EventIDs_KeyPress" );
			// For example, '7' passes, 'a' sets Handled and is dropped, and Backspace passes
			// because it is a control character.
			e.Handled = !Char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
		}

		/// <summary>
		/// The count and unit controls are enabled only while the box is checked.
		/// </summary>
		private void CB_TimePeriod_CheckedChanged(object sender, EventArgs e)
		{
			DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "FilterDialog.cpp", 214, "Entering FilterEventsDialog::CB_TimePeriod_CheckedChanged" );
			numericUpDown_TimePeriod.Enabled = CB_TimePeriod.Checked;
			comboBox_TimePeriod.Enabled = CB_TimePeriod.Checked;
		}
	}
}
