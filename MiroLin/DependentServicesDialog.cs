/*
 * Shows a fixed-size dialog that asks whether the services depending on a named service may also
 * be restarted or stopped. The constructor builds the controls from resources, then replaces the
 * header, caption and title with localized texts chosen by opmode. SetServiceList fills the
 * bordered label with the display names. Yes or Enter closes the dialog with OK, and No or Escape
 * closes it with Cancel. Dispose releases the components container before the base form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
  public class DependentServicesDialog : Form
  {
    private PictureBox pictureBox1;
    private Label label_Header;
    private Button button_Yes;
    private Button button_No;
    private Label label1;
    private Label label2;
    private Container components;
    private ArrayList m_ServiceList;

    public DependentServicesDialog(int opmode, string service)
    {
      // Stays false until both setup steps finish, so a throw from either disposes the half-built
      // form before the exception leaves the constructor.
      bool constructed = false;
      try
      {
        DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 20, "Entering DependentServicesDialog::DependentServicesDialog");
        InitializeComponent();
        PostInitializeComponent(opmode, service);
        constructed = true;
      }
      finally
      {
        if (!constructed)
          base.Dispose(true);
      }
    }

    /// <summary>
    /// Each entry must be a ServiceController or the cast throws InvalidCastException; a null or
    /// empty list leaves the box blank.
    /// </summary>
    public void SetServiceList(ArrayList ServiceList)
    {
      DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 43, "Entering DependentServicesDialog::SetServiceList");
      this.m_ServiceList = ServiceList;
      this.label2.Text = "";
      if (this.m_ServiceList != null && this.m_ServiceList.Count > 0)
      {
        for (int index = 0; index < this.m_ServiceList.Count; ++index)
        {
          string displayName = ((System.ServiceProcess.ServiceController) this.m_ServiceList[index]).DisplayName;
          // Every name ends with a newline, so the box shows one service per line, with a trailing
          // break.
          this.label2.Text = this.label2.Text + displayName + Environment.NewLine;
        }
      }
    }

    /// <summary>
    /// Called only from Dispose(true); it logs, then releases the components container when one
    /// exists.
    /// </summary>
    private void DisposeComponents()
    {
      DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 31, "Entering DependentServicesDialog::~DependentServicesDialog");
      if (this.components == null)
        return;
      this.components.Dispose();
    }

    /// <summary>
    /// Size, position, text and image of each control and of the form come from resources keyed by
    /// control name. Yes is the accept button and No the cancel button, so Enter and Escape map to
    /// them.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (DependentServicesDialog));
      this.pictureBox1 = new PictureBox();
      this.label_Header = new Label();
      this.button_Yes = new Button();
      this.button_No = new Button();
      this.label1 = new Label();
      this.label2 = new Label();
      ((ISupportInitialize) this.pictureBox1).BeginInit();
      this.SuspendLayout();
      componentResourceManager.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      componentResourceManager.ApplyResources(this.label_Header, "label_Header");
      this.label_Header.Name = "label_Header";
      componentResourceManager.ApplyResources(this.button_Yes, "button_Yes");
      this.button_Yes.Name = "button_Yes";
      this.button_Yes.UseVisualStyleBackColor = true;
      this.button_Yes.Click += new EventHandler(this.button_Yes_Click);
      this.button_No.DialogResult = DialogResult.Cancel;
      componentResourceManager.ApplyResources(this.button_No, "button_No");
      this.button_No.Name = "button_No";
      this.button_No.UseVisualStyleBackColor = true;
      this.button_No.Click += new EventHandler(this.button_No_Click);
      componentResourceManager.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      this.label2.BackColor = SystemColors.Window;
      this.label2.BorderStyle = BorderStyle.FixedSingle;
      componentResourceManager.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      this.AcceptButton = this.button_Yes;
      componentResourceManager.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.button_No;
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.button_No);
      this.Controls.Add(this.button_Yes);
      this.Controls.Add(this.label_Header);
      this.Controls.Add(this.pictureBox1);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DependentServicesDialog";
      ((ISupportInitialize) this.pictureBox1).EndInit();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Opmode 0 selects the restart texts and 1 the stop texts; any other value keeps the resource
    /// texts set by InitializeComponent. The service name fills placeholder {0}.
    /// </summary>
    private void PostInitializeComponent(int opmode, string service)
    {
      DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 66, "Entering DependentServicesDialog::PostInitializeComponent");
      if (0 == opmode)
      {
        this.label_Header.Text = string.Format(LocalizedResources.GetString("STRING_DependentServicesWillRestart"), service);
        this.label1.Text = LocalizedResources.GetString("STRING_RestartTheseServices");
        this.Text = LocalizedResources.GetString("STRING_RestartOtherServices");
      }
      else
      {
        if (1 != opmode)
          return;
        this.label_Header.Text = string.Format(LocalizedResources.GetString("STRING_DependentServicesWillStop"), service);
        this.label1.Text = LocalizedResources.GetString("STRING_StopTheseServices");
        this.Text = LocalizedResources.GetString("STRING_StopOtherServices");
      }
    }

    private void button_Yes_Click(object sender, EventArgs e)
    {
      DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 86, "Entering DependentServicesDialog::button_Yes_Click");
      // Setting DialogResult on a modal dialog closes it, so ShowDialog returns OK.
      this.DialogResult = DialogResult.OK;
    }

    private void button_No_Click(object sender, EventArgs e)
    {
      DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "DependentServicesDialog.cpp", 95, "Entering DependentServicesDialog::button_No_Click");
      // This returns Cancel to ShowDialog, the same result the No button already carries.
      this.DialogResult = DialogResult.Cancel;
    }

    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        // The try/finally makes base.Dispose(true) run even when disposing the components throws.
        try
        {
          this.DisposeComponents();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
        base.Dispose(false);
    }
  }
}
