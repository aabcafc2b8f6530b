using System.Text;

namespace telrara.Objects
{
    /// <summary>
    /// Дополнительный расчёт значения свойства (дочерний объект владельца свойства): исходные данные - свойства,
    /// Calculate() пишет Result и отчёт LaTeX.
    /// </summary>
    public abstract class CAdditionalCalculation : CObject
    {
        protected StringBuilder _latex = new StringBuilder();
        private double _Result = double.NaN;

        protected CAdditionalCalculation() =>
            ResultProperty = new CDoubleProperty("Result", this, nameof(_Result)) { DisplayName = "Результат", IsReadOnly = true, isInReport = true };

        public abstract string Title { get; }

        public abstract void Calculate();

        public double Result { get => _Result; set => _Result = value; }

        /// <summary>
        /// Свойство результата (показывается отдельно от исходных данных).
        /// </summary>
        public CDoubleProperty ResultProperty { get; }

        public string LatexReport => _latex.ToString();

        public void Clear()
        {
            _latex.Clear();
            _Result = double.NaN;
        }
    }
}
