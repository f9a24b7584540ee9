/*
 * Shows one page of an image at a time in a scrolling panel, with page stepping, zoom, drag
 * panning and printing. A TzImageHelper holds the file path and the current page. LoadImage,
 * btn_Next_Click and btn_Prev_Click each dispose the shown bitmap through DoneImage, put the
 * helper's bitmap in the picture box, and call RefreshState to update the page controls. Zoom
 * resizes the picture box inside the auto-scrolling panel, so growing it brings up scroll bars,
 * which the mouse handlers move while a button is held. Printing fetches the current page from the
 * helper and scales it into the page margins.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TelbeNix.Properties;
using PelriDor;

namespace TelbeNix
{
    /// <summary>
    /// Pregled slike u vidu jedne strane
    /// </summary>
    public partial class ImageViewer : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Last panel size handled by pnl_Image_Resize; it starts empty, so the first resize to a
        /// real size always resets the picture box.
        /// </summary>
        private Size size_panelOld = Size.Empty;
        /// <summary>
        /// Pointer position at the previous drag step, in screen coordinates, because the picture
        /// box itself moves as the panel scrolls.
        /// </summary>
        private Point pointScreen = Point.Empty;
        /// <summary>
        /// True from a mouse press until the button is released or the pointer leaves the picture
        /// box.
        /// </summary>
        private bool isMoving = false;
        TzImageHelper helper = new TzImageHelper();
        #endregion

        #region Ctors and Overrides

        public ImageViewer()
        {
            InitializeComponent();

            this.btn_Next.TextID = 305019;
            this.btn_Prev.TextID = 305020;

            // Subscribe.
            this.pictureBox.MouseWheel += new MouseEventHandler(pictureBox_MouseWheel);
            this.pictureBox.Cursor = Cursors.SizeAll;

            // Runs before any image is loaded, so the paging controls are hidden unless the helper
            // reports more than one page.
            RefreshState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The picture box does not dispose its image by itself, so the shown bitmap is
            // released here.
            DoneImage();
            base.Dispose(disposing);
        }

        #endregion

        #region  Public Methods

        /// <summary>
        /// Ucitava sliku
        /// </summary>
        /// <param name="path"></param>
        public void LoadImage(String path)
        {
            DoneImage();
            helper.FilePath = path;
            // Page 0 is the first page of the new file.
            pictureBox.Image = helper.GetBitmap(0);
            RefreshState();
        }

        #endregion

        #region Private Methods

        void Zoom(bool zoom)
        {
            // Each step changes both sides by a quarter of the current size, truncated: 400x300
            // grows to 500x375 and shrinks to 300x225. The steps are not inverses, so 500 shrinks
            // to 375, not 400.
            double rate = 0.25;
            int addW = (int)(pictureBox.Width * rate);
            int addH = (int)(pictureBox.Height * rate);
            if (!zoom)
            {
                addW *= -1;
                addH *= -1;
            }

            int newW = pictureBox.Width + addW;
            int newH = pictureBox.Height + addH;

            // Shrinking needs both new sides above 100; growing needs both below ten times the
            // control's size. Otherwise the size stays as it is.
            if ((!zoom && newW > 100 && newH > 100) || (zoom && newH < this.Height * 10 && newW < this.Width * 10))
            {
                pictureBox.Size = new Size(newW, newH);
            }
        }

        /// <summary>
        /// Osvezava stanje kontrola u zavisnosti od ucitane slike
        /// </summary>
        void RefreshState()
        {
            bool hasMore = helper.TotalPages > 1;
            btn_Next.Visible = hasMore;
            btn_Prev.Visible = hasMore;

            tb_Page.Visible = hasMore;
            // CurrentPage is zero-based, so the second of five pages shows "2/5".
            tb_Page.Text = (helper.CurrentPage + 1) + "/" + helper.TotalPages;
        }

        /// <summary>
        /// Oslobadja resurse
        /// </summary>
        void DoneImage()
        {
            // Does nothing when no image is shown, so it can run before the first load or twice in
            // a row.
            if (pictureBox.Image != null)
            {
                pictureBox.Image.Dispose();
                pictureBox.Image = null;
            }
        }

        #endregion

        #region Event Handlers

        private void btn_Next_Click(object sender, EventArgs e)
        {
            DoneImage();
            pictureBox.Image = helper.NextBitmap();
            RefreshState();
        }

        private void btn_Prev_Click(object sender, EventArgs e)
        {
            DoneImage();
            pictureBox.Image = helper.PrevBitmap();
            RefreshState();
        }

        private void pnl_Image_Resize(object sender, EventArgs e)
        {
            // Only a real size change acts. It fits the picture box to the panel again, discarding
            // any zoom and scroll offset.
            if (pnl_Image.Size != size_panelOld)
            {
                pictureBox.Location = new Point(0, 0);
                pictureBox.Size = pnl_Image.Size;
                size_panelOld = pnl_Image.Size;
            }
        }

        private void pictureBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // A positive delta zooms in; zero or negative zooms out.
            if (e.Delta > 0)
            {
                btn_Plus_Click(sender, EventArgs.Empty);
            }
            else
            {
                btn_Minus_Click(sender, EventArgs.Empty);
            }
        }

        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            if (!pictureBox.Focused)
            {
                pictureBox.Focus();
            }
        }

        private void pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            isMoving = true;
            pointScreen = pictureBox.PointToScreen(e.Location);
        }

        private void pictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            isMoving = false;
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            isMoving = false;
        }

        private void pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMoving)
            {
                Point newPoint = pictureBox.PointToScreen(e.Location);

                // Dragging pans only while at least one scroll bar is shown.
                if (pnl_Image.HorizontalScroll.Visible || pnl_Image.VerticalScroll.Visible)
                {
                    if (newPoint != pointScreen)
                    {
                        Point offsetPogint = new Point(newPoint.X - pointScreen.X, newPoint.Y - pointScreen.Y);
                        if (pnl_Image.HorizontalScroll.Visible)
                        {
                            // The offset is subtracted so the image follows the pointer. The
                            // result is clamped between Minimum and Maximum minus LargeChange, the
                            // highest value that can be scrolled to: with Maximum 1000 and
                            // LargeChange 300, the cap is 700.
                            int val = pnl_Image.HorizontalScroll.Value - offsetPogint.X;
                            pnl_Image.HorizontalScroll.Value =
                                val < pnl_Image.HorizontalScroll.Minimum ?
                                pnl_Image.HorizontalScroll.Minimum : val > pnl_Image.HorizontalScroll.Maximum - pnl_Image.HorizontalScroll.LargeChange ?
                                pnl_Image.HorizontalScroll.Maximum - pnl_Image.HorizontalScroll.LargeChange : val;
                        }
                        if (pnl_Image.VerticalScroll.Visible)
                        {
                            int val = pnl_Image.VerticalScroll.Value - offsetPogint.Y;
                            pnl_Image.VerticalScroll.Value =
                                val < pnl_Image.VerticalScroll.Minimum ?
                                pnl_Image.VerticalScroll.Minimum : val > pnl_Image.VerticalScroll.Maximum - pnl_Image.VerticalScroll.LargeChange ?
                                pnl_Image.VerticalScroll.Maximum - pnl_Image.VerticalScroll.LargeChange : val;
                        }

                        // Updated only after a move, so each offset covers one step rather than
                        // the whole drag.
                        pointScreen = newPoint;
                    }
                }
            }
        }

        private void btn_Plus_Click(object sender, EventArgs e)
        {
            Zoom(true);
        }

        private void btn_Minus_Click(object sender, EventArgs e)
        {
            Zoom(false);
        }

        private void btn_Print_Click(object sender, EventArgs e)
        {
            PrintDocument pd = new PrintDocument();
            int margin = 15;
            // Margins are in hundredths of an inch.
            pd.DefaultPageSettings.Margins = new Margins(margin, margin, margin, margin);
            pd.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);

            using (var previewDialog = new PrintPreviewDialog())
            {
                Form form = FindForm();
                previewDialog.MinimumSize = new Size(640, 480);
                // The preview starts at the host form's client size, no smaller than 640x480, and
                // then opens maximized.
                previewDialog.ClientSize = new Size(form.ClientSize.Width, form.ClientSize.Height);
                previewDialog.WindowState = FormWindowState.Maximized;

                previewDialog.Document = pd;
                previewDialog.ShowDialog(form);
            }
            pd.Dispose();
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The using block disposes the bitmap after drawing. When the helper returns null,
            // nothing is drawn.
            using (var bitmap = helper.CurrBitmap())
            {
                if (bitmap == null)
                {
                    return;
                }

                var rect = e.MarginBounds;

                // Fits the image into the margin bounds while keeping its aspect ratio. For a
                // 2000x1000 bitmap in 800x1000 bounds, 2.0 exceeds 0.8, so the height becomes
                // 1000/2000*800 = 400. The 800x400 image is drawn at the top left of the margins.
                if ((double)bitmap.Width / (double)bitmap.Height > (double)rect.Width / (double)rect.Height)
                {
                    rect.Height = (int)((double)bitmap.Height / (double)bitmap.Width * rect.Width);
                }
                else
                {
                    rect.Width = (int)((double)bitmap.Width / (double)bitmap.Height * rect.Height);
                }

                e.Graphics.DrawImage(bitmap, rect);
            }
        }
        #endregion
    }
}
