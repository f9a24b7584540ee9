/*
 * Binds the list provider to the Docuware proxy and its settings.
 */
using RenvaVex;

namespace JalraRex
{
  public class DocuwareDocumentProvider : BaseListDocumentProvider<DocuwareFilesProxy, DocuwareFilesProxySettings>
  {
    public DocuwareDocumentProvider(bool cacheConnection) : base(cacheConnection) { }
  }
}
