namespace SelriVio.Core
{
    /// <summary>
    /// Ммаксимально простой API, без попыток вникнуть в IO нюансы.
    /// </summary>
    public interface IFileHelper
    {
        // Сохранение-загрузка бинарного массива в файл.
        bool SaveFile(string filename, byte[] data);
        /// <summary>
        /// Save methods report success through their bool result.
        /// </summary>
        bool FileExists(string filename);
        string LoadTextFromFile(string filename);
        bool SaveTextToFile(string filename, string text);

        // Получение полного пути к файлу.
        string FullPath(string filename);

        // Путь к запакованным исходникам
        string AssetsPath();
    }
}
