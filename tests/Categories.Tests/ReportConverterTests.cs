/*
 * Tests the report converters: LaTeX source becomes a DOCX through CLatexExtentions.ConvertToDocx
 * or an HTML preview through ConvertToHtml, and single formulas become Office Math through
 * OmmlWriter. A fourth test checks that the title page template keeps its substitution tokens
 * intact. Each test works in its own fresh temporary folder, and the converters create the Styles
 * subfolder and the output file there. Private helpers build the folders, write a chart image,
 * record progress stages and read text parts out of the resulting zip package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LaTeX;
using LaTeX.Omml;
using telrara.Common;
using Xunit;

namespace Categories.Tests
{
    // Отчёт: LaTeX → DOCX (стили из stylesheet.docx, формулы в OMML) и LaTeX → HTML для MathJax
    public class ReportConverterTests
    {
        /// <summary>
        /// Base64 image bytes that ChartFile decodes, so figure markup points at a real image file.
        /// </summary>
        private const string Png1x1 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        /// <summary>
        /// Progress sink that keeps only the caption of each BeginStage call and ignores counts and
        /// Advance, so a test can count the stages a converter announces.
        /// </summary>
        private sealed class StageRecorder : IOperationProgress
        {
            public readonly List<string> Stages = new List<string>();
            public void BeginStage(string caption, int count) => Stages.Add(caption);
            public void Advance(int n = 1) { }
        }

        /// <summary>
        /// A GUID in "N" format gives a unique hyphen-free folder name, so tests never share
        /// output. Folders are not deleted afterwards.
        /// </summary>
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "categories-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Opens the package as a zip and returns one entry as text. GetEntry returns null for an
        /// absent part, so a missing part ends the test with an exception rather than a failed
        /// assertion.
        /// </summary>
        private static string Part(string zip, string name)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (StreamReader reader = new StreamReader(archive.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        // Диаграммы пишутся во временные файлы .tmp: формат картинки определяется по содержимому
        private static string ChartFile(string dir)
        {
            // The name is fixed, so a second call in the same folder overwrites the file. Each
            // test calls it once.
            string path = Path.Combine(dir, "chart.tmp");
            File.WriteAllBytes(path, Convert.FromBase64String(Png1x1));
            return path;
        }

        [Fact]
        public void ReportLatexBecomesDocxWithStylesTablesAndOfficeMath()
        {
            string dir = TempDir();
            string tex = Path.Combine(dir, "CategoriesReport.tex");
            // Lines are joined with "\n", and the empty string adds a blank line, which ends a
            // LaTeX paragraph. The source covers headings, a table of contents, inline formatting,
            // a link, a longtable with header and spanning rows, display math and a figure.
            File.WriteAllText(tex, string.Join("\n",
                "\\documentclass[12pt]{report}", "\\usepackage{longtable}", "\\begin{document}",
                "\\title{Склад \\\\Определение категорий помещений}", "\\author{FireCategories}", "\\maketitle", "\\tableofcontents",
                "\\chapter{Помещения}", "\\section{Помещение 1}",
                "Категория помещения \\textbf{В1}, \\textit{расчёт} по~СП~12.13130 --- см. \\href{app://object/42}{Помещение 2}.", "",
                "\\begin{longtable}{|p{0.7\\linewidth}|p{0.3\\linewidth}|}", "\\hline", "Свойство & Значение \\\\", "\\hline", "\\endfirsthead",
                "\\multicolumn{2}{|c|}{Пожарная нагрузка}\\\\ \\hline", "Площадь,\\par м² & $S = 10$\\\\ \\hline", "\\end{longtable}",
                "\\[", "Q = \\frac{G \\cdot Q_{н}^{р}}{S} = \\sqrt{x_{1}}", "\\]",
                "\\begin{figure}[h]", "\\includegraphics[width=16cm]{" + ChartFile(dir) + "}", "\\caption{Распределение нагрузки}", "\\end{figure}",
                "\\end{document}"));
            string docx = Path.Combine(dir, "report.docx");
            StageRecorder progress = new StageRecorder();

            // как ReportCreateExecutor: файл стилей копируется из 3rdparty/LaTeX в папку стилей пользователя
            Assert.True(CLatexExtentions.ConvertToDocx(tex, Path.Combine(dir, "Styles"), docx, progress));

            // The converter must create the stylesheet copy itself, because the test never writes
            // it.
            Assert.True(File.Exists(Path.Combine(dir, "Styles", "stylesheet.docx")));
            // разбор, построение и сохранение: ReportCreateExecutor ждёт три стадии конвертера
            Assert.Equal(3, progress.Stages.Count);
            // Each assertion below searches the main document part of the saved package.
            string xml = Part(docx, "word/document.xml");
            // The tempered pattern (?:(?!</w:p>).)* stops the match at a paragraph end. The
            // heading text must therefore sit in the same paragraph as its style: \chapter maps to
            // Heading1 and \section to Heading2.
            Assert.Matches("Heading1\" />(?:(?!</w:p>).)*>Помещения<", xml);
            Assert.Matches("Heading2\" />(?:(?!</w:p>).)*>Помещение 1<", xml);
            // \tableofcontents must produce a TOC field instruction.
            Assert.Contains("TOC \\o", xml);
            Assert.Contains("<w:b />", xml);
            // The row before \endfirsthead becomes a repeating header row, and \multicolumn{2}
            // becomes a cell spanning two grid columns.
            Assert.Contains("<w:tblHeader />", xml);
            Assert.Contains("<w:gridSpan w:val=\"2\" />", xml);
            // \par inside a table cell must become one or more spaces, not a new paragraph.
            Assert.Matches("Площадь, +м²", xml);
            // Display math becomes an Office Math paragraph: \frac maps to m:f, \sqrt to m:rad,
            // and Q_{н}^{р} to a combined sub/superscript.
            Assert.Contains("<m:oMathPara>", xml);
            Assert.Contains("<m:f>", xml);
            Assert.Contains("<m:rad>", xml);
            Assert.Contains("<m:sSubSup>", xml);
            Assert.Contains("<w:drawing>", xml);
            // 11906 twentieths of a point equals 210 mm.
            Assert.Contains("w:w=\"11906\"", xml); // страница A4 из stylesheet.docx
            // Link targets live in the relationships part, not in document.xml.
            Assert.Contains("Target=\"app://object/42\"", Part(docx, "word/_rels/document.xml.rels"));
        }

        [Fact]
        public void PreviewHtmlKeepsFormulasForMathJaxAndObjectLinks()
        {
            string dir = TempDir();
            // так превью собирает CReportGenerator.GenerateReportPreview: "\title{ }" + LatexCode объекта
            string latex = "\\title{ }\\subsection{Определение категории помещения}\n" +
                           "Масса $m_{п} = 2{,}5$~кг, $\\theta = 20~\\text{%} = 20 %$.\n\n\\href{app://object/a1b2}{Насос \\_1}\n\n" +
                           "\\[\nP = \\left( \\frac{a}{b} \\right) \\geqslant 5\n\\]\n" +
                           "\\begin{figure}[h]\n\\includegraphics[width=16cm]{" + ChartFile(dir) + "}\n\\end{figure}\n" +
                           "\\begin{itemize}\n\\item Склад\n\\begin{enumerate}\n\\item Стеллаж\n\\item Поддон\n\\end{enumerate}\n\\item Цех\n\\end{itemize}\nКонец\n";
            string html = Path.Combine(dir, "preview.html");
            // The page must reference the script as a file URI, which Uri.AbsoluteUri produces
            // from this path.
            string mathJax = AppPaths.FromBaseDirectory("3rdparty", "MathJax", "es5", "tex-mml-chtml.js");

            // как LskCalculationDialog: расширение ConvertToHtml, шаблон копируется в папку стилей пользователя
            Assert.True(latex.ConvertToHtml(Path.Combine(dir, "Styles"), html));

            Assert.True(File.Exists(mathJax), "MathJax загружается сборкой");
            string page = File.ReadAllText(html);
            Assert.Contains("<html lang=\"ru-RU\">", page);
            Assert.Contains("src=\"" + new Uri(mathJax).AbsoluteUri + "\"", page);
            Assert.Contains(">Определение категории помещения</h4>", page);
            // Inline $...$ is rewritten with \( \) delimiters.
            Assert.Contains("\\(m_{п} = 2{,}5\\)", page);
            Assert.Contains("\\(\\theta = 20~\\text{%} = 20 \\%\\)", page); // в MathJax голый % — комментарий, в \text{} — знак
            Assert.Contains("\\[P = \\left( \\frac{a}{b} \\right) \\geqslant 5\\]", page);
            // The LaTeX escape \_ is printed as a plain underscore inside the link text.
            Assert.Contains("<a href=\"app://object/a1b2\">Насос _1</a>", page);
            Assert.Contains("<img src=\"data:image/png;base64,", page);
            // No "{{" placeholders from the HTML template may remain.
            Assert.DoesNotContain("{{", page);
            // вложенный список остаётся в своём пункте и не закрывает внешний
            Assert.Contains("<ul>\n<li>Склад<br>1. Стеллаж<br>2. Поддон</li>\n<li>Цех</li>\n</ul>", page);
        }

        [Fact]
        public void FormulasOfTheReportMapToOfficeMath()
        {
            // Collects conversion problems, so an empty list means the whole formula was mapped.
            var warnings = new List<string>();
            // One formula covers \min, a one-sided \left\{ ... \right., a two-row matrix, a sum
            // with limits, \overline, \leqslant, Cyrillic subscripts and \text.
            string xml = OmmlWriter.ToMathParagraph(
                "m = \\min \\left\\{ \\begin{matrix} m_{вз} + m_{ав} \\\\ \\rho_{ст} V_{ав} / Z \\end{matrix} \\right. \\leqslant \\sum_{i=1}^{n} x_i \\cdot \\overline{T} \\Big/ \\text{кг}",
                warnings).OuterXml;

            Assert.Empty(warnings);
            Assert.Contains("<m:func>", xml);
            Assert.Contains("<m:begChr m:val=\"{\" /><m:endChr m:val=\"\" />", xml);
            // Splitting on a tag yields one more piece than it has occurrences, so two matrix rows
            // give three pieces.
            Assert.Equal(2, xml.Split("<m:mr>").Length - 1);
            Assert.Contains("<m:nary><m:naryPr><m:chr m:val=\"∑\" /><m:limLoc m:val=\"undOvr\" /></m:naryPr>", xml);
            Assert.Contains("<m:bar>", xml);
            Assert.Contains("⩽", xml);
            Assert.Contains("<m:sty m:val=\"p\" /></m:rPr><m:t xml:space=\"preserve\">в</m:t>", xml); // кириллица в индексе прямая
            Assert.Contains("<m:lit /><m:sty m:val=\"p\" /></m:rPr><m:t xml:space=\"preserve\">кг</m:t>", xml);

            // The same list is reused, so Single proves that the unclosed brace added exactly one
            // warning.
            OmmlWriter.ToMathParagraph("\\frac{a}{b", warnings);
            Assert.Single(warnings); // незакрытая скобка — предупреждение с текстом формулы
        }

        [Fact]
        public void TitlePageTemplateHoldsTheTokensWhole()
        {
            // Reads the template shipped beside the binaries. Each pattern requires the token to
            // sit inside a single w:t text element, so Word has not split it across runs.
            string xml = Part(AppPaths.FromBaseDirectory("3rdparty", "LaTeX", "TitlePage.docx"), "word/document.xml");
            foreach (string token in new[] { "ReportOrganizationName", "ReportApprovePost", "ReportApproveName", "Year", "FactoryName",
                "FactoryAddress", "ReportCoordinatorPost", "ReportCoordinatorName", "ReportAuthorPost", "ReportAuthorName", "ReportCity" })
                Assert.Matches("<w:t[^>]*>[^<]*" + token, xml);
        }
    }
}
