/*
 * Shows a captcha image read from captcha.jpg in the executable's directory and collects the typed
 * answer. On load the image is placed in the picture box and the text box gets focus. The OK menu
 * item just closes the form, and CaptchaResp then returns the trimmed text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace SiriusWM5 {
	public class frmCaptcha : System.Windows.Forms.Form {
		private System.Windows.Forms.PictureBox pbCaptcha;
		private System.Windows.Forms.MenuItem mnuOK;
		private System.Windows.Forms.TextBox txtCaptcha;
		private System.Windows.Forms.MainMenu mnuMain;

		public frmCaptcha() {

			InitializeComponent();


		}

		protected override void Dispose(bool disposing) {
			// The form owns the loaded bitmap, so it is released here; the null check covers a
			// form disposed before Load ran.
			if (disposing && (pbCaptcha.Image != null)) {
				pbCaptcha.Image.Dispose();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuOK = new System.Windows.Forms.MenuItem();
			this.pbCaptcha = new System.Windows.Forms.PictureBox();
			this.txtCaptcha = new System.Windows.Forms.TextBox();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuOK);
			// 
			// mnuOK
			// 
			this.mnuOK.Text = "OK";
			this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
			// 
			// pbCaptcha
			// 
			this.pbCaptcha.Location = new System.Drawing.Point(10, 10);
			this.pbCaptcha.Size = new System.Drawing.Size(154, 64);
			this.pbCaptcha.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// txtCaptcha
			// 
			this.txtCaptcha.Location = new System.Drawing.Point(10, 153);
			this.txtCaptcha.Size = new System.Drawing.Size(154, 24);
			// 
			// frmCaptcha
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.pbCaptcha);
			this.Controls.Add(this.txtCaptcha);
			this.Menu = this.mnuMain;
			this.Text = "Enter Code";
			this.Resize += new System.EventHandler(this.frmCaptcha_Resize);
			this.Load += new System.EventHandler(this.frmCaptcha_Load);

		}
		#endregion

		public string CaptchaResp {
			get {return txtCaptcha.Text.Trim();}
		}

		private void mnuOK_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void frmCaptcha_Load(object sender, System.EventArgs e) {

			// The Bitmap constructor throws if captcha.jpg is missing, and GetAppPath supplies the
			// trailing separator.
			Bitmap bp = new Bitmap(GetAppPath() + "captcha.jpg");
			pbCaptcha.Image = bp;

			txtCaptcha.Focus();
			
		}

		private string GetAppPath() {
			// Path to this exe 
			Module [] arrModules = Assembly.GetExecutingAssembly().GetModules();
			// The directory of the first module's full path is taken as the executable's folder.
			string sPath = Path.GetDirectoryName(arrModules[0].FullyQualifiedName);
			// A trailing directory separator lets a file name be appended directly; an empty path
			// stays empty.
			if ((sPath != "") && (sPath[sPath.Length - 1] != Path.DirectorySeparatorChar)) {
				sPath += Path.DirectorySeparatorChar;
			}
			return sPath;
		}

		private void frmCaptcha_Resize(object sender, System.EventArgs e) {
			// This replaces the designer layout by putting the text box on top with the image 5
			// pixels below it.
			txtCaptcha.Top = 5;
			pbCaptcha.Top = txtCaptcha.Top + txtCaptcha.Height + 5;
			// The image keeps equal left and right margins: a form 176 wide with Left 10 gives a
			// width of 156.
			pbCaptcha.Width = this.Width - pbCaptcha.Left * 2;
			txtCaptcha.Width = pbCaptcha.Width;
		}
	}
}
