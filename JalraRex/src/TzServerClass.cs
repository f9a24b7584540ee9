/*
 * Declares an empty static Test method, so calling it does nothing.
 */
using DocuWare.Platform.ServerClient;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    public sealed class TzServerClass
    {
        static public void Test()
        {
        }
    }
}
