/*
 * Binds the list document provider to the Kendox proxy and settings types.
 */
using RenvaVex;
using TelbeNix;

namespace JalraRex
{
  public class KendoxDocumentProvider : BaseListDocumentProvider<KendoxFilesProxy, KendoxFilesProxySettings>
  {
    public KendoxDocumentProvider(bool cacheConnection) : base(cacheConnection) { }
  }
}
