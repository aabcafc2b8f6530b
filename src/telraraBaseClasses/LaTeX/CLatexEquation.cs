/*
 * Wraps content in an unnumbered display-math pair: the constructor writes \[ and Dispose writes
 * the closing \].
 */
using System.Text;

namespace LaTeX
{
    public class CLatexEquation: CLatexDocumentMember
    {
        public CLatexEquation(StringBuilder latex) : base(latex)
        {
            // Выключим нумерацию уравнений
            _latex.AppendLine(@"\[");
        }

        public override void Dispose()
        {
            _latex.AppendLine(@"\]");
        }
    }
}
