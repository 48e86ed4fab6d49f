namespace DalroTo.DotPrint.MiroLin
{
    using System;
    using System.Windows.Forms;
    
    
    public partial class FormProgress : System.Windows.Forms.Form
    {
        
        public event System.EventHandler CancelButtonPressedEvent;
        
        private event System.EventHandler ProcessFinishedEvent;
        
        private System.Windows.Forms.Label laTitle;
        
        private System.Windows.Forms.Panel panelMid;
        
        private System.Windows.Forms.ProgressBar progressBar;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        
        private System.Windows.Forms.Panel panelBottom;
        
        private System.Windows.Forms.Button btnCancel;
        
        private System.ComponentModel.Container components;
        
        //Form remplace la méthode Dispose pour nettoyer la liste des composants.
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        
        //REMARQUE : la procédure suivante est requise par le Concepteur Windows Form
        //Il peut être modifié en utilisant le Concepteur Windows Form.  
        //Ne le modifiez pas en utilisant l'éditeur de code.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormProgress));
            this.laTitle = new System.Windows.Forms.Label();
            this.panelMid = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panelMid.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // laTitle
            // 
            this.laTitle.AutoEllipsis = true;
            resources.ApplyResources(this.laTitle, "laTitle");
            this.laTitle.ForeColor = System.Drawing.SystemColors.WindowText;
            this.laTitle.Name = "laTitle";
            // 
            // panelMid
            // 
            this.panelMid.BackColor = System.Drawing.SystemColors.Window;
            this.panelMid.Controls.Add(this.laTitle);
            this.panelMid.Controls.Add(this.progressBar);
            resources.ApplyResources(this.panelMid, "panelMid");
            this.panelMid.Name = "panelMid";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.panelMid, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.panelBottom, 0, 1);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.btnCancel);
            resources.ApplyResources(this.panelBottom, "panelBottom");
            this.panelBottom.Name = "panelBottom";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormProgress_FormClosing);
            this.panelMid.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
