/*
 * Writes a \chapter heading for the caption into a shared builder; disposing writes nothing.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexChapter : CLatexDocumentMember
    {
        public CLatexChapter(StringBuilder latex, string caption) : base(latex)
        {
            _latex.AppendLine("\\chapter{" + caption + "}");
        }

        public override void Dispose()
        {

        }
    }
}
