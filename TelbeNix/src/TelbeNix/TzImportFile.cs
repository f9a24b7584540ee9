namespace TelbeNix
{

    /// <summary>
    /// Файл Импортируется вне менеджера.
    /// Класс для обмена информацией об импортнутом файле
    /// </summary>
    public class TzImportFile
    {
        /// <summary>
        /// Путь файла
        /// </summary>
        public string path;
        /// <summary>
        /// Клиент
        /// </summary>
        public string client;

        /// <summary>
        /// Успешно или нет
        /// </summary>
        public bool isOK;

        /// <summary>
        /// Лог
        /// </summary>
        public string log;

        /// <summary>
        /// path may list several files separated by '|'. This is true only when a separator is
        /// present.
        /// </summary>
        public bool isFiles => path != null && path.Contains("|");

        /// <summary>
        /// A single path gives one element, and a null path gives one empty string rather than an
        /// empty array.
        /// </summary>
        public string[] GetFiles() => (path ?? string.Empty).Split('|');

    }

}
