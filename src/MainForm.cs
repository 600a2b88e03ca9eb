/*
 * Presents a small window for choosing the HackFlags DWORD under the HKLM P3 Parameters key. The
 * constructor reads the value and checks the matching radio button. saveButtonActive writes the
 * choice, or deletes the value for the delete option. Dispose compares the buttons with the last
 * saved value, offers to save, and shows a restart notice when the stored value differs from the
 * one read at startup.
 */
namespace HackFlagController
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RadioButton flagNoneButton;
		private System.Windows.Forms.Button buttonAccept;
		private System.Windows.Forms.RadioButton flagButton0;
		private System.Windows.Forms.RadioButton flagButton1;
		private System.Windows.Forms.RadioButton flagButton2;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.Button buttonAbout;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the value last read or saved, so that Dispose can tell whether the buttons hold
		/// unsaved changes.
		/// </summary>
		private int		acceptFlag = 0;
		/// <summary>
		/// Holds the value read at startup; a restart notice is shown only when the value saved at
		/// the end differs from it.
		/// </summary>
		private int		beforeFlag = 0;
		private String	progName = "HackFlags簡易設定ツール";

		public MainForm()
		{
		//
		// Windows フォーム デザイナ サポートに必要です。
		//
		InitializeComponent();
		
			// The delete option stays checked whenever the switch below matches no case, for
			// example when the stored value is 3 or 5.
			flagNoneButton.Checked = true;
			acceptFlag = 153;
			int Value = 153;
			Microsoft.Win32.RegistryKey RegKey = null;
			RegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				@"SYSTEM\CurrentControlSet\Services\P3\Parameters", false);
			// A missing key is treated as 3, the same code that getButtonActive returns for the
			// delete option.
			if(RegKey == null) {
				flagNoneButton.Checked = true;
				Value = 3;
			} else {
				Value = (int)RegKey.GetValue("HackFlags", 3);
				switch(Value) {
					case 0:
						flagButton0.Checked = true;
						break;
					case 1:
						flagButton1.Checked = true;
						break;
					case 2:
						flagButton2.Checked = true;
						break;
				}
				RegKey.Close();
			}
			// With a stored value of 5, acceptFlag becomes 5 while getButtonActive returns 3, so
			// closing the window asks to save even though nothing was touched.
			acceptFlag = Value;
			beforeFlag = Value;
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			int	chkFlag = getButtonActive();
			// The buttons are compared with acceptFlag rather than beforeFlag, so a choice that
			// was already applied does not trigger this prompt.
			if (acceptFlag != chkFlag) {
				DialogResult	resFlag = MessageBox.Show("値が変更されています。\n保存しますか？",
					progName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				switch(resFlag) {
					case DialogResult.No:
						break;
					case DialogResult.Yes:
						acceptFlag = saveButtonActive();
						break;
					case DialogResult.Cancel:
						// Cancel leaves Dispose here, before the components and the base form are
						// disposed.
						return;
				}
			}
			if (beforeFlag != acceptFlag) {
				MessageBox.Show("レジストリが変更されました。\n再起動するまで設定内容は有効になりません。",
				progName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.flagButton2 = new System.Windows.Forms.RadioButton();
			this.flagButton0 = new System.Windows.Forms.RadioButton();
			this.flagNoneButton = new System.Windows.Forms.RadioButton();
			this.buttonAccept = new System.Windows.Forms.Button();
			this.flagButton1 = new System.Windows.Forms.RadioButton();
			this.buttonExit = new System.Windows.Forms.Button();
			this.buttonAbout = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// flagButton2
			// 
			this.flagButton2.Location = new System.Drawing.Point(8, 56);
			this.flagButton2.Name = "flagButton2";
			this.flagButton2.Size = new System.Drawing.Size(160, 24);
			this.flagButton2.TabIndex = 0;
			this.flagButton2.Text = "WinXP＋ACPI2.0で制御";
			// 
			// flagButton0
			// 
			this.flagButton0.Location = new System.Drawing.Point(8, 8);
			this.flagButton0.Name = "flagButton0";
			this.flagButton0.Size = new System.Drawing.Size(160, 24);
			this.flagButton0.TabIndex = 1;
			this.flagButton0.Text = "OSでは制御しない";
			// 
			// flagNoneButton
			// 
			this.flagNoneButton.Location = new System.Drawing.Point(8, 88);
			this.flagNoneButton.Name = "flagNoneButton";
			this.flagNoneButton.TabIndex = 2;
			this.flagNoneButton.Text = "キー削除";
			// 
			// buttonAccept
			// 
			this.buttonAccept.Location = new System.Drawing.Point(16, 128);
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.TabIndex = 3;
			this.buttonAccept.Text = "適用";
			this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
			// 
			// flagButton1
			// 
			this.flagButton1.Location = new System.Drawing.Point(8, 32);
			this.flagButton1.Name = "flagButton1";
			this.flagButton1.Size = new System.Drawing.Size(240, 24);
			this.flagButton1.TabIndex = 4;
			this.flagButton1.Text = "従来からのSpeedStep互換 (MS推奨値)";
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(104, 128);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.TabIndex = 5;
			this.buttonExit.Text = "終了";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// buttonAbout
			// 
			this.buttonAbout.Location = new System.Drawing.Point(192, 128);
			this.buttonAbout.Name = "buttonAbout";
			this.buttonAbout.Size = new System.Drawing.Size(48, 23);
			this.buttonAbout.TabIndex = 6;
			this.buttonAbout.Text = "About";
			this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(258, 167);
			this.Controls.Add(this.buttonAbout);
			this.Controls.Add(this.buttonExit);
			this.Controls.Add(this.flagButton1);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.flagNoneButton);
			this.Controls.Add(this.flagButton0);
			this.Controls.Add(this.flagButton2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "HackFlags簡易設定ツール";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		private void buttonAccept_Click(object sender, System.EventArgs e)
		{
			saveButtonActive();
		}

		/// <summary>
		/// Maps the checked button to a code from 0 to 3, checking the buttons in order; 255 means
		/// no button is checked.
		/// </summary>
		private int getButtonActive()
		{
			int Active;
			Active = 255;
			if (flagButton0.Checked) {
				Active = 0;
			} else if (flagButton1.Checked) {
				Active = 1;
			} else if (flagButton2.Checked) {
				Active = 2;
			} else if (flagNoneButton.Checked) {
				Active = 3;
			}
			return Active;
		}

		private int saveButtonActive()
		{
			int Value = getButtonActive();
			// acceptFlag is updated here, which is why the click handler can ignore the return
			// value.
			acceptFlag = Value;
			Microsoft.Win32.RegistryKey RegKey = null;
			switch(Value) {
				case 0:
				case 1:
				case 2:
					RegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(
						@"SYSTEM\CurrentControlSet\Services\P3\Parameters");
					RegKey.SetValue("HackFlags", Value);
					RegKey.Close();
					break;
				// Code 3, and 255 when no button is checked, both remove the value; passing false
				// avoids an exception when the value is already absent.
				default:
					RegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
						@"SYSTEM\CurrentControlSet\Services\P3\Parameters", true);
					if (RegKey != null) {
						RegKey.DeleteValue("HackFlags", false);
						RegKey.Close();
					}
					break;
			}
			MessageBox.Show("値を保存しました。", progName,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			return Value;
		}
		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			// Calls Dispose directly, so the save prompt and restart notice in Dispose run from
			// this button.
			Dispose();
		}

		private void buttonAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(progName+"\nVersion " +
				System.Reflection.Assembly.GetExecutingAssembly().GetName().Version+
				"\n\n【注意】\nこのプログラムを使用した際の\nいかなる事態に対しても、\n"+
				"作者は責任を負いません。\n自己責任の下、ご利用ください。",
				"About", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
