namespace RenvaVex {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using IxtaVik;

    /// <summary>
    /// If every action (e.g. <see cref="ReportActionSettings"/>) has to be setuped some way, 
    /// the action should implements this interface and put it's implementation to Assembly 
    /// of this SettingsAssembly.
    /// </summary>
    internal interface IAutomationActionSetup {
        /// <summary>
        /// This function has to fill required parameters to specific Action Setuper.
        /// </summary>
        /// <param name="task">Current AutomationTask.</param>
        /// <param name="settings">Current action's GenericActionSettings.</param>
        /// <param name="manager">ObbenixQueryManager. Connected database or not to create some Command.</param>
        /// <param name="dbs">If action can specify connection, list of possible databases.</param>
        /// <param name="helper">Some helper functions like FillDatesNeeded.</param>
        Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, List<string> dbs, SetupHelper helper);

        /// <summary>
        /// This function returns string with registered error on the action's ActionControl.
        /// Except of BackupDBSettings, BackupDBAction, since it has in BaseSettings.
        /// </summary>
        /// <param name="task">The current Action task.</param>
        string CanSave(AutomationTask task);
    }
}
