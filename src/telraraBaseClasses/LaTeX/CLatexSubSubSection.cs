/*
 * Writes a \subsubsection heading into the shared builder at construction; Dispose adds no closing
 * text.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexSubSubSection : CLatexDocumentMember
    {
        public CLatexSubSubSection(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine("\\subsubsection{" + caption + "}");
        }

        public override void Dispose()
        {

        }
    }
}
