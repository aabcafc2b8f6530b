/*
 * Static lookup tables that map TeX command names, written without the leading backslash, to the
 * Unicode text they stand for, plus sets of names that only need a membership test. Every field is
 * a dictionary or set that is filled once in its initializer and read by key. The dictionaries use
 * indexer initializers, so a repeated key would silently keep the last value rather than throw.
 * The only method, IsCyrillic, is a range test on one character.
 */
using System.Collections.Generic;

namespace LaTeX.Omml
{
    /// <summary>Таблицы команд TeX, которые распознаёт TexParser, и их знаки Юникода.</summary>
    public static class TexSymbols
    {
        /// <summary>
        /// Holds bare relation characters rather than command names, so a caller tests a single
        /// input character here and looks up words such as "le" in Relations.
        /// </summary>
        public static readonly HashSet<string> RelationChars = new HashSet<string> { "=", "<", ">" };

        /// <summary>
        /// Several aliases share one glyph: "le" and "leq" both give ≤, "to" and "rightarrow" both
        /// give →, and "implies" and "Longrightarrow" both give ⟹.
        /// </summary>
        public static readonly Dictionary<string, string> Relations = new Dictionary<string, string>
        {
            ["le"] = "≤", ["leq"] = "≤", ["ge"] = "≥", ["geq"] = "≥", ["leqslant"] = "⩽", ["geqslant"] = "⩾",
            ["ne"] = "≠", ["neq"] = "≠", ["approx"] = "≈", ["equiv"] = "≡", ["sim"] = "∼", ["simeq"] = "≃",
            ["cong"] = "≅", ["propto"] = "∝", ["ll"] = "≪", ["gg"] = "≫", ["in"] = "∈", ["notin"] = "∉",
            ["subset"] = "⊂", ["subseteq"] = "⊆", ["supset"] = "⊃", ["perp"] = "⊥", ["parallel"] = "∥",
            ["Rightarrow"] = "⇒", ["Leftarrow"] = "⇐", ["Leftrightarrow"] = "⇔", ["Longrightarrow"] = "⟹",
            ["rightarrow"] = "→", ["to"] = "→", ["leftarrow"] = "←", ["gets"] = "←", ["leftrightarrow"] = "↔",
            ["mapsto"] = "↦", ["iff"] = "⟺", ["implies"] = "⟹",
        };

        /// <summary>
        /// Big operators that take limits. Integral and union forms are listed alongside sum and
        /// product, so an entry here does not mean the symbol is a summation.
        /// </summary>
        public static readonly Dictionary<string, string> Naries = new Dictionary<string, string>
        {
            ["sum"] = "∑", ["prod"] = "∏", ["coprod"] = "∐", ["int"] = "∫", ["iint"] = "∬", ["iiint"] = "∭",
            ["oint"] = "∮", ["bigcup"] = "⋃", ["bigcap"] = "⋂",
        };

        /// <summary>
        /// Stores names only, with no mapped text, so a lookup can only answer whether a word is a
        /// known function name.
        /// </summary>
        public static readonly HashSet<string> Functions = new HashSet<string>
        {
            "sin", "cos", "tan", "tg", "cot", "ctg", "sec", "csc", "arcsin", "arccos", "arctan", "arctg", "arcctg",
            "sinh", "cosh", "tanh", "coth", "sh", "ch", "th", "exp", "ln", "lg", "log", "lim", "max", "min",
            "sup", "inf", "det", "deg", "dim", "gcd", "arg", "ker", "Pr",
        };

        /// <summary>
        /// The values are combining characters that attach to the preceding base character. Each
        /// wide form maps to the same mark as its narrow form, for example "widehat" and "hat", so
        /// the width difference is lost.
        /// </summary>
        public static readonly Dictionary<string, string> Accents = new Dictionary<string, string>
        {
            ["dot"] = "\u0307", ["ddot"] = "\u0308", ["vec"] = "\u20D7", ["hat"] = "\u0302", ["widehat"] = "\u0302",
            ["tilde"] = "\u0303", ["widetilde"] = "\u0303", ["check"] = "\u030C", ["breve"] = "\u0306",
            ["acute"] = "\u0301", ["grave"] = "\u0300",
        };

        /// <summary>
        /// The plain and "var" forms map to different code points. For example, "epsilon" gives ϵ
        /// and "varepsilon" gives ε, and "phi" and "varphi" likewise differ.
        /// </summary>
        public static readonly Dictionary<string, string> GreekLower = new Dictionary<string, string>
        {
            ["alpha"] = "α", ["beta"] = "β", ["gamma"] = "γ", ["delta"] = "δ", ["epsilon"] = "ϵ", ["varepsilon"] = "ε",
            ["zeta"] = "ζ", ["eta"] = "η", ["theta"] = "θ", ["vartheta"] = "ϑ", ["iota"] = "ι", ["kappa"] = "κ",
            ["lambda"] = "λ", ["mu"] = "μ", ["nu"] = "ν", ["xi"] = "ξ", ["pi"] = "π", ["varpi"] = "ϖ", ["rho"] = "ρ",
            ["varrho"] = "ϱ", ["sigma"] = "σ", ["varsigma"] = "ς", ["tau"] = "τ", ["upsilon"] = "υ", ["phi"] = "ϕ",
            ["varphi"] = "φ", ["chi"] = "χ", ["psi"] = "ψ", ["omega"] = "ω",
        };

