using System;
using TelbeNix;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// Настройки шаблонов для конфигуратора
    /// </summary>
    [TzCustomConfigClass]
    public class TzTemplateSettingsItems<T> : TzConfigItems<T>
    {
        /// <summary>
        /// Название
        /// </summary>
        public override string Name => "TzTemplateSettingsItems";

        /// <summary>
        /// Шаблон по умолчанию
        /// </summary>
        [TzConfigItem]
        public Guid Default
        {
            get { return this._default; }
            set { this._default = value; }
        }
        /// <summary>
        /// Starts as Guid.Empty until a default template is assigned.
        /// </summary>
        private Guid _default = Guid.Empty;
    }
}
