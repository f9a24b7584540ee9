namespace IxtaVik {

    /// <summary>
    /// Requests saving of an image.
    /// </summary>
    /// <param name="e">The image arguments.</param>
    public delegate void TzNeedSaveImageEventHandler(TzNeedSaveImageEventArgs e);
}
