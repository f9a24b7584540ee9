/*
 * Supplies the document report and the document template report, which share one base class. That
 * base adds a file path, an image and a link flag to the filter, and replaces the data member with
 * an empty table instead of running the base query.
 */
namespace JalraRex
{
  using System;
  using System.Data;
  using IxtaVik;
  
  internal abstract class TzDocumentBaseReport : TzReportBase
  {
    internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
    {
      TzCommandError TZ_Error = base.CreateFilter(TZ_CI);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      m_reportFilter.Columns.Add("filePath", typeof(System.String));
      m_reportFilter.Columns.Add("image", typeof(Byte[]));
      m_reportFilter.Columns.Add("isLink", typeof(System.Boolean));

      // filePath starts as an empty string and isLink as false; image is not assigned here.
      FilterRow["isLink"] = false;
      FilterRow["filePath"] = String.Empty;

      return TzCommandError.None;
    }

    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      // The base GetDataMember is not called, so no data is loaded and the report gets a
      // column-less table named "Empty".
      m_dataMember = new DataTable("Empty");

      return TzCommandError.None;
    }

  }


  internal class TzDocumentTemplateReport : TzDocumentBaseReport
  {
    internal override TzReportType Type { get { return TzReportType.DocumentTemplate; } }
    /// <summary>
    /// The template variant is marked singleton and always shows its properties; TzDocumentReport
    /// overrides neither.
    /// </summary>
    internal override Boolean Singleton { get { return true; } }
    internal override bool AlwaysShowProperties { get { return true; } }
  }

  internal class TzDocumentReport : TzDocumentBaseReport
  {
    internal override TzReportType Type { get { return TzReportType.Document; } }
  }


}
