namespace TelbeNix
{
    partial class ImageViewer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnl_Header = new System.Windows.Forms.Panel();
            this.btn_Print = new global::PelriDor.TzButton();
            this.btn_Minus = new global::PelriDor.TzButton();
            this.btn_Plus = new global::PelriDor.TzButton();
            this.tb_Page = new System.Windows.Forms.TextBox();
            this.btn_Next = new global::PelriDor.TzButton();
            this.btn_Prev = new global::PelriDor.TzButton();
            this.pnl_Image = new System.Windows.Forms.Panel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.pnl_Header.SuspendLayout();
            this.pnl_Image.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pnl_Header
            // 
            this.pnl_Header.Controls.Add(this.btn_Print);
            this.pnl_Header.Controls.Add(this.btn_Minus);
            this.pnl_Header.Controls.Add(this.btn_Plus);
            this.pnl_Header.Controls.Add(this.tb_Page);
            this.pnl_Header.Controls.Add(this.btn_Next);
            this.pnl_Header.Controls.Add(this.btn_Prev);
            this.pnl_Header.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_Header.Location = new System.Drawing.Point(0, 0);
            this.pnl_Header.Name = "pnl_Header";
            this.pnl_Header.Size = new System.Drawing.Size(383, 40);
            this.pnl_Header.TabIndex = 0;
            // 
            // btn_Print
            // 
            this.btn_Print.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Print.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Print.Image = global::TelbeNix.Properties.Resources.print;
            this.btn_Print.Location = new System.Drawing.Point(346, 4);
            this.btn_Print.Name = "btn_Print";
            this.btn_Print.Size = new System.Drawing.Size(32, 32);
            this.btn_Print.TabIndex = 12;
            this.btn_Print.TextID = 0;
            this.btn_Print.TooltipText = "";
            this.btn_Print.UseVisualStyleBackColor = true;
            this.btn_Print.Click += new System.EventHandler(this.btn_Print_Click);
            // 
            // btn_Minus
            // 
            this.btn_Minus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Minus.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Minus.Image = global::TelbeNix.Properties.Resources.Zoom_out;
            this.btn_Minus.Location = new System.Drawing.Point(312, 4);
            this.btn_Minus.Name = "btn_Minus";
            this.btn_Minus.Size = new System.Drawing.Size(32, 32);
            this.btn_Minus.TabIndex = 11;
            this.btn_Minus.TextID = 0;
            this.btn_Minus.TooltipText = "";
            this.btn_Minus.UseVisualStyleBackColor = true;
            this.btn_Minus.Click += new System.EventHandler(this.btn_Minus_Click);
            // 
            // btn_Plus
            // 
            this.btn_Plus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Plus.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Plus.Image = global::TelbeNix.Properties.Resources.Zoom_in;
            this.btn_Plus.Location = new System.Drawing.Point(278, 4);
            this.btn_Plus.Name = "btn_Plus";
            this.btn_Plus.Size = new System.Drawing.Size(32, 32);
            this.btn_Plus.TabIndex = 10;
            this.btn_Plus.TextID = 0;
            this.btn_Plus.TooltipText = "";
            this.btn_Plus.UseVisualStyleBackColor = true;
            this.btn_Plus.Click += new System.EventHandler(this.btn_Plus_Click);
            // 
            // tb_Page
            // 
            this.tb_Page.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tb_Page.Location = new System.Drawing.Point(40, 7);
            this.tb_Page.Name = "tb_Page";
            this.tb_Page.ReadOnly = true;
            this.tb_Page.Size = new System.Drawing.Size(40, 26);
            this.tb_Page.TabIndex = 9;
            this.tb_Page.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btn_Next
            // 
            this.btn_Next.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Next.Location = new System.Drawing.Point(84, 4);
            this.btn_Next.Name = "btn_Next";
            this.btn_Next.Size = new System.Drawing.Size(32, 32);
            this.btn_Next.TabIndex = 8;
            this.btn_Next.Text = ">";
            this.btn_Next.TextID = 0;
            this.btn_Next.TooltipText = "";
            this.btn_Next.UseVisualStyleBackColor = true;
            this.btn_Next.Click += new System.EventHandler(this.btn_Next_Click);
            // 
            // btn_Prev
            // 
            this.btn_Prev.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Prev.Location = new System.Drawing.Point(4, 4);
            this.btn_Prev.Name = "btn_Prev";
            this.btn_Prev.Size = new System.Drawing.Size(32, 32);
            this.btn_Prev.TabIndex = 7;
            this.btn_Prev.Text = "<";
            this.btn_Prev.TextID = 0;
            this.btn_Prev.TooltipText = "";
            this.btn_Prev.UseVisualStyleBackColor = true;
            this.btn_Prev.Click += new System.EventHandler(this.btn_Prev_Click);
            // 
            // pnl_Image
            // 
            this.pnl_Image.AutoScroll = true;
            this.pnl_Image.Controls.Add(this.pictureBox);
            this.pnl_Image.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Image.Location = new System.Drawing.Point(0, 40);
            this.pnl_Image.Name = "pnl_Image";
            this.pnl_Image.Size = new System.Drawing.Size(383, 222);
            this.pnl_Image.TabIndex = 2;
            this.pnl_Image.Resize += new System.EventHandler(this.pnl_Image_Resize);
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(383, 222);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox.MouseEnter += new System.EventHandler(this.pictureBox_MouseEnter);
            this.pictureBox.MouseLeave += new System.EventHandler(this.pictureBox_MouseLeave);
            this.pictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseMove);
            this.pictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            // 
            // ImageViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnl_Image);
            this.Controls.Add(this.pnl_Header);
            this.Name = "ImageViewer";
            this.Size = new System.Drawing.Size(383, 262);
            this.pnl_Header.ResumeLayout(false);
            this.pnl_Header.PerformLayout();
            this.pnl_Image.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnl_Header;
        private System.Windows.Forms.Panel pnl_Image;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.TextBox tb_Page;
        private PelriDor.TzButton btn_Next;
        private PelriDor.TzButton btn_Prev;
        private PelriDor.TzButton btn_Minus;
        private PelriDor.TzButton btn_Plus;
        private PelriDor.TzButton btn_Print;
    }
}
