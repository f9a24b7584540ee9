/*
 * Extends the List & Label reporting classes with three pieces. A ListLabel subclass deletes, on
 * disposal, the sibling files that share the stem of a temporary project path. Static helpers map
 * an export target to a file extension and to a save-dialog filter string. A designer object draws
 * a document preview, either rendered from the document file or decoded from stored image bytes.
 * When the stored image's size no longer matches the area being drawn, it raises an event carrying
 * freshly rendered bytes, the report id, file name and link flag so a handler can store them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using combit.ListLabel21;
using IxtaVik;

namespace IxtaVik
{
    public class TzListLabel : ListLabel
    {
        /// <summary>
        /// Set by callers; with the empty default there is no dot, so Dispose deletes nothing.
        /// </summary>
        public string tempFilePath = string.Empty;
        /// <summary>
        /// Extensions are kept without dots because the stem built in Dispose already ends with the
        /// dot.
        /// </summary>
        private List<string> listExtensions = new List<string>("lbl|lst|ll|lsv|lbv|lbp|lsp".Split('|'));
        protected override void OnDrawPage(DrawPageEventArgs e)
        {
            base.OnDrawPage(e);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Base disposal runs first; a path containing no dot at all returns before any
            // deletion.
            if (tempFilePath.LastIndexOf(".") < 0)
            {
                return;
            }

            // The stem keeps the trailing dot, so "C:\tmp\rep.lst" gives "C:\tmp\rep." and then
            // "C:\tmp\rep.lbl", "C:\tmp\rep.lst" and so on, which includes the temporary file
            // itself.
            string tempFileStem = tempFilePath.Substring(0, tempFilePath.LastIndexOf(".") + 1);
            foreach (string listExtension in listExtensions)
            {
                TzUtils.DeleteFile(tempFileStem + listExtension, false);
            }
        }
    }

    public class TzListLabelUtils
    {
        /// <summary>
        /// Returns the extension with its leading dot; any target not listed returns an empty
        /// string.
        /// </summary>
        public static string GetExtension(LlExportTarget exportTarget)
        {
            string extension = string.Empty;
            switch (exportTarget)
            {
                case LlExportTarget.Pdf:
                    extension = ".pdf";
                    break;
                case LlExportTarget.Html:
                    extension = ".html";
                    break;
                case LlExportTarget.RtfAll:
                    extension = ".rtf";
                    break;
                case LlExportTarget.Bmp:
                    extension = ".bmp";
                    break;
                case LlExportTarget.TiffAll:
                    extension = ".tif";
                    break;
                case LlExportTarget.Jpeg:
                    extension = ".jpeg";
                    break;
                case LlExportTarget.Png:
                    extension = ".png";
                    break;
                case LlExportTarget.ExcelWithTable:
                    extension = ".xls";
                    break;
                case LlExportTarget.Excel2007WithTable:
                    extension = ".xlsx";
                    break;
                case LlExportTarget.XPS:
                    extension = ".xps";
                    break;
                case LlExportTarget.Mht:
                    extension = ".mhtml";
                    break;
                case LlExportTarget.Xhtml:
                    extension = ".xhtml";
                    break;
                case LlExportTarget.Xml:
                    extension = ".xml";
                    break;
                case LlExportTarget.Csv:
                    extension = ".csv";
                    break;
            }

            return extension;
        }

        /// <summary>
        /// Each result is a "label|pattern" pair in the format of a file dialog Filter; targets not
        /// listed return an empty string.
        /// </summary>
        public static string GetExtensionDescription(LlExportTarget exportTarget)
        {
            string description = string.Empty;
            switch (exportTarget)
            {
                case LlExportTarget.Pdf:
                    description = "PDF Files|*.PDF";
                    break;
                case LlExportTarget.Html:
                    description = "HTML Files|*.HTM";
                    break;
                case LlExportTarget.RtfAll:
                    description = "RTF Files|*.RTF";
                    break;
                case LlExportTarget.Bmp:
                    description = "BMP Files|*.BMP";
                    break;
                case LlExportTarget.TiffAll:
                    description = "Tiff Files|*.TIF";
                    break;
                case LlExportTarget.Jpeg:
                    description = "JPEG Files|*.JPEG";
                    break;
                case LlExportTarget.Png:
                    description = "PNG Files|*.PNG";
                    break;
                case LlExportTarget.ExcelWithTable:
                    description = "Excel Files|*.XLS";
                    break;
                case LlExportTarget.Excel2007WithTable:
                    description = "Excel Files|*.XLSX";
                    break;
                case LlExportTarget.XPS:
                    description = "XPS Files|*.XPS";
                    break;
                case LlExportTarget.Mht:
                    description = "MHTML Files|*.MHTML";
                    break;
                case LlExportTarget.Xhtml:
                    description = "XHTML Files|*.XHTML";
                    break;
                case LlExportTarget.Xml:
                    description = "XML Files|*.XML";
                    break;
                case LlExportTarget.Csv:
                    description = "Text CSV Files|*.CSV";
                    break;
            }

            return description;
        }
    }

    public class TzDesignerObject : DesignerObject
    {
        /// <summary>
        /// These four values are fixed at construction and are copied into the event arguments when
        /// a new image is produced.
        /// </summary>
        private string documentFileName = string.Empty;
        private bool documentIsLink = false;
        private byte[] documentImage = null;
        private Guid reportID = Guid.Empty;
        /// <summary>
        /// Raised only when stored image bytes were replaced by a bitmap re-rendered from the file.
        /// </summary>
        public event TzNeedSaveImageEventHandler OnNeedSaveImage;

        public TzDesignerObject(string documentFileName, bool documentIsLink, byte[] documentImage, Guid reportID) : base()
        {
            this.documentFileName = documentFileName;
            this.documentIsLink = documentIsLink;
            this.documentImage = documentImage;
            this.reportID = reportID;
        }

        protected override void OnDrawDesignerObject(DrawDesignerObjectEventArgs e)
        {
            // The clip rectangle is divided by this factor to get the bitmap size requested or
            // compared. For example, Twips uses 10, so a 2000x1000 clip asks for 200x100. Units
            // not listed keep 1.
            int scale = 1;
            switch (UnitSystem)
            {
                case LlUnits.TenthsMillimeter:
                    scale = 1;
                    break;
                case LlUnits.Twips:
                    scale = 10;
                    break;
                case LlUnits.Hundredths_1000Inch:
                    scale = 100;
                    break;
                case LlUnits.Millimeter:
                    scale = 10;
                    break;
                case LlUnits.Inch:
                    scale = 100;
                    break;
            }

            // Checked once and used both for the linked case and to decide whether a stale stored
            // image can be re-rendered.
            bool exist = File.Exists(documentFileName);
            System.Drawing.Image img = null;
            try
            {
                // For a link, or when no bytes are stored, the file is the only source. If it is
                // missing, a localized message is shown and the method returns without drawing or
                // calling the base.
                if (documentIsLink || documentImage == null)
                {
                    if (!exist)
                    {
                        MessageBox.Show(TzLocalization.CreateText(91013, "Document not found {0}", documentFileName), TzLocalization.CreateText(500010, "Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }

                    img = TzOleDialog.GetOleBitmapFromFile(e.ClipRectangle.Width / scale, e.ClipRectangle.Height / scale, documentFileName);
                }
                else
                {
                    // A Bitmap built from a stream needs that stream to stay open, so it is copied
                    // into an independent Bitmap before the stream and the decoded image are
                    // disposed.
                    using (MemoryStream ms = new MemoryStream(documentImage))
                    {
                        using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(ms))
                        {
                            img = new System.Drawing.Bitmap(decoded);
                        }
                        // Re-renders only when the stored size differs from the scaled clip size
                        // and the file exists. Example: stored 200x100, clip 2000x1000 in tenths
                        // of a millimetre gives scale 1 and 2000x1000, so it re-renders. Without
                        // the file, the stale image is drawn stretched instead.
                        if ((img.Height != (e.ClipRectangle.Height / scale) || img.Width != (e.ClipRectangle.Width / scale)) && exist)
                        {
                            img.Dispose();
                            img = TzOleDialog.GetOleBitmapFromFile(e.ClipRectangle.Width / scale, e.ClipRectangle.Height / scale, documentFileName);
                            if (OnNeedSaveImage != null)
                            {
                                TzNeedSaveImageEventArgs eventArgs = new TzNeedSaveImageEventArgs();
                                eventArgs.reportID = this.reportID;
                                eventArgs.documentFileName = this.documentFileName;
                                eventArgs.documentIsLink = this.documentIsLink;
                                using (MemoryStream msimg = new MemoryStream())
                                {
                                    // The new bitmap is encoded as BMP and the bytes are copied
                                    // out with ToArray, so they outlive the stream when the
                                    // handler receives them.
                                    img.Save(msimg, System.Drawing.Imaging.ImageFormat.Bmp);
                                    eventArgs.documentImage = msimg.ToArray();
                                }

                                OnNeedSaveImage(eventArgs);
                            }
                        }
                    }
                }

                // DrawImage into the clip rectangle scales the bitmap to fill it, using bicubic
                // smoothing.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                e.Graphics.DrawImage(img, e.ClipRectangle);
            }
            finally
            {
                // Disposes whichever bitmap was assigned last, on every exit path including the
                // missing-file return.
                if (img != null)
                {
                    img.Dispose();
                    img = null;
                }
            }

            // Reached only after a draw, not after the missing-file return.
            base.OnDrawDesignerObject(e);
        }
    }

    /// <summary>
    /// Public fields mirror the designer object's state plus the newly rendered image bytes.
    /// </summary>
    public class TzNeedSaveImageEventArgs :System.EventArgs
    {
        public string documentFileName = string.Empty;
        public bool documentIsLink = false;
        public Byte[] documentImage = null;
        public Guid reportID = Guid.Empty;
    }
}
