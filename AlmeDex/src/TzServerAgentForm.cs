/*
 * Declares the server's lifecycle states and a callback type for reporting them.
 */
namespace AlmeDex
{
    public delegate void StateHandler(TzServerState state);
    public enum TzServerState
    {
        Unknown,
        Init,
        Running,
        Stoped,
    }
}
