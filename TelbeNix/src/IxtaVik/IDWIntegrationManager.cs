/*
 * Declares a contract exposing settings text and a read-only activation flag.
 */
namespace IxtaVik {

    public interface IDWIntegrationManager {
        string Settings { get; set; }
        bool Activated { get; }
    }
}
