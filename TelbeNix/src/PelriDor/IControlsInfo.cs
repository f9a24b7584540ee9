namespace PelriDor {
    using System.Drawing;
    using System;

    /// <summary>
    /// Describes how one kind of grid cell is edited, drawn, validated and filtered. Value,
    /// DefaultValue and the ParseFilter results are typed as object, so the caller must cast them
    /// to the cell's own type.
    /// </summary>
    public interface IControlsInfo {

        #region properties
        /// <summary>
        /// Determines whether this instance have control for filtering.
        /// </summary>
        TzFilterControl FilterControl { get; }

        /// <summary>
        /// Event occur when Value changed.
        /// </summary>
        event EventHandler ValueChanged;

        
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// если true, то при выходе из контрола онуль
        /// будет сгенерено событие ValueChanged.
        /// </summary>
        bool GenerateValueChangedOnLeaving { get; }

        /// <summary>
        /// Gets the is default drawing.
        /// </summary>
        bool IsDefaultDrawing { get; }

        /// <summary>
        /// Виртуально "кликнуть" мышью для контрола.
        /// </summary>
        bool EmulateMouseClick { get; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        object DefaultValue { get; set; }
        #endregion

        /// <summary>
        /// Determines whether the specified value is correct.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if the specified value is correct; otherwise, <c>false</c>.
        /// </returns>
        object IsCorrectValue(object value);

        /// <summary>
        /// Returns the text of the value.
        /// </summary>
        /// <param name="value">The value.</param>
        string TextValue(object value);

        /// <summary>
        /// Рисует ячейку.
        /// </summary>
        /// <param name="g">Где рисовать?</param>
        /// <param name="DisplayRectangle">куда рисовать.</param>
        /// <param name="value">значение.</param>
        /// <param name="font">шрифт,</param>
        /// <param name="foreColor">цвет текста.</param>
        /// <param name="backColor">цвет фона.</param>
        /// <param name="editable">относится ли ячейка к редактируемому интерфейсу?</param>
        void Draw(Graphics g, Rectangle DisplayRectangle, object value, Font font, Color foreColor, Color backColor, bool editable);

        /// <summary>
        /// Если необходимо, распарсить значение фильтра в опеределенном
        /// формате - по умолчанию парсятся начальное,конечное значения диапазона,
        /// операция (равно-неравно) и ищется эквивалент пустому значению.
        /// Если парсинга не произошло, пытаемся IsCorrectValue(text);
        /// </summary>
        /// <param name="text">распарсенный текст.</param>
        /// <param name="value">значение value, проверенное методом IsCorrectValue, exception если не правильно парсится.</param>
        /// <param name="minValue">начальное значение.</param>
        /// <param name="maxValue">конечное значение.</param>
        /// <param name="isEqual">операция =.</param>
        /// <param name="isInvert">операция &lt;&gt;.</param>
        /// <param name="isEmpty">в поле ничего не введено.</param>
        /// <returns>true если парсинг был успешен.</returns>
        bool ParseFilter(string text, ref object value, ref object minValue, ref object maxValue,
            ref bool isEqual, ref bool isInvert, ref bool isEmpty);

        /// <summary>
        /// Among the bool flags, only IsBindingGrid has a setter, so a caller can switch it on an
        /// existing instance.
        /// </summary>
        bool IsBindingGrid { get; set; }

        /// <summary>
        /// При наведении мыши на грид будет показываться ToolTip с данным 
        /// текстом, но при указании err_value, возьмется текст ошибки,
        /// вызванный вызовом IsCorrectValue(est_value)
        /// </summary>
        string ToolTipText { get; }
    }
}
