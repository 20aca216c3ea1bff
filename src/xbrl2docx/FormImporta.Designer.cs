namespace xbrl2docx {

  partial class FormImporta {

    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {

      if (disposing && (components != null)) {

        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {

      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImporta));
      this.mainLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // mainLabel
      // 
      this.mainLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.mainLabel.Location = new System.Drawing.Point(12, 6);
      this.mainLabel.Name = "mainLabel";
      this.mainLabel.Size = new System.Drawing.Size(611, 28);
      this.mainLabel.TabIndex = 0;
      this.mainLabel.Text = "label1";
      this.mainLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // FormImporta
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(635, 40);
      this.Controls.Add(this.mainLabel);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(4);
      this.MaximizeBox = false;
      this.MaximumSize = new System.Drawing.Size(651, 84);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(651, 84);
      this.Name = "FormImporta";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "FormImporta";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.Shown += new System.EventHandler(this.FormImporta_Shown);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.Label mainLabel;
  }
}
