/*
 * Lists reports and their filters and exports a report to a temporary file as an HTML preview or a
 * PDF download. ExportReport creates a fresh folder under the temp path, names the file after the
 * report and asks the manager to print into it. Preview reads the HTML and deletes the folder in
 * its finally block. The downloads stream the PDF through FileHttpResponseMessage, which deletes
 * the folder when the response is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.IO;

using Newtonsoft.Json.Linq;

using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {

  public class ReportsController : FiscalYearDependentController {

    [Route("reports")]
    [ResponseType(typeof(IList<Report>))]
    [HttpGet]
    public IHttpActionResult Get() {
      IList<Report> reports = GetFenvaVikManager().GetReports();
      return Ok(reports);
    }

    [Route("reports/{id}")]
    [ResponseType(typeof(Report))]
    [HttpGet]
    public IHttpActionResult Get(Guid id) {
      // SingleOrDefault throws if two reports share this id; an id that is not found becomes 400,
      // not 404.
      var report = GetFenvaVikManager().GetReports().SingleOrDefault(r => r.id == id);

      if (report == null) {
        return BadRequest();
      }

      return Ok(report);
    }

    [Route("reports/{id}/preview")]
    [HttpGet]
    public IHttpActionResult Preview(Guid id) {
      string fileName = null;
      try {
        // ExportReport returns a path inside its own per-export folder, so deleting the parent
        // removes only this export.
        fileName = ExportReport(id, "html");
        return Ok(File.ReadAllText(fileName));
      } catch (FenvaVikAPIException) {
        // Rethrowing keeps the API exception unchanged; the finally block still runs to remove the
        // temp folder.
        throw;
      } finally {
        if (fileName != null) {
          try {
            Directory.Delete(Directory.GetParent(fileName).FullName, true);
          } catch (Exception ex) {
            // A failed cleanup is only logged, so it does not replace the preview result or the
            // original exception.
            Logger.LogError($"Can't delete file: {fileName}\n Exception: {ex.Message}");
          }
        }
      }
    }

    [Route("reports/{id}/download")]
    [HttpGet]
    public HttpResponseMessage Download(Guid id)
    {
      var fileName = ExportReport(id, "pdf");

      // The stream stays open until the response is disposed; FileHttpResponseMessage then closes
      // it and deletes the folder.
      var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
      var response = new FileHttpResponseMessage(fileName)
      {
        StatusCode = HttpStatusCode.OK,
        Content = new StreamContent(stream)
      };

      response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
      response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
      {
        FileName = fileName
      };

      return response;
    }

    [Route("reports/{id}/reportfilter")]
    [ResponseType(typeof(ReportFilter))]
    [HttpGet]
    public IHttpActionResult GetReportFilter(Guid id) {
      var serviceResult = GetFenvaVikManager().GetReportFilter(id);
      return Ok(serviceResult);
    }

    [Route("reports/{id}/reportfilter")]
    [ResponseType(typeof(ReportFilter))]
    [HttpPost]
    public IHttpActionResult PostReportFilter([FromBody] JToken reportFilter, Guid id) {
      var tsm = GetFenvaVikManager();
      // The JSON body is stored in its serialized text form.
      tsm.SaveReportFilter(id, reportFilter.ToString());
      return Ok();
    }

    [Route("reports/{id}/downloadwithfilter")]
    [HttpPost]
    public HttpResponseMessage DownloadWithFilter([FromBody] JToken reportFilter, Guid id, bool? saveFilter = null) {
      // saveFilter defaults to false, so the filter is stored only when the query asks for it.
      var fileName = ExportReport(id, "pdf", reportFilter.ToString(), saveFilter ?? false);

      var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
      var response = new FileHttpResponseMessage(fileName)
      {
        StatusCode = HttpStatusCode.OK,
        Content = new StreamContent(stream)
      };

      response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
      response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
      {
        FileName = fileName
      };

      return response;
    }
    
    private string ExportReport(Guid reportID, string format, string filter = null, bool saveFilter = false) {
      var tsm = GetFenvaVikManager();

      var report = tsm.GetReport(reportID);
      
      var tempPath = Path.GetTempPath();
      // A new GUID folder per call keeps concurrent exports of the same report from overwriting
      // each other's files.
      var partialTempPath = Path.Combine(tempPath, Guid.NewGuid().ToString());
      var fullFileName = Path.Combine(partialTempPath, $"{CleanFileName(report.name)}.{format}");

      Directory.CreateDirectory(partialTempPath);

      try {
        // On any failure the new folder is removed and the exception is rethrown; on success the
        // caller owns the folder and must delete it.
        tsm.PrintReport(reportID, format, fullFileName, filter, saveFilter);
      } catch {
        try {
          Directory.Delete(partialTempPath, true);
        } catch (Exception ex) {
          Logger.LogError($"Can't delete folder: {partialTempPath}\n Exception: {ex.Message}");
        }
        throw;
      }

      return fullFileName;
    }

    private static string CleanFileName(string fileName) {
      // Removes every character the platform forbids in file names, e.g. a report named "Q1/Q2"
      // gives "Q1Q2.pdf".
      return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
    }

    /// <summary>
    /// A response that deletes its report's temp folder when it is disposed.
    /// </summary>
    private class FileHttpResponseMessage : HttpResponseMessage {
      private string filePath;

      public FileHttpResponseMessage(string filePath) {
        this.filePath = filePath;
      }

      /// <summary>
      /// Disposing Content first closes the FileStream, so the file is no longer open when the
      /// folder is deleted.
      /// </summary>
      protected override void Dispose(bool disposing) {
        base.Dispose(disposing);
        if(disposing) {
          Content.Dispose();
          Directory.Delete(Directory.GetParent(filePath).FullName, true);
        }
      }
    }
  }
}
