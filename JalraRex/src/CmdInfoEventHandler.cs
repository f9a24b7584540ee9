using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// CmdInfoEventHandler
    /// </summary>
    /// <param name="cmdInfo"></param>
    public delegate void CmdInfoEventHandler(CmdInfo cmdInfo);
}
