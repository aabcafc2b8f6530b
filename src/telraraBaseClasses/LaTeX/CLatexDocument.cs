/*
 * Builds a LaTeX report as text in one StringBuilder shared with the caller and with every member
 * object it creates. The constructor writes the preamble and \begin{document}. The New* and Add*
 * methods append fragments in call order, and Dispose writes \end{document}. Members returned by
 * New* write their opening text at once and their closing text when disposed, so callers must
 * dispose them in nesting order and before the document itself; nothing checks that order.
 */
using System;
using System.Text;

namespace LaTeX
{
    /// <summary>
    /// Класс, представляющий содержимое будущего документа LaTeX.
    /// </summary>
    public class CLatexDocument: IDisposable
    {
        /// <summary>
        /// The single buffer all output goes to; readonly keeps the reference fixed, since callers
        /// and members hold it.
        /// </summary>
        readonly StringBuilder _latexCode = new StringBuilder();

        /// <summary>
        /// Конструктор, формирующий преамбулу
        /// латексового документа
        /// </summary>
        public CLatexDocument(out StringBuilder LatexCode)
        {
            // Handing out the buffer lets the caller read the finished text or append raw code
            // directly.
            LatexCode = _latexCode;
            //Прикручиваем кодировку
            _latexCode.AppendLine("\\documentclass[12pt]{report}");
            _latexCode.AppendLine("\\usepackage[utf8]{inputenc}");
            _latexCode.AppendLine("\\usepackage[russian]{babel}");
            // longtable is needed by CLatexTable, and graphicx by the \includegraphics that
            // CLatexFigure writes.
            _latexCode.AppendLine("\\usepackage{longtable}");
            // Margins are in millimetres with no header or footer; the next line fixes the paper
            // to A4 size.
            _latexCode.AppendLine("\\usepackage[left=25mm, top=20mm, right=10mm, bottom=20mm, nohead, nofoot]{geometry}");
            _latexCode.AppendLine("\\geometry{papersize={210mm, 297mm}}");
            _latexCode.AppendLine("\\usepackage{indentfirst}");
            _latexCode.AppendLine("\\usepackage{amsmath, amsfonts}");
            _latexCode.AppendLine("\\usepackage{graphicx}");
            _latexCode.AppendLine("\\begin{document}");
        }

        public void Dispose()
        {
            // Each call appends another \end{document}, so dispose exactly once, after all members
            // are disposed.
            _latexCode.AppendLine("\\end{document}");
        }

        /// <summary>
        /// добавление строчки в текст документа.
        /// </summary>
        /// <param name="str"></param>
        public void AppendLine(string str)
        {
            _latexCode.AppendLine(str);
        }

        /// <summary>
        /// добавление строчки в текст документа.
        /// </summary>
        /// <param name="str"></param>
        public void Append(string str)
        {
            _latexCode.Append(str);
        }

        public CLatexChapter NewChapter(string caption)
        {
            return new CLatexChapter(_latexCode, caption);
        }

        /// <summary>
        /// Создание раздела с заголовком.
        /// </summary>
        /// <param name="caption"></param>
        /// <returns></returns>
        public CLatexSection NewSection(string caption)
        {
            return new CLatexSection(_latexCode, caption);
        }

        /// <summary>
        /// Создание подраздела с заголовком.
        /// </summary>
        /// <param name="caption"></param>
        /// <returns></returns>
        public CLatexSubSection NewSubSection(string caption)
        {
            return new CLatexSubSection(_latexCode, caption);
        }

        public CLatexSubSubSection NewSubSubSection(string caption)
        {
            return new CLatexSubSubSection(_latexCode, caption);
        }

        /// <summary>
        /// Создание параграфа с содержимым.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public CLatexParagraph NewParagraph(string content)
        {
            return new CLatexParagraph(_latexCode, content);
        }

        public void AddParagraph(string content)
        {
            // The using block writes the content and then the blank line that ends the paragraph.
            using (CLatexParagraph paragraph = NewParagraph(content))
            {

            }
        }

        public void AddFigure(string caption, string filename)
        {
            using (CLatexFigure figure = new CLatexFigure(_latexCode, caption, filename))
            {

            }
        }

        public void AddFigure(string filename)
        {
            using (CLatexFigure figure = new CLatexFigure(_latexCode, filename))
            {

            }
        }

        /// <summary>
        /// Создание равнения с содержимым.
        /// </summary>
        /// <param name="content"></param>
        public void AddEquation(string content)
        {
            // Order matters: the constructor writes \[, the content follows, and Dispose writes \]
            // after it.
            using (CLatexEquation equation = new CLatexEquation(_latexCode))
            {
                _latexCode.AppendLine(content);
            }
        }

        /// <summary>
        /// ColsDefinitions is used verbatim as the longtable column spec, e.g. |l|c|; the returned
        /// table must be disposed to write \end{longtable}.
        /// </summary>
        public CLatexTable NewTable(string caption, string ColsDefinitions)
        {
            return new CLatexTable(_latexCode, caption, ColsDefinitions);
        }

        public CLatexTable NewTable(string caption, params double[] ColsWidths)
        {
            return new CLatexTable(_latexCode, caption, ColsWidths);
        }
                
    }
}
