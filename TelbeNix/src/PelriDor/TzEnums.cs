namespace PelriDor {
    using System;

    /// <summary>
    /// Dictates what to do with the Control, None do nothing.
    /// </summary>
    public enum TzContextMenuItemEnabled {
        /// <summary>
        /// Make it disabled, it isn't active at all.
        /// </summary>
        None,
        
        /// <summary>
        /// Делать контрол с этим действием активным в независимости от позиции.
        /// </summary>
        Always,

        /// <summary>
        /// Делать контрол с этим действием активным в независимости от выделения колонок.
        /// </summary>
        OnRow,

        /// <summary>
        /// Делать контрол с этим действием активным в независимости от выделения колонок.
        /// </summary>
        OnRows,

        /// <summary>
        /// Делать контрол с этим действием активным в независимости от выделения колонок.
        /// </summary>
        OnColumn,

        /// <summary>
        /// Делать контрол с этим действием активным в независимости от выделения колонок.
        /// </summary>
        OnColumns,

        /// <summary>
        /// Implicit value 6, with OnOneRow at 7 and OnCell at 8. Moving or inserting members here
        /// renumbers those after it.
        /// </summary>
        OnColumnCanSort,

        /// <summary>
        /// Делать активным когда выделена только одна строка.
        /// </summary>
        OnOneRow,

        /// <summary>
        /// Делать активным когда выделена только одна ячейка.
        /// </summary>
        OnCell
    }

    /// <summary>
    /// Points the type of filter wants to be used.
    /// </summary>
    public enum TzFilterType {
        /// <summary>
        /// Dictates to use TzFilterStringControl.
        /// </summary>
        String,

        /// <summary>
        /// Dictates to use TzFilterDecomalControl.
        /// </summary>
        Decimal,

        /// <summary>
        /// Dictates to use TzFilterDateTimeControl.
        /// </summary>
        DateTime,

        /// <summary>
        /// Dictates to use TzFilterBoolControl.
        /// </summary>
        Bool,

        /// <summary>
        /// Dictates to use TzFilterComboBoxControl.
        /// </summary>
        Combo
    }

    /// <summary>
    /// Тип элемента захвата грида.
    /// </summary>
    public enum TzGridRedrawObjectType {
        /// <summary>
        /// элемент не захвачен.
        /// </summary>
        None,

        /// <summary>
        /// захвачен общий элемент.
        /// </summary>
        All,

        /// <summary>
        /// захвачен элемент строки.
        /// </summary>
        Row,

        /// <summary>
        /// захвачен элемент строк.
        /// </summary>
        Rows,

        /// <summary>
        /// захвачен элемент колонок.
        /// </summary>
        Columns,

        /// <summary>
        /// захвачен элемент ячейки.
        /// </summary>
        Cell,

        NONE = None,
        FULLGRID = All,
        Drawing = All
    }

    /// <summary>
    /// тип объекта, который будет реализовывать IGridSearchControl
    /// </summary>
    public enum TzSearchType {
        /// <summary>
        /// Textbox with simple CompareText.
        /// </summary>
        Text,

        /// <summary>
        /// Checkbox control with compare on two values: true or false.
        /// </summary>
        CheckBox,

        /// <summary>
        /// Form with listbox control and GetData from server,
        /// originally used for search PersonRole.
        /// </summary>
        PersonRole
    }
    /// <summary>
    /// Всевозможные события колонки.
    /// </summary>
    public enum TzColumnEventType {
        /// <summary>
        /// нет событий.
        /// </summary>
        None,

        /// <summary>
        /// сменилась видимость.
        /// </summary>
        VisibleChanged,

        /// <summary>
        /// изменилась позиция столбца
        /// <seealso cref="TzColumn.ColumnIndex"/>
        /// </summary>
        IndexChanged,

        /// <summary>
        /// изменилась ширина столбца
        /// <seealso cref="TzColumn.Width"/>
        /// </summary>
        WidthChanged
    }
}
