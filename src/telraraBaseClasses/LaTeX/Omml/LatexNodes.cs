using System.Collections.Generic;

namespace LaTeX.Omml
{
    /// <summary>Абстрактный узел дерева разобранного LaTeX.</summary>
    public abstract class TexNode { }

    /// <summary>Последовательность дочерних узлов (m:e).</summary>
    public sealed class TexList : TexNode
    {
        public List<TexNode> Items { get; } = new List<TexNode>();
        /// <summary>
        /// A null argument yields an empty list rather than a list holding null.
        /// </summary>
        public static TexList Of(TexNode single) { var l = new TexList(); if (single != null) l.Items.Add(single); return l; }
    }

    /// <summary>Обычный текст переменной/числа (стиль m:r, italic).</summary>
    public sealed class TexRun : TexNode
    {
        public string Text { get; set; }
        /// <summary>Прямой (нормальный) стиль — для \mathrm, \text.</summary>
        public bool Upright { get; set; }
        /// <summary>literal=1: дефис/минус ровно как в строке (не стандартная «длина тире» Word).</summary>
        public bool Literal { get; set; }
        /// <summary>Полужирный — \mathbf (MS Word показывает его через w:b, не через w:i).</summary>
        public bool Bold { get; set; }
        /// <summary>Курсив — \mathit (явный italic-toggle; без w:i замены Word для upright-шрифтов).</summary>
        public bool Italic { get; set; }
        /// <summary>
        /// All style flags start false; only Text is set.
        /// </summary>
        public TexRun(string text) { Text = text; }
    }

    /// <summary>Текстовый символ/знак (стиль m:r).</summary>
    public sealed class TexSymbol : TexNode
    {
        public string Text { get; set; }
        public bool Upright { get; set; }
        public bool IsRelation { get; set; }
        public TexSymbol(string text) { Text = text; }
    }

    /// <summary>Пробел в тексте (разделяющий пробел формата LaTeX).</summary>
    public sealed class TexSpace : TexNode
    {
        public string Text { get; set; }
        public TexSpace(string text) { Text = text; }
    }

    /// <summary>Дробь m:f. type: bar (обычная) | noBar (биномиальная) | skw / lin.</summary>
    public sealed class TexFraction : TexNode
    {
        public string Type { get; set; } = "bar";
        public TexNode Numerator { get; set; }
        public TexNode Denominator { get; set; }
    }

    /// <summary>Корень m:rad. hideDeg = 1, если степень не задана (\sqrt x).</summary>
    public sealed class TexRadical : TexNode
    {
        public TexNode Radicand { get; set; }
        public TexNode Degree { get; set; }
    }

    /// <summary>Нижний/верхний индексы m:sSup / m:sSub / m:sSubSup.</summary>
    public sealed class TexScripted : TexNode
    {
        public TexNode Base { get; set; }
        /// <summary>
        /// Sub or Sup may be left null, matching the sSup, sSub and sSubSup forms.
        /// </summary>
        public TexNode Sub { get; set; }
        public TexNode Sup { get; set; }
    }

    /// <summary>Круглые/квадратные скобки (\left(…\right)) — m:d.</summary>
    public sealed class TexDelimited : TexNode
    {
        /// <summary>
        /// Both sides default to parentheses when only Body is set.
        /// </summary>
        public string Left { get; set; } = "(";
        public string Right { get; set; } = ")";
        public TexNode Body { get; set; }
    }

    /// <summary>Большой оператор / интеграл (m:nary).</summary>
    public sealed class TexNary : TexNode
    {
        public string Operator { get; set; }
        /// <summary>
        /// The limits are reference properties and stay null unless assigned.
        /// </summary>
        public TexNode Sub { get; set; }
        public TexNode Sup { get; set; }
        public TexNode Operand { get; set; }
        /// <summary>Верхний/нижний пределы выше/ниже значка (\stackrel) — limLoc=undOvr.</summary>
        public bool LimitsAbove { get; set; }
    }

    /// <summary>Функция (sin, cos, lim, exp…) — m:func, fName как m:r.</summary>
    public sealed class TexFunction : TexNode
    {
        public string Name { get; set; }
        public TexNode Argument { get; set; }
    }

    /// <summary>Надчёркивание / акцент (\overline, \dot, \vec) — m:bar или m:acc.</summary>
    public sealed class TexAccent : TexNode
    {
        public TexNode Base { get; set; }
        /// <summary>overline = true → m:bar; иначе m:acc (char = юникод-акцент).</summary>
        public bool Overline { get; set; }
        /// <summary>Знак акцента для m:acc (например dot = ˙).</summary>
        public string Char { get; set; }
    }
}
