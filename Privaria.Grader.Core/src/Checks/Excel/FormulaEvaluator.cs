/*
 * Computes a formula's value from the workbook's saved values using a recursive-descent parser.
 * Evaluate drops whitespace tokens, then a Parser walks the list with one position cursor. There
 * is one method per precedence level, from Comparison down to Primary, and each calls the next
 * tighter level. References and names stay unread Operands that carry a sheet and range until an
 * operator or function needs them; at that point Scalar reads one cell, or Values reads every
 * cell, through IFormulaSource. Excel errors travel as error CellValues, while grammar or
 * functions outside the supported set throw FormulaNotSupportedException.
 */
using System.Globalization;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Computes a formula's value the way Excel would, over the values the workbook saved: literals,
/// arithmetic, <c>&amp;</c> and comparisons, cell and range references (sheet-qualified or not),
/// defined names, and SUM, AVERAGE, MIN, MAX, COUNT and COUNTA. Anything else throws
/// <see cref="FormulaNotSupportedException"/>, so an expected value is never guessed.
/// </summary>
public static class FormulaEvaluator
{
    /// <summary>The formula's value; references without a sheet read <paramref name="sheet"/>.</summary>
    public static CellValue Evaluate(ExcelFormula formula, IFormulaSource source, string sheet)
    {
        // Whitespace is removed up front so every level can test Peek without skipping tokens
        // itself.
        var tokens = formula.Tokens.Where(t => t.Kind != FormulaTokenKind.Whitespace).ToList();
        // A formula made only of whitespace has no tokens left and is refused rather than read as
        // blank.
        if (tokens.Count == 0)
            throw new FormulaNotSupportedException("công thức rỗng");
        var value = new Parser(formula, tokens, source, sheet).Run();
        // A formula that only points at an empty cell shows 0, as Excel does.
        return value.IsBlank ? CellValue.Of(0) : value;
    }

    /// <summary>
    /// Excel's sort order: numbers, then text (case-insensitive), then TRUE/FALSE, then errors;
    /// blanks last.
    /// </summary>
    public static int CompareValues(CellValue a, CellValue b)
    {
        // The rank decides first across kinds: number 99 against text "a" is 0 against 1, so the
        // number sorts first whatever its value.
        int Rank(CellValue v) => v.Kind switch
        {
            CellValueKind.Number => 0,
            CellValueKind.Text => 1,
            CellValueKind.Bool => 2,
            CellValueKind.Error => 3,
            _ => 4,
        };
        if (Rank(a) != Rank(b)) return Rank(a).CompareTo(Rank(b));
        // Within a rank, TRUE/FALSE compare by their Number as numbers do, and two errors or two
        // blanks compare equal.
        return a.Kind switch
        {
            CellValueKind.Number or CellValueKind.Bool => a.Number.CompareTo(b.Number),
            CellValueKind.Text => string.Compare(a.Text, b.Text, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase),
            _ => 0,
        };
    }

    /// <summary>An operand: a single value, or a range read through the source.</summary>
    private sealed record Operand(CellValue Value, string? Sheet = null, RangeRef? Range = null);

    /// <summary>
    /// The only mutable state is position: each grammar method consumes tokens starting there and
    /// leaves it at the first token it did not use.
    /// </summary>
    private sealed class Parser(ExcelFormula formula, List<FormulaToken> tokens, IFormulaSource source, string sheet)
    {
        private static readonly CellValue Div0 = CellValue.Error("#DIV/0!");
        private static readonly CellValue ValueError = CellValue.Error("#VALUE!");
        private int position;

        public CellValue Run()
        {
            // The top result is made scalar, so a bare multi-cell range such as =A1:B2 throws; any
            // tokens left after a full expression, such as a stray ")", make the formula
            // unsupported.
            var result = Scalar(Comparison());
            if (position < tokens.Count)
                throw Unsupported($"'{tokens[position].Text}'");
            return result;
        }

        private FormulaToken? Peek => position < tokens.Count ? tokens[position] : null;

