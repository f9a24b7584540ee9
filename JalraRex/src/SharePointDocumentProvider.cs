/*
 * Binds the generic list provider to SharePoint proxy and settings types, passing cacheConnection
 * to the base.
 */
using IxtaVik;
using RenvaVex;
using TelbeNix;
using EldeTor;
using ZenveRa;

namespace JalraRex
{
	public class SharePointDocumentProvider : BaseListDocumentProvider<SharePointFilesProxy,SharePointFilesProxySettings>
	{
		public SharePointDocumentProvider(bool cacheConnection) : base(cacheConnection)
		{
		}
	}
}
