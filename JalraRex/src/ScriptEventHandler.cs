namespace JalraRex
{
    /// <summary>
    /// ScriptEventHandler
    /// </summary>
    /// <param name="e"></param>
    public delegate void ScriptEventHandler(ScriptEventsArgs e);
}
