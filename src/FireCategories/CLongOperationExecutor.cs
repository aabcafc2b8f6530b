using System.Windows;
using System.Windows.Input;

using telrara.Executors;
using telrara.Info;

namespace categories.Executors
{
    /// <summary>
    /// Долгая операция (сохранение, открытие проекта): курсор ожидания в главном окне на время её выполнения.
    /// </summary>
    public class CLongOperationExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)QueryCode.SET_LONG_OPERATION_START);
            addOperationCode((int)QueryCode.SET_LONG_OPERATION_END);
        }

        public override void execute(IQuery query)
        {
            bool isStarted = query.OperationCode == (int)QueryCode.SET_LONG_OPERATION_START;
            Application.Current?.Dispatcher.BeginInvoke(new System.Action(() => Mouse.OverrideCursor = isStarted ? Cursors.Wait : null));
        }
    }
}
