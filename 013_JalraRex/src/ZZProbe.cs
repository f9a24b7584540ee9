// TEMPORARY SCAFFOLD (integration branch only, never lands on main): placeholders that let the whole of 013
// compile far enough to list every body error. Whoever writes the real type deletes its placeholder here.
namespace RenvaVex { public partial class SharePointFilesProxy { public override System.Collections.Generic.List<IFileProxySettings> GetFileSettings(ISettings g, System.Collections.Generic.List<IFileProxySettings> c) { return null; } } }
