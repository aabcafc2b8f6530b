/*
 * Turns LaTeX source into a standalone HTML page. LatexDocumentParser builds a DocDocument, and a
 * single Writer walks its blocks in order, appending HTML to one buffer. Placeholders in the
 * template file are then replaced and the page is saved as UTF-8. Warnings from the parser and
 * from Writer go into the same list inside the returned ConversionResult. Formulas stay as TeX
 * between MathJax delimiters, and a bare % inside them is escaped first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LaTeX.Document;

namespace LaTeX.Html
{
    /// <summary>
    /// Преобразует LaTeX в HTML для окна просмотра: формулы остаются в TeX (\( \) и \[ \]) и
    /// набираются MathJax, ссылки \href (в т. ч. app://object/…) становятся &lt;a href&gt;,
    /// рисунки встраиваются в страницу. Шаблон содержит метки {{lang}}, {{title}}, {{mathjax}} и {{body}}.
    /// </summary>
    public static class LatexToHtml
    {
        /// <summary>
        /// The page title is read from writer.Title only after Write has run, because Title is set
        /// while the DocTitle block is written; reading it earlier gives an empty string.
        /// </summary>
        public static ConversionResult ConvertToFile(string latex, string templatePath, string mathJaxPath,
            string htmlFileName, string culture, string baseDirectory)
        {
            DocDocument document = LatexDocumentParser.Parse(latex);
            ConversionResult result = new ConversionResult();
            result.Warnings.AddRange(document.Warnings);

            // Writer receives the result's own Warnings list, so warnings it adds (for example, a
            // missing figure) reach the caller without any copy step.
            Writer writer = new Writer(result.Warnings, baseDirectory);
            string body = writer.Write(document);
            // {{body}} is replaced last and is not encoded, so placeholder text that appears
            // inside the generated body is never substituted. The other three values are
            // HTML-encoded, and the MathJax path becomes an absolute file URI.
            string page = File.ReadAllText(templatePath, Encoding.UTF8)
                .Replace("{{lang}}", Encode(string.IsNullOrEmpty(culture) ? CultureInfo.CurrentUICulture.Name : culture))
                .Replace("{{title}}", Encode(writer.Title))
                .Replace("{{mathjax}}", Encode(new Uri(Path.GetFullPath(mathJaxPath)).AbsoluteUri))
                .Replace("{{body}}", body);
            // Path.GetFullPath is applied before GetDirectoryName so that a bare file name such as
            // "out.html" resolves to the current directory rather than an empty folder name.
            string folder = Path.GetDirectoryName(Path.GetFullPath(htmlFileName));
            Directory.CreateDirectory(folder);
            // UTF8Encoding(false) writes the page without a byte order mark.
            File.WriteAllText(htmlFileName, page, new UTF8Encoding(false));
            return result;
        }

        /// <summary>
        /// A null value is encoded as an empty string instead of being passed on as null.
        /// </summary>
        private static string Encode(string text) => WebUtility.HtmlEncode(text ?? string.Empty);

        // MathJax читает голый % в формуле как начало комментария: он экранируется;
        // аргумент \text{…} (единицы измерения, muPercent) MathJax берёт как есть, там % остаётся
        private static readonly Regex MathPercent = new Regex(@"\\(?:text(?:rm|bf|it|tt|normal)?|mbox)\s*\{(?:[^{}]|\{[^{}]*\})*\}|\\.|%");

        /// <summary>
        /// The alternatives are tried left to right at each position. \text{…} or \mbox{…} groups
        /// (with one level of nested braces) and escaped pairs such as \% match first and are kept
        /// as they are, so only a bare % becomes \%. Example: "50% \text{5%}" becomes "50\%
        /// \text{5%}".
        /// </summary>
        private static string MathJaxTex(string tex) => MathPercent.Replace(tex ?? string.Empty, m => m.Value == "%" ? "\\%" : m.Value);

        /// <summary>
        /// Writer is used once per document and keeps its output and heading counter across all
        /// blocks, so a new instance is needed for each conversion.
        /// </summary>
        private sealed class Writer
        {
            private readonly List<string> _warnings;
            private readonly string _baseDirectory;
            private readonly StringBuilder _html = new StringBuilder();
            /// <summary>
            /// Counts headings in document order to build the ids h1, h2, …; the table of contents
            /// numbers headings the same way so its links hit these ids.
            /// </summary>
            private int _headingNumber;

            public Writer(List<string> warnings, string baseDirectory)
            {
                _warnings = warnings;
                _baseDirectory = baseDirectory;
            }

            public string Title { get; private set; } = string.Empty;

            public string Write(DocDocument document)
            {
                // The whole document is passed on so that a DocToc block can list every heading,
                // including headings that come after it.
                foreach (DocBlock block in document.Blocks) WriteBlock(block, document);
                return _html.ToString();
            }

            private void WriteBlock(DocBlock block, DocDocument document)
            {
                switch (block)
                {
                    case DocHeading heading:
                        // Levels are clamped to 1–4 and shifted by one, so sections map to h2–h5
                        // and h1 stays for the title. Example: level 0 gives h2, and level 7 gives
                        // h5.
                        int level = Math.Max(1, Math.Min(4, heading.Level)) + 1;
                        _html.Append("<h").Append(level).Append(" id=\"h").Append(++_headingNumber).Append("\">");
                        Inlines(heading.Content);
                        _html.Append("</h").Append(level).Append(">\n");
                        break;
                    case DocParagraph paragraph:
                        Element("p", paragraph.Content);
                        break;
                    case DocTitle title:
                        Title = Inline(title.Title, true).Trim();
                        Element("h1 class=\"title\"", title.Title);
                        Element("p class=\"author\"", title.Author);
                        break;
                    case DocToc _:
                        _html.Append("<nav class=\"toc\"><ul>\n");
                        // number is incremented for every heading, including the level-4 headings
                        // that are skipped, so it stays aligned with _headingNumber. Example:
                        // headings of levels 1, 4 and 2 produce links to #h1 and #h3.
                        int number = 0;
                        foreach (DocHeading h in document.Blocks.OfType<DocHeading>())
                        {
                            number++;
                            if (h.Level > 3) continue;
                            _html.Append("<li class=\"toc").Append(h.Level).Append("\"><a href=\"#h").Append(number).Append("\">");
                            Inlines(h.Content);
                            _html.Append("</a></li>\n");
                        }
                        _html.Append("</ul></nav>\n");
                        break;
                    case DocPageBreak _:
                        _html.Append("<hr class=\"pagebreak\">\n");
                        break;
                    case DocEquation equation:
                        // Text that starts with \begin is emitted without \[ \], so an environment
                        // is not wrapped in a second display delimiter.
                        bool environment = equation.Tex.TrimStart().StartsWith("\\begin", StringComparison.Ordinal);
                        _html.Append("<div class=\"equation\">").Append(environment ? "" : "\\[")
                            .Append(Encode(MathJaxTex(equation.Tex))).Append(environment ? "" : "\\]").Append("</div>\n");
                        break;
                    case DocFigure figure:
                        Figure(figure);
                        break;
                    case DocList list:
                        string tag = list.Ordered ? "ol" : "ul";
                        _html.Append('<').Append(tag).Append(">\n");
                        foreach (List<DocInline> item in list.Items) Element("li", item);
                        _html.Append("</").Append(tag).Append(">\n");
                        break;
                    case DocTable table:
                        Table(table);
                        break;
                }
            }

            /// <summary>
            /// Empty content produces no element at all. open may carry attributes, and the closing
            /// tag uses only the first word, so "h1 class=\"title\"" is closed with &lt;/h1&gt;.
            /// </summary>
            private void Element(string open, List<DocInline> content)
            {
                if (content.Count == 0) return;
                _html.Append('<').Append(open).Append('>');
                Inlines(content);
                string name = open.Split(' ')[0];
                _html.Append("</").Append(name).Append(">\n");
            }

            private void Inlines(IEnumerable<DocInline> content) => _html.Append(Inline(content, false));

            /// <summary>
            /// Plain mode is used for the page title: it drops formatting tags, turns line breaks
            /// into spaces and keeps only the label of a link. Formulas are still emitted as \( …
            /// \) in this mode. In rich mode the formatting nests as
            /// &lt;b&gt;&lt;i&gt;&lt;u&gt;text&lt;/u&gt;&lt;/i&gt;&lt;/b&gt;.
            /// </summary>
            private static string Inline(IEnumerable<DocInline> content, bool plain)
            {
                StringBuilder html = new StringBuilder();
                foreach (DocInline inline in content)
                {
                    switch (inline)
                    {
                        case DocText text:
                            string value = Encode(text.Text);
                            if (!plain)
                            {
                                if (text.Underline) value = "<u>" + value + "</u>";
                                if (text.Italic) value = "<i>" + value + "</i>";
                                if (text.Bold) value = "<b>" + value + "</b>";
                            }
                            html.Append(value);
                            break;
                        case DocMath math:
                            html.Append("\\(").Append(Encode(MathJaxTex(math.Tex))).Append("\\)");
                            break;
                        case DocLineBreak _:
                            html.Append(plain ? " " : "<br>");
                            break;
                        case DocLink link:
                            // Link content is rendered recursively in the same mode, so formatted
                            // text and formulas inside a link are handled like any other inline
                            // content.
                            string label = Inline(link.Content, plain);
                            html.Append(plain ? label : "<a href=\"" + Encode(link.Url) + "\">" + label + "</a>");
                            break;
                    }
                }
                return html.ToString();
            }

            /// <summary>
            /// Relative paths are resolved against the base directory. A file whose bytes
            /// ImageFile.Mime recognises is embedded as a base64 data URI, so the page does not
            /// depend on the image file. Otherwise a warning is added and the img points at the
            /// path itself.
            /// </summary>
            private void Figure(DocFigure figure)
            {
                string path = figure.Path ?? string.Empty;
                if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(_baseDirectory)) path = Path.Combine(_baseDirectory, path);
                byte[] bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
                string mime = bytes == null ? null : ImageFile.Mime(bytes);
                string source;
                if (mime != null)
                {
                    source = "data:" + mime + ";base64," + Convert.ToBase64String(bytes);
                }
                else
                {
                    string message = bytes == null ? "не найден файл рисунка " + figure.Path : "неизвестный формат рисунка " + figure.Path;
                    // The same message is not added twice, so a figure that is missing but used
                    // several times gives one warning.
                    if (!_warnings.Contains(message)) _warnings.Add(message);
                    // A rooted path becomes an absolute file URI; a path that cannot form an
                    // absolute URI is written as it is.
                    source = Uri.TryCreate(path, UriKind.Absolute, out Uri uri) ? uri.AbsoluteUri : path;
                }
                _html.Append("<figure><img src=\"").Append(Encode(source)).Append("\" style=\"width:")
                    .Append(figure.WidthCm.ToString("0.##", CultureInfo.InvariantCulture)).Append("cm\" alt=\"\">");
                if (figure.Caption.Count > 0) Element("figcaption", figure.Caption);
                _html.Append("</figure>\n");
            }

            private void Table(DocTable table)
            {
                _html.Append("<table>\n");
                if (table.Caption.Count > 0) Element("caption", table.Caption);
                if (table.ColumnWidths.Count > 0)
                {
                    // Column widths are turned into percentages of their sum. Example: widths 2, 3
                    // and 5 give 20%, 30% and 50%.
                    double total = table.ColumnWidths.Sum();
                    _html.Append("<colgroup>");
                    foreach (double width in table.ColumnWidths)
                        _html.Append("<col style=\"width:").Append((100 * width / total).ToString("0.#", CultureInfo.InvariantCulture)).Append("%\">");
                    _html.Append("</colgroup>\n");
                }
                bool head = false;
                foreach (DocTableRow row in table.Rows)
                {
                    // Consecutive header rows are grouped in one thead, which closes at the first
                    // body row. A later header row opens a new thead, and a table that ends on
                    // header rows is closed after the loop.
                    if (row.IsHeader && !head) { _html.Append("<thead>\n"); head = true; }
                    if (!row.IsHeader && head) { _html.Append("</thead>\n"); head = false; }
                    _html.Append("<tr>");
                    // Continuation cells are skipped because the cell that starts the span already
                    // covers them through colspan or rowspan.
                    foreach (DocTableCell cell in row.Cells.Where(c => !c.IsContinuation))
                    {
                        string tag = row.IsHeader ? "th" : "td";
                        _html.Append('<').Append(tag);
                        if (cell.ColumnSpan > 1) _html.Append(" colspan=\"").Append(cell.ColumnSpan).Append('"');
                        if (cell.RowSpan > 1) _html.Append(" rowspan=\"").Append(cell.RowSpan).Append('"');
                        if (cell.Align != null) _html.Append(" style=\"text-align:").Append(cell.Align).Append('"');
                        _html.Append('>');
                        Inlines(cell.Content);
                        _html.Append("</").Append(tag).Append('>');
                    }
                    _html.Append("</tr>\n");
                }
                if (head) _html.Append("</thead>\n");
                _html.Append("</table>\n");
            }
        }
    }
}
