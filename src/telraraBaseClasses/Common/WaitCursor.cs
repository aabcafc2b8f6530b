using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace telrara.Common
{
    /// <summary>
    /// Shows the wait cursor while a UI action runs synchronously. The override
    /// is global; it is cleared at ContextIdle priority, once the work queued
    /// on the dispatcher by the action is behind.
    /// </summary>
    public static class WaitCursor
    {
        public static void Run(DispatcherObject owner, System.Action action)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                action();
            }
            finally
            {
                // Clearing is queued even if the action throws, but the Wait cursor stays until
                // the dispatcher reaches ContextIdle.
                owner.Dispatcher.BeginInvoke(new System.Action(() => { Mouse.OverrideCursor = null; }), DispatcherPriority.ContextIdle);
            }
        }
    }
}
