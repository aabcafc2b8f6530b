/*
 * Checks that nested LaTeX writer objects write their opening and closing text in using order, so
 * the equation body lands between \[ and \]. Also checks that ToLatexValidString escapes %, _ and
 * backslash but leaves plain Cyrillic text as it is.
 */
using System.Text;
using LaTeX;
using Xunit;

namespace Categories.Tests
{
    public class LatexWriterTests
    {
        [Fact]
        public void SectionsEquationsAndFiguresWriteLatex()
        {
            var latex = new StringBuilder();
            using (new CLatexChapter(latex, "Помещения"))
            using (new CLatexEquation(latex))
                latex.AppendLine("Q = G \\cdot Q_н");
            using (new CLatexFigure(latex, "", "chart.png")) { }

            Assert.Equal("\\chapter{Помещения}\n\\[\nQ = G \\cdot Q_н\n\\]\n\\begin{figure}[h]\n\\includegraphics[width=16cm]{chart.png}\n\\end{figure}\n",
                latex.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void SpecialCharactersAreEscaped()
        {
            Assert.Equal("50\\% \\_x\\_ \\textbackslash{}", "50% _x_ \\".ToLatexValidString());
            Assert.Equal("обычный текст", "обычный текст".ToLatexValidString());
        }
    }
}
