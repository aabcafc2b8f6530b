using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;


namespace telrara.Buses
{
    /// <summary>
    /// Стандартная реализация <see cref="IShellService"/>, используемая по умолчанию: открывает
    /// файлы и URL средствами ОС (обработчиком по умолчанию для типа содержимого).
    /// На Windows дополнительно доступен вызов проводника для выделения файла в папке.
    /// </summary>
    public class DefaultShellService : IShellService
    {
        /// <inheritdoc/>
        public void OpenFile(string fileName)
        {
            StartWithShell(fileName);
        }

        /// <inheritdoc/>
        public void OpenUrl(string url)
        {
            StartWithShell(url);
        }

        /// <inheritdoc/>
        public void ShowFileInFolder(string fileName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Quotes are removed so the name cannot break out of the quoted /select argument.
                // A null name gives an empty selection.
                Process.Start("explorer.exe", "/select,\"" + fileName?.Replace("\"", string.Empty) + "\"");
                return;
            }

            // Other systems open the containing folder. A name with no directory part, such as
            // "a.txt", is opened itself.
            string? directory = Path.GetDirectoryName(fileName);
            StartWithShell(string.IsNullOrEmpty(directory) ? fileName : directory);
        }

        private static void StartWithShell(string target)
        {
            // UseShellExecute lets the OS pick the handler for documents and URLs. Process.Start
            // exceptions reach the caller.
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Статический объект - шина данных взаимодействия с внешними приложениями. Используется вместо
    /// прямого вызова <see cref="Process.Start(string)"/> из кода инструментов: позволяет подключить
    /// другую реализацию открытия без переписывания самих инструментов.
    /// </summary>
    public static class ShellBus
    {
        /// <summary>
        /// Реализация открытия внешних файлов и URL. По умолчанию - <see cref="DefaultShellService"/>.
        /// </summary>
        public static IShellService Service
        {
            get => _service;
            // Assigning null restores a new DefaultShellService, so _service is never null.
            set => _service = value ?? new DefaultShellService();
        }

        /// <summary>
        /// Открыть файл средствами ОС.
        /// </summary>
        public static void OpenFile(string fileName)
        {
            _service.OpenFile(fileName);
        }

        /// <summary>
        /// Открыть URL средствами ОС.
        /// </summary>
        public static void OpenUrl(string url)
        {
            _service.OpenUrl(url);
        }

        /// <summary>
        /// Выделить файл в его папке при отображении проводником ОС.
        /// </summary>
        public static void ShowFileInFolder(string fileName)
        {
            _service.ShowFileInFolder(fileName);
        }

        private static IShellService _service = new DefaultShellService();
    }
}