        /// <summary>
        /// Only eleven capitals are listed. Names such as "Alpha" or "Beta" have no entry here, so
        /// a lookup for them fails.
        /// </summary>
        public static readonly Dictionary<string, string> GreekUpper = new Dictionary<string, string>
        {
            ["Gamma"] = "Γ", ["Delta"] = "Δ", ["Theta"] = "Θ", ["Lambda"] = "Λ", ["Xi"] = "Ξ", ["Pi"] = "Π",
            ["Sigma"] = "Σ", ["Upsilon"] = "Υ", ["Phi"] = "Φ", ["Psi"] = "Ψ", ["Omega"] = "Ω",
        };

        /// <summary>
        /// The key "|" gives the double bar ‖ and "/" gives itself. "backslash" also appears in
        /// Delimiters with the same value, so either table resolves it.
        /// </summary>
        public static readonly Dictionary<string, string> Operators = new Dictionary<string, string>
        {
            ["cdot"] = "⋅", ["times"] = "×", ["div"] = "÷", ["pm"] = "±", ["mp"] = "∓", ["ast"] = "∗", ["star"] = "⋆",
            ["circ"] = "∘", ["bullet"] = "∙", ["ldots"] = "…", ["dots"] = "…", ["cdots"] = "⋯", ["vdots"] = "⋮",
            ["ddots"] = "⋱", ["infty"] = "∞", ["partial"] = "∂", ["nabla"] = "∇", ["prime"] = "′", ["degree"] = "°",
            ["cup"] = "∪", ["cap"] = "∩", ["setminus"] = "∖", ["forall"] = "∀", ["exists"] = "∃", ["neg"] = "¬",
            ["wedge"] = "∧", ["vee"] = "∨", ["oplus"] = "⊕", ["otimes"] = "⊗", ["angle"] = "∠", ["emptyset"] = "∅",
            ["colon"] = ":", ["backslash"] = "\\", ["|"] = "‖", ["/"] = "/",
        };

        /// <summary>Пробелы; пустое значение — ничего не выводить (\! и т. п.).</summary>
        public static readonly Dictionary<string, string> Spaces = new Dictionary<string, string>
        {
            [","] = "\u2009", [";"] = "\u2005", [":"] = "\u2005", [" "] = " ", ["!"] = "", ["quad"] = "\u2003",
            ["qquad"] = "\u2003\u2003", ["enspace"] = "\u2002", ["thinspace"] = "\u2009", ["negthinspace"] = "",
        };

        /// <summary>
        /// Every value equals its key, so a hit here just drops the escaping backslash from the
        /// character.
        /// </summary>
        public static readonly Dictionary<string, string> Escaped = new Dictionary<string, string>
        {
            ["%"] = "%", ["&"] = "&", ["_"] = "_", ["#"] = "#", ["$"] = "$", ["{"] = "{", ["}"] = "}",
        };

        /// <summary>
        /// Sizing, style and font commands listed here produce no text of their own. For example,
        /// "mathbb" and "boldsymbol" are in the set together with "big" and "displaystyle".
        /// </summary>
        public static readonly HashSet<string> Ignorable = new HashSet<string>
        {
            "displaystyle", "textstyle", "scriptstyle", "scriptscriptstyle", "big", "Big", "bigg", "Bigg",
            "bigl", "bigr", "Bigl", "Bigr", "biggl", "biggr", "Biggl", "Biggr", "middle", "nonumber", "notag",
            "mathstrut", "strut", "boldsymbol", "mathcal", "mathbb", "mathsf", "mathtt", "mathnormal", "rm", "it", "bf",
        };

        /// <summary>
        /// Bare characters and named commands share one table. "." maps to the empty string, which
        /// stands for TeX's invisible \left. or \right. delimiter.
        /// </summary>
        public static readonly Dictionary<string, string> Delimiters = new Dictionary<string, string>
        {
            ["("] = "(", [")"] = ")", ["["] = "[", ["]"] = "]", ["{"] = "{", ["}"] = "}", ["|"] = "|", ["."] = "",
            ["/"] = "/", ["lbrace"] = "{", ["rbrace"] = "}", ["lbrack"] = "[", ["rbrack"] = "]", ["langle"] = "⟨",
            ["rangle"] = "⟩", ["vert"] = "|", ["lvert"] = "|", ["rvert"] = "|", ["Vert"] = "‖", ["lVert"] = "‖",
            ["rVert"] = "‖", ["lfloor"] = "⌊", ["rfloor"] = "⌋", ["lceil"] = "⌈", ["rceil"] = "⌉", ["backslash"] = "\\",
        };

        /// <summary>
        /// Checks only the basic Cyrillic block U+0400–U+04FF. For example, 'Ж' gives true and
        /// Latin 'A' gives false, and characters from other Cyrillic blocks give false.
        /// </summary>
        public static bool IsCyrillic(char c) => c >= '\u0400' && c <= '\u04FF';
    }
}
