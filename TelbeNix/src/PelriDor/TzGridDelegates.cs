namespace PelriDor {
    using System;
    using System.Windows.Forms;
    using IxtaVik;

    #region Vertical grid

    /// <summary>
    /// Top Popup Windows of the Grid calls that event,
    /// When it needs of the client restore.
    /// </summary>
    /// <param name="grid">The TzGrid object.</param>
    public delegate void GridRestoreEventHandler(TzGrid grid);

    /// <summary>
    /// Событие изменения позиции или ширины столбца.
    /// </summary>
    /// <param name="column">изменен данный столбец.</param>
    /// <param name="eventType">чем вызвано.</param>
    public delegate void ColumnChangedEventHandler(TzColumn column, TzColumnEventType eventType);

    /// <summary>
    /// Событие смены позиции ColumnIndex.
    /// </summary>
    /// <param name="column">изменен данный столбец</param>
    /// <param name="index">новая позиция.</param>
    public delegate void ColumnDeleteEventHandler(TzColumn column, int index);

    /// <summary>
    /// Событие отмены операции над столбцом.
    /// </summary>
    /// <param name="column">Столбец.</param>
    /// <param name="cancel">отменить?</param>
    public delegate void ColumnCancelEventHandler(TzColumn column, bool cancel);

    /// <summary>
    /// Событие столбца сетки.
    /// </summary>
    /// <param name="column">столбец.</param>
    public delegate void ColumnEventHandler(TzColumn column);

    /// <summary>
    /// Событие изменения значения ячейки.
    /// </summary>
    /// <param name="cell">ячейка.</param>
    public delegate void ValueChangedEventHandler(TzCell cell);

    /// <summary>
    /// Запрашивает период дат.
    /// </summary>
    /// <param name="dateFrom">начальная дата.</param>
    /// <param name="dateUntil">конечная дата.</param>
    public delegate void FillDatesNeededEventHandler(out DateTime dateFrom, out DateTime dateUntil);
    #endregion

    #region ReadOnly

    /// <summary>
    /// грид восстановивлися, и если в процедуре обработки события
    /// не вставить определенный набор данных в клиента, он не будет показан.
    /// </summary>
    /// <param name="grid">сетка.</param>
    public delegate void GridReadOnlyRestoreEventHandler(TzGridReadOnly grid);

    /// <summary>
    /// Takes a single GridDeleteMessageEventArgs rather than separate arguments, unlike the column
    /// delegates around it.
    /// </summary>
    public delegate void GridDeleteMessageEventHandler(GridDeleteMessageEventArgs args);


    /// <summary>
    /// Событие изменения позиции или ширины столбца.
    /// </summary>
    /// <param name="column"> изменен данный столбец. </param>
    /// <param name="eventType"> чем вызвано. </param>
    public delegate void ColumnReadOnlyChangedEventHandler(TzColumnReadOnly column, TzColumnEventType eventType);

    /// <summary>
    /// Событие смены позиции ColumnIndex.
    /// </summary>
    /// <param name="column">изменен данный столбец</param>
    /// <param name="index">новая позиция.</param>
    public delegate void ColumnReadOnlyDeleteEventHandler(TzColumnReadOnly column, int index);

    /// <summary>
    /// Событие отмены операции над столбцом.
    /// </summary>
    /// <param name="column">Столбец.</param>
    /// <param name="cancel">отменить?</param>
    public delegate void ColumnReadOnlyCancelEventHandler(TzColumnReadOnly column, bool cancel);

    /// <summary>
    /// Событие столбца сетки.
    /// </summary>
    /// <param name="column">столбец.</param>
    public delegate void ColumnReadOnlyEventHandler(TzColumnReadOnly column);
    #endregion
}
