using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// NetClientEventHandler
    /// </summary>
    /// <param name="client"></param>
    public delegate void NetClientEventHandler(INetClient client);
}
