/*
 * Returns a translation file from the web app's app/i18n folder as UTF-8 JSON, chosen by the code
 * in the route. The action is hidden from API documentation.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using System.IO;

using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {

  [ApiExplorerSettings(IgnoreApi = true)]
  public class LocalizationController : ObbenixBaseController {

    [Route("localization/{code}")]
    [HttpGet]
    public HttpResponseMessage Get(string code) {
      var baseDir = Path.GetFullPath(Path.Combine(GlobalSettings.WebAppRoot, "app", "i18n"));
      // GetFullPath resolves any ../ segments in the code, so the later prefix test sees the real
      // target folder.
      var path = Path.GetFullPath(Path.Combine(baseDir, $"{code}.json"));
      // The trailing separator keeps a sibling folder whose name starts with "i18n" from passing
      // the prefix check.
      var basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      if (!path.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase)) {
        return Request.CreateResponse(HttpStatusCode.NotFound);
      }
      string data;
      try {
        data = File.ReadAllText(path);
      } catch (FileNotFoundException) {
        return Request.CreateResponse(HttpStatusCode.NotFound);
      } catch (DirectoryNotFoundException) {
        return Request.CreateResponse(HttpStatusCode.NotFound);
      }
      var response = Request.CreateResponse(HttpStatusCode.OK);
      response.Content = new StringContent(data, Encoding.UTF8, "application/json");
      return response;
    }

  }
}
