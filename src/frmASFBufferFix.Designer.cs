namespace ASFBufferFix
{
	partial class frmASFBufferFix
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblHelp = new System.Windows.Forms.Label();
			this.mainContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mainContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblHelp
			// 
			this.lblHelp.AutoSize = true;
			this.lblHelp.Location = new System.Drawing.Point(31, 24);
			this.lblHelp.Name = "lblHelp";
			this.lblHelp.Size = new System.Drawing.Size(159, 13);
			this.lblHelp.TabIndex = 1;
			this.lblHelp.Text = "Drop ASF/WMV files here to fix.";
			// 
			// mainContextMenu
			// 
			this.mainContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
			this.mainContextMenu.Name = "mainContextMenu";
			this.mainContextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.mainContextMenu.ShowImageMargin = false;
			this.mainContextMenu.ShowItemToolTips = false;
			this.mainContextMenu.Size = new System.Drawing.Size(72, 26);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.ShowShortcutKeys = false;
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(71, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// frmASFBufferFix
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(220, 61);
			this.ContextMenuStrip = this.mainContextMenu;
			this.Controls.Add(this.lblHelp);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "frmASFBufferFix";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ASF Buffer Fix";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.frmASFBufferFix_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.frmASFBufferFix_DragEnter);
			this.mainContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblHelp;
		private System.Windows.Forms.ContextMenuStrip mainContextMenu;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
	}
}
