/*
 * Splits an Excel formula string into a flat list of typed tokens and answers queries over them:
 * function names, names, references and operators. It can also shift the cell references and
 * rebuild the text. Parse trims the input, drops one leading '=', and hands the body to a private
 * Tokenizer. The tokenizer walks the string once with a shared cursor, choosing a reader method
 * from the current character; each reader advances the cursor and appends tokens. Reference
 * detection is speculative: a reader remembers its start, tries TryReadReference or TryReadPart,
 * and resets the cursor when the attempt fails. Shift re-emits every token's text with references
 * moved, then parses the result again, so the returned formula carries fresh tokens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Privaria.Grader.Core.Checks.Excel;

public sealed class ExcelFormula
{
    private ExcelFormula(string text, IReadOnlyList<FormulaToken> tokens)
    {
        Text = text;
        Tokens = tokens;
    }

    public string Text { get; }
    public IReadOnlyList<FormulaToken> Tokens { get; }

    /// <summary>
    /// Distinct here uses default string equality, so "SUM" and "sum" stay separate entries, unlike
    /// Names below, which folds case.
    /// </summary>
    public IEnumerable<string> Functions =>
        Tokens.Where(t => t.Kind == FormulaTokenKind.Function).Select(t => t.FunctionName!).Distinct();

    public IEnumerable<string> Names =>
        Tokens.Where(t => t.Kind == FormulaTokenKind.Name).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase);

    public IEnumerable<FormulaToken> References =>
        Tokens.Where(t => t.Kind == FormulaTokenKind.Reference);

    /// <summary>
    /// The token text must match exactly, so HasOperator("&lt;") does not match a "&lt;=" token,
    /// because the tokenizer keeps two-character operators whole.
    /// </summary>
    public bool HasOperator(string op) =>
        Tokens.Any(t => t.Kind == FormulaTokenKind.Operator && t.Text == op);

    public static ExcelFormula Parse(string text)
    {
        // A null input becomes the empty body, which yields a formula with no tokens.
        var body = (text ?? "").Trim();
        // Only one '=' is removed, so "==1" keeps "=1" and tokenizes that '=' as an operator.
        if (body.StartsWith('=')) body = body[1..];
        return new ExcelFormula(body, new Tokenizer(body).Run());
    }

    public ExcelFormula Shift(int rows, int columns)
    {
        // A zero shift returns this same instance without reparsing.
        if (rows == 0 && columns == 0) return this;

        var sb = new StringBuilder();
        foreach (var token in Tokens)
        {
            // Whitespace and every other non-reference token are copied verbatim, so the original
            // spacing survives the shift.
            if (token.Kind != FormulaTokenKind.Reference)
            {
                sb.Append(token.Text);
                continue;
            }

            var first = token.First.Shift(rows, columns);
            var second = token.Second?.Shift(rows, columns);
            // If either end leaves the valid range, the whole reference, including any sheet
            // prefix, becomes "#REF!", which the reparse reads as an error literal.
            if (!first.IsValid || second is { IsValid: false })
            {
                sb.Append("#REF!");
                continue;
            }

            // Prefix holds the sheet qualifier with its '!' and is empty for unqualified
            // references; the parts are written through their string form.
            sb.Append(token.Prefix).Append(first);
            if (second is { } end) sb.Append(':').Append(end);
        }

        // Reparsing rebuilds the tokens and the reference parts from the shifted text.
        return Parse(sb.ToString());
    }

    public override string ToString() => "=" + Text;

    private sealed class Tokenizer
    {
        private static readonly string[] ErrorLiterals = ["#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A", "#GETTING_DATA", "#SPILL!", "#CALC!"];
        /// <summary>
        /// These are tried before the single-character fallback, so "&lt;&gt;" becomes one Operator
        /// token rather than two.
        /// </summary>
        private static readonly string[] TwoCharOperators = ["<>", "<=", ">="];

        /// <summary>
        /// The text and position fields are shared by all readers; each reader starts at position
        /// and leaves it just past what it consumed.
        /// </summary>
        private string text;
        private readonly List<FormulaToken> tokens = [];
        private int position;

        public Tokenizer(string text) => this.text = text;

        public List<FormulaToken> Run()
        {
            while (position < text.Length)
            {
                var ch = text[position];
                if (char.IsWhiteSpace(ch))
                {
                    var start = position;
                    while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
                    // A run of consecutive whitespace becomes a single Whitespace token.
                    Add(FormulaTokenKind.Whitespace, start);
                }
                else if (ch == '"') ReadString();
                else if (ch == '#') ReadError();
                else if (ch == '(') { position++; Add(FormulaTokenKind.OpenParen, position - 1); }
                else if (ch == ')') { position++; Add(FormulaTokenKind.CloseParen, position - 1); }
                else if (ch is ',' or ';') { position++; Add(FormulaTokenKind.Comma, position - 1); }
                else if (ch == '{')
                {
                    // An array constant such as {1,2;3,4} is kept as one Text token and its
                    // contents are not split; without a closing brace it takes the rest of the
                    // formula.
                    var end = text.IndexOf('}', position);
                    var start = position;
                    position = end < 0 ? text.Length : end + 1;
                    Add(FormulaTokenKind.Text, start);
                }
                else if (char.IsAsciiDigit(ch) || (ch == '.' && position + 1 < text.Length && char.IsAsciiDigit(text[position + 1]))) ReadNumberOrRows();
                else if (ch == '\'') ReadQuotedSheetReference();
                else if (ch == '[')
                {
                    var start = position;
                    SkipBrackets();
                    // The check groups as (a '!' follows the bracket) or a workbook prefix;
                    // "[1]Sheet!A1" is reread as a qualified word, while "[@Col]" stays a
                    // structured reference.
                    if (position < text.Length && text[position] == '!' || LooksLikeWorkbookPrefix(start))
                    {
                        position = start;
                        ReadWord();
                    }
                    else Add(FormulaTokenKind.StructuredReference, start);
                }
                else if (char.IsLetter(ch) || ch is '$' or '\\' or '_') ReadWord();
                else
                {
                    var start = position;
                    // CompareOrdinal looks at up to two characters, so near the end of the text a
                    // lone '<' simply fails the two-character match and is read as one character.
                    position += TwoCharOperators.Any(op => string.CompareOrdinal(text, position, op, 0, 2) == 0) ? 2 : 1;
                    Add(FormulaTokenKind.Operator, start);
                }
            }
            return tokens;
        }

        private bool LooksLikeWorkbookPrefix(int bracketStart)
        {
            var p = position;
            while (p < text.Length && (char.IsLetterOrDigit(text[p]) || text[p] is ' ' or '.' or '_')) p++;
            // At least one name character must follow the closing bracket and be ended by '!', as
            // with "Book.xlsx" in "[x]Book.xlsx!A1".
            return p > position && p < text.Length && text[p] == '!' && bracketStart < position;
        }

        private void Add(FormulaTokenKind kind, int start) =>
            tokens.Add(new FormulaToken(kind, text[start..position]));

        /// <summary>
        /// A doubled quote is an escaped quote inside the string; an unterminated string runs to
        /// the end, and the token keeps its quotes.
        /// </summary>
        private void ReadString()
        {
            var start = position++;
            while (position < text.Length)
            {
                if (text[position] == '"')
                {
                    if (position + 1 < text.Length && text[position + 1] == '"') { position += 2; continue; }
                    position++;
                    break;
                }
                position++;
            }
            Add(FormulaTokenKind.Text, start);
        }

        /// <summary>
        /// An unrecognized '#' becomes a one-character Unknown token, so "#FOO" yields Unknown "#"
        /// followed by a word.
        /// </summary>
        private void ReadError()
        {
            var start = position;
            var literal = ErrorLiterals.FirstOrDefault(e =>
                string.Compare(text, position, e, 0, e.Length, StringComparison.OrdinalIgnoreCase) == 0);
            position += literal?.Length ?? 1;
            Add(literal is not null ? FormulaTokenKind.ErrorLiteral : FormulaTokenKind.Unknown, start);
        }

        private void ReadNumberOrRows()
        {
            var start = position;
            // Digits and dots are taken greedily, so "1.2.3" is one Number token; an exponent
            // needs a digit or sign after the E, as in "1E+5".
            while (position < text.Length && (char.IsAsciiDigit(text[position]) || text[position] == '.'))
                position++;
            if (position < text.Length && text[position] is 'E' or 'e' && position + 1 < text.Length &&
                (char.IsAsciiDigit(text[position + 1]) || text[position + 1] is '+' or '-'))
            {
                position += 2;
                while (position < text.Length && char.IsAsciiDigit(text[position])) position++;
            }

            // Whole-row syntax like 1:3.
            if (position < text.Length && text[position] == ':'
                && TryReadPart(position + 1, out var end, out var afterEnd) && end.Column == 0
                && int.TryParse(text[start..position], NumberStyles.None, CultureInfo.InvariantCulture, out var row))
            {
                position = afterEnd;
                tokens.Add(new FormulaToken(FormulaTokenKind.Reference, text[start..position])
                {
                    First = new RefPart(row, false, 0, false),
                    Second = end
                });
                return;
            }

            Add(FormulaTokenKind.Number, start);
        }

        private void ReadQuotedSheetReference()
        {
            var start = position++;
            while (position < text.Length)
            {
                if (text[position] == '\'')
                {
                    if (position + 1 < text.Length && text[position + 1] == '\'') { position += 2; continue; }
                    position++;
                    break;
                }
                position++;
            }
            // Doubled apostrophes in a quoted sheet name collapse to one before the workbook part
            // is removed. A lone apostrophe at the end of the formula leaves an empty name.
            var sheet = text[(start + 1)..Math.Max(start + 1, position - 1)].Replace("''", "'", StringComparison.Ordinal);
            // Without a following '!', the whole quoted text, apostrophes included, becomes a Name
            // token.
            if (position < text.Length && text[position] == '!')
            {
                position++;
                ReadReferenceAfterPrefix(start, QualifiedRef.StripWorkbook(sheet));
            }
            else
                Add(FormulaTokenKind.Name, start);
        }

        private void ReadWord()
        {
            var start = position;
            while (position < text.Length)
            {
                if (text[position] == '[')
                {
                    // A bracket is part of the word only at its start, as a workbook prefix;
                    // "Table1[Col]" stops at '[' and is handled below as a structured reference.
                    if (position != start && text[start] != '[') break;
                    SkipBrackets();
                    continue;
                }
                if (char.IsLetterOrDigit(text[position]) || text[position] is '$' or '.' or '_' or '?' or '\\')
                {
                    position++;
                    continue;
                }
                break;
            }

            var word = text[start..position];
            // For "Sheet1!A1" the prefix is "Sheet1!" and the sheet passed on is that name with
            // any workbook part removed.
            if (position < text.Length && text[position] == '!')
            {
                position++;
                ReadReferenceAfterPrefix(start, QualifiedRef.StripWorkbook(word));
                return;
            }

            if (position < text.Length && text[position] == '[')
            {
                SkipBrackets();
                Add(FormulaTokenKind.StructuredReference, start);
                return;
            }

            // Spaces are allowed before '(' when detecting a function, but the token text stops at
            // the name, so "SUM (" gives Function "SUM".
            var probe = position;
            while (probe < text.Length && text[probe] == ' ') probe++;
            if (probe < text.Length && text[probe] == '(') Add(FormulaTokenKind.Function, start);
            else if (word.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || word.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) Add(FormulaTokenKind.Bool, start);
            else
            {
                // The cursor is reset so the word can be reread as a reference; "A1B" reads "A1"
                // and then fails the trailing-letter check, so it falls back to a Name spanning
                // the whole word.
                position = start;
                if (TryReadReference(start, "", null)) return;
                position = start + word.Length;
                Add(FormulaTokenKind.Name, start);
            }
        }

        private void ReadReferenceAfterPrefix(int start, string? sheet)
        {
            var prefix = text[start..position];
            if (!TryReadReference(start, prefix, sheet))
            {
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] is '$' or '.' or '_')) position++;
                Add(FormulaTokenKind.Name, start);
            }
        }

        private bool TryReadReference(int tokenStart, string prefix, string? sheet)
        {
            if (!TryReadPart(position, out var first, out var end)) return false;
            RefPart? second = null;
            if (end < text.Length && text[end] == ':')
            {
                var partStart = end + 1;
                var q = partStart;
                while (q < text.Length && text[q] != ':' && text[q] != '!' && (char.IsLetterOrDigit(text[q]) || text[q] is '$' or '\'' or '.' or '_')) q++;
                if (q < text.Length && text[q] == '!') partStart = q + 1;
                // Both ends must agree on which components they have, so "A:C" and "A1:B2"
                // combine, while "A1:B" leaves the second part unread.
                if (TryReadPart(partStart, out var candidate, out var candidateEnd) &&
                    candidate.Row == 0 == (first.Row == 0) && candidate.Column == 0 == (first.Column == 0))
                { second = candidate; end = candidateEnd; }
            }
            // A lone column "A" or lone row part is not a reference without a matching second
            // part.
            if (second is null && (first.Row == 0 || first.Column == 0)) return false;
            // Rejecting a following letter, digit, '(', '.', '_' or '[' keeps the head of a longer
            // word from being taken as a reference.
            if (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] is '(' or '.' or '_' or '[')) return false;
            position = end;
            tokens.Add(new FormulaToken(FormulaTokenKind.Reference, text[tokenStart..position]) { Sheet = sheet, Prefix = prefix, First = first, Second = second });
            return true;
        }

        private bool TryReadPart(int start, out RefPart part, out int end)
        {
            part = default;
            int p = start;
            var absoluteColumn = p < text.Length && text[p] == '$';
            if (absoluteColumn) p++;
            var column = 0;
            int letters = 0;
            while (p < text.Length && char.IsAsciiLetter(text[p]) && letters < 4)
            {
                // Letters are read as base 26, so "AB" gives 1*26+2 = 28; a fourth letter makes
                // the loop stop with letters == 4, which rejects the part.
                column = column * 26 + (char.ToUpperInvariant(text[p]) - 'A' + 1);
                letters++;
                p++;
            }
            if (letters == 4 || column > CellRef.MaxColumns) { end = start; return false; }
            var absoluteRow = p < text.Length && text[p] == '$';
            var rowStart = absoluteRow ? p + 1 : p;
            var q = rowStart;
            while (q < text.Length && char.IsAsciiDigit(text[q])) q++;
            var row = 0;
            // A row too large for int makes the parse fail, which rejects the part.
            if (q > rowStart && !int.TryParse(text.AsSpan(rowStart, q - rowStart), NumberStyles.None, CultureInfo.InvariantCulture, out row)) { end = start; return false; }
            if (letters == 0 && q == rowStart) { end = start; return false; }
            // Without row digits the row is 0 and the part ends after the letters; a '$' that
            // stands in front of no digits is left unconsumed.
            if (q == rowStart) { absoluteRow = false; q = p; }
            // For a row-only part the leading '$' was first taken as absoluteColumn; "$5" ends
            // with absoluteColumn false, absoluteRow true and row 5.
            if (letters == 0) { absoluteColumn = false; if (start < text.Length && text[start] == '$') absoluteRow = true; }
            part = new RefPart(row, absoluteRow, column, absoluteColumn);
            end = q;
            return part.IsValid;
        }

        /// <summary>
        /// Called with position on '['; the depth count returns just after the matching ']', and
        /// without one it consumes the rest of the text.
        /// </summary>
        private void SkipBrackets()
        {
            // Structured references may nest item brackets within the table bracket.
            var depth = 0;
            while (position < text.Length)
            {
                var ch = text[position++];
                // An apostrophe escapes the next character, so a quoted bracket does not change
                // the depth.
                if (ch == '\'' && position < text.Length) position++;
                else if (ch == '[') depth++;
                else if (ch == ']' && --depth == 0) return;
            }
        }
    }
}
