using telrara.Objects;
using System;

namespace telrara.Common
{
    /// <summary>
    /// Промежуточный <see cref="IOperationProgress"/>: запоминает отмену
    /// (<see cref="OperationCanceledException"/>), выброшенную его приёмником.
    /// 
    /// После отмены этот класс молчит -- Advance и BeginStage становятся пустыми.
    /// </summary>
    public sealed class CancelRememberingProgress : IOperationProgress
    {
        /// <summary>
        /// This may be null. Silent then turns every call into a no-op.
        /// </summary>
        private readonly IOperationProgress _inner;

        public CancelRememberingProgress(IOperationProgress inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Приёмник сообщил об отмене.
        /// </summary>
        public bool IsCanceled
        {
            get; private set;
        }

        public void BeginStage(string caption, int count)
        {
            if (Silent)
            {
                return;
            }

            try
            {
                _inner.BeginStage(caption, count);
            }
            catch (OperationCanceledException)
            {
                // Once set, the flag is never cleared, so this instance stays silent for good.
                IsCanceled = true;
            }
        }

        public void Advance(int n = 1)
        {
            if (Silent)
            {
                return;
            }

            try
            {
                _inner.Advance(n);
            }
            catch (OperationCanceledException)
            {
                // запомнили
                IsCanceled = true;
            }
        }

        /// <summary>
        /// Бросает <see cref="OperationCanceledException"/>, если отмена была запомнена.
        /// </summary>
        public void ThrowIfCanceled()
        {
            // Cancellation reaches the caller only here, at a point it picks, and never from
            // inside BeginStage or Advance.
            if (IsCanceled)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Приёмника нет или уже была отмена.
        /// </summary>
        private bool Silent
        {
            get
            {
                return _inner == null || IsCanceled;
            }
        }
    }
}
