namespace telrara.Buses
{
    /// <summary>
    /// Интерфейс реализации открытия внешних файлов и URL.
    /// </summary>
    public interface IShellService
    {
        /// <summary>
        /// Открыть файл.
        /// </summary>
        void OpenFile(string fileName);

        /// <summary>
        /// Открыть URL.
        /// </summary>
        void OpenUrl(string url);

        /// <summary>
        /// Показать файл в его папке.
        /// </summary>
        void ShowFileInFolder(string fileName);
    }
}
