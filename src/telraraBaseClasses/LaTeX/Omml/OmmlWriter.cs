/*
 * Converts TeX formulas into Office Math (OMML) elements for DOCX. Parse strips a single-equation
 * wrapper and runs TexParser, and Lines splits the resulting tree into formula lines. Append then
 * dispatches recursively on node type to build the matching OMML element. Fill places a child node
 * inside a container element, and Run builds the text runs with their style properties. Parser
 * warnings are prefixed with the formula text and added to the caller's collection without
 * duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using M = DocumentFormat.OpenXml.Math;

namespace LaTeX.Omml
{
    /// <summary>Записывает дерево TexParser в Office Math (OMML) для формул DOCX.</summary>
    public static class OmmlWriter
    {
        /// <summary>Строчная формула: один m:oMath.</summary>
        public static M.OfficeMath ToOfficeMath(string tex, ICollection<string> warnings)
        {
            // Every line is appended into the same oMath. Lines has already removed top-level line
            // breaks, so the lines are joined with nothing between them.
            var math = new M.OfficeMath();
            foreach (var line in Lines(Parse(tex, warnings)))
                Append(math, line);
            return math;
        }

        /// <summary>Выключная формула: m:oMathPara, по m:oMath на строку (\\ верхнего уровня).</summary>
        public static M.Paragraph ToMathParagraph(string tex, ICollection<string> warnings)
        {
            // Each line gets its own oMath inside one oMathPara, which is how multi-line display
            // formulas keep their breaks.
            var para = new M.Paragraph();
            foreach (var line in Lines(Parse(tex, warnings)))
            {
                var math = new M.OfficeMath();
                Append(math, line);
                para.Append(math);
            }
            return para;
        }

        /// <summary>
        /// The \1 back-reference requires the matching \end. Example:
        /// "\begin{equation}x^2\end{equation}" is parsed as "x^2". Other environments reach
        /// TexParser unchanged. When warnings is null, the messages are dropped.
        /// </summary>
        private static TexList Parse(string tex, ICollection<string> warnings)
        {
            // окружения одной формулы: их тело и есть формула
            var single = Regex.Match(tex ?? string.Empty, @"^\s*\\begin\{(equation\*?|displaymath)\}(.*)\\end\{\1\}\s*$", RegexOptions.Singleline);
            var parser = new TexParser(single.Success ? single.Groups[2].Value : tex);
            var root = parser.Parse();
            foreach (string w in parser.Warnings)
            {
                string message = "формула «" + tex + "»: " + w;
                if (warnings != null && !warnings.Contains(message)) warnings.Add(message);
            }
            return root;
        }

        // окружение align/gather на верхнем уровне даёт матрицу: её строки — строки формулы
        private static IEnumerable<List<TexNode>> Lines(TexList root)
        {
            // A root made of exactly one center-aligned matrix (align/gather) is flattened row by
            // row with a TexLineBreak between rows. Example: rows [a, b] and [c] become a b ⏎ c,
            // then the lines [a, b] and [c]. At least one line is always yielded, even if it is
            // empty.
            var items = root.Items.Count == 1 && root.Items[0] is TexMatrix m && m.Alignment == "center"
                ? m.Rows.SelectMany((r, i) => (i > 0 ? new TexNode[] { new TexLineBreak() } : new TexNode[0]).Concat(r)).ToList()
                : root.Items;
            var line = new List<TexNode>();
            foreach (var item in items)
            {
                if (item is TexLineBreak) { yield return line; line = new List<TexNode>(); }
                else line.Add(item);
            }
            yield return line;
        }

        private static void Append(OpenXmlElement target, IEnumerable<TexNode> nodes)
        {
            foreach (var node in nodes) Append(target, node);
        }

        /// <summary>
        /// Null nodes and node types not listed here add nothing, so Fill with a null node leaves
        /// an empty container. This is relied on for hidden degrees, missing limits and padded
        /// matrix cells.
        /// </summary>
        private static void Append(OpenXmlElement target, TexNode node)
        {
            switch (node)
            {
                case null:
                    return;
                case TexList list:
                    Append(target, list.Items);
                    return;
                case TexRun run:
                    // A literal run is upright unless it is also marked italic.
                    target.Append(Run(Unescape(run.Text), run.Upright || (run.Literal && !run.Italic), run.Bold, run.Italic, run.Literal));
                    return;
                case TexSymbol sym:
                    target.Append(Run(sym.Text, sym.Upright, false, false, false));
                    return;
                case TexSpace space:
                    target.Append(Run(space.Text, true, false, false, false));
                    return;
                case TexLineBreak _:
                    // Line breaks that are not at the top level cannot split the formula, so they
                    // become a space.
                    target.Append(Run(" ", true, false, false, false));
                    return;
                case TexFraction f:
                    var fraction = new M.Fraction();
                    // "bar" is the OMML default and needs no properties. "noBar" and "skw" map
                    // directly, and any other value becomes linear.
                    if (f.Type != "bar")
                        fraction.Append(new M.FractionProperties(new M.FractionType
                        {
                            Val = f.Type == "noBar" ? M.FractionTypeValues.NoBar : f.Type == "skw" ? M.FractionTypeValues.Skewed : M.FractionTypeValues.Linear
                        }));
                    fraction.Append(Fill(new M.Numerator(), f.Numerator), Fill(new M.Denominator(), f.Denominator));
                    target.Append(fraction);
                    return;
                case TexRadical r:
                    var radical = new M.Radical();
                    // Without a degree, the degree is hidden through properties, but an empty
                    // Degree element is still appended before the base.
                    if (r.Degree == null) radical.Append(new M.RadicalProperties(new M.HideDegree { Val = M.BooleanValues.One }));
                    radical.Append(Fill(new M.Degree(), r.Degree), Fill(new M.Base(), r.Radicand));
                    target.Append(radical);
                    return;
                case TexScripted s:
                    // The element type depends on which scripts exist. Children are appended as
                    // base, then subscript, then superscript.
                    OpenXmlElement scripted = s.Sub != null && s.Sup != null ? new M.SubSuperscript()
                        : s.Sub != null ? new M.Subscript() : (OpenXmlElement)new M.Superscript();
                    scripted.Append(Fill(new M.Base(), s.Base));
                    if (s.Sub != null) scripted.Append(Fill(new M.SubArgument(), s.Sub));
                    if (s.Sup != null) scripted.Append(Fill(new M.SuperArgument(), s.Sup));
                    target.Append(scripted);
                    return;
                case TexDelimited d:
                    target.Append(new M.Delimiter(
                        new M.DelimiterProperties(new M.BeginChar { Val = d.Left ?? "" }, new M.EndChar { Val = d.Right ?? "" }),
                        Fill(new M.Base(), d.Body)));
                    return;
                case TexNary n:
                    var naryPr = new M.NaryProperties(new M.AccentChar { Val = n.Operator },
                        new M.LimitLocation { Val = n.LimitsAbove ? M.LimitLocationValues.UnderOver : M.LimitLocationValues.SubscriptSuperscript });
                    // A missing limit is hidden through properties, while its empty argument
                    // element is still written.
                    if (n.Sub == null) naryPr.Append(new M.HideSubArgument { Val = M.BooleanValues.One });
                    if (n.Sup == null) naryPr.Append(new M.HideSuperArgument { Val = M.BooleanValues.One });
                    target.Append(new M.Nary(naryPr, Fill(new M.SubArgument(), n.Sub), Fill(new M.SuperArgument(), n.Sup), Fill(new M.Base(), n.Operand)));
                    return;
                case TexFunction fn:
                    target.Append(new M.MathFunction(new M.FunctionName(Run(fn.Name, true, false, false, false)), Fill(new M.Base(), fn.Argument)));
                    return;
                case TexAccent a:
                    if (a.Overline)
                        target.Append(new M.Bar(new M.BarProperties(new M.Position { Val = M.VerticalJustificationValues.Top }), Fill(new M.Base(), a.Base)));
                    else
                        target.Append(new M.Accent(new M.AccentProperties(new M.AccentChar { Val = a.Char }), Fill(new M.Base(), a.Base)));
                    return;
                case TexMatrix mx:
                    // The column count is the longest row and at least 1, including for a matrix
                    // with no rows, where Max returns null. Shorter rows are padded with empty
                    // bases. Example: rows of 3 and 2 items give the second row an empty third
                    // cell.
                    int columns = System.Math.Max(1, mx.Rows.Max(r => (int?)r.Count) ?? 1);
                    var matrix = new M.Matrix(new M.MatrixProperties(new M.MatrixColumns(new M.MatrixColumn(new M.MatrixColumnProperties(
                        new M.MatrixColumnCount { Val = columns },
                        new M.MatrixColumnJustification { Val = mx.Alignment == "center" ? M.HorizontalAlignmentValues.Center : M.HorizontalAlignmentValues.Left })))));
                    foreach (var row in mx.Rows)
                    {
                        var mr = new M.MatrixRow();
                        for (int c = 0; c < columns; c++)
                            mr.Append(Fill(new M.Base(), c < row.Count ? row[c] : null));
                        matrix.Append(mr);
                    }
                    target.Append(matrix);
                    return;
            }
        }

        private static T Fill<T>(T element, TexNode node) where T : OpenXmlElement
        {
            Append(element, node);
            return element;
        }

        private static M.Run Run(string text, bool upright, bool bold, bool italic, bool literal)
        {
            // Style rules: bold that is italic or not upright gives bold-italic, bold upright
            // gives bold, and upright without bold gives plain. Otherwise no style is set, and the
            // run keeps the default italic math look.
            var props = new M.RunProperties();
            if (literal) props.Append(new M.Literal());
            if (upright || bold)
                props.Append(new M.Style { Val = bold ? (italic || !upright ? M.StyleValues.BoldItalic : M.StyleValues.Bold) : M.StyleValues.Plain });
            var run = new M.Run();
            // The properties element is added only when it has content, so plain runs carry just
            // their text.
            if (props.HasChildren) run.Append(props);
            // Preserve keeps leading and trailing spaces, which the runs built for spacing
            // commands depend on.
            run.Append(new M.Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }

        // сырой текст \text{…}: экранированные знаки и неразрывный пробел
        private static string Unescape(string text) => text == null ? null : text
            .Replace("\\%", "%").Replace("\\_", "_").Replace("\\&", "&").Replace("\\#", "#").Replace("\\$", "$")
            .Replace("\\{", "{").Replace("\\}", "}").Replace("~", "\u00A0").Replace("{", "").Replace("}", "");
    }
}
