/*
 * A user control for an MMC property page that edits a server address, a port and a management
 * URL, which is shown as a link until the edit button swaps in a text box. Handlers check the
 * parent page's Initialized and Destroyed state and set its Dirty flag on edits. The address and
 * the URL host are kept linked: an address edit rewrites the URL host when the two differ by at
 * most one character, and m_AddressAndURLInSync records whether they match.
 * GenerateLicSrvAddrFromURL is the parser behind every URL check, and CheckValues reports bad
 * input by throwing FormatException.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DalroTo.DotPrint.MiroLin
{
	public class LicenseConfigControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label txtGpo;
		private System.Windows.Forms.Label picGpo;
		private System.Windows.Forms.Label lLicSrvDesc;
		private System.Windows.Forms.Label lEditURL;
		private System.Windows.Forms.GroupBox gbLicSrv;
		private System.Windows.Forms.TextBox txtServerPort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtServerName;
		private System.Windows.Forms.Label lLicSrvURI;
		private System.Windows.Forms.GroupBox gbLicMgmt;
		private System.Windows.Forms.TextBox txtMngntURL;
		private System.Windows.Forms.Button bEditURL;
		private System.Windows.Forms.LinkLabel llURL;
		private System.ComponentModel.Container components;
		protected string m_Server;
		/// <summary>
		/// Set only when a URL parses; CheckValues and txtServerName_Leave fall back to it.
		/// </summary>
		protected string m_LastValidURL;
		/// <summary>
		/// Restored by ResetPortToLastValidValue.
		/// </summary>
		protected ushort m_LastValidPort;
		/// <summary>
		/// Whether the address box equals the URL host; it lets txtURL_TextChanged keep rewriting
		/// the URL while the user types.
		/// </summary>
		protected bool m_AddressAndURLInSync;
		protected Microsoft.ManagementConsole.PropertyPage m_ParentPropertyPage;

		public LicenseConfigControl(Microsoft.ManagementConsole.PropertyPage parentPropertyPage, string server) {
			m_ParentPropertyPage = parentPropertyPage;
			m_Server = server;
			InitializeComponent();
		}

		/// <summary>
		/// Fails with an InvalidCastException unless the parent page is a LicenseConfigPropPage.
		/// </summary>
		public void ResetStatusInfo() {
			((LicenseConfigPropPage)m_ParentPropertyPage).Async_DisplayCurrent();
		}

		public void DisableAddressField() {
			txtServerName.Enabled = false;
		}

		public void DisablePortField() {
			txtServerPort.Enabled = false;
		}

		public void DisableUrlButton() {
			bEditURL.Enabled = false;
		}

		public void ShowGpoInfo() {
			txtGpo.Visible = true;
			picGpo.Visible = true;
		}

		public string ServerAddress {
			get {
				return txtServerName.Text;
			}
			set {
				txtServerName.Text = value;
				// Setting Text raises txtURL_TextChanged before the flag below is recomputed, so
				// the flag reflects any URL that handler rewrote.
				m_AddressAndURLInSync = AreInSync(value, txtMngntURL.Text);
			}
		}

		public ushort ServerPort {
			get {
				// Throws on empty or non-numeric text, and on values above 65535.
				return Convert.ToUInt16(txtServerPort.Text);
			}
			set {
				txtServerPort.Text = Convert.ToString(value);
				m_LastValidPort = value;
			}
		}

		public string ServerManagementURL {
			get {
				return txtMngntURL.Text;
			}
			set {
				// A null value leaves the text, link and last valid URL unchanged; only a URL that
				// parses becomes the last valid one.
				if (value != null) {
					txtMngntURL.Text = value;
					llURL.Text = value;
					if (GenerateLicSrvAddrFromURL(value) != null) {
						m_LastValidURL = value;
					}
					m_AddressAndURLInSync = AreInSync(txtServerName.Text, value);
				}
			}
		}

		public static LicenseServerAddress GenerateLicSrvAddrFromURL(string url)
		{
			DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Info, "LicenseConfigControl.cpp", 305, "DalroTo::DotPrint::MiroLin::LicenseConfigControl::GenerateLicSrvAddrFromURL url='{0}'", new object[] {
			url});

			try {
				Uri uri = null;
				if (Uri.IsWellFormedUriString(url, UriKind.Absolute) && Uri.TryCreate(url, UriKind.Absolute, out uri) && Uri.CheckSchemeName(uri.Scheme)) {
				} else {
					return null;
				}

			} catch (Exception ex) {

				DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Warning, "LicenseConfigControl.cpp", 322, "URL-syntax-check caused an exception. Message: " + ex.ToString(), new object[] {

				});
				return null;
			}

			Regex re = new Regex(@"^(http[s]*)://([^/:]+|\[[0-9a-fA-F:]+\])(:[0-9]+){0,1}(|/.*)$");
			if (re.IsMatch(url)) {
				Match m = re.Match(url);
				string protocol = m.Groups[1].ToString();
				string address = m.Groups[2].ToString();
				string path = m.Groups[4].ToString();
				// Used when the URL names no port.
				ushort port = 80;
				if (m.Groups[3] != null && m.Groups[3].ToString().Length > 0) {
					try {
						// Substring(1) drops the leading colon; a value such as 70000 overflows
						// UInt16, so the URL is rejected.
						port = Convert.ToUInt16(m.Groups[3].ToString().Substring(1));
					} catch (Exception) {
						return null;
					}
					if (port < 1 || port > 65535) {
						return null;
					}
				}
				return new LicenseServerAddress(protocol, address, port, path, url);
			}
			return null;
		}

		public void LeaveComponent()
		{
		}

		/// <summary>
		/// Checks run in order: port first, then URL. An empty URL box is refilled from the last
		/// URL that parsed before it is checked.
		/// </summary>
		public void CheckValues() {
			LeaveComponent();

			try {
				ushort port = Convert.ToUInt16(txtServerPort.Text);
				if (port < 1 || port > 65535) {
					// Rejects port 0; empty or non-numeric text throws in the conversion and ends
					// up as the same message.
					throw new System.FormatException("MESSAGE_WRONGPORT");
				}
			} catch (Exception) {
				throw new System.FormatException("MESSAGE_WRONGPORT");
			}

			if (string.IsNullOrEmpty(ServerManagementURL)) {
				ServerManagementURL = m_LastValidURL;
			}

			LicenseServerAddress licSrv = GenerateLicSrvAddrFromURL(ServerManagementURL);
			if (licSrv == null) {
				throw new System.FormatException("MESSAGE_UrlFormat");
			}
		}

		public void ResetPortToLastValidValue() {
			ServerPort = m_LastValidPort;
		}

		/// <summary>
		/// Case-insensitive edit distance kept in two rows that alternate by the parity of j; the
		/// strings are swapped so the rows span the longer one. Example: "srv1" against "SRV12"
		/// gives 1, one insertion.
		/// </summary>
		private int LevenshteinDistance(string source, string target)
		{
			if (string.IsNullOrEmpty(source)) {
				if (string.IsNullOrEmpty(target)) {
					return 0;
				}
				return target.Length;
			} else if (string.IsNullOrEmpty(target)) {
				return source.Length;
			}

			if (source.Length > target.Length) {
				string temp = target;
				target = source;
				source = temp;
			}

			int m = target.Length;
			int n = source.Length;
			int[,] distance = new int[2, m+1]; // We need only two lines for this algorithm
			// Setup line
			for (int i = 1; i <= m; ++i) {
				distance[0, i] = i;
			}
			// Compute distances
			int currentRow = 0;
			for (int j = 1; j <= n; ++j) {
				currentRow = j & 0x1;
				distance[currentRow, 0] = j;
				int previousRow = currentRow ^ 1; // inverts first bit (1 -> 0,  0 -> 1)
				for (int k = 1; k <= m; ++k) {
					int cost = (char.ToLower(target[k - 1]) == char.ToLower(source[j - 1])) ? 0 : 1;
					distance[currentRow, k] = System.Math.Min(System.Math.Min(distance[previousRow, k] + 1, distance[currentRow, k - 1] + 1), distance[previousRow, k - 1] + cost);
				}
			}
			// currentRow is the row written last; it stays 0 only when the loop does not run.
			return distance[currentRow, m];
		}

		private void DisposeComponents()
		{
			System.ComponentModel.Container container = components;
			if (container != null) {
				container.Dispose();
			}
		}

		protected bool AreInSync(string address, string url) {
			LicenseServerAddress licSrv = GenerateLicSrvAddrFromURL(url);
			if (licSrv != null) {
				return licSrv.address.Trim('[', ']') == address;
			}
			return false;
		}

		private void InitializeComponent()
		{
			   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DalroTo.DotPrint.MiroLin.LicenseConfigControl));
			   this.lLicSrvDesc = new System.Windows.Forms.Label();
			   this.lEditURL = new System.Windows.Forms.Label();
			   this.gbLicSrv = new System.Windows.Forms.GroupBox();
			   this.txtServerPort = new System.Windows.Forms.TextBox();
			   this.label1 = new System.Windows.Forms.Label();
			   this.txtServerName = new System.Windows.Forms.TextBox();
			   this.lLicSrvURI = new System.Windows.Forms.Label();
			   this.gbLicMgmt = new System.Windows.Forms.GroupBox();
			   this.txtMngntURL = new System.Windows.Forms.TextBox();
			   this.bEditURL = new System.Windows.Forms.Button();
			   this.llURL = new System.Windows.Forms.LinkLabel();
			   this.txtGpo = new System.Windows.Forms.Label();
			   this.picGpo = new System.Windows.Forms.Label();
			   this.gbLicSrv.SuspendLayout();
			   this.gbLicMgmt.SuspendLayout();
			   this.SuspendLayout();

			   resources.ApplyResources(this.lLicSrvDesc, "lLicSrvDesc");
			   this.lLicSrvDesc.Name = "lLicSrvDesc";

			   resources.ApplyResources(this.lEditURL, "lEditURL");
			   this.lEditURL.Name = "lEditURL";

			   this.gbLicSrv.Controls.Add(this.txtServerPort);
			   this.gbLicSrv.Controls.Add(this.label1);
			   this.gbLicSrv.Controls.Add(this.txtServerName);
			   this.gbLicSrv.Controls.Add(this.lLicSrvURI);
			   resources.ApplyResources(this.gbLicSrv, "gbLicSrv");
			   this.gbLicSrv.Name = "gbLicSrv";
			   this.gbLicSrv.TabStop = false;

			   resources.ApplyResources(this.txtServerPort, "txtServerPort");
			   this.txtServerPort.Name = "txtServerPort";
			   this.txtServerPort.TextChanged += new System.EventHandler(this.txtServerPort_TextChanged);
			   this.txtServerPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtServerPort_KeyPress);

			   resources.ApplyResources(this.label1, "label1");
			   this.label1.Name = "label1";

			   resources.ApplyResources(this.txtServerName, "txtServerName");
			   this.txtServerName.Name = "txtServerName";
			   this.txtServerName.TextChanged += new System.EventHandler(this.txtURL_TextChanged);
			   this.txtServerName.Leave += new System.EventHandler(this.txtServerName_Leave);
			   this.txtServerName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtServerName_KeyPress);

			   resources.ApplyResources(this.lLicSrvURI, "lLicSrvURI");
			   this.lLicSrvURI.Name = "lLicSrvURI";

			   this.gbLicMgmt.Controls.Add(this.txtMngntURL);
			   this.gbLicMgmt.Controls.Add(this.bEditURL);
			   this.gbLicMgmt.Controls.Add(this.llURL);
			   resources.ApplyResources(this.gbLicMgmt, "gbLicMgmt");
			   this.gbLicMgmt.Name = "gbLicMgmt";
			   this.gbLicMgmt.TabStop = false;

			   resources.ApplyResources(this.txtMngntURL, "txtMngntURL");
			   this.txtMngntURL.Name = "txtMngntURL";
			   this.txtMngntURL.TextChanged += new System.EventHandler(this.txtMngntURL_TextChanged);
			   this.txtMngntURL.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMngntURL_KeyDown);
			   this.txtMngntURL.Leave += new System.EventHandler(this.txtMngntURL_Leave);

			   resources.ApplyResources(this.bEditURL, "bEditURL");
			   this.bEditURL.Name = "bEditURL";
			   this.bEditURL.UseVisualStyleBackColor = true;
			   this.bEditURL.Click += new System.EventHandler(this.bEditURL_Click);

			   resources.ApplyResources(this.llURL, "llURL");
			   this.llURL.Name = "llURL";
			   this.llURL.TabStop = true;
			   this.llURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llURL_LinkClicked);

			   resources.ApplyResources(this.txtGpo, "txtGpo");
			   this.txtGpo.BackColor = System.Drawing.SystemColors.Info;
			   this.txtGpo.Name = "txtGpo";

			   this.picGpo.BackColor = System.Drawing.SystemColors.Info;
			   resources.ApplyResources(this.picGpo, "picGpo");
			   this.picGpo.Name = "picGpo";

			   resources.ApplyResources(this, "$this");
			   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			   this.Controls.Add(this.picGpo);
			   this.Controls.Add(this.txtGpo);
			   this.Controls.Add(this.gbLicMgmt);
			   this.Controls.Add(this.gbLicSrv);
			   this.Controls.Add(this.lEditURL);
			   this.Controls.Add(this.lLicSrvDesc);
			   this.Name = "LicenseConfigControl";
			   this.Load += new System.EventHandler(this.LicenseConfigControl_Load);
			   this.gbLicSrv.ResumeLayout(false);
			   this.gbLicSrv.PerformLayout();
			   this.gbLicMgmt.ResumeLayout(false);
			   this.gbLicMgmt.PerformLayout();
			   this.ResumeLayout(false);
			   this.PerformLayout();
		}

		/// <summary>
		/// Runs ResetStatusInfo when the control first loads.
		/// </summary>
		private void LicenseConfigControl_Load(object sender, System.EventArgs e) {
			ResetStatusInfo();
		}

		private void llURL_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			try {
				// The link text is handed to the shell; a failure is logged, not shown.
				System.Diagnostics.Process.Start(((System.Windows.Forms.Label)sender).Text);
			}
			catch (Exception ex) {
				DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "LicenseConfigControl.cpp", 86, "Could not open clicked URL: {0}", new object[] {
				ex.ToString()});
			}
		}

		private void txtURL_TextChanged(object sender, System.EventArgs e) {
			// Ignored until the parent page is initialized and while it is destroyed.
			if (m_ParentPropertyPage.Destroyed == false && m_ParentPropertyPage.Initialized)  {
				if (!string.IsNullOrEmpty(txtServerName.Text)) {
					if (txtServerName.Text.Contains("\\") || txtServerName.Text.Contains("/") || txtServerName.Text.Contains(" ")) {
						string sRepl = "";
						// Assigning the cleaned text raises this handler again with the cleaned
						// value.
						txtServerName.Text = txtServerName.Text.Replace("\\",sRepl).Replace("/", sRepl).Replace(" ", sRepl);
					}
				}
				var regex1 = new Regex(@"^[\w!@#$%^()\-'{}\.:~]{0,255}$");
				bool bMatchRe1 = regex1.IsMatch(txtServerName.Text);

				// Skipped only when the flag is false and the address already equals the URL host.
				if (m_AddressAndURLInSync || !AreInSync(txtServerName.Text, txtMngntURL.Text)) {
					LicenseServerAddress licSrv = GenerateLicSrvAddrFromURL(txtMngntURL.Text);
					if (licSrv != null && bMatchRe1) {
						string newAddress = System.Text.RegularExpressions.Regex.Replace(txtServerName.Text, @"[^\w\.\-:]", "");
						System.Uri pUri = new System.Uri(txtMngntURL.Text);
						string addrFromUri = pUri.Host.Trim('[', ']');
						// Accepts one-character edits, so with a URL host of "srv1", typing
						// "srv12" moves the URL to srv12. Pasting "other" differs by more and
						// leaves the URL as it is. Names shorter than two characters are always
						// applied.
						if (LevenshteinDistance(newAddress, addrFromUri) < 2
						    || string.IsNullOrEmpty(txtServerName.Text) || txtServerName.Text.Length<2) {
							if (string.IsNullOrEmpty(newAddress)) {
								licSrv.address = "localhost";
							}
							else
							{
								licSrv.address = newAddress;
							}
							ServerManagementURL = licSrv.ToString();
							m_AddressAndURLInSync = true;
						}
					} else {
						// If the URL does not parse or the name fails the character check, the URL
						// is reset to this default.
						LicenseServerAddress newLicSrv = LicenseConfigControl.GenerateLicSrvAddrFromURL("http://localhost:4004/fw");
						ServerManagementURL = newLicSrv.ToString();
						m_AddressAndURLInSync = true;
					}
				}
			}
		}

		/// <summary>
		/// Normalises the text to the form the parsed address produces, then stores it through
		/// ServerManagementURL so the link and last valid URL follow. After that the link view
		/// comes back.
		/// </summary>
		private void txtMngntURL_Leave(object sender, System.EventArgs e) {
			LicenseServerAddress licSrv = GenerateLicSrvAddrFromURL(txtMngntURL.Text);
			if (licSrv != null && licSrv.ToString() != txtMngntURL.Text) {
				txtMngntURL.Text = licSrv.ToString();
			}
			ServerManagementURL = txtMngntURL.Text;

			txtMngntURL.Visible = false;
			llURL.Visible = true;
			bEditURL.Enabled = true;

			if (m_ParentPropertyPage.Destroyed == false && m_ParentPropertyPage.Initialized == true) {
				m_ParentPropertyPage.Dirty = true;
				m_AddressAndURLInSync = AreInSync(ServerAddress, ServerManagementURL);
			}
		}

		/// <summary>
		/// Swaps the link for the editable box; txtMngntURL_Leave swaps them back.
		/// </summary>
		private void bEditURL_Click(object sender, System.EventArgs e) {
			((Control)sender).Enabled = false;
			llURL.Visible = false;
			txtMngntURL.Visible = true;
			txtMngntURL.Focus();
		}

		private void txtMngntURL_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (m_ParentPropertyPage.Destroyed == false && m_ParentPropertyPage.Initialized == true) {
				m_ParentPropertyPage.Dirty = true;
			}
		}

		private void txtServerPort_TextChanged(object sender, System.EventArgs e) {
			if (m_ParentPropertyPage.Destroyed == false) {
				if (m_ParentPropertyPage.Initialized == true) {
				}
			}
		}

		private void txtMngntURL_TextChanged(object sender, System.EventArgs e) {
			if (m_ParentPropertyPage.Destroyed == false) {
				if (m_ParentPropertyPage.Initialized == true) {
				}
			}
		}

		private void txtServerName_Leave(object sender, System.EventArgs e) {
			// An emptied address is restored from the host of the last valid URL.
			if (string.IsNullOrEmpty(txtServerName.Text)) {
				LicenseServerAddress licSrv = GenerateLicSrvAddrFromURL(m_LastValidURL);
				if (licSrv != null) {
					ServerAddress = licSrv.address;
				}
			}
		}

		private void txtServerName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Blocks the same characters txtURL_TextChanged strips; any other key marks the page
			// dirty.
			if (e.KeyChar != '/' && e.KeyChar != '\\' && e.KeyChar != ' ') {
				m_ParentPropertyPage.Dirty = true;
			} else {
				e.Handled = true;
			}
		}

		private void txtServerPort_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Only digits and control keys such as Backspace reach the box; pasted text still goes
			// through, and CheckValues catches it.
			if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) {
				e.Handled = true;
			} else {
				m_ParentPropertyPage.Dirty = true;
				e.Handled = false;
			}
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute()]
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					DisposeComponents();
				}
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