        /// <summary>
        /// Only Operator tokens match, so text or other tokens with the same characters never count
        /// as operators.
        /// </summary>
        private bool IsOperator(params string[] operators) =>
            Peek is { Kind: FormulaTokenKind.Operator } t && operators.Contains(t.Text);

        private FormulaNotSupportedException Unsupported(string what) =>
            new($"{what} trong công thức {formula} chưa được hỗ trợ");

        /// <summary>
        /// Comparison is the loosest level and folds left to right, so =1&lt;2=TRUE reads as
        /// (1&lt;2)=TRUE.
        /// </summary>
        private Operand Comparison()
        {
            var left = Concatenation();
            while (IsOperator("=", "<>", "<", ">", "<=", ">="))
            {
                var op = tokens[position++].Text;
                var right = Concatenation();
                left = new Operand(Compare(op, Scalar(left), Scalar(right)));
            }
            return left;
        }

        private Operand Concatenation()
        {
            var left = Additive();
            while (IsOperator("&"))
            {
                position++;
                // The left error wins, then the right; otherwise the Display texts are joined, so
                // "A"&"B" gives "AB".
                var (a, b) = (Scalar(left), Scalar(Additive()));
                left = new Operand(a.Kind == CellValueKind.Error ? a
                    : b.Kind == CellValueKind.Error ? b
                    : CellValue.Of(a.Display + b.Display));
            }
            return left;
        }

        private Operand Additive()
        {
            var left = Multiplicative();
            while (IsOperator("+", "-"))
            {
                var op = tokens[position++].Text;
                // The operator text is read before the right operand is parsed; the lambda uses
                // that captured text.
                left = Arithmetic(left, Multiplicative(), (a, b) => Finite(op == "+" ? a + b : a - b));
            }
            return left;
        }

        private Operand Multiplicative()
        {
            var left = Power();
            while (IsOperator("*", "/"))
            {
                var op = tokens[position++].Text;
                // A zero divisor gives #DIV/0! before any division happens, so =5/0 is an error
                // value, not infinity.
                left = Arithmetic(left, Power(), (a, b) => op == "*" ? Finite(a * b) : b == 0 ? Div0 : Finite(a / b));
            }
            return left;
        }

        private Operand Power()
        {
            var left = Unary();
            while (IsOperator("^"))
            {
                position++;
                // Powers fold left, so 2^3^2 is (2^3)^2 = 64. Unary binds tighter than ^, so -2^2
                // is (-2)^2 = 4.
                left = Arithmetic(left, Unary(), (a, b) => Finite(Math.Pow(a, b)));
            }
            return left;
        }

        private Operand Unary()
        {
            // Signs recurse, so --A1 negates twice. An error operand passes through, and any other
            // non-number becomes #VALUE!.
            if (IsOperator("-", "+"))
            {
                var negate = tokens[position++].Text == "-";
                var operand = Scalar(Unary());
                return Number(operand) is { } n ? new Operand(CellValue.Of(negate ? -n : n)) : new Operand(ErrorOf(operand));
            }
            var primary = Primary();
            // Percent is postfix and repeatable: 50% gives 0.5, and 50%% gives 0.005.
            while (IsOperator("%"))
            {
                position++;
                var value = Scalar(primary);
                primary = Number(value) is { } n ? new Operand(CellValue.Of(n / 100)) : new Operand(ErrorOf(value));
            }
            return primary;
        }

