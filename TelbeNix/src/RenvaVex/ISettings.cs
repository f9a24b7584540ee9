namespace RenvaVex
{
    /// <summary>
    /// Marks a settings object that Settings writes to and reads from XML by its public writable
    /// properties; nested ISettings values are written with their type name.
    /// </summary>
    public interface ISettings
    {
    }
}
