/*
 * Converts LaTeX report text into a DocDocument made of headings, paragraphs, lists, tables,
 * figures, equations and title blocks. Parse creates a single-use parser. The parser splits the
 * text into lines and skips the preamble. It then walks the lines with one shared cursor, _i. Each
 * block reader consumes its own lines and moves the cursor past them. Plain text lines collect in
 * _paragraph until a blank line or the next block flushes them. All inline text goes through the
 * recursive ParseInlines scanner, which produces styled text runs, math, links and line breaks.
 * Unsupported constructs add one warning each to the document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using telrara.Common;

namespace LaTeX.Document
{
    /// <summary>
    /// Преобразует исходный текст LaTeX в модель документа <see cref="DocDocument"/>.
    /// </summary>
    public sealed class LatexDocumentParser
    {
        /// <summary>
        /// The result handed back by Parse. Each parser instance builds exactly one document.
        /// </summary>
        private readonly DocDocument _document = new DocDocument();
        /// <summary>
        /// Inline nodes of the paragraph being gathered across several source lines. Every block
        /// reader calls FlushParagraph first, so text that precedes a block stays before it in the
        /// block order.
        /// </summary>
        private readonly List<DocInline> _paragraph = new List<DocInline>();
        /// <summary>Подпись этапа разбора для индикатора хода выполнения.</summary>
        public const string ParseStageCaption = "Разбор текста отчёта";
        /// <summary>
        /// Mutable on purpose. The \title branch and ReadMathEnvironment overwrite the current line
        /// in place, so that the remainder of that line is read next.
        /// </summary>
        private readonly List<string> _lines;
        /// <summary>
        /// Index of the next unread line, shared by all readers. Any branch of TryCommandBlock that
        /// returns true must either advance it or shorten the current line; otherwise Run would
        /// loop on the same line forever.
        /// </summary>
        private int _i;

        /// <summary>
        /// Held until \maketitle builds the title block. A later \title or \author replaces an
        /// earlier one. These fields are not cleared, so a second \maketitle repeats the same
        /// title.
        /// </summary>
        private List<DocInline> _pendingTitle;
        private List<DocInline> _pendingAuthor;

        /// <param name="source">Текст отчёта на языке LaTeX.</param>
        private LatexDocumentParser(string source)
        {
            // "\r\n" is replaced before the lone '\r', so a CRLF pair becomes one line break
            // rather than two. For example, "a\r\nb\rc" becomes three lines. A null source becomes
            // a single empty line.
            string normalized = (source ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
            _lines = new List<string>(normalized.Split('\n'));
        }

        /// <summary>Разбирает текст LaTeX в документ.</summary>
        /// <param name="latex">Текст отчёта на языке LaTeX.</param>
        /// <param name="progress">Индикатор хода выполнения; <see langword="null"/> — без индикатора.</param>
        public static DocDocument Parse(string latex, IOperationProgress progress = null)
        {
            LatexDocumentParser parser = new LatexDocumentParser(latex);
            parser.Run(progress);
            return parser._document;
        }

        /// <summary>
        /// Добавляет предупреждение о конструкции, которую не удалось разобрать или которая
        /// не поддержана конвертером. Одинаковые сообщения добавляются один раз.
        /// </summary>
        /// <param name="message">Текст сообщения об ошибке при разборе.</param>
        private void Warn(string message)
        {
            // Contains is a linear scan. Duplicates are dropped, so an unknown command that
            // appears many times yields one warning.
            if (!_document.Warnings.Contains(message))
            {
                _document.Warnings.Add(message);
            }
        }

        private void Run(IOperationProgress progress = null)
        {
            // The stage is given the total line count, and the loop reports the cursor position on
            // every pass.
            StageProgress stage = new StageProgress(progress, ParseStageCaption, _lines.Count);
            SkipPreamble();

            while (_i < _lines.Count)
            {
                stage.Report(_i);

                string raw = _lines[_i];
                string trimmed = raw.Trim();

                // A blank line ends the current paragraph, as it does in LaTeX.
                if (trimmed.Length == 0)
                {
                    FlushParagraph();
                    _i++;
                    continue;
                }
                // This is checked before TryCommandBlock, whose generic "\end{" branch would
                // otherwise swallow this line and keep reading. Everything after \end{document} is
                // ignored.
                if (trimmed.StartsWith("\\end{document}"))
                {
                    break;
                }
                // When this returns true, the block reader has already moved _i past what it
                // consumed.
                if (TryCommandBlock(trimmed))
                {
                    continue;
                }

                // The raw, untrimmed line is parsed, and a space node is appended so that
                // consecutive source lines join with a space. Extra spaces at the paragraph edges
                // are removed later by Trim in FlushParagraph.
                _paragraph.AddRange(ParseInlines(raw));
                _paragraph.Add(new DocText(" "));
                _i++;
            }

            // Flushes text that runs to the end of the input without a closing blank line.
            FlushParagraph();
            stage.Finish();
        }

        /// <summary>
        /// Пропускает преамбулу до \begin{document}; если его нет, разбор идёт с первой строки.
        /// </summary>
        private void SkipPreamble()
        {
            // The first line that begins with \begin{document} after leading whitespace wins. Text
            // after it on the same line is not read.
            for (int n = 0; n < _lines.Count; n++)
            {
                if (_lines[n].TrimStart().StartsWith("\\begin{document}"))
                {
                    _i = n + 1;
                    return;
                }
            }
            _i = 0;
        }

        /// <summary>
        /// Returns true when the line was handled as a block or a layout command, and false when
        /// Run should treat the line as paragraph text. Matching is by prefix, so starred forms
        /// such as "\section*{...}" take the same path as the plain command.
        /// </summary>
        private bool TryCommandBlock(string trimmed)
        {
            // Heading levels are chapter 1, section 2, subsection 3 and subsubsection 4.
            if (trimmed.StartsWith("\\chapter")) return Heading(1, trimmed, "\\chapter");
            if (trimmed.StartsWith("\\subsubsection")) return Heading(4, trimmed, "\\subsubsection");
            if (trimmed.StartsWith("\\subsection")) return Heading(3, trimmed, "\\subsection");
            if (trimmed.StartsWith("\\section")) return Heading(2, trimmed, "\\section");

            if (trimmed.StartsWith("\\title"))
            {
                string titleArgument = ArgumentOf(trimmed, "\\title");
                _pendingTitle = ParseInlines(titleArgument);
                // превью пишет "\title{ }" + код объекта: остаток строки разбирается дальше
                string rest = trimmed.Substring(Math.Min(trimmed.Length, trimmed.IndexOf('{') + titleArgument.Length + 2)).Trim();
                // When text remains after the argument, the line is replaced by that text and _i
                // is not advanced, so Run processes the remainder on its next pass.
                if (trimmed.IndexOf('{') >= 0 && rest.Length > 0) _lines[_i] = rest; else _i++;
                return true;
            }
            if (trimmed.StartsWith("\\author"))
            {
                // Unlike \title, anything after the \author argument on the same line is dropped.
                _pendingAuthor = ParseInlines(ArgumentOf(trimmed, "\\author"));
                _i++;
                return true;
            }
            if (trimmed.StartsWith("\\maketitle"))
            {
                // Pending title and author are copied in. If either was never set, that part of
                // the title block stays empty.
                FlushParagraph();
                DocTitle title = new DocTitle();
                if (_pendingTitle != null) title.Title.AddRange(_pendingTitle);
                if (_pendingAuthor != null) title.Author.AddRange(_pendingAuthor);
                _document.Blocks.Add(title);
                _i++;
                return true;
            }
            if (trimmed.StartsWith("\\tableofcontents"))
            {
                FlushParagraph();
                _document.Blocks.Add(new DocToc());
                _i++;
                return true;
            }
            if (trimmed.StartsWith("\\newpage") || trimmed.StartsWith("\\clearpage"))
            {
                FlushParagraph();
                _document.Blocks.Add(new DocPageBreak());
                _i++;
                return true;
            }
            // Only a line that is exactly "\par" is a paragraph break here. A \par inside running
            // text reaches ParseInlines, which turns it into a space.
            if (trimmed == "\\par")
            {
                FlushParagraph();
                _i++;
                return true;
            }

            if (trimmed.StartsWith("\\["))
            {
                ReadDisplayEquation();
                return true;
            }

            // The environment name comes from the first \begin{...} on the line, so a starred name
            // keeps its '*'.
            if (trimmed.StartsWith("\\begin{"))
            {
                string env = EnvironmentName(trimmed);
                switch (env)
                {
                    case "longtable":
                    case "tabular":
                        ReadTable(env, trimmed);
                        return true;
                    case "figure":
                        ReadFigure();
                        return true;
                    case "enumerate":
                    case "itemize":
                        ReadList(env);
                        return true;
                    case "flushleft":
                    case "center":
                    case "flushright":
                        // Only the \begin line of these alignment environments is skipped. Their
                        // contents are read as ordinary lines, and their \end line is consumed by
                        // the generic "\end{" branch below.
                        _i++;
                        return true;
                    default:
                        if (IsMathEnvironment(env))
                        {
                            ReadMathEnvironment(env);
                            return true;
                        }
                        // An unrecognised environment is reported once by name, and all of its
                        // lines are skipped up to its \end.
                        Warn("окружение " + env + " пропущено");
                        SkipEnvironment(env);
                        return true;
                }
            }
            if (trimmed.StartsWith("\\end{"))
            {
                // Stray \end lines, including those of the alignment environments above, are
                // consumed silently.
                _i++;
                return true;
            }
            return false;
        }

        /// <summary>Окружения с формулой, которые конвертер переносит как есть.</summary>
        private static bool IsMathEnvironment(string env)
        {
            // Names are compared exactly, which is why the starred and unstarred forms are listed
            // separately.
            switch (env)
            {
                case "equation":
                case "multline":
                case "eqnarray":
                case "equation*":
                case "multline*":
                case "eqnarray*":
                case "align":
                case "align*":
                case "gather":
                case "gather*":
                case "displaymath":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the heading argument from the same line only. It always returns true so that
        /// TryCommandBlock can return its result directly.
        /// </summary>
        private bool Heading(int level, string trimmed, string command)
        {
            FlushParagraph();
            DocHeading heading = new DocHeading { Level = level };
            heading.Content.AddRange(ParseInlines(ArgumentOf(trimmed, command)));
            _document.Blocks.Add(heading);
            _i++;
            return true;
        }

        private void FlushParagraph()
        {
            // After Trim, a paragraph made only of whitespace text has no content and is not
            // added.
            if (_paragraph.Count == 0) return;
            DocParagraph paragraph = new DocParagraph();
            paragraph.Content.AddRange(Trim(_paragraph));
            _paragraph.Clear();
            if (paragraph.Content.Count > 0)
            {
                _document.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Returns a new list. Whitespace-only DocText nodes are dropped from both ends. The
        /// remaining edge text nodes are then trimmed on their outer side and rebuilt with the same
        /// Bold, Italic and Underline. Non-text nodes are never removed. Example: [" ", " Hi ",
        /// math, " "] becomes ["Hi ", math].
        /// </summary>
        private static List<DocInline> Trim(List<DocInline> inlines)
        {
            List<DocInline> result = new List<DocInline>(inlines);
            while (result.Count > 0 && IsBlank(result[0])) result.RemoveAt(0);
            while (result.Count > 0 && IsBlank(result[result.Count - 1])) result.RemoveAt(result.Count - 1);
            if (result.Count > 0)
            {
                if (result[0] is DocText first)
                {
                    result[0] = new DocText(first.Text.TrimStart()) { Bold = first.Bold, Italic = first.Italic, Underline = first.Underline };
                }
                if (result[result.Count - 1] is DocText last)
                {
                    result[result.Count - 1] = new DocText(last.Text.TrimEnd()) { Bold = last.Bold, Italic = last.Italic, Underline = last.Underline };
                }
            }
            return result;
        }

        private static bool IsBlank(DocInline inline)
        {
            return inline is DocText t && string.IsNullOrWhiteSpace(t.Text);
        }

        /// <summary>
        /// Выключная формула \[ ... \]: на одной строке или в нескольких.
        /// </summary>
        private void ReadDisplayEquation()
        {
            FlushParagraph();
            string trimmed = _lines[_i].Trim();
            StringBuilder formula = new StringBuilder();

            // Substring(2) drops the leading "\[". If "\]" is on the same line, the formula is the
            // text between the two markers.
            string first = trimmed.Substring(2);
            int closeIndex = first.IndexOf("\\]", StringComparison.Ordinal);
            if (closeIndex >= 0)
            {
                _document.Blocks.Add(new DocEquation(first.Substring(0, closeIndex).Trim()));
                _i++;
                return;
            }

            formula.Append(first);
            _i++;
            // Continuation lines are joined with single spaces. Text after "\]" on the closing
            // line is dropped.
            while (_i < _lines.Count)
            {
                string line = _lines[_i];
                int end = line.IndexOf("\\]", StringComparison.Ordinal);
                if (end >= 0)
                {
                    formula.Append(' ').Append(line.Substring(0, end));
                    _i++;
                    _document.Blocks.Add(new DocEquation(formula.ToString().Trim()));
                    return;
                }
                formula.Append(' ').Append(line);
                _i++;
            }
            // An unclosed "\[" consumes the rest of the document, but the collected formula is
            // still added after the warning.
            Warn("не закрыта выключная формула \\[");
            _document.Blocks.Add(new DocEquation(formula.ToString().Trim()));
        }

        /// <summary>
        /// Окружения equation / align / gather: формула переносится в блок дословно,
        /// вместе с обёрткой \begin/\end, чтобы конвертер вывел то же окружение.
        /// </summary>
        private void ReadMathEnvironment(string env)
        {
            FlushParagraph();
            StringBuilder content = new StringBuilder();
            string begin = "\\begin{" + env + "}";
            string first = _lines[_i];
            // The first line is cut to just after \begin{env}, so the loop can start on that same
            // line without seeing the opening marker again. A same-line close also works. Example:
            // "\begin{align} a&=b \end{align}" yields the block "\begin{align} a&=b \end{align}".
            _lines[_i] = first.Substring(first.IndexOf(begin, StringComparison.Ordinal) + begin.Length);
            string end = "\\end{" + env + "}";
            while (_i < _lines.Count)
            {
                string line = _lines[_i];
                int endIndex = line.IndexOf(end, StringComparison.Ordinal);
                if (endIndex >= 0)
                {
                    // The body between the markers is kept untrimmed, with the lines joined by
                    // spaces, and the \begin/\end wrapper is added back around it.
                    content.Append(' ').Append(line.Substring(0, endIndex));
                    _i++;
                    _document.Blocks.Add(new DocEquation("\\begin{" + env + "}" + content + "\\end{" + env + "}"));
                    return;
                }
                content.Append(' ').Append(line);
                _i++;
            }
            Warn("не закрыто окружение " + env);
            // If \end{env} is never found, the block holds only the trimmed body without the
            // wrapper, after a warning.
            _document.Blocks.Add(new DocEquation(content.ToString().Trim()));
        }

        private void ReadFigure()
        {
            FlushParagraph();
            DocFigure figure = new DocFigure();
            // The \begin{figure} line itself is skipped. Lines other than \includegraphics,
            // \caption and \end{figure} are ignored.
            _i++;
            while (_i < _lines.Count)
            {
                string line = _lines[_i].Trim();
                if (line.StartsWith("\\end{figure}"))
                {
                    _i++;
                    break;
                }
                // Group 1 is the optional [..] argument and group 2 is the file path. ".*" is
                // greedy, so the path runs to the last '}' on the line. If several
                // \includegraphics appear, the last one wins.
                Match graphics = Regex.Match(line, @"\\includegraphics(?:\[([^\]]*)\])?\{(.*)\}");
                if (graphics.Success)
                {
                    figure.Path = graphics.Groups[2].Value.Trim();
                    // Only an explicit width in cm, mm, in or pt is converted. Any other width
                    // leaves WidthCm as DocFigure sets it.
                    Match width = Regex.Match(graphics.Groups[1].Value, @"width\s*=\s*([\d.,]+)\s*(cm|mm|in|pt)");
                    if (width.Success)
                    {
                        figure.WidthCm = ToCentimetres(width.Groups[1].Value, width.Groups[2].Value);
                    }
                    _i++;
                    continue;
                }
                if (line.StartsWith("\\caption"))
                {
                    figure.Caption.AddRange(ParseInlines(ArgumentOf(line, "\\caption")));
                    _i++;
                    continue;
                }
                _i++;
            }
            // A figure without a path is dropped with a warning, and its caption is lost with it.
            if (string.IsNullOrWhiteSpace(figure.Path))
            {
                Warn("в окружении figure нет \\includegraphics");
                return;
            }
            _document.Blocks.Add(figure);
        }

        private static double ToCentimetres(string value, string unit)
        {
            double number;
            // A decimal comma is accepted by first turning it into a point. If parsing fails, a
            // fixed 16 is returned.
            if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return 16;
            }
            // Examples: 50 mm gives 5, 2 in gives 5.08, 72 pt gives 2.54, and cm is returned
            // unchanged.
            switch (unit)
            {
                case "mm": return number / 10;
                case "in": return number * 2.54;
                case "pt": return number * 2.54 / 72;
                default: return number;
            }
        }

        /// <summary>
        /// Each top-level \item starts a list item. Later non-\item lines are appended to that item
        /// with a space. Lines before the first \item are ignored. Nested lists are flattened into
        /// the text of the current item.
        /// </summary>
        private void ReadList(string env)
        {
            FlushParagraph();
            DocList list = new DocList { Ordered = env == "enumerate" };
            _i++;
            StringBuilder current = new StringBuilder();
            bool inItem = false;
            // вложенные списки остаются в текущем пункте, их пункты — с новой строки; -1 — маркированный, иначе номер пункта
            List<int> nested = new List<int>();
            while (_i < _lines.Count)
            {
                string trimmed = _lines[_i].Trim();
                // A nested \begin is recognised only inside an item. Before the first \item, such
                // a line is simply skipped.
                if (inItem && (trimmed.StartsWith("\\begin{itemize}") || trimmed.StartsWith("\\begin{enumerate}")))
                {
                    nested.Add(trimmed.StartsWith("\\begin{enumerate}") ? 0 : -1);
                    _i++;
                    continue;
                }
                // Nested ends are checked before the list's own end. Otherwise the \end{itemize}
                // of an itemize nested inside an itemize would close the outer list.
                if (nested.Count > 0 && (trimmed.StartsWith("\\end{itemize}") || trimmed.StartsWith("\\end{enumerate}")))
                {
                    nested.RemoveAt(nested.Count - 1);
                    _i++;
                    continue;
                }
                if (trimmed.StartsWith("\\end{" + env + "}"))
                {
                    _i++;
                    break;
                }
                if (trimmed.StartsWith("\\item") && nested.Count > 0)
                {
                    int level = nested.Count - 1;
                    // Numbered levels count up from 0 to 1, 2 and so on, while bulleted levels
                    // stay at -1 and get a dash.
                    if (nested[level] >= 0) nested[level]++;
                    current.Append("\\newline").Append(nested[level] < 0 ? "–" : nested[level] + ".").Append(' ').Append(trimmed.Substring(5).TrimStart());
                    _i++;
                    continue;
                }
                if (trimmed.StartsWith("\\item"))
                {
                    if (inItem)
                    {
                        // Substring(5) removes the five characters of "\item". The previous item
                        // is parsed before the buffer is reset for the new one.
                        list.Items.Add(ParseInlines(current.ToString()));
                    }
                    current.Length = 0;
                    inItem = true;
                    current.Append(trimmed.Substring(5).TrimStart());
                    _i++;
                    continue;
                }
                if (inItem)
                {
                    current.Append(' ').Append(trimmed);
                }
                _i++;
            }
            if (inItem)
            {
                list.Items.Add(ParseInlines(current.ToString()));
            }
            // A list with no items adds no block.
            if (list.Items.Count > 0)
            {
                _document.Blocks.Add(list);
            }
        }

        /// <summary>
        /// The first line that starts with the matching \end closes the environment. If none is
        /// found, the skip runs to the end of the input.
        /// </summary>
        private void SkipEnvironment(string env)
        {
            string end = "\\end{" + env + "}";
            _i++;
            while (_i < _lines.Count)
            {
                if (_lines[_i].Trim().StartsWith(end, StringComparison.Ordinal))
                {
                    _i++;
                    return;
                }
                _i++;
            }
        }

        private void ReadTable(string env, string beginLine)
        {
            FlushParagraph();
            DocTable table = new DocTable();
            // Column widths come only from the column spec on the \begin line.
            table.ColumnWidths.AddRange(ParseColumnSpec(ColumnSpecOf(beginLine)));

            // \endfirsthead / \endhead отделяют строки шапки от тела: всё, что набрано
            // до последней из этих команд, становится шапкой таблицы.
            StringBuilder source = new StringBuilder();
            // Set to the length of the collected source at each \endfirsthead or \endhead, so the
            // last one wins. Both the first-page head and the repeated head therefore fall into
            // the header. -1 means there are no header rows.
            int breakIndex = -1;

            _i++;
            string end = "\\end{" + env + "}";
            while (_i < _lines.Count)
            {
                string trimmed = _lines[_i].Trim();
                if (trimmed.StartsWith(end, StringComparison.Ordinal))
                {
                    _i++;
                    break;
                }
                if (trimmed.StartsWith("\\caption"))
                {
                    table.Caption.AddRange(ParseInlines(ArgumentOf(trimmed, "\\caption")));
                    _i++;
                    continue;
                }
                if (trimmed.StartsWith("\\endfirsthead") || trimmed.StartsWith("\\endhead"))
                {
                    breakIndex = source.Length;
                    _i++;
                    continue;
                }
                string cleaned = trimmed;
                cleaned = cleaned.Replace("\\hline", " ");
                // \b stops \endfoot from matching inside longer command names. Lines that are
                // empty after the rules are removed are not collected.
                cleaned = Regex.Replace(cleaned, @"\\(toprule|midrule|bottomrule|endlastfoot|endfoot)\b", " ");
                if (cleaned.Trim().Length > 0)
                {
                    // Each kept line ends with '\n'. That character lets a % comment inside a cell
                    // end at the line boundary when ParseInlines reads the cell.
                    source.Append(cleaned).Append('\n');
                }
                _i++;
            }

            string all = source.ToString();
            string headSource = breakIndex >= 0 && breakIndex <= all.Length ? all.Substring(0, breakIndex) : string.Empty;
            string bodySource = breakIndex >= 0 && breakIndex <= all.Length ? all.Substring(breakIndex) : all;

            foreach (string row in SplitRows(headSource))
            {
                AddRow(table, row, true);
            }
            foreach (string row in SplitRows(bodySource))
            {
                AddRow(table, row, false);
            }

            // Runs after all rows exist, because a \multirow marks cells in the rows below it.
            ApplyVerticalMerges(table);

            if (table.Rows.Count > 0)
            {
                _document.Blocks.Add(table);
            }
            else
            {
                Warn("пустая таблица " + env);
            }
        }

        private void AddRow(DocTable table, string source, bool isHeader)
        {
            if (source.Trim().Length == 0) return;
            DocTableRow row = new DocTableRow { IsHeader = isHeader };
            foreach (string cell in SplitTopLevel(source, '&'))
            {
                DocTableCell result = new DocTableCell();
                string text = cell.Trim();
                // Example: "\multicolumn{2}{c}{Total}" gives ColumnSpan 2 and Align "center", and
                // the text becomes "Total". span.Length - 1 is the index of the '{' that the
                // pattern ends on.
                Match span = Regex.Match(text, @"^\\multicolumn\s*\{(\d+)\}\s*\{([^}]*)\}\s*\{");
                if (span.Success)
                {
                    result.ColumnSpan = int.Parse(span.Groups[1].Value);
                    result.Align = AlignFromSpec(span.Groups[2].Value);
                    text = InnermostArgument(text, span.Length - 1);
                }
                // This check runs on the text after \multicolumn was unwrapped, so
                // \multicolumn{2}{c}{\multirow{3}{*}{X}} gets both spans. The optional [..]
                // argument and the width argument are skipped.
                Match vertical = Regex.Match(text, @"^\\multirow\s*(?:\[[^\]]*\])?\s*\{(\d+)\}\s*\{[^}]*\}\s*\{");
                if (vertical.Success)
                {
                    result.RowSpan = int.Parse(vertical.Groups[1].Value);
                    text = InnermostArgument(text, vertical.Length - 1);
                }
                result.Content.AddRange(ParseInlines(text));
                row.Cells.Add(result);
            }
            table.Rows.Add(row);
        }

        /// <summary>
        /// Ячейки в строках под ячейкой \multirow помечаются как продолжения
        /// вертикального объединения.
        /// </summary>
        private static void ApplyVerticalMerges(DocTable table)
        {
            // Cells below are found by their position in the row, not by the column once spans are
            // counted. Example: a RowSpan 3 cell at index 1 of row 0 marks index 1 in rows 1 and
            // 2. Rows too short for that index, and spans that run past the last row, are skipped.
            for (int r = 0; r < table.Rows.Count; r++)
            {
                DocTableRow row = table.Rows[r];
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    DocTableCell cell = row.Cells[c];
                    if (cell.RowSpan <= 1) continue;
                    for (int k = 1; k < cell.RowSpan && r + k < table.Rows.Count; k++)
                    {
                        DocTableRow below = table.Rows[r + k];
                        if (c >= below.Cells.Count) continue;
                        below.Cells[c].IsContinuation = true;
                    }
                }
            }
        }

        private static string AlignFromSpec(string spec)
        {
            // 'c' is tested before 'r', so a spec that contains both yields center.
            if (spec.IndexOf('c') >= 0) return "center";
            if (spec.IndexOf('r') >= 0) return "right";
            return "left";
        }

        /// <summary>
        /// Содержимое группы {…}, открытой в позиции <paramref name="openBraceIndex"/>, с учётом
        /// вложенных скобок. Если в этой позиции нет '{', возвращается исходная строка.
        /// </summary>
        private static string InnermostArgument(string source, int openBraceIndex)
        {
            // A backslash skips the next character, so \{ and \} do not change the depth. Example:
            // "\caption{A {b} c}" with the brace at 8 gives "A {b} c". An unclosed group returns
            // everything after the brace.
            if (openBraceIndex < 0 || openBraceIndex >= source.Length || source[openBraceIndex] != '{')
            {
                return source;
            }
            int depth = 0;
            for (int i = openBraceIndex; i < source.Length; i++)
            {
                char ch = source[i];
                if (ch == '\\') { i++; continue; }
                if (ch == '{') depth++;
                else if (ch == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return source.Substring(openBraceIndex + 1, i - openBraceIndex - 1);
                    }
                }
            }
            return source.Substring(openBraceIndex + 1);
        }

        private static string ColumnSpecOf(string beginLine)
        {
            // The first '}' closes the environment name, and the next '{' opens the spec. Example:
            // "\begin{longtable}[c]{lr}" gives "lr", so an optional [..] argument is skipped.
            int closing = beginLine.IndexOf('}');
            if (closing < 0) return string.Empty;
            int braceIndex = beginLine.IndexOf('{', closing);
            if (braceIndex < 0) return string.Empty;
            return InnermostArgument(beginLine, braceIndex);
        }

        private static IEnumerable<double> ParseColumnSpec(string spec)
        {
            List<double> widths = new List<double>();
            if (string.IsNullOrWhiteSpace(spec)) return widths;

            // p, m and b columns given as a fraction of \linewidth keep those fractions. Example:
            // "p{0.3\linewidth}p{0.7\linewidth}" gives 0.3 and 0.7.
            foreach (Match match in Regex.Matches(spec, @"[pmb]\{\s*([\d.]+)\s*\\linewidth\s*\}"))
            {
                double value;
                if (double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    widths.Add(value);
                }
            }
            if (widths.Count > 0) return widths;

            // Otherwise every l, c or r letter gets an equal share. For example, "|l|c|r|" gives
            // three widths of 1/3. An empty spec gives no widths.
            int count = 0;
            foreach (char c in spec)
            {
                if (c == 'l' || c == 'c' || c == 'r') count++;
            }
            for (int i = 0; i < count; i++) widths.Add(1.0 / count);
            return widths;
        }

        /// <summary>Разбивает текст таблицы по "\\" верхнего уровня; "\\" внутри фигурных скобок и формул $…$ не трогает.</summary>
        private static IEnumerable<string> SplitRows(string source)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(source)) return result;

            int depth = 0;
            bool math = false;
            int start = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char ch = source[i];
                // '$' toggles math mode. Inside math, braces and "\\" are ignored. "\$" never
                // toggles, because the backslash branch consumes the '$'.
                if (ch == '$')
                {
                    math = !math;
                    continue;
                }
                if (ch == '\\' && i + 1 < source.Length)
                {
                    if (source[i + 1] == '\\' && depth == 0 && !math)
                    {
                        result.Add(source.Substring(start, i - start));
                        i++;
                        start = i + 1;
                        continue;
                    }
                    i++;
                    continue;
                }
                if (math) continue;
                if (ch == '{') depth++;
                else if (ch == '}') depth--;
            }
            // The text after the last "\\" becomes the final row. The loop below then drops parts
            // that are only whitespace, such as a trailing "\n".
            if (start < source.Length) result.Add(source.Substring(start));

            List<string> trimmed = new List<string>();
            foreach (string part in result)
            {
                if (part.Trim().Length > 0) trimmed.Add(part);
            }
            return trimmed;
        }

        /// <summary>Разбивает по разделителю, игнорируя вложенные {…} и формулы $…$.</summary>
        private static IEnumerable<string> SplitTopLevel(string source, char separator)
        {
            List<string> result = new List<string>();
            int depth = 0;
            bool math = false;
            int start = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char ch = source[i];
                if (ch == '\\' && i + 1 < source.Length) { i++; continue; }
                if (ch == '$') { math = !math; continue; }
                if (math) continue;
                if (ch == '{') depth++;
                else if (ch == '}') depth--;
                else if (ch == separator && depth == 0)
                {
                    result.Add(source.Substring(start, i - start));
                    start = i + 1;
                }
            }
            result.Add(source.Substring(start));
            return result;
        }

        /// <summary>Аргумент команды вида \cmd{...}: содержимое первой фигурной скобки с учётом вложенности.</summary>
        private static string ArgumentOf(string line, string command)
        {
            // Uses the first '{' after the command, so "\caption[short]{long}" yields "long".
            // Returns an empty string when there is no command or no brace.
            int index = line.IndexOf(command, StringComparison.Ordinal);
            if (index < 0) return string.Empty;
            int brace = line.IndexOf('{', index);
            if (brace < 0) return string.Empty;
            return InnermostArgument(line, brace);
        }

        private static string EnvironmentName(string line)
        {
            Match match = Regex.Match(line, @"\\begin\{([^}]*)\}");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        /// <summary>Разбирает текст абзаца, заголовка, ячейки или подписи на узлы.</summary>
        public List<DocInline> ParseInlines(string source)
        {
            List<DocInline> result = new List<DocInline>();
            ParseInlines(source ?? string.Empty, false, false, false, result);
            return Merge(result);
        }

        /// <summary>
        /// The style flags are passed down by value. Each styled group recurses with one more flag
        /// set and appends to the same target, so the nodes keep their source order. Buffered text
        /// is flushed with the current flags before any non-text node or change of style.
        /// </summary>
        private void ParseInlines(string source, bool bold, bool italic, bool underline, List<DocInline> target)
        {
            StringBuilder text = new StringBuilder();

            Action flush = () =>
            {
                if (text.Length > 0)
                {
                    target.Add(new DocText(text.ToString()) { Bold = bold, Italic = italic, Underline = underline });
                    text.Length = 0;
                }
            };

            int i = 0;
            while (i < source.Length)
            {
                char ch = source[i];

                if (ch == '$')
                {
                    // If the '$' is unclosed, the rest of the source is appended as plain text
                    // without the '$', and scanning stops.
                    int close = FindMathEnd(source, i + 1);
                    if (close < 0)
                    {
                        Warn("не закрыта строчная формула $");
                        text.Append(source.Substring(i + 1));
                        break;
                    }
                    flush();
                    target.Add(new DocMath(source.Substring(i + 1, close - i - 1)));
                    i = close + 1;
                    continue;
                }
                // Skips up to the next '\n', which is then read as ordinary text, or to the end of
                // the source. An escaped "\%" never gets here, because its backslash is handled
                // first.
                if (ch == '%')
                {
                    int lineEnd = source.IndexOf('\n', i);
                    i = lineEnd < 0 ? source.Length : lineEnd;
                    continue;
                }
                if (ch == '~')
                {
                    text.Append('\u00A0');
                    i++;
                    continue;
                }
                // Three dashes are tested before two, so "---" gives an em dash rather than an en
                // dash followed by a hyphen.
                if (ch == '-' && i + 2 < source.Length && source[i + 1] == '-' && source[i + 2] == '-')
                {
                    text.Append('—');
                    i += 3;
                    continue;
                }
                if (ch == '-' && i + 1 < source.Length && source[i + 1] == '-')
                {
                    text.Append('–');
                    i += 2;
                    continue;
                }
                // Bare braces are dropped, and their contents continue in the current style.
                if (ch == '{' || ch == '}')
                {
                    i++;
                    continue;
                }
                if (ch != '\\')
                {
                    text.Append(ch);
                    i++;
                    continue;
                }

                int nameStart = i + 1;
                int nameEnd = nameStart;
                // Command names are limited to ASCII letters. That way "\newline" directly
                // followed by Cyrillic text, or by the list dash, is not read as one longer name.
                while (nameEnd < source.Length && char.IsLetter(source[nameEnd]) && source[nameEnd] < 128)
                {
                    nameEnd++;
                }
                // A backslash followed by a non-letter is a control symbol. "\\" becomes a line
                // break, and any other symbol is kept literally, so \%, \&, \_ and \$ become %, &,
                // _ and $. A lone backslash at the end is dropped.
                if (nameEnd == nameStart)
                {
                    if (nameStart < source.Length)
                    {
                        char escaped = source[nameStart];
                        if (escaped == '\\')
                        {
                            flush();
                            target.Add(new DocLineBreak());
                        }
                        else
                        {
                            text.Append(escaped);
                        }
                        i = nameStart + 1;
                    }
                    else
                    {
                        i = nameStart;
                    }
                    continue;
                }

                string command = source.Substring(nameStart, nameEnd - nameStart);
                int position = nameEnd;

                switch (command)
                {
                    case "textbf":
                    case "mathbf":
                    case "bf":
                        flush();
                        // Only the braced form is styled. For "\bf word" no group follows, so
                        // ReadGroup returns an empty string and "word" keeps the current style.
                        ParseInlines(ReadGroup(source, ref position), true, italic, underline, target);
                        i = position;
                        continue;
                    case "textit":
                    case "it":
                    case "emph":
                        flush();
                        ParseInlines(ReadGroup(source, ref position), bold, true, underline, target);
                        i = position;
                        continue;
                    case "underline":
                        flush();
                        ParseInlines(ReadGroup(source, ref position), bold, italic, true, target);
                        i = position;
                        continue;
                    case "textbackslash":
                        text.Append('\\');
                        // Consumes an optional empty "{}" right after the command, so
                        // "\textbackslash{}" leaves no braces behind.
                        SkipEmptyGroup(source, ref position);
                        i = position;
                        continue;
                    case "href":
                        flush();
                        // \href reads two groups, the URL and then the label. The label is parsed
                        // straight into the link content with the current style.
                        string url = ReadGroup(source, ref position);
                        string label = ReadGroup(source, ref position);
                        DocLink link = new DocLink { Url = url };
                        ParseInlines(label, bold, italic, underline, link.Content);
                        target.Add(link);
                        i = position;
                        continue;
                    case "text":
                    case "texttt":
                    case "textrm":
                    case "mbox":
                    case "textnormal":
                        flush();
                        // The font or box change is ignored, and the argument is read in the
                        // surrounding style.
                        ParseInlines(ReadGroup(source, ref position), bold, italic, underline, target);
                        i = position;
                        continue;
                    case "par":
                        text.Append(' ');
                        i = position;
                        continue;
                    case "newline":
                        flush();
                        target.Add(new DocLineBreak());
                        i = position;
                        continue;
                    case "quad":
                        text.Append('\u2003');
                        i = position;
                        continue;
                    // Layout and size commands are dropped without reading an argument. Any text
                    // after them stays in the current style.
                    case "centering":
                    case "normalsize":
                    case "hline":
                    case "small":
                    case "large":
                    case "Large":
                    case "raggedright":
                    case "noindent":
                    case "footnotesize":
                    case "arraybackslash":
                        i = position;
                        continue;
                    default:
                        // The command name is kept as text without the backslash. The braces of
                        // its argument are then dropped by the brace branch, so "\foo{bar}"
                        // becomes "foobar".
                        Warn("неизвестная команда \\" + command + " в тексте абзаца");
                        text.Append(command);
                        i = position;
                        continue;
                }
            }

            flush();
        }

        /// <summary>Индекс закрывающего $: \$ входит в текст и не закрывает формулу.</summary>
        private static int FindMathEnd(string source, int from)
        {
            // A backslash skips the next character, so "\$" inside a formula does not end it.
            // Returns -1 when no closing '$' exists.
            for (int i = from; i < source.Length; i++)
            {
                if (source[i] == '\\') { i++; continue; }
                if (source[i] == '$') return i;
            }
            return -1;
        }

        private static string ReadGroup(string source, ref int position)
        {
            while (position < source.Length && source[position] == ' ') position++;
            if (position >= source.Length || source[position] != '{') return string.Empty;

            int depth = 0;
            int start = position + 1;
            // Example: in "\textbf {a{b}c} d", the group read is "a{b}c" and position ends just
            // after its '}'. An unclosed group returns the rest of the source and moves position
            // to the end.
            for (int i = position; i < source.Length; i++)
            {
                char ch = source[i];
                if (ch == '\\') { i++; continue; }
                if (ch == '{') depth++;
                else if (ch == '}')
                {
                    depth--;
                    if (depth == 0)
                    {
                        string content = source.Substring(start, i - start);
                        position = i + 1;
                        return content;
                    }
                }
            }
            string rest = source.Substring(start);
            position = source.Length;
            return rest;
        }

        private static void SkipEmptyGroup(string source, ref int position)
        {
            // Only the exact "{}" is consumed. A group with contents is left for the main loop.
            if (position + 1 < source.Length && source[position] == '{' && source[position + 1] == '}')
            {
                position += 2;
            }
        }

        /// <summary>Склеивает соседние фрагменты с одинаковым начертанием.</summary>
        private static List<DocInline> Merge(List<DocInline> inlines)
        {
            // Appends each DocText to the previous result node when all three style flags match.
            // That previous node's Text is changed in place. Example: [bold "a", bold "b", math,
            // plain "c"] gives [bold "ab", math, plain "c"]. Text separated by any non-text node
            // is never merged.
            List<DocInline> result = new List<DocInline>();
            foreach (DocInline inline in inlines)
            {
                if (!(inline is DocText text))
                {
                    result.Add(inline);
                    continue;
                }
                DocText previous = result.Count > 0 ? result[result.Count - 1] as DocText : null;
                if (previous != null && previous.Bold == text.Bold && previous.Italic == text.Italic && previous.Underline == text.Underline)
                {
                    previous.Text += text.Text;
                }
                else
                {
                    result.Add(text);
                }
            }
            return result;
        }
    }
}