        private Operand Primary()
        {
            // The cursor moves past the token before the switch, so each case reads what follows
            // it.
            var token = Peek ?? throw Unsupported("công thức thiếu toán hạng");
            position++;
            switch (token.Kind)
            {
                case FormulaTokenKind.Number:
                    // The invariant culture keeps "1.5" parsing the same on every machine culture.
                    return new Operand(CellValue.Of(double.Parse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture)));
                case FormulaTokenKind.Text when token.Text.StartsWith('"'):
                    // An unterminated string loses only its opening quote, and doubled quotes
                    // collapse: "a""b" gives a"b.
                    var body = token.Text.Length >= 2 && token.Text.EndsWith('"') ? token.Text[1..^1] : token.Text[1..];
                    return new Operand(CellValue.Of(body.Replace("\"\"", "\"", StringComparison.Ordinal)));
                case FormulaTokenKind.Bool:
                    return new Operand(CellValue.Of(token.Text.Equals("TRUE", StringComparison.OrdinalIgnoreCase)));
                case FormulaTokenKind.ErrorLiteral:
                    return new Operand(CellValue.Error(token.Text.ToUpperInvariant()));
                case FormulaTokenKind.Reference:
                    // The cell is not read here; the range rides along, and an unqualified
                    // reference takes the formula's sheet.
                    return new Operand(CellValue.Blank, token.Sheet ?? sheet, token.Range);
                case FormulaTokenKind.Name:
                    // An unknown name shows #NAME? in Excel.
                    return source.TryResolveName(token.Text, sheet, out var reference) && reference is not null
                        ? new Operand(CellValue.Blank, reference.Sheet ?? sheet, reference.Range)
                        : new Operand(CellValue.Error("#NAME?"));
                case FormulaTokenKind.OpenParen:
                    // Parentheses restart at Comparison, so any full expression fits inside them.
                    var inner = Comparison();
                    Expect(FormulaTokenKind.CloseParen);
                    return inner;
                case FormulaTokenKind.Function:
                    // Arguments stay Operands, so functions can still see whole ranges.
                    Expect(FormulaTokenKind.OpenParen);
                    return new Operand(Call(token.FunctionName, Arguments()));
                default:
                    throw Unsupported($"'{token.Text}'");
            }
        }

        /// <summary>
        /// Expect consumes one token of the given kind, or else throws naming the token found, or a
        /// missing parenthesis at the end.
        /// </summary>
        private void Expect(FormulaTokenKind kind)
        {
            if (Peek?.Kind != kind)
                throw Unsupported(Peek is null ? "công thức thiếu dấu ngoặc" : $"'{Peek.Text}'");
            position++;
        }

        /// <summary>The arguments up to the closing parenthesis.</summary>
        private List<Operand> Arguments()
        {
            var arguments = new List<Operand>();
            // An empty call such as SUM() gets no arguments, which SUM turns into 0.
            if (Peek?.Kind == FormulaTokenKind.CloseParen)
            {
                position++;
                return arguments;
            }
            while (true)
            {
                // Each argument is a full expression. An empty argument, as in SUM(1,), reaches
                // Primary at ")" and throws.
                arguments.Add(Comparison());
                if (Peek?.Kind == FormulaTokenKind.Comma) { position++; continue; }
                Expect(FormulaTokenKind.CloseParen);
                return arguments;
            }
        }

        /// <summary>One value of an operand; a range gives its single cell's value.</summary>
        private CellValue Scalar(Operand operand)
        {
            // Primary always sets Sheet together with Range, which makes the null-forgiving read
            // on Sheet hold.
            if (operand.Range is not { } range) return operand.Value;
            if (!range.IsSingleCell)
                throw Unsupported($"vùng {range} dùng như một giá trị");
            return source.Value(operand.Sheet!, range.Start);
        }

        /// <summary>
        /// A range yields every cell's value through the source, and any other operand yields its
        /// own value.
        /// </summary>
        private IEnumerable<CellValue> Values(Operand operand) =>
            operand.Range is { } range ? range.Cells().Select(c => source.Value(operand.Sheet!, c)) : [operand.Value];

        private static double? Number(CellValue value) =>
            value.Kind == CellValueKind.Error ? null : value.AsNumber();

        private static CellValue ErrorOf(CellValue value) =>
            value.Kind == CellValueKind.Error ? value : ValueError;

        /// <summary>
        /// Both sides are made scalar first; if either is not a number, Failed returns the left
        /// error, then the right error, else #VALUE!.
        /// </summary>
        private Operand Arithmetic(Operand left, Operand right, Func<double, double, CellValue> apply)
        {
            var (a, b) = (Scalar(left), Scalar(right));
            return new Operand(Number(a) is { } x && Number(b) is { } y ? apply(x, y) : Failed(a, b));
        }

