namespace telrara.Utils
{
    /// <summary>
    /// Состояние длительной операции для показа прогресса. Timeout (секунды) ≤ 0 закрывает индикатор.
    /// </summary>
    public interface IProgressInfo
    {
        string Title { get; set; }
        string Message { get; set; }
        int Procent { get; set; }
        int Timeout { get; set; }
    }

    public class CProgressInfo : IProgressInfo
    {
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public int Procent { get; set; }
        public int Timeout { get; set; }
    }
}
