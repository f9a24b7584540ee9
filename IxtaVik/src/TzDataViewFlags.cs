/*
 * Enumerations for a data view: single-bit state values, a display mode, a state selector and
 * actions, where mixed-case names alias other members' values.
 */
namespace IxtaVik
{
    public enum TzDataViewState
    {
        USER_DEF        = 0x01,
        NONE            = 0x02,
        TEMP            = 0x04,
        STATIC          = 0x08,
        Default         = 0x10,
        Edit            = 0x20,
        Insert          = 0x40,
        Main            = 0x80,
        Modified        = 0x100,
        New             = 0x200,
        /// <summary>
        /// Holds 0x08 like STATIC, so either name gives the same value.
        /// </summary>
        Static = STATIC
    }

    public enum TzDataViewMode
    {
        NONE            = 0,
        GRID            = 1,
        VIRTUAL_GRID    = 2,
        PROPERTY_WINDOW = 3,
        /// <summary>
        /// Takes 4, one past PROPERTY_WINDOW.
        /// </summary>
        Data
    }

    public enum TzDVStateEnum
    {
        No,
        Last,
        All,
        Open,
        Confirmed
    }

    public enum TzDVActionEnum
    {
        NONE,
        INIT,
        CHANGE,
        DELETE,
        SAVE,
        ChangeView,
        Reset,
        Delete = DELETE,
        Save = SAVE
    }
}