        /// <summary>
        /// Overflow and NaN become #NUM!, for example 10^400.
        /// </summary>
        private static CellValue Finite(double value) =>
            double.IsFinite(value) ? CellValue.Of(value) : CellValue.Error("#NUM!");

        private static CellValue Compare(string op, CellValue a, CellValue b)
        {
            if (a.Kind == CellValueKind.Error) return a;
            if (b.Kind == CellValueKind.Error) return b;
            // A blank takes the other side's empty value: 0, "" or FALSE.
            static CellValue EmptyLike(CellValue other) => other.Kind switch
            {
                CellValueKind.Text => CellValue.Of(""),
                CellValueKind.Bool => CellValue.Of(false),
                _ => CellValue.Of(0),
            };
            // A blank compared with "" becomes "", so A1="" is TRUE for an empty A1; two blanks
            // both become 0.
            if (a.IsBlank) a = EmptyLike(b);
            if (b.IsBlank) b = EmptyLike(a);
            var order = CompareValues(a, b);
            return CellValue.Of(op switch
            {
                "=" => order == 0,
                "<>" => order != 0,
                "<" => order < 0,
                ">" => order > 0,
                "<=" => order <= 0,
                _ => order >= 0,
            });
        }

        private CellValue Call(string name, List<Operand> arguments)
        {
            switch (name)
            {
                case "SUM" or "AVERAGE" or "MIN" or "MAX":
                {
                    var (numbers, error) = Collect(arguments);
                    if (error is { } e) return e;
                    // AVERAGE over no numbers is #DIV/0!, while MIN and MAX over none give 0; a
                    // range holding only text gives MAX 0.
                    return name switch
                    {
                        "SUM" => CellValue.Of(numbers.Sum()),
                        "AVERAGE" => numbers.Count == 0 ? Div0 : CellValue.Of(numbers.Average()),
                        "MIN" => CellValue.Of(numbers.Count == 0 ? 0 : numbers.Min()),
                        _ => CellValue.Of(numbers.Count == 0 ? 0 : numbers.Max()),
                    };
                }
                case "COUNT":
                    // A direct argument counts when it is a non-blank, non-error value that
                    // converts to a number, while range cells count only when they hold numbers.
                    return CellValue.Of(arguments.Sum(a => a.Range is null
                        ? (a.Value.Kind != CellValueKind.Error && a.Value.AsNumber() is not null && !a.Value.IsBlank ? 1 : 0)
                        : Values(a).Count(v => v.IsNumber)));
                case "COUNTA":
                    // Every direct argument counts as one, even an error, while range cells count
                    // whenever they are not blank.
                    return CellValue.Of(arguments.Sum(a => a.Range is null ? 1 : Values(a).Count(v => !v.IsBlank)));
                default:
                    throw Unsupported($"hàm {name}");
            }
        }

        private static CellValue Failed(CellValue a, CellValue b) =>
            a.Kind == CellValueKind.Error ? a : b.Kind == CellValueKind.Error ? b : ValueError;

        /// <summary>
        /// The numbers SUM and its kin take: numbers in ranges (text, TRUE/FALSE and blanks there are
        /// skipped), and typed values given directly; the first error met is the result.
        /// </summary>
        private (List<double> Numbers, CellValue? Error) Collect(List<Operand> arguments)
        {
            var numbers = new List<double>();
            foreach (var argument in arguments)
            {
                if (argument.Range is not null)
                {
                    foreach (var v in Values(argument))
                    {
                        // The first error stops the scan, and the numbers gathered so far are
                        // discarded by the caller.
                        if (v.Kind == CellValueKind.Error) return (numbers, v);
                        if (v.IsNumber) numbers.Add(v.Number);
                    }
                    continue;
                }
                var value = argument.Value;
                if (value.Kind == CellValueKind.Error) return (numbers, value);
                // A direct value that cannot convert to a number makes the whole call #VALUE!, for
                // example SUM("x") when "x" has no number.
                if (Number(value) is not { } n) return (numbers, ValueError);
                numbers.Add(n);
            }
            return (numbers, null);
        }
    }
}
