using System;
using System.Reflection;

namespace TelbeNix
{

    /// <summary>
    /// Атрибут для определения какие свойства нужно копировать при копировании объекта класса TzTemplatesSettings
    /// </summary>
    public class TzCopyPropertyAttribute : Attribute
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public TzCopyPropertyAttribute()
        {
        }
    }

    /// <summary>
    /// Аргументы событий класса TzTemplatesSettings
    /// </summary>
    public class TzTemplateSettingsEventArgs
    {
        /// <summary>
        /// Отправитель сообщения
        /// </summary>
        public readonly TzTemplateSettings Sender;

        /// <summary>
        /// Свойство
        /// </summary>
        public readonly PropertyInfo Property;

        /// <summary>
        /// Старое значение свойства
        /// </summary>
        public readonly object OldValue;

        /// <summary>
        /// Новое значение свойства
        /// </summary>
        public readonly object NewValue;

        private bool canceled;

        /// <summary>
        /// Отменить события или нет
        /// </summary>
        public bool Cancel
        {
            get
            {
                return canceled;
            }

            set
            {
                canceled = value;
            }
        }
        
        /// <summary>
        /// Всё параметры берануться при инициализации объекта
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="property">Свойство</param>
        /// <param name="oldValue">Старое значение</param>
        /// <param name="newValue">Новое значение</param>
        public TzTemplateSettingsEventArgs(TzTemplateSettings sender, PropertyInfo property, object oldValue, object newValue)
        {
            // Fixed at construction. Only Cancel can change afterwards.
            Sender = sender;
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Установить новое значение
        /// </summary>
        public void ChangeValue()
        {
            // Applies NewValue to the object that raised the event.
            ChangeValue(Sender);
        }

        /// <summary>
        /// Установить новое значение для одного из настроек шаблона
        /// </summary>
        /// <param name="settings">Объект с настройками</param>
        public void ChangeValue(TzTemplateSettings settings)
        {
            // The property is looked up by name on the target's runtime type, so the same change
            // can be applied to another settings object. It throws if that type has no such
            // property or NewValue does not fit its type.
            settings.GetType().GetProperty(this.Property.Name).SetValue(settings, this.NewValue, null);
        }

    }
}
