/*
 * Extension methods that write LaTeX fragments straight into any StringBuilder, without a
 * CLatexDocument. Each Add* method creates the matching member object inside a using block, so its
 * opening text and any closing text are written together and nothing is left open. NewTable
 * instead returns an open table, because rows are added later; the caller must dispose it to write
 * \end{longtable}.
 */
using LaTeX.Omml;
using System.Text;

namespace LaTeX
{
    /// <summary>
    /// Класс методов-расширений для добавления
    /// LaTeX-контента в документ LaTeX.
    /// </summary>
    public static class LatexExtentions
    {
        public static void AddChapter(this StringBuilder me, string title)
        {
            using (CLatexChapter chapter = new CLatexChapter(me, title))
            { }
        }

        public static void AddSection(this StringBuilder me, string title)
        {
            using (CLatexSection section = new CLatexSection(me, title))
            { }
        }

        public static void AddSubSection(this StringBuilder me, string title)
        {
            using (CLatexSubSection subsection = new CLatexSubSection(me, title))
            { }
        }
        
        public static void AddSubSubSection(this StringBuilder me, string title)
        {
            using (CLatexSubSubSection subsubsection = new CLatexSubSubSection(me, title))
            { }
        }

        public static void AddParagraph(this StringBuilder me, string content)
        {
            using (CLatexParagraph paragraph = new CLatexParagraph(me, content))
            { }
        }

        public static void AddEquation(this StringBuilder me, string content)
        {
            // Without braces the using still covers the AppendLine, so the content lands between
            // \[ and \].
            using (CLatexEquation equation = new CLatexEquation(me))
                me.AppendLine(content);
        }

        public static void AddFigure(this StringBuilder me, string caption, string filename)
        {
            using (CLatexFigure figure = new CLatexFigure(me, caption, filename))
            { }
        }

        public static CLatexTable NewTable(this StringBuilder me, string caption, string ColsDefinitions)
        {
            return new CLatexTable(me, caption, ColsDefinitions);
        }

        public static CLatexTable NewTable(this StringBuilder me, string caption, params double[] ColsWidths)
        {
            return new CLatexTable(me, caption, ColsWidths);
        }

        /// <summary>
        /// Splits the full line width evenly between ColsCount columns, each followed by a vertical
        /// rule.
        /// </summary>
        public static CLatexTable NewTable(this StringBuilder me, string caption, int ColsCount)
        {
            return new CLatexTable(me, caption, ColsCount);
        }


    }
}
