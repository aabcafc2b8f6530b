/*
 * Converts a LaTeX report into a Word file in three steps. The text is parsed into the document
 * tree, and the stylesheet package is copied over the target path. A writer then replaces that
 * copy's body with paragraphs, tables, drawings and a contents field built from the tree, keeping
 * the stylesheet's styles and final section settings. Warnings from the parser and the writer are
 * gathered into the returned result, and progress is reported per block and for saving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using LaTeX.Document;
using LaTeX.Omml;
using telrara.Common;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace LaTeX.Docx
{
    /// <summary>
    /// Преобразует отчёт LaTeX в DOCX: стили, нумерация заголовков и параметры страницы берутся
    /// из файла стилей (stylesheet.docx), его содержимое заменяется текстом отчёта.
    /// </summary>
    public static class LatexToDocx
    {
        /// <summary>
        /// Stage captions shown through the progress reporter.
        /// </summary>
        public const string BuildStageCaption = "Построение документа DOCX";
        public const string SaveStageCaption = "Сохранение документа DOCX";

        public static ConversionResult ConvertFile(string latexFileName, string stylesheetPath, string docxFileName,
            string tocTitle, IOperationProgress progress = null)
        {
            DocDocument document = LatexDocumentParser.Parse(File.ReadAllText(latexFileName, Encoding.UTF8), progress);
            ConversionResult result = new ConversionResult();
            result.Warnings.AddRange(document.Warnings);

            // The copy overwrites any existing file at the target path, and the package is then
            // edited in place.
            File.Copy(stylesheetPath, docxFileName, true);
            StageProgress save;
            using (WordprocessingDocument package = WordprocessingDocument.Open(docxFileName, true))
            {
                // Relative figure paths are resolved against the folder of the LaTeX file.
                string folder = Path.GetDirectoryName(Path.GetFullPath(latexFileName));
                new Writer(package.MainDocumentPart, result.Warnings, folder).Write(document, tocTitle, progress);
                // The save stage is opened inside the using block and finished after it, so it
                // spans the disposal of the package, which is when the edits are written to disk.
                save = new StageProgress(progress, SaveStageCaption, 1);
            }
            save.Finish();
            return result;
        }

        private sealed class Writer
        {
            /// <summary>
            /// Factors that convert twips and centimetres to EMU, the unit of drawing extents.
            /// </summary>
            private const long EmuPerTwip = 635, EmuPerCm = 360000;
            private readonly MainDocumentPart _main;
            private readonly List<string> _warnings;
            private readonly string _folder;
            private W.Body _body;
            private long _textWidth = 11906 - 1418 - 567; // A4 с полями 25 и 10 мм, в twip
            /// <summary>
            /// Counter for drawing ids; each figure takes the next value, so ids start at 1001.
            /// </summary>
            private uint _drawingId = 1000;

            public Writer(MainDocumentPart main, List<string> warnings, string folder)
            {
                _main = main;
                _warnings = warnings;
                _folder = folder;
            }

            private void Warn(string message)
            {
                // Messages added through Warn() are de-duplicated; the parser's warnings were
                // copied in unchanged.
                if (!_warnings.Contains(message)) _warnings.Add(message);
            }

            public void Write(DocDocument document, string tocTitle, IOperationProgress progress)
            {
                // The stylesheet may lack a document or a body, so both are created and the rest
                // of the writer can append freely.
                if (_main.Document == null) _main.Document = new W.Document(new W.Body());
                _body = _main.Document.Body ?? _main.Document.AppendChild(new W.Body());
                // The last section properties are taken out before the body is cleared and
                // appended again at the end. This way the stylesheet's page settings survive and
                // remain the body's final child.
                W.SectionProperties section = _body.Elements<W.SectionProperties>().LastOrDefault();
                section?.Remove();
                _body.RemoveAllChildren();
                W.PageSize size = section?.GetFirstChild<W.PageSize>();
                W.PageMargin margin = section?.GetFirstChild<W.PageMargin>();
                // The text width follows the stylesheet's page when its size and side margins are
                // present; e.g. a width of 11906 with margins 1701 and 850 gives 9355 twips.
                if (size?.Width != null && margin?.Left != null && margin.Right != null)
                    _textWidth = (long)size.Width.Value - margin.Left.Value - margin.Right.Value;

                // One progress step per block, whatever the block's size.
                StageProgress stage = new StageProgress(progress, BuildStageCaption, document.Blocks.Count);
                foreach (DocBlock block in document.Blocks)
                {
                    WriteBlock(block, document, tocTitle);
                    stage.Advance();
                }
                if (section != null) _body.Append(section);
                stage.Finish();
            }

            private void WriteBlock(DocBlock block, DocDocument document, string tocTitle)
            {
                switch (block)
                {
                    case DocHeading heading:
                        // Levels are clamped to 1–4, so level 0 becomes Heading1 and level 6
                        // becomes Heading4.
                        Paragraph("Heading" + Math.Max(1, Math.Min(4, heading.Level)), heading.Content);
                        break;
                    case DocParagraph paragraph:
                        Paragraph(null, paragraph.Content);
                        break;
                    case DocTitle title:
                        Paragraph("Title", title.Title);
                        // The title page ends with a page break; a blank author adds no subtitle
                        // paragraph.
                        if (!string.IsNullOrWhiteSpace(PlainText(title.Author))) Paragraph("Subtitle", title.Author);
                        PageBreak();
                        break;
                    case DocToc _:
                        Toc(document, tocTitle);
                        break;
                    case DocPageBreak _:
                        PageBreak();
                        break;
                    case DocEquation equation:
                        _body.Append(new W.Paragraph(Properties("Formula", true), OmmlWriter.ToMathParagraph(equation.Tex, _warnings)));
                        break;
                    case DocFigure figure:
                        Figure(figure);
                        break;
                    case DocList list:
                        for (int i = 0; i < list.Items.Count; i++)
                        {
                            W.Paragraph item = Paragraph("ListParagraph", list.Items[i]);
                            // The marker run goes right after the paragraph properties, ahead of
                            // the content: 1., 2. and so on for ordered lists, or a bullet
                            // otherwise, each followed by a tab. ParagraphProperties is non-null
                            // here because a style was given.
                            item.InsertAfter(TextRun((list.Ordered ? (i + 1) + "." : "•") + "\t"), item.ParagraphProperties);
                        }
                        break;
                    case DocTable table:
                        Table(table);
                        break;
                }
            }

            /// <summary>
            /// Children are appended in the order the WordprocessingML schema requires: style,
            /// keep-with-next, then justification.
            /// </summary>
            private static W.ParagraphProperties Properties(string style, bool centered = false, bool keepNext = false)
            {
                W.ParagraphProperties properties = new W.ParagraphProperties();
                if (style != null) properties.Append(new W.ParagraphStyleId { Val = style });
                if (keepNext) properties.Append(new W.KeepNext());
                if (centered) properties.Append(new W.Justification { Val = W.JustificationValues.Center });
                return properties;
            }

            private W.Paragraph Paragraph(string style, IEnumerable<DocInline> content, bool bold = false)
            {
                // A null style writes a plain paragraph, which takes the stylesheet's default
                // paragraph style.
                W.Paragraph paragraph = style == null ? new W.Paragraph() : new W.Paragraph(Properties(style));
                AppendInlines(paragraph, content, bold, null);
                _body.Append(paragraph);
                return paragraph;
            }

            private void PageBreak() => _body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));

            private static W.Run TextRun(string text, W.RunProperties properties = null)
            {
                W.Run run = new W.Run();
                // Empty run properties are omitted rather than written as an empty element.
                if (properties != null && properties.HasChildren) run.Append(properties);
                // Preserve keeps leading and trailing spaces that Word would otherwise drop.
                run.Append(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve });
                return run;
            }

            private void AppendInlines(OpenXmlElement target, IEnumerable<DocInline> content, bool bold, string runStyle)
            {
                foreach (DocInline inline in content)
                {
                    switch (inline)
                    {
                        case DocText text:
                            W.RunProperties properties = new W.RunProperties();
                            // Run property children are added in schema order. The forced bold
                            // flag comes from header cells, and the run style from hyperlinks.
                            if (runStyle != null) properties.Append(new W.RunStyle { Val = runStyle });
                            if (bold || text.Bold) properties.Append(new W.Bold());
                            if (text.Italic) properties.Append(new W.Italic());
                            if (text.Underline) properties.Append(new W.Underline { Val = W.UnderlineValues.Single });
                            target.Append(TextRun(text.Text, properties));
                            break;
                        case DocMath math:
                            target.Append(OmmlWriter.ToOfficeMath(math.Tex, _warnings));
                            break;
                        case DocLineBreak _:
                            target.Append(new W.Run(new W.Break()));
                            break;
                        case DocLink link:
                            Uri uri;
                            // A missing or relative URL falls back to writing the link's content
                            // as ordinary runs.
                            if (!Uri.TryCreate(link.Url ?? string.Empty, UriKind.Absolute, out uri))
                            {
                                AppendInlines(target, link.Content, bold, runStyle);
                                break;
                            }
                            // The URL becomes an external relationship of the main part, which the
                            // hyperlink element references by id.
                            W.Hyperlink hyperlink = new W.Hyperlink { Id = _main.AddHyperlinkRelationship(uri, true).Id };
                            AppendInlines(hyperlink, link.Content, bold, "Hyperlink");
                            target.Append(hyperlink);
                            break;
                    }
                }
            }

            private static string PlainText(IEnumerable<DocInline> content)
            {
                StringBuilder text = new StringBuilder();
                foreach (DocInline inline in content)
                {
                    // Math contributes its raw TeX, links contribute their text, and line breaks
                    // or other inlines contribute a single space.
                    if (inline is DocText t) text.Append(t.Text);
                    else if (inline is DocMath m) text.Append(m.Tex);
                    else if (inline is DocLink l) text.Append(PlainText(l.Content));
                    else text.Append(' ');
                }
                return text.ToString();
            }

            /// <summary>
            /// Оглавление: поле TOC по заголовкам 1–3 уровня. Результат поля заполняется заголовками
            /// (без номеров страниц), Word пересчитывает поле при открытии (updateFields).
            /// </summary>
            private void Toc(DocDocument document, string tocTitle)
            {
                _body.Append(new W.Paragraph(Properties("TOCHeading"), TextRun(tocTitle ?? string.Empty)));
                // Entries are taken from headings of level 3 and below, in document order,
                // matching the field's 1-3 range.
                List<DocHeading> headings = document.Blocks.OfType<DocHeading>().Where(h => h.Level <= 3).ToList();
                W.Paragraph last = null;
                // At least one paragraph is written, so the field's begin, separator and end are
                // all present; with no headings, that paragraph is unstyled and holds only the
                // field.
                for (int i = 0; i < Math.Max(1, headings.Count); i++)
                {
                    last = new W.Paragraph(Properties(headings.Count > 0 ? "TOC" + headings[i].Level : null));
                    // Only the first paragraph opens the field and holds its code; the entries
                    // that follow form the cached result, shown until Word updates the field.
                    if (i == 0)
                        last.Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin, Dirty = true }),
                            new W.Run(new W.FieldCode(" TOC \\o \"1-3\" \\h \\z \\u ") { Space = SpaceProcessingModeValues.Preserve }),
                            new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }));
                    if (headings.Count > 0) last.Append(TextRun(PlainText(headings[i].Content).Trim()));
                    _body.Append(last);
                }
                // The last paragraph written closes the field, so all entry paragraphs fall inside
                // its result.
                last.Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));

                // UpdateFieldsOnOpen is added only once, even when the stylesheet already carries
                // settings.
                DocumentSettingsPart settings = _main.DocumentSettingsPart ?? _main.AddNewPart<DocumentSettingsPart>();
                if (settings.Settings == null) settings.Settings = new W.Settings();
                if (settings.Settings.GetFirstChild<W.UpdateFieldsOnOpen>() == null)
                    settings.Settings.AddChild(new W.UpdateFieldsOnOpen { Val = true });
            }

            private string Resolve(string path)
            {
                // Blank paths pass through unchanged; File.Exists then reports them missing, and
                // Figure() warns.
                if (string.IsNullOrWhiteSpace(path)) return path;
                return Path.IsPathRooted(path) ? path : Path.Combine(_folder, path);
            }

            private void Figure(DocFigure figure)
            {
                string path = Resolve(figure.Path);
                byte[] bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
                string mime = bytes == null ? null : ImageFile.Mime(bytes);
                int width, height;
                // A missing file and an unreadable header are both reported as warnings, and the
                // figure is skipped, caption included.
                if (mime == null || !ImageFile.TrySize(bytes, out width, out height))
                {
                    Warn(bytes == null ? "не найден файл рисунка " + figure.Path : "неизвестный формат рисунка " + figure.Path);
                    return;
                }
                ImagePart part = _main.AddImagePart(mime);
                using (MemoryStream stream = new MemoryStream(bytes)) part.FeedData(stream);

                // The width is the requested centimetres or the text width, whichever is smaller,
                // and the height keeps the pixel ratio. E.g. 16 cm gives 5,760,000 EMU and a text
                // width of 9921 twips gives 6,299,835, so cx is 5,760,000 and an 800×600 image
                // gets cy 4,320,000.
                long cx = Math.Min((long)(figure.WidthCm * EmuPerCm), _textWidth * EmuPerTwip);
                long cy = cx * height / width;
                // The same id goes into docPr and cNvPr, and it has to be unique among the
                // document's drawings.
                uint id = ++_drawingId;
                // The inline drawing is built as raw XML with invariant formatting, so the numbers
                // carry no culture-specific separators; the embed id links to the image part just
                // added.
                string xml = string.Format(CultureInfo.InvariantCulture,
                    "<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
                    "<wp:extent cx=\"{0}\" cy=\"{1}\"/><wp:docPr id=\"{2}\" name=\"Рисунок {2}\"/>" +
                    "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" +
                    "<a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                    "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                    "<pic:nvPicPr><pic:cNvPr id=\"{2}\" name=\"image{2}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                    "<pic:blipFill><a:blip r:embed=\"{3}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/>" +
                    "<a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                    "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{0}\" cy=\"{1}\"/></a:xfrm>" +
                    "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline>",
                    cx, cy, id, _main.GetIdOfPart(part));
                // With a caption, the figure paragraph keeps with the next one, so the picture and
                // its caption stay on one page.
                _body.Append(new W.Paragraph(Properties("Figure", true, figure.Caption.Count > 0), new W.Run(new W.Drawing { InnerXml = xml })));
                if (figure.Caption.Count > 0) _body.Append(CaptionParagraph(figure.Caption, false));
            }

            private W.Paragraph CaptionParagraph(IEnumerable<DocInline> content, bool keepNext)
            {
                W.Paragraph paragraph = new W.Paragraph(Properties("Caption", false, keepNext));
                AppendInlines(paragraph, content, false, null);
                return paragraph;
            }

            private void Table(DocTable table)
            {
                // Table captions come before the table and keep with it, unlike figure captions.
                if (table.Caption.Count > 0) _body.Append(CaptionParagraph(table.Caption, true));

                // The column count is the larger of the number of given widths and the widest row
                // counted in spans. E.g. widths 0.3 and 0.7 with two-cell rows keep those
                // fractions, but a row of three cells makes three equal columns.
                int columns = Math.Max(table.ColumnWidths.Count, table.Rows.Max(r => r.Cells.Sum(c => Math.Max(1, c.ColumnSpan))));
                List<double> fractions = table.ColumnWidths.Count == columns
                    ? table.ColumnWidths : Enumerable.Repeat(1.0 / columns, columns).ToList();
                // Fractions become twips of the text width; truncation can make the total slightly
                // smaller than the text width.
                long[] widths = fractions.Select(f => (long)(f * _textWidth)).ToArray();

                // Fixed layout with an explicit grid and explicit cell widths keeps Word from
                // resizing columns to fit their content.
                W.Table result = new W.Table(new W.TableProperties(
                    new W.TableStyle { Val = "TableGrid" },
                    new W.TableWidth { Type = W.TableWidthUnitValues.Dxa, Width = widths.Sum().ToString(CultureInfo.InvariantCulture) },
                    new W.TableLayout { Type = W.TableLayoutValues.Fixed }));
                W.TableGrid grid = new W.TableGrid();
                foreach (long width in widths) grid.Append(new W.GridColumn { Width = width.ToString(CultureInfo.InvariantCulture) });
                result.Append(grid);

                foreach (DocTableRow row in table.Rows)
                {
                    W.TableRow tableRow = new W.TableRow();
                    // Header rows are marked to repeat at the top of each page the table spans.
                    if (row.IsHeader) tableRow.Append(new W.TableRowProperties(new W.TableHeader()));
                    int column = 0;
                    foreach (DocTableCell cell in row.Cells)
                    {
                        int span = Math.Max(1, cell.ColumnSpan);
                        // A cell's width is the sum of the grid columns it covers, starting from
                        // the running column index.
                        long width = widths.Skip(column).Take(span).Sum();
                        column += span;
                        W.TableCellProperties properties = new W.TableCellProperties(
                            new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = width.ToString(CultureInfo.InvariantCulture) });
                        if (span > 1) properties.Append(new W.GridSpan { Val = span });
                        // A merge mark without a value continues the vertical merge started by a
                        // Restart cell above.
                        if (cell.IsContinuation) properties.Append(new W.VerticalMerge());
                        else if (cell.RowSpan > 1) properties.Append(new W.VerticalMerge { Val = W.MergedCellValues.Restart });

                        // Header cells default to centred; left or null leaves the style's
                        // alignment.
                        string align = cell.Align ?? (row.IsHeader ? "center" : null);
                        W.ParagraphProperties paragraphProperties = Properties("TableText");
                        if (align == "center" || align == "right")
                            paragraphProperties.Append(new W.Justification { Val = align == "center" ? W.JustificationValues.Center : W.JustificationValues.Right });
                        W.Paragraph paragraph = new W.Paragraph(paragraphProperties);
                        // Continuation cells keep an empty paragraph, since every table cell needs
                        // one, and their content is not written.
                        if (!cell.IsContinuation) AppendInlines(paragraph, cell.Content, row.IsHeader, null);
                        tableRow.Append(new W.TableCell(properties, paragraph));
                    }
                    result.Append(tableRow);
                }
                _body.Append(result);
                // пустой абзац разделяет соседние таблицы, иначе Word сливает их в одну
                _body.Append(new W.Paragraph(Properties("TableText")));
            }
        }
    }
}
