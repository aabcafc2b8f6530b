using telrara.Objects;

namespace telrara.Common
{
    /// <summary>
    /// Стадия, ход которой задаётся в шагах, а приёмнику сообщается в процентах.
    /// </summary>
    /// <remarks>
    /// Вызывающий код сообщает ХОД В ШАГАХ -- "обработал 37 из 180 кадров" --
    /// и не занимается арифметикой приёмника: шкала стадии у приёмника = 100.
    /// </remarks>
    public sealed class StageProgress
    {
        /// <summary>
        /// Столько делений отдаётся приёмнику на каждую стадию.
        /// </summary>
        private const int STEPS = 100;

        private readonly IOperationProgress _sink;
        private readonly int _total;
        private int _reported;
        private int _done;

        /// <param name="sink">
        /// Приёмник хода; может быть null -- тогда ход никуда не сообщается.
        /// </param>
        public StageProgress(IOperationProgress sink, string caption, int total)
        {
            _sink = sink;
            // A total of zero or less counts as 1, which avoids division by zero; then any
            // positive done means 100 percent.
            _total = total > 0 ? total : 1;

            if (_sink != null)
            {
                // The receiver always gets a scale of 100, whatever the total.
                _sink.BeginStage(caption, STEPS);
            }
        }

        /// <summary>
        /// Сообщает стадии ход: <paramref name="done"/> шагов сделано.
        /// </summary>
        /// <remarks>
        /// Процент шага округляется вниз, и приёмник трогается только когда процент
        /// вырос -- вызывать метод можно сколько угодно часто, а до приёмника дойдёт
        /// не больше сотни сообщений.
        /// </remarks>
        public void Report(int done)
        {
            if (_sink == null)
            {
                return;
            }

            // int64: шагов бывает много и (done * STEPS) иначе переполнится
            int percent = (int)((long)done * STEPS / _total);

            // The percent never goes back: a smaller done than before is ignored.
            if (percent <= _reported)
            {
                return;
            }

            // Only the increase is sent, so the receiver's running sum equals the last percent
            // reported.
            _sink.Advance(percent - _reported);
            _reported = percent;
        }

        /// <summary>
        /// Стадия сделала ещё <paramref name="n"/> шагов; счётчик сделанного ведётся здесь.
        /// </summary>
        public void Advance(int n = 1)
        {
            Report(_done += n);
        }

        /// <summary>
        /// Стадия закончилась: шкала заполняется до конца.
        /// </summary>
        public void Finish()
        {
            // Reporting the total sends whatever remains up to 100 in a single step.
            Report(_total);
        }
    }
}
