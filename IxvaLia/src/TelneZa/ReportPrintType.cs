/*
 * Lists report output formats with implicit values, from Pdf at 0 through Preview at 21.
 */
using System.Web;

namespace IxvaLia.TelneZa {
    public enum ReportPrintType {
        Pdf, Html, Rtf, Bitmap, MetaFile, Tiff, MultiTiff, Jpeg, Png, Xls, Xlsx, Docx, Xps, Mhtml, Xhtml, Svg, Jqm, Xml, Text, TextLayout, Tty, Preview
    }


}
