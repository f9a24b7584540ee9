using JalraRex;

namespace RenvaVex {

    /// <summary>
    /// IAutomationAction
    /// </summary>
    public interface IAutomationAction {

        /// <summary>
        /// ActionName
        /// </summary>
        string ActionName { get ; }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="settings"></param>
        /// <param name="TZ_CI"></param>
        /// <param name="fileSettings"></param>
        void Execute(AutomationManager manager, ISettings settings, TzNetClient TZ_CI, out string fileSettings);
    }
}
