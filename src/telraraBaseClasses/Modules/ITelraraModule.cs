namespace telrara.Modules
{
    /// <summary>
    /// Базовый интерфейс модуля TELRARA. 
    /// </summary>
    public interface ITelraraModule
    {
        /// <summary>
        /// IExecutor extends this interface, so executors also provide initialize.
        /// </summary>
        void initialize();
    }
}
