/*
 * Declares a single Refresh method for settings controls.
 */
namespace TelbeNix.UserManagement {
    public interface ISettingsControl {
        void Refresh();
    }
}
