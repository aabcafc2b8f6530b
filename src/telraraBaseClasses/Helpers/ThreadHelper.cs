using System;

using telrara.Buses;

namespace telrara.Helpers
{
    public static class ThreadHelper
    {
        /// <summary>
        /// Выполнить действие в основном потоке и дождаться его завершения.
        /// Без контекста основного потока (до запуска окна) действие выполняется сразу.
        /// </summary>
        public static void RunInMainThreadWait(Action action)
        {
            var context = MessageBus.MainContext;
            if (context == null || MessageBus.isMainThread()) action();
            else context.Send(_ => action(), null);
        }
    }
}
