/*
 * Defines the intermediate document tree. A document is a list of blocks, and paragraphs,
 * headings, captions, list items and table cells hold lists of inline runs. LatexToDocx walks the
 * blocks in order and dispatches on their concrete type, so a block or inline kind without a case
 * there is not written.
 */
using System.Collections.Generic;

namespace LaTeX.Document
{
    // Модель документа, которую строит LatexDocumentParser и читают конвертеры DOCX и HTML

    public sealed class DocDocument
    {
        public List<DocBlock> Blocks { get; } = new List<DocBlock>();
        /// <summary>
        /// Parser messages, which LatexToDocx copies into its ConversionResult.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();
    }

    public abstract class DocBlock { }

    public abstract class DocInline { }

    public sealed class DocText : DocInline
    {
        public DocText(string text) { Text = text; }
        public string Text { get; set; }
        /// <summary>
        /// LatexToDocx also forces bold for text in table header rows.
        /// </summary>
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
    }

    /// <summary>Строчная формула $…$ (исходный текст TeX).</summary>
    public sealed class DocMath : DocInline
    {
        public DocMath(string tex) { Tex = tex; }
        public string Tex { get; }
    }

    public sealed class DocLineBreak : DocInline { }

    public sealed class DocLink : DocInline
    {
        /// <summary>
        /// A URL that does not parse as absolute makes LatexToDocx write the content without a
        /// hyperlink.
        /// </summary>
        public string Url { get; set; }
        public List<DocInline> Content { get; } = new List<DocInline>();
    }

    public sealed class DocTitle : DocBlock
    {
        public List<DocInline> Title { get; } = new List<DocInline>();
        /// <summary>
        /// LatexToDocx writes the author as a subtitle only when its plain text is not blank.
        /// </summary>
        public List<DocInline> Author { get; } = new List<DocInline>();
    }

    public sealed class DocToc : DocBlock { }

    public sealed class DocPageBreak : DocBlock { }

    public sealed class DocHeading : DocBlock
    {
        /// <summary>1 — \chapter, 2 — \section, 3 — \subsection, 4 — \subsubsection.</summary>
        public int Level { get; set; }
        public List<DocInline> Content { get; } = new List<DocInline>();
    }

    public sealed class DocParagraph : DocBlock
    {
        public List<DocInline> Content { get; } = new List<DocInline>();
    }

    /// <summary>Выключная формула: тело \[…\] или окружение \begin{…}…\end{…} целиком.</summary>
    public sealed class DocEquation : DocBlock
    {
        public DocEquation(string tex) { Tex = tex; }
        public string Tex { get; }
    }

    public sealed class DocFigure : DocBlock
    {
        public string Path { get; set; }
        /// <summary>
        /// Requested width; LatexToDocx caps it at the text width and derives the height from the
        /// image's aspect ratio.
        /// </summary>
        public double WidthCm { get; set; } = 16;
        public List<DocInline> Caption { get; } = new List<DocInline>();
    }

    public sealed class DocList : DocBlock
    {
        public bool Ordered { get; set; }
        /// <summary>
        /// Each item is its own inline list; LatexToDocx numbers ordered items 1., 2., and so on,
        /// and marks the others with a bullet.
        /// </summary>
        public List<List<DocInline>> Items { get; } = new List<List<DocInline>>();
    }

    public sealed class DocTable : DocBlock
    {
        /// <summary>Ширины столбцов в долях ширины строки.</summary>
        public List<double> ColumnWidths { get; } = new List<double>();
        public List<DocInline> Caption { get; } = new List<DocInline>();
        public List<DocTableRow> Rows { get; } = new List<DocTableRow>();
    }

    public sealed class DocTableRow
    {
        public bool IsHeader { get; set; }
        public List<DocTableCell> Cells { get; } = new List<DocTableCell>();
    }

    public sealed class DocTableCell
    {
        /// <summary>
        /// Values below 1 count as 1 when LatexToDocx lays out the grid.
        /// </summary>
        public int ColumnSpan { get; set; } = 1;
        /// <summary>
        /// A value above 1 starts a vertical merge, and the rows below carry IsContinuation cells
        /// for it.
        /// </summary>
        public int RowSpan { get; set; } = 1;
        /// <summary>"left", "center" или "right"; null — по умолчанию.</summary>
        public string Align { get; set; }
        /// <summary>Ячейка под \multirow: продолжение вертикального объединения.</summary>
        public bool IsContinuation { get; set; }
        public List<DocInline> Content { get; } = new List<DocInline>();
    }

    /// <summary>Итог преобразования: предупреждения о том, что не удалось перенести.</summary>
    public sealed class ConversionResult
    {
        /// <summary>
        /// Holds the parser's warnings followed by those of the writer.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();
    }
}
