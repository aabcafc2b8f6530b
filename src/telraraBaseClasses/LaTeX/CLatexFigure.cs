/*
 * Emits a complete figure environment entirely in the constructor, with the image 16 cm wide and
 * the h placement hint, so Dispose has nothing to close.
 */
using System.Text;

namespace LaTeX
{
    public class CLatexFigure : CLatexDocumentMember
    {
        public CLatexFigure(StringBuilder latex, string caption, string filename): base(latex)
        {
            _latex.AppendLine(@"\begin{figure}[h]");
            _latex.AppendLine(@"\includegraphics[width=16cm]{" + filename + "}");
            // Blank or whitespace-only captions are dropped, so no empty \caption is written.
            if(!string.IsNullOrWhiteSpace(caption))
                _latex.AppendLine(@"\caption{" + caption + "}");
            _latex.AppendLine(@"\end{figure}");
        }
        public CLatexFigure(StringBuilder latex, string filename) : base(latex)
        {
            _latex.AppendLine(@"\begin{figure}[h]");
            _latex.AppendLine(@"\includegraphics[width=16cm]{" + filename + "}");
            _latex.AppendLine(@"\end{figure}");
        }

        public override void Dispose()
        {
            
        }
    }
}
