namespace IxvaLia
{
    /// <summary>
    /// Commands sent as one line on the settings pipe (anything else is a serialized TzRestSettings).
    /// </summary>
    enum Msg
    {
        Close
    }
}
