namespace PelriDor {
    using IxtaVik;

    /// <summary>
    /// Use in IGridSearch interface.
    /// </summary>
    public delegate bool StringSearchEventHandler(string value);

    #region Vertical grid

    /// <summary>
    /// Событие строки.
    /// </summary>
    /// <param name="row">строка.</param>
    public delegate void RowEventHandler(TzRow row);

    /// <summary>
    /// событие вызывается перед модификацией строки.
    /// Используется для подготовки изменения данных в записи.
    /// </summary>
    /// <param name="row">Строка.</param>
    /// <param name="columnName">Метод вызван из события изменения ячейки.</param>
    /// <param name="args">содержит информацию об отмене изменений записи.</param>
    public delegate void RowBeforeEditingEventHandler(GridEventArgs args, TzRow row, string columnName);

    /// <summary>
    /// вызывается после модификуации строки, можно начинать сохранение.
    /// </summary>
    /// <param name="row">Строка.</param>
    /// <param name="columnName">Метод вызван из события изменения ячейки.</param>
    public delegate void RowAfterEditedEventHandler(TzRow row, string columnName);

    /// <summary>
    /// Вызывается до редактирование строки.
    /// </summary>
    /// <param name="args">результат редактирования строки. Result.Cancel = false.</param>
    /// <param name="row">строка.</param>
    /// <param name="columnName">редактируемое поле.</param>
    public delegate void RowBeforeEditedEventHandler(GridEventArgs args, TzRow row, string columnName);

    /// <summary>
    /// Событие строк.
    /// </summary>
    /// <param name="rows">строки.</param>
    public delegate void RowsEventHandler(TzRow[] rows);

    /// <summary>
    /// Событие строк. Может быть флаг
    /// Отмены события, если после
    /// Обработки sender изменится значение args.Cancel.
    /// </summary>
    /// <param name="args">флаг.</param>
    /// <param name="rows">строки.</param>
    public delegate void RowsBeforeEventHandler(GridRowsEventArgs args, TzRow[] rows);

    /// <summary>
    /// Событие строки. Может быть флаг
    /// Отмены события, если после
    /// Обработки sender изменится значение args.Cancel.
    /// </summary>
    /// <param name="args">флаг.</param>
    /// <param name="row">строка.</param>
    public delegate void RowBeforeEventHandler(GridEventArgs args, TzRow row);

    /// <summary>
    /// Событие строк. Может быть флаг
    /// Отмены события, если после
    /// Обработки sender изменится значение args.Cancel.
    /// </summary>
    /// <param name="row">строка.</param>
    /// <param name="cell">измененная ячейка.</param>
    public delegate void RowValueChangedEventHandler(TzRow row, TzCell cell);

    #endregion

    #region ReadOnly

    /// <summary>
    /// событие вызывается перед модификацией строки.
    /// Используется для подготовки изменения данных в записи.
    /// </summary>
    /// <param name="rowIndex">Строка.</param>
    /// <param name="columnName">Метод вызван из события изменения ячейки.</param>
    /// <param name="args">содержит информацию об отмене изменений записи.</param>
    public delegate void RowReadOnlyBeforeEditedEventHandler(GridEventArgs args, int rowIndex, string columnName);

    /// <summary>
    /// вызывается после модификуации строки, можно начинать сохранение.
    /// </summary>
    /// <param name="rowIndex">Строка.</param>
    /// <param name="columnName">Метод вызван из события изменения ячейки.</param>
    public delegate void RowReadOnlyAfterEditedEventHandler(int rowIndex, string columnName);

    /// <summary>
    /// Событие строки.
    /// </summary>
    /// <param name="row">строка.</param>
    public delegate void RowReadOnlyEventHandler(TzRowReadOnly row);

    /// <summary>
    /// Событие строк. Может быть флаг
    /// Отмены события, если после
    /// Обработки sender изменится значение args.Cancel.
    /// </summary>
    /// <param name="args">флаг.</param>
    /// <param name="rows">строки.</param>
    public delegate void RowsReadOnlyBeforeEventHandler(GridEventArgs args, TzRowReadOnly[] rows);


    /// <summary>
    /// Событие строк.
    /// </summary>
    /// <param name="rows">строки.</param>
    public delegate void RowsReadOnlyEventHandler(TzRowReadOnly[] rows);
    #endregion
}
