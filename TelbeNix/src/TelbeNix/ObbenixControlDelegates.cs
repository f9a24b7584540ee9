namespace TelbeNix {
    using IxtaVik;

    #region delegates

    /// <summary>
    /// Informs about the current wizard action.
    /// </summary>
    /// <param name="e">The wizard action.</param>
    public delegate void ActionEventHandler(TzXMLWizardAction e);

    /// <summary>
    /// Generic event with an object argument.
    /// </summary>
    /// <param name="obj">The object.</param>
    public delegate void ObjEventHandler(object obj);

    /// <summary>
    /// Event concerning an instance.
    /// </summary>
    /// <param name="instance">The instance.</param>
    public delegate void ObbenixInstanceEventHandler(ObbenixInstance instance);

    /// <summary>
    /// Event concerning template settings.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The arguments.</param>
    public delegate void TzTemplateSettingsEventHandler(object sender, TzTemplateSettingsEventArgs args);

    /// <summary>
    /// Returns a name for the template settings.
    /// </summary>
    /// <param name="settings">The template settings.</param>
    /// <returns>The name.</returns>
    public delegate string TzTemplateSettingsNameEventHandler(TzTemplateSettings settings);

    #endregion delegates
}
