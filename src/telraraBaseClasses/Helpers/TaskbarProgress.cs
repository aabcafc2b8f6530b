/*
 * Drives the progress bar on a window's taskbar button through the shell's COM taskbar list. The
 * COM object is created on first use and then reused. Both public calls first check the Windows
 * version and the window handle, so callers can use them unconditionally on other systems or
 * before a window exists.
 */
using System;
using System.Runtime.InteropServices;

namespace telrara.Helpers
{
    /// <summary>
    /// Индикатор прогресса на кнопке окна в панели задач Windows (ITaskbarList3).
    /// </summary>
    public static class TaskbarProgress
    {
        private enum TaskbarStates { NoProgress = 0, Indeterminate = 1, Normal = 2, Error = 4, Paused = 8 }

        /// <summary>
        /// Methods are declared in vtable order, including those never called, because COM calls
        /// through an IUnknown-based interface are dispatched by position, not by name.
        /// </summary>
        [ComImport, Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            void HrInit();
            void AddTab(IntPtr hwnd);
            void DeleteTab(IntPtr hwnd);
            void ActivateTab(IntPtr hwnd);
            void SetActiveAlt(IntPtr hwnd);
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fullscreen);
            void SetProgressValue(IntPtr hwnd, ulong completed, ulong total);
            void SetProgressState(IntPtr hwnd, TaskbarStates state);
        }

        [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
        private class TaskbarInstance { }

        private static ITaskbarList3? _instance;

        public static bool IsSupported => OperatingSystem.IsWindowsVersionAtLeast(6, 1);

        private static ITaskbarList3 Instance => _instance ??= (ITaskbarList3)new TaskbarInstance();

        public static void SetValue(IntPtr windowHandle, double progressValue, double progressMax)
        {
            if (!IsSupported || windowHandle == IntPtr.Zero) return;
            Instance.SetProgressState(windowHandle, TaskbarStates.Normal);
            // Negative values clamp to 0 and the total to at least 1 before the cast to ulong;
            // e.g. 37.6 of 0 is sent as 37 of 1.
            Instance.SetProgressValue(windowHandle, (ulong)Math.Max(0, progressValue), (ulong)Math.Max(1, progressMax));
        }

        public static void Reset(IntPtr windowHandle)
        {
            if (!IsSupported || windowHandle == IntPtr.Zero) return;
            Instance.SetProgressState(windowHandle, TaskbarStates.NoProgress);
        }
    }
}
