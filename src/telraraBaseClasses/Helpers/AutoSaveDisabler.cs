/*
 * Pauses timed autosave in the constructor and resumes it in Dispose(), so a using block brackets
 * work that must not be autosaved midway. A null model is accepted and does nothing, and a second
 * Dispose() is a no-op because the model reference is cleared.
 */
using System;

using telrara.Model;

namespace telrara.Helpers
{
    /// <summary>
    /// Приостанавливает автосохранение проекта на время своего существования.
    /// </summary>
    public sealed class AutoSaveDisabler : IDisposable
    {
        private IModel? _model;

        public AutoSaveDisabler(IModel model)
        {
            _model = model;
            _model?.PauseTimeAutoSaveProject();
        }

        public void Dispose()
        {
            _model?.ResumeTimeAutoSaveProject();
            _model = null;
        }
    }
}
