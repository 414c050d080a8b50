/*
 * Shows a small fixed-size window with a fixed message and a hidden status label that reports
 * update progress. The caller first passes the whole updater array to SetFileInfos, then calls
 * SetFileStep with each file index. SetFileStep reads that stored array, so SetFileInfos has to be
 * called first. The two delegate types match these methods so that another thread can run them on
 * the form's thread through Invoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using SmartShellSupport;

namespace SmartShell
{
	/// <summary>
	/// Splash screen showing the progress of the file update.
	/// </summary>
	public class FormSplash : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		private System.Windows.Forms.Label _labelStatus;
		private System.Windows.Forms.Label label1;

		private SmartFileUpdater[] _allUpdaterInfos;

		public delegate void SetFileInfosDelegate( SmartFileUpdater[] fileInfos);
		public delegate void SetFileStepDelegate( int fileIndex);

		public FormSplash()
		{
			// Required designer variables.
			InitializeComponent();
		}
		public void SetFileInfos( SmartFileUpdater[] fileInfos)
		{
			_allUpdaterInfos = fileInfos;
		}

		public void SetFileStep( int fileIndex)
		{
			// An index at or past the end blanks the status text and skips the size totals.
			if ( fileIndex >= _allUpdaterInfos.Length)
			{
				_labelStatus.Text = "";
				return;
			}

			long totalFilesSize = 0;
			long leftFilesSize = 0;
			int i = 0;
			foreach ( SmartFileUpdater fileInfo in _allUpdaterInfos)
			{
				// The post-increment compares each file's position with fileIndex, so files from
				// fileIndex onward count as left. For example, sizes 2048, 4096 and 8192 bytes
				// with fileIndex 1 give left 12288 and total 14336.
				if ( fileIndex <= i++)
					leftFilesSize += fileInfo.FileInfo.FileSize;
				totalFilesSize += fileInfo.FileInfo.FileSize;
			}				

			// The Tag keeps the unfilled template, so each call starts from the placeholders and
			// not from the previous step's text.
			_labelStatus.Text = _labelStatus.Tag.ToString();
			_labelStatus.Text = _labelStatus.Text.Replace( "{0}", ( _allUpdaterInfos.Length - fileIndex).ToString() );
			// Integer division truncates: 12288 bytes shows as 12 KB, and anything under 1024
			// bytes shows as 0 KB.
			_labelStatus.Text = _labelStatus.Text.Replace( "{1}", ( leftFilesSize / 1024).ToString() + " KB" );
			_labelStatus.Text = _labelStatus.Text.Replace( "{2}", ( _allUpdaterInfos.Length ).ToString() );
			_labelStatus.Text = _labelStatus.Text.Replace( "{3}", ( totalFilesSize / 1024).ToString() + " KB" );
			
			// The label starts hidden, so the first step shows it, and Refresh repaints it at
			// once.
			_labelStatus.Show();
			_labelStatus.Refresh();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSplash));
			this._labelStatus = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _labelStatus
			// 
			this._labelStatus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._labelStatus.Location = new System.Drawing.Point(32, 28);
			this._labelStatus.Name = "_labelStatus";
			this._labelStatus.Size = new System.Drawing.Size(264, 23);
			this._labelStatus.TabIndex = 1;
			this._labelStatus.Tag = "File(s) left : {0} of {2} ({1} of {3})";
			this._labelStatus.Text = "File(s) left : {0} of {2} ({1} of {3})";
			this._labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._labelStatus.Visible = false;
			// 
			// label1
			// 
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.Location = new System.Drawing.Point(24, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 23);
			this.label1.TabIndex = 2;
			this.label1.Tag = "";
			this.label1.Text = "Synchronizing application with server, please wait.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// FormSplash
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(238)), ((System.Byte)(238)), ((System.Byte)(232)));
			this.ClientSize = new System.Drawing.Size(330, 60);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._labelStatus);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormSplash";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SmartShell is starting the application";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
