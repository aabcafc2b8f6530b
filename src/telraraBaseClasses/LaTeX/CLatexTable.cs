/*
 * Writes longtable environments into a shared builder and supplies helpers for spanned cells. A
 * constructor emits the opening and the column spec. The first AddRow call emits a header row
 * closed by \endfirsthead, and later calls emit ordinary rows, each followed by \hline. Dispose
 * writes \end{longtable}. COnlySingleFirstValue returns one value on its first read and another on
 * later reads, so that text can be placed in only the first of several rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LaTeX
{
    public class CLatexTable : CLatexDocumentMember
    {
        /// <summary>
        /// Becomes true after the first row, which is written as the header.
        /// </summary>
        bool IsHeadAdded = false;

        public CLatexTable(StringBuilder latex, string caption, string ColsDefinitions) : base(latex)
        {
            _latex.AppendLine(@"\begin{longtable} {" + ColsDefinitions + "}");
            // longtable requires the \caption to be ended with \\ like a row.
            _latex.AppendLine(@"\caption{" + caption + "} \\\\");
        }

        public CLatexTable(StringBuilder latex, string caption, params double[] ColsWidths) : base(latex)
        {
            // Each caption line becomes its own paragraph before the table rather than a \caption;
            // empty lines are dropped.
            string[] captionLines = caption.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in captionLines)
                LatexExtentions.AddParagraph(latex, line);
            // en-US forces a dot decimal separator, so 0.3 prints as 0.3 and not 0,3, which LaTeX
            // would misread.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
            // Widths are fractions of \linewidth: (0.3, 0.7) gives
            // |p{0.3\linewidth}|p{0.7\linewidth}|.
            string ColsDefinitions = string.Join("",
                ColsWidths.Select(w => @"p{" + w.ToString(culture) + @"\linewidth}|"));
            string header = @"\begin{longtable}{|" + ColsDefinitions + "}";
            _latex.AppendLine(header);
        }

        public CLatexTable(StringBuilder latex, string caption, int ColsCount) : base(latex)
        {
            string[] captionLines = caption.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in captionLines)
                LatexExtentions.AddParagraph(latex, line);
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
            // Each column gets an equal share: 4 columns give 0.25 each; 0 gives no columns, and a
            // negative count makes Enumerable.Repeat throw.
            var colWidth = 1.0 / ColsCount;
            string ColsDefinitions = string.Join("", Enumerable.Repeat(@"p{" + colWidth.ToString(culture) + @"\linewidth}|"
               , ColsCount));

            string header = @"\begin{longtable}{|" + ColsDefinitions + "}";
            _latex.AppendLine(header);
        }

        public override void Dispose()
        {
            _latex.AppendLine("\\end{longtable}");
        }

        protected void AddHead(IEnumerable<string> cellsContent)
        {
            _latex.AppendLine(@"\hline");
            string row = string.Join(" & ", cellsContent) + " \\\\";
            _latex.AppendLine(row);
            _latex.AppendLine(@"\hline");
            // \endfirsthead marks the rows above as the first-page head; no \endhead is written,
            // so later pages carry no repeated header.
            _latex.AppendLine(@"\endfirsthead");
            IsHeadAdded = true;
        }

        public void AddRow(params string[] cellsContent)
        {
            AddRow((IEnumerable<string>)cellsContent);
        }

        public void AddRow(IEnumerable<string> cellsContent)
        {
            if (!IsHeadAdded)
            {
                // The first row's cells go only to AddHead and are not written again as a body
                // row.
                AddHead(cellsContent);
                return;
            }

            string row = string.Join(" & ", cellsContent) + "\\\\ \\hline";
            _latex.AppendLine(row);
        }

        /// <summary>
        /// метод для объединения нескольких колонок
        /// </summary>
        /// <param name="colspan">количество колонок, которые надо объединить</param>
        /// <param name="content">содержание объединённой ячейки</param>
        /// <returns>ячейка с содержимым, которая занимает несколько колонок</returns>
        public static string Multicolumn(int colspan, string content)
        {
            // Doubled braces are literal in string.Format: Multicolumn(2, "A") gives
            // \multicolumn{2}{|c|}{A}.
            return string.Format(@"\multicolumn{{{0}}}{{|c|}}{{{1}}}", colspan, content);
        }

        public static string MulticolumnLeft(int colspan, string content)
        {
            return string.Format(@"\multicolumn{{{0}}}{{|l|}}{{{1}}}", colspan, content);
        }

        public static string Multirow(int rowspan, string content)
        {
            return string.Format(@"\multirow{{{0}}}{{*}}{{{1}}}", rowspan, content);
        }
        
        public static string MultirowTop(int rowspan, string content)
        {
            return string.Format(@"\multirow[t]{{{0}}}{{*}}{{{1}}}", rowspan, content);
        }
    }

    /// <summary>
    /// Вспомогательный код, чтобы была возможность классу Формул
    /// использовать функцию "Multirow"
    /// </summary>
    public class COnlySingleFirstValue
    {
        string currentValue;

        readonly string firstValue;
        readonly string anotherValue;

        public COnlySingleFirstValue(string firstValue, string anotherValue)
        {
            this.firstValue = firstValue;
            this.anotherValue = anotherValue;
        }

        public string Value
        {
            get
            {
                // If anotherValue is null, currentValue stays null, so every read then returns
                // firstValue.
                if (currentValue == null)
                {
                    currentValue = anotherValue;
                    return firstValue;
                }

                return currentValue;
            }
        }
    }
}
