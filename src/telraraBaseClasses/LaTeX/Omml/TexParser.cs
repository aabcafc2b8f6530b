/*
 * Turns a LaTeX formula string into a tree of TexNode objects. The constructor splits the whole
 * source into tokens once, and the list always ends with an End token. Parse then walks that list
 * by recursive descent (Parse, ParseList, ParseAtom, ParseUnit, ParseCommand and its helpers), all
 * sharing the cursor _i, and each helper advances it past what it consumes. Malformed input is
 * reported through deduplicated warning messages, and parsing skips or recovers rather than
 * stopping. Raw-text helpers cut the original string by token offsets, and Dump renders any tree
 * as indented text for diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LaTeX.Omml
{
    // recursive descent parser of a LaTeX formula; builds TexNode tree
    public sealed class TexParser
    {
        // command that forces a line break inside a formula
        private const string LineBreakCommand = "\\";

        /// <summary>
        /// Original source, kept so ReadRawGroup can return exact substrings between token offsets.
        /// </summary>
        private readonly string _src;
        /// <summary>
        /// Token list whose last element is always the End sentinel added by Tokenize.
        /// </summary>
        private readonly List<Tok> _toks;
        /// <summary>
        /// Messages collected by Warn; exposed through Warnings after parsing.
        /// </summary>
        private readonly List<string> _warnings = new List<string>();
        /// <summary>
        /// Cursor into _toks shared by every parse method; look-ahead loops save it and put it back
        /// when they decide not to consume.
        /// </summary>
        private int _i;

        /// <summary>
        /// Tokenizing happens here, eagerly; a null formula is treated as empty, giving a list
        /// holding only End.
        /// </summary>
        public TexParser(string tex)
        {
            _src = tex ?? string.Empty;
            _toks = Tokenize(_src);
        }

        /// <summary>
        /// Returns the live list, so it fills as Parse runs.
        /// </summary>
        public IList<string> Warnings => _warnings;

        // lexer
        private enum TokKind
        {
            End, Command, LBrace, RBrace, Sub, Sup, Amp, Tilde, Char, Space
        }

        /// <summary>
        /// Start and End are offsets into the source, with End exclusive; for a command, Start
        /// points at the backslash.
        /// </summary>
        private struct Tok
        {
            public TokKind Kind;
            public string Text;
            public int Start;
            public int End;
        }

        /// <summary>
        /// Example: "\alpha_1" gives Command "alpha" covering 0 to 6, Sub, Char "1", then End at 8.
        /// </summary>
        private static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (c == '\\')
                {
                    i++;
                    // Only ASCII letters can form a multi-letter name. Any other following
                    // character, including a second backslash, becomes a one-character command, so
                    // "\\" yields a Command whose Text is one backslash, which is
                    // LineBreakCommand.
                    if (i < s.Length && char.IsLetter(s[i]) && s[i] < 128)
                    {
                        int j = i;
                        while (i < s.Length && char.IsLetter(s[i]) && s[i] < 128) i++;
                        // Text holds the name without the backslash; all name comparisons in the
                        // parser rely on that.
                        list.Add(new Tok { Kind = TokKind.Command, Text = s.Substring(j, i - j), Start = start, End = i });
                    }
                    else if (i < s.Length)
                    {
                        // \, \; \{ \& \% and similar single-character commands
                        list.Add(new Tok { Kind = TokKind.Command, Text = s[i].ToString(), Start = start, End = i + 1 });
                        i++;
                    }
                    else
                    {
                        // A backslash as the very last character has nothing to attach to, so it
                        // becomes an ordinary Char.
                        list.Add(new Tok { Kind = TokKind.Char, Text = "\\", Start = start, End = i });
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    // A whole run of whitespace collapses into one Space token.
                    list.Add(new Tok { Kind = TokKind.Space, Text = " ", Start = start, End = i });
                }
                else
                {
                    TokKind kind;
                    switch (c)
                    {
                        case '{': kind = TokKind.LBrace; break;
                        case '}': kind = TokKind.RBrace; break;
                        case '_': kind = TokKind.Sub; break;
                        case '^': kind = TokKind.Sup; break;
                        case '&': kind = TokKind.Amp; break;
                        case '~': kind = TokKind.Tilde; break;
                        // Letters, digits, brackets such as '[' and ']', and every other character
                        // become single-character Char tokens.
                        default: kind = TokKind.Char; break;
                    }
                    i++;
                    list.Add(new Tok { Kind = kind, Text = c.ToString(), Start = start, End = i });
                }
            }
            // Sentinel at the end of the source; Cur and SkipSpaces depend on it to stop walking.
            list.Add(new Tok { Kind = TokKind.End, Text = string.Empty, Start = s.Length, End = s.Length });
            return list;
        }

        /// <summary>
        /// Valid only while _i has not moved past the End sentinel; every loop below stops or
        /// refuses to consume at End.
        /// </summary>
        private Tok Cur => _toks[_i];
        private bool IsCommand(string name) => Cur.Kind == TokKind.Command && Cur.Text == name;

        /// <summary>
        /// Always stops, because End is never a Space token.
        /// </summary>
        private void SkipSpaces()
        {
            while (Cur.Kind == TokKind.Space) _i++;
        }

        /// <summary>
        /// The same text is recorded once only; messages that embed a command or environment name
        /// are distinct for each name.
        /// </summary>
        private void Warn(string message)
        {
            if (!_warnings.Contains(message)) _warnings.Add(message);
        }

        // parser
        public TexList Parse()
        {
            var root = new TexList();
            // Each non-final iteration consumes at least one token, so the guard of token count
            // plus 16 only backstops the loop.
            int guard = 0;

            while (guard++ < _toks.Count + 16)
            {
                // ParseList stops at End, '}', '&', \right, \end or a line break. The branches
                // below handle each of these at the top level and then resume.
                var part = ParseList(false);
                root.Items.AddRange(part.Items);

                if (Cur.Kind == TokKind.End) break;

                if (Cur.Kind == TokKind.Command && Cur.Text == LineBreakCommand)
                {
                    // Unlike inside groups, a top-level break is kept in the same flat root list,
                    // between the parts before and after it.
                    _i++;
                    // a line break at the top level of a formula
                    root.Items.Add(new TexLineBreak());
                    continue;
                }
                if (Cur.Kind == TokKind.Amp)
                {
                    _i++;
                    Warn("знак & вне матрицы пропущен");
                    continue;
                }
                if (Cur.Kind == TokKind.RBrace)
                {
                    _i++;
                    Warn("лишняя закрывающая фигурная скобка");
                    continue;
                }
                // The bracket after a stray \right is read and discarded, so it is not parsed as a
                // separate unit.
                if (IsCommand("right"))
                {
                    _i++;
                    ReadDelimiter();
                    Warn("\\right без парного \\left");
                    continue;
                }
                // The environment name in braces after a stray \end is swallowed together with it.
                if (IsCommand("end"))
                {
                    _i++;
                    ReadRawGroup();
                    Warn("\\end без парного \\begin");
                    continue;
                }
                // anything else cannot start a unit; skip it
                _i++;
            }
            // Parse does not reset _i, so it starts wherever the cursor stands.
            return root;
        }

        // a sequence of units up to a closing token
        private TexList ParseList(bool stopAtRelation)
        {
            // Stop tokens are left unconsumed, so the caller decides whether to close a group, a
            // cell or an operand.
            var list = new TexList();
            while (true)
            {
                var t = Cur;
                if (t.Kind == TokKind.End || t.Kind == TokKind.RBrace || t.Kind == TokKind.Amp) break;
                if (t.Kind == TokKind.Command && (t.Text == "right" || t.Text == "end" || t.Text == LineBreakCommand)) break;

                // Spaces between units carry nothing in math mode and are dropped.
                if (t.Kind == TokKind.Space) { _i++; continue; }

                // Only ParseNary passes true, so the operand of a sum or integral ends before a
                // relation sign.
                if (stopAtRelation && AtRelation()) break;

                int before = _i;
                var node = ParseAtom();
                if (node != null) list.Items.Add(node);
                // If nothing was consumed, one token is skipped so the loop can never spin on the
                // same position.
                if (_i == before) _i++;
            }
            return list;
        }

        // a relation sign, or \text holding only punctuation, ends the operand of a large operator
        private bool AtRelation()
        {
            // Looks only, never consumes: the text check peeks through PeekRawGroupAfterCommand.
            var t = Cur;
            if (t.Kind == TokKind.Char && TexSymbols.RelationChars.Contains(t.Text)) return true;
            if (t.Kind == TokKind.Command)
            {
                if (TexSymbols.Relations.ContainsKey(t.Text)) return true;
                if (t.Text == "text" || t.Text == "textrm")
                {
                    string raw = PeekRawGroupAfterCommand();
                    if (raw != null)
                    {
                        string trim = raw.Trim();
                        // Example: "\sum_i a_i \text{,}" ends the operand before the comma text,
                        // and an empty or blank \text does the same.
                        if (trim == "," || trim == ";" || trim == "." || trim.Length == 0) return true;
                    }
                }
            }
            return false;
        }

        // unit with optional sub and sup scripts
        private TexNode ParseAtom()
        {
            // A null base means the current token cannot start a unit, such as a script sign with
            // nothing before it.
            var baseNode = ParseUnit();
            if (baseNode == null)
            {
                SkipSpaces();
                if (Cur.Kind != TokKind.Sub && Cur.Kind != TokKind.Sup) return null;
                // Example: "^2" at the start of a list gets an empty TexList as its base.
                baseNode = new TexList();
            }

            TexNode sub = null;
            TexNode sup = null;

            while (true)
            {
                // The saved position is restored on exit, so spaces skipped after the last script
                // are left for the caller.
                int save = _i;
                SkipSpaces();
                if (Cur.Kind == TokKind.Sub)
                {
                    _i++;
                    var arg = ParseArgument();
                    // Example: in "a_1_2" the second subscript is still parsed, so its tokens are
                    // consumed, but it is dropped with a warning.
                    if (sub == null) sub = arg; else Warn("повторный нижний индекс у одного основания");
                }
                else if (Cur.Kind == TokKind.Sup)
                {
                    _i++;
                    var arg = ParseArgument();
                    if (sup == null) sup = arg; else Warn("повторный верхний индекс у одного основания");
                }
                else
                {
                    _i = save;
                    break;
                }
            }

            // A unit with no scripts is returned bare rather than wrapped.
            if (sub == null && sup == null) return baseNode;
            return new TexScripted { Base = baseNode, Sub = sub, Sup = sup };
        }

        // single argument of a command or a script: a braced group or a single unit
        private TexNode ParseArgument()
        {
            // Example: "\frac12" gives numerator "1" and denominator "2", because an unbraced
            // argument is exactly one unit.
            SkipSpaces();
            if (Cur.Kind == TokKind.LBrace) return ParseBracedGroup();
            // A missing argument, as in "x^" at the end, becomes an empty list so the node still
            // has a child.
            return ParseUnit() ?? new TexList();
        }

        private TexNode ParseBracedGroup()
        {
            // Precondition: Cur is the opening brace.
            _i++; // {
            var list = ParseList(false);

            // environments inside braced groups often separate rows with \\
            while (Cur.Kind == TokKind.Command && Cur.Text == LineBreakCommand)
            {
                // Rows within a group are kept in one list, separated by TexLineBreak nodes.
                _i++;
                list.Items.Add(new TexLineBreak());
                var more = ParseList(false);
                list.Items.AddRange(more.Items);
            }

            // If the closing brace is missing, the content is still returned; a '&', \right or
            // \end that ended the list stays for an outer caller.
            if (Cur.Kind == TokKind.RBrace) _i++;
            else Warn("не закрыта фигурная скобка");
            return list;
        }

        /// <summary>
        /// Returns null without consuming for Sub, Sup, Space, Amp, RBrace and End tokens.
        /// </summary>
        private TexNode ParseUnit()
        {
            var t = Cur;
            switch (t.Kind)
            {
                case TokKind.LBrace:
                    return ParseBracedGroup();
                case TokKind.Tilde:
                    _i++;
                    // A tilde becomes a single space node.
                    return new TexSpace(" ");
                case TokKind.Char:
                    _i++;
                    return MakeCharNode(t.Text);
                case TokKind.Command:
                    return ParseCommand();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tokenizer Char tokens are one character long, so the length check below holds for them.
        /// </summary>
        private static TexNode MakeCharNode(string text)
        {
            if (TexSymbols.RelationChars.Contains(text))
                return new TexSymbol(text) { IsRelation = true };

            // Cyrillic letters and punctuation upright, other letters and digits as is
            var node = new TexRun(text);
            if (text.Length == 1)
            {
                char c = text[0];
                // Example: "+" or "(" is neither a letter nor a digit and is set upright, while
                // "x" and "2" keep the default.
                if (TexSymbols.IsCyrillic(c) || !char.IsLetterOrDigit(c)) node.Upright = true;
            }
            return node;
        }

        private TexNode ParseCommand()
        {
            // The command name is consumed before dispatch, so every helper starts at its first
            // argument.
            string name = Cur.Text;
            _i++;

            switch (name)
            {
                // All four fraction variants produce the same "bar" fraction.
                case "frac": case "dfrac": case "tfrac": case "cfrac":
                    return ParseFraction("bar");
                case "sqrt":
                    return ParseRadical();
                case "left":
                    return ParseDelimited();
                case "begin":
                    return ParseEnvironment();

                // These commands take their argument as raw text, so nothing inside it is parsed
                // as math.
                case "text": case "textrm": case "mathrm": case "textnormal": case "operatorname":
                    return ParseTextual(false, false);
                case "textbf": case "mathbf":
                    return ParseTextual(true, false);
                case "textit": case "mathit":
                    return ParseTextual(false, true);

                case "overline": case "bar":
                    // An overline has no accent character; only the Overline flag marks it.
                    return new TexAccent { Base = ParseArgument(), Overline = true };

                // ParseNary consumes \limits and \nolimits right after an operator, so reaching
                // here means they are misplaced; both are consumed and dropped.
                case "limits": case "nolimits":
                    Warn("\\" + name + " встретилось не после знака операции");
                    return null;

                // Reached when a line break is taken as an argument, for example "\frac\\",
                // because ParseList never passes it on.
                case LineBreakCommand:
                    return new TexLineBreak();

                default:
                    // The lookups run in a fixed order, and the first table that knows the name
                    // decides its meaning.
                    if (TexSymbols.Naries.ContainsKey(name)) return ParseNary(name);
                    if (TexSymbols.Functions.Contains(name)) return ParseFunction(name);
                    if (TexSymbols.Accents.ContainsKey(name))
                        return new TexAccent { Base = ParseArgument(), Overline = false, Char = TexSymbols.Accents[name] };

                    string value;
                    if (TexSymbols.GreekLower.TryGetValue(name, out value)) return new TexSymbol(value);
                    if (TexSymbols.GreekUpper.TryGetValue(name, out value)) return new TexSymbol(value) { Upright = true };
                    if (TexSymbols.Relations.TryGetValue(name, out value)) return new TexSymbol(value) { IsRelation = true };
                    if (TexSymbols.Operators.TryGetValue(name, out value)) return new TexSymbol(value);
                    if (TexSymbols.Spaces.TryGetValue(name, out value))
                        return value.Length == 0 ? null : (TexNode)new TexSpace(value);
                    if (TexSymbols.Escaped.TryGetValue(name, out value)) return new TexRun(value);
                    if (TexSymbols.Ignorable.Contains(name)) return null;

                    Warn("неизвестная команда \\" + name);
                    // print as plain text so nothing is lost
                    return new TexRun(name) { Literal = true };
            }
        }

        /// <summary>
        /// Every caller shown passes "bar".
        /// </summary>
        private TexNode ParseFraction(string type)
        {
            var num = ParseArgument();
            var den = ParseArgument();
            return new TexFraction { Numerator = num, Denominator = den, Type = type };
        }

        private TexNode ParseRadical()
        {
            TexNode degree = null;
            SkipSpaces();
            // '[' and ']' are ordinary Char tokens, so the optional degree is recognised by text.
            if (Cur.Kind == TokKind.Char && Cur.Text == "[")
            {
                _i++;
                var deg = new TexList();
                // Only ']' or End ends the degree, and a ']' inside braces does not end it because
                // a braced group consumes up to its own closing brace. Tokens that start nothing
                // are skipped one at a time. Example: "\sqrt[3]{x}" gives a degree list holding
                // "3" and a radicand holding x.
                while (Cur.Kind != TokKind.End && !(Cur.Kind == TokKind.Char && Cur.Text == "]"))
                {
                    int before = _i;
                    var node = ParseAtom();
                    if (node != null) deg.Items.Add(node);
                    if (_i == before) _i++;
                }
                if (Cur.Kind == TokKind.Char && Cur.Text == "]") _i++;
                else Warn("не закрыт показатель корня");
                degree = deg;
            }
            var radicand = ParseArgument();
            return new TexRadical { Radicand = radicand, Degree = degree };
        }

        private TexNode ParseDelimited()
        {
            // Precondition: \left has already been consumed by ParseCommand.
            string left = ReadDelimiter();
            var body = ParseList(false);

            // \left( a \\ b \right) : a line break inside the scaled brackets
            while (Cur.Kind == TokKind.Command && Cur.Text == LineBreakCommand)
            {
                _i++;
                body.Items.Add(new TexLineBreak());
                var more = ParseList(false);
                body.Items.AddRange(more.Items);
            }

            string right;
            if (IsCommand("right"))
            {
                _i++;
                right = ReadDelimiter();
            }
            else
            {
                Warn("\\left без парного \\right");
                // A missing \right leaves an empty right bracket, and the stop token is left for
                // the caller.
                right = string.Empty;
            }
            return new TexDelimited { Left = left, Right = right, Body = body };
        }

        /// <summary>
        /// Examples: "\left(" reads Char "(", and "\left\{" reads the one-character command "{".
        /// Each is looked up in TexSymbols.Delimiters. An unmapped Char is returned as is, and an
        /// unmapped command gives an empty string with a warning.
        /// </summary>
        private string ReadDelimiter()
        {
            SkipSpaces();
            var t = Cur;
            if (t.Kind == TokKind.Command)
            {
                _i++;
                string mapped;
                if (TexSymbols.Delimiters.TryGetValue(t.Text, out mapped)) return mapped;
                Warn("неизвестная скобка \\" + t.Text);
                return string.Empty;
            }
            // Bare brace tokens are accepted as brackets here as well.
            if (t.Kind == TokKind.LBrace || t.Kind == TokKind.RBrace || t.Kind == TokKind.Char)
            {
                _i++;
                string mapped;
                if (TexSymbols.Delimiters.TryGetValue(t.Text, out mapped)) return mapped;
                return t.Text;
            }
            // Nothing is consumed in this case, so the cursor stays at the token that was not a
            // bracket.
            Warn("после \\left или \\right нет скобки");
            return string.Empty;
        }

        private TexNode ParseNary(string name)
        {
            // The integral names default to limits beside the sign, and every other operator to
            // limits above it.
            bool limits = name != "int" && name != "iint" && name != "iiint" && name != "oint";
            SkipSpaces();
            // When several modifiers appear in a row, the last one decides.
            while (Cur.Kind == TokKind.Command && (Cur.Text == "limits" || Cur.Text == "nolimits"))
            {
                limits = Cur.Text == "limits";
                _i++;
                SkipSpaces();
            }

            TexNode sub = null;
            TexNode sup = null;
            while (true)
            {
                int save = _i;
                SkipSpaces();
                // Only the first subscript or superscript is taken. Example: in "\sum_a_b x" the
                // loop stops at the second "_", which then becomes part of the operand as a script
                // on an empty base.
                if (Cur.Kind == TokKind.Sub && sub == null)
                {
                    _i++;
                    sub = ParseArgument();
                }
                else if (Cur.Kind == TokKind.Sup && sup == null)
                {
                    _i++;
                    sup = ParseArgument();
                }
                else if (Cur.Kind == TokKind.Command && (Cur.Text == "limits" || Cur.Text == "nolimits"))
                {
                    limits = Cur.Text == "limits";
                    _i++;
                }
                else
                {
                    _i = save;
                    break;
                }
            }

            // The operand runs up to a relation sign or a list terminator. Example: in
            // "\sum_{i=1}^n i = k" the operand is "i", and the sign inside the braced subscript
            // does not count because that group is parsed without stopAtRelation.
            var operand = ParseList(true);
            // The lookup cannot fail, because ParseCommand checked Naries.ContainsKey before
            // calling.
            return new TexNary { Operator = TexSymbols.Naries[name], Sub = sub, Sup = sup, Operand = operand, LimitsAbove = limits };
        }

        private TexNode ParseFunction(string name)
        {
            TexNode sub = null;
            TexNode sup = null;
            while (true)
            {
                int save = _i;
                SkipSpaces();
                // As in ParseNary, a repeated script sign ends the loop instead of replacing the
                // first one.
                if (Cur.Kind == TokKind.Sub && sub == null)
                {
                    _i++;
                    sub = ParseArgument();
                }
                else if (Cur.Kind == TokKind.Sup && sup == null)
                {
                    _i++;
                    sup = ParseArgument();
                }
                else
                {
                    _i = save;
                    break;
                }
            }

            SkipSpaces();
            var arg = ParseFunctionArgument();
            var func = new TexFunction { Name = name, Argument = arg };
            // Example: "\sin x" gives one TexFunction whose Argument is x.
            if (sub == null && sup == null) return func;

            // scripts sit on the name, the argument follows them
            func.Argument = null;
            return new TexList
            {
                Items = { new TexScripted { Base = func, Sub = sub, Sup = sup }, arg ?? new TexList() }
            };
        }

        /// <summary>
        /// Returns null at a list terminator or a relation sign, so a bare function name ends
        /// cleanly.
        /// </summary>
        private TexNode ParseFunctionArgument()
        {
            SkipSpaces();
            if (Cur.Kind == TokKind.End || Cur.Kind == TokKind.RBrace || Cur.Kind == TokKind.Amp) return null;
            if (Cur.Kind == TokKind.Command)
            {
                if (Cur.Text == "right" || Cur.Text == "end" || Cur.Text == LineBreakCommand) return null;
            }
            if (AtRelation()) return null;
            // Only one atom is taken: in "\sin xy" the argument is x, and y follows as a separate
            // unit.
            return ParseAtom();
        }

        private TexNode ParseTextual(bool bold, bool italic)
        {
            // Example: "\text{a_b}" keeps the underscore as text. Without braces the next single
            // token's text is used, so "\mathrm x" gives "x".
            string raw = ReadRawGroup();
            if (raw == null)
            {
                Warn("нет аргумента у команды текста");
                return null;
            }
            // Italic text is the only kind not marked Literal.
            return new TexRun(raw) { Literal = !italic, Bold = bold, Italic = italic };
        }

        // horizontal alignment of the rows inside a matrix or a case construct
        private static string AlignmentOf(string env)
        {
            switch (env)
            {
                case "multline":
                case "eqnarray":
                    return "center";
                case "multline*":
                case "eqnarray*":
                case "gather":
                case "align*":
                case "gather*":
                case "align":
                case "split":
                    return "center";
                default:
                    return "left";
            }
        }

        private TexNode ParseEnvironment()
        {
            // ReadRawGroup returns null only when the input has already ended.
            string env = ReadRawGroup();
            if (env == null)
            {
                Warn("\\begin без имени окружения");
                return null;
            }
            env = env.Trim();

            if (env == "array")
            {
                // column specification such as {cl}
                ReadRawGroup();
            }

            // An unsupported environment still gets a warning and is then parsed as a grid like
            // the others.
            if (env != "matrix" && env != "pmatrix" && env != "bmatrix" && env != "Bmatrix"
                && env != "vmatrix" && env != "cases" && env != "array"
                && env != "aligned" && env != "gathered" && env != "smallmatrix"
                && env != "multline" && env != "multline*" && env != "split"
                && env != "align" && env != "align*" && env != "gather" && env != "gather*"
                && env != "eqnarray" && env != "eqnarray*")
            {
                Warn("окружение " + env + " не поддерживается, содержимое выведено как есть");
            }

            var matrix = new TexMatrix { Alignment = AlignmentOf(env) };
            var row = new List<TexNode>();
            while (true)
            {
                // Each cell is a ParseList result. '&' starts the next cell, a line break closes
                // the row, and any other terminator ends the grid.
                var cell = ParseList(false);
                row.Add(cell);

                if (Cur.Kind == TokKind.Amp)
                {
                    _i++;
                    continue;
                }
                if (Cur.Kind == TokKind.Command && Cur.Text == LineBreakCommand)
                {
                    _i++;
                    matrix.Rows.Add(row);
                    row = new List<TexNode>();
                    continue;
                }
                break;
            }
            // A trailing "\\" leaves a row with one empty cell, which is dropped; for example
            // "a\\b\\" gives two rows. An empty environment keeps one empty row. The cast holds
            // because ParseList always returns TexList.
            if (matrix.Rows.Count == 0 || row.Count > 1 || ((TexList)row[0]).Items.Count > 0) matrix.Rows.Add(row);

            if (IsCommand("end"))
            {
                _i++;
                string endName = ReadRawGroup();
                // Names are compared after trimming; a mismatch is reported but the \end is still
                // consumed.
                if (endName != null && endName.Trim() != env)
                    Warn("\\end{" + endName.Trim() + "} не соответствует \\begin{" + env + "}");
            }
            else
            {
                // A '}' or End that stopped the grid is left for the caller.
                Warn("не закрыто окружение " + env);
            }

            TexNode result = matrix;
            // The bracketed variants wrap the grid in a delimited node, and cases gets only a left
            // brace.
            switch (env)
            {
                case "pmatrix":
                    result = new TexDelimited { Left = "(", Right = ")", Body = matrix };
                    break;
                case "bmatrix":
                    result = new TexDelimited { Left = "[", Right = "]", Body = matrix };
                    break;
                case "Bmatrix":
                    result = new TexDelimited { Left = "{", Right = "}", Body = matrix };
                    break;
                case "vmatrix":
                    result = new TexDelimited { Left = "|", Right = "|", Body = matrix };
                    break;
                case "cases":
                    result = new TexDelimited { Left = "{", Right = string.Empty, Body = matrix };
                    break;
            }
            return result;
        }

        // raw text of a group without parsing it
        private string ReadRawGroup()
        {
            SkipSpaces();
            // Without a brace, the single next token is consumed and its Text returned, so a
            // command gives its name without the backslash.
            if (Cur.Kind != TokKind.LBrace)
            {
                if (Cur.Kind == TokKind.End) return null;
                var t = Cur;
                _i++;
                return t.Text;
            }
            // Offsets come from tokens, so the result is the exact source between the braces.
            // Example: "\text{a {b}}" returns "a {b}".
            int start = Cur.End;
            _i++;
            int depth = 1;
            while (Cur.Kind != TokKind.End)
            {
                if (Cur.Kind == TokKind.LBrace) depth++;
                else if (Cur.Kind == TokKind.RBrace)
                {
                    depth--;
                    if (depth == 0)
                    {
                        int end = Cur.Start;
                        _i++;
                        return _src.Substring(start, end - start);
                    }
                }
                _i++;
            }
            // For an unclosed group, the rest of the source is returned and the cursor is left at
            // End.
            Warn("не закрыта группа после команды текста");
            return _src.Substring(start);
        }

        // raw group after the current command without consuming it; used for look-ahead
        private string PeekRawGroupAfterCommand()
        {
            // Skips the command token, reads its group, then restores _i so AtRelation consumes
            // nothing; a warning for an unclosed group can still be recorded.
            int save = _i;
            _i++;
            string raw = ReadRawGroup();
            _i = save;
            return raw;
        }

        // diagnostic tree dump
        public static string Dump(TexNode node)
        {
            // Public entry that starts at depth zero and returns the whole dump as one string.
            var sb = new StringBuilder();
            Dump(node, sb, 0);
            return sb.ToString();
        }

        private static void Dump(TexNode node, StringBuilder sb, int depth)
        {
            // Absent children, such as a missing subscript or radical degree, print no line at
            // all.
            if (node == null) return;
            // Each depth level indents by two spaces.
            sb.Append(new string(' ', depth * 2));
            switch (node)
            {
                case TexList list:
                    sb.AppendLine("list");
                    foreach (var child in list.Items) Dump(child, sb, depth + 1);
                    break;
                case TexRun run:
                    sb.AppendLine("run " + (run.Upright ? "[прямой] " : string.Empty) + "'" + run.Text + "'");
                    break;
                case TexSymbol sym:
                    sb.AppendLine("symbol '" + sym.Text + "'");
                    break;
                case TexSpace _:
                    sb.AppendLine("space");
                    break;
                case TexFraction frac:
                    sb.AppendLine("frac " + frac.Type);
                    Dump(frac.Numerator, sb, depth + 1);
                    Dump(frac.Denominator, sb, depth + 1);
                    break;
                case TexRadical rad:
                    sb.AppendLine("sqrt");
                    Dump(rad.Degree, sb, depth + 1);
                    Dump(rad.Radicand, sb, depth + 1);
                    break;
                case TexScripted sc:
                    sb.AppendLine("scripted");
                    Dump(sc.Base, sb, depth + 1);
                    Dump(sc.Sub, sb, depth + 1);
                    Dump(sc.Sup, sb, depth + 1);
                    break;
                case TexDelimited del:
                    sb.AppendLine("delimited '" + del.Left + "' '" + del.Right + "'");
                    Dump(del.Body, sb, depth + 1);
                    break;
                case TexNary nary:
                    sb.AppendLine("nary '" + nary.Operator + "'" + (nary.LimitsAbove ? " limits" : string.Empty));
                    Dump(nary.Sub, sb, depth + 1);
                    Dump(nary.Sup, sb, depth + 1);
                    Dump(nary.Operand, sb, depth + 1);
                    break;
                case TexFunction func:
                    sb.AppendLine("func " + func.Name);
                    Dump(func.Argument, sb, depth + 1);
                    break;
                case TexAccent acc:
                    sb.AppendLine(acc.Overline ? "overline" : "accent");
                    Dump(acc.Base, sb, depth + 1);
                    break;
                case TexMatrix mat:
                    sb.AppendLine("matrix " + mat.Rows.Count + " строк");
                    // Cells of every row are printed at the same depth, so only the row count in
                    // the header shows the row structure.
                    foreach (var r in mat.Rows)
                        foreach (var cell in r) Dump(cell, sb, depth + 1);
                    break;
                case TexLineBreak _:
                    sb.AppendLine("linebreak");
                    break;
                default:
                    // Any other node kind prints just its type name.
                    sb.AppendLine(node.GetType().Name);
                    break;
            }
        }
    }
}
