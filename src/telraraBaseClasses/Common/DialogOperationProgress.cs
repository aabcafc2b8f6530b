using telrara.Objects;
using System;

namespace telrara.Common
{
    /// <summary>
    /// Приёмник <see cref="IOperationProgress"/>, который передаёт ход работ делегатам:
    /// каждая стадия открывает подстадию (beginSubStage), ход идёт в advanceSubStage,
    /// а перед следующей стадией предыдущая закрывается через stageDone, если он задан.
    /// </summary>
    public sealed class DialogOperationProgress : IOperationProgress
    {
        private readonly Action<string, int> _beginSubStage;
        private readonly Action<int> _advanceSubStage;
        private readonly Action _stageDone;

        // до первой стадии закрывать нечего
        private bool _started;

        /// <summary>
        /// Only stageDone is optional; the other two delegates are required.
        /// </summary>
        public DialogOperationProgress(Action<string, int> beginSubStage, Action<int> advanceSubStage, Action stageDone = null)
        {
            if (beginSubStage == null)
            {
                throw new ArgumentNullException(nameof(beginSubStage));
            }

            if (advanceSubStage == null)
            {
                throw new ArgumentNullException(nameof(advanceSubStage));
            }

            _beginSubStage = beginSubStage;
            _advanceSubStage = advanceSubStage;
            _stageDone = stageDone;
        }

        public void BeginStage(string caption, int count)
        {
            // перед новой стадией закрываем предыдущую
            if (_started && _stageDone != null)
            {
                _stageDone();
            }

            _started = true;

            _beginSubStage(caption, count);
        }

        public void Advance(int n = 1)
        {
            // n is passed through unchanged, with no tally or cap.
            _advanceSubStage(n);
        }
    }
}
