/*
 * Server settings serve as a factory for the manager that will use them.
 */
namespace SelviRel
{
    public interface IBCServerSettings
    {
        IBCManager CreateManager();
    }
}
