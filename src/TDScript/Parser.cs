using System;
using System.Collections.Generic;
using System.Text;

// TDScript: the instruction and condition language of ScriptSystem (ParseInstruction, ParseCondition, RunScript).
//
//   Script     = [ Statement ] { ';' [ Statement ] } .
//   Statement  = ident '=' Expr | Expr .                       ('=' after an ident is an assignment, '==' is not)
//   Expr       = Unary { binop Unary } .                       (C precedence, left-associative:
//                                                               || , && , == != , < <= > >= , + - , * / %)
//   Unary      = ( '!' | '-' ) Unary | Primary .
//   Primary    = number | string | '(' Expr ')' | ident [ '(' [ Expr { ',' Expr } ] ')' ] .
//
// Every value is a string. A number is its text as written, an ident is ScriptSystem.Lookup, a call is
// ScriptSystem.RunFunction (which falls back to the macros), '+' is ScriptSystem.Add, '==' is ScriptSystem.IsEqual,
// truth is !ScriptSystem.IsNull, an assignment goes to ScriptSystem.Assign. Exceptions from these propagate out of
// Parse(); ScriptSystem.ParseInstruction handles them.
//
// Choices where the code is silent [R]:
// - Strings take double or single quotes (scripts sit inside JSON strings). Only \" \' and \\ are undone; any other
//   backslash stays, so "\n" reaches GetDisplayString as written.
// - ';' separates statements; `result` is the value of the last statement run, and an assignment's value is "".
//   There are no comments, no if/else, loops or ternary (choose_if() and the files' break/return do that).
// - '-', '*', '/', '%', unary '-' work on floats (ToFloat, then ToString), so 7 / 2 gives 3.5; '<', '<=', '>', '>='
//   compare as floats. '&&' and '||' short-circuit: their right side is parsed but not run.
// - The C# spellings "True"/"False" that some functions and variables return are read as "true"/"false".
// - The whole script is checked before anything runs: a script with a syntax error runs nothing. The first syntax
//   error ends the parse, so errors.count is 0 or 1.
namespace TDScript
{
    /// <summary>
    /// The syntax errors of one parse (of either script language); ToString gives their messages.
    /// </summary>
    public class Errors
    {
        public int count = 0;

        private StringBuilder messages_ = new StringBuilder();

        public void SynErr(int col, string msg)
        {
            if (count++ > 0)
            {
                messages_.Append('\n');
            }
            messages_.Append("-- col ").Append(col + 1).Append(": ").Append(msg);
        }

        public override string ToString()
        {
            return messages_.ToString();
        }
    }

    /// <summary>
    /// Recursive-descent parser that runs a TDScript instruction as it reads it. All state is per instance, since
    /// parses nest (macros and functions run scripts while a script runs).
    /// </summary>
    public class Parser
    {
        public Errors errors = new Errors();

        /// <summary>
        /// The value of the last statement; "" for an empty script, an assignment, or a failure before any value.
        /// </summary>
        public string result = string.Empty;

        private List<Token> tokens_ = new List<Token>();
        private int index_;
        private bool exec_;

        /// <summary>
        /// Thrown at the first syntax error to leave the descent; caught in Parse.
        /// </summary>
        private class SyntaxError : Exception
        {
        }

        public Parser(Scanner scanner)
        {
            Token token;
            do
            {
                token = scanner.Scan();
                tokens_.Add(token);
            }
            while (token.kind != TokenKind.EOF);
        }

        public void Parse()
        {
            try
            {
                exec_ = false;
                Script();
            }
            catch (SyntaxError)
            {
                return;
            }

            exec_ = true;
            Script();
        }

        private Token la_
        {
            get { return tokens_[index_]; }
        }

        private void Script()
        {
            index_ = 0;
            while (true)
            {
                if (!IsOp(";") && la_.kind != TokenKind.EOF)
                {
                    result = Statement();
                }
                if (!IsOp(";"))
                {
                    break;
                }
                index_++;
            }

            if (la_.kind != TokenKind.EOF)
            {
                SynErr("';' or end of script expected");
            }
        }

        private string Statement()
        {
            Token next = tokens_[Math.Min(index_ + 1, tokens_.Count - 1)];
            if (la_.kind == TokenKind.Ident && next.kind == TokenKind.Operator && next.val == "=")
            {
                string name = la_.val;
                index_ += 2;
                string value = Expr(1);
                if (exec_)
                {
                    ScriptSystem.Assign(name, value);
                }
                return string.Empty;
            }

            return Expr(1);
        }

        /// <summary>
        /// Precedence climbing over the binary operators whose precedence is at least <paramref name="minPrecedence"/>.
        /// </summary>
        private string Expr(int minPrecedence)
        {
            string lhs = Unary();
            int precedence = Precedence(la_);
            while (precedence >= minPrecedence)
            {
                string op = la_.val;
                index_++;

                bool exec = exec_;
                if (op == "&&" || op == "||")
                {
                    exec_ = exec && IsTrue(lhs) == (op == "&&");
                }
                string rhs = Expr(precedence + 1);
                exec_ = exec;

                lhs = Apply(op, lhs, rhs);
                precedence = Precedence(la_);
            }
            return lhs;
        }

        private string Unary()
        {
            if (IsOp("!") || IsOp("-"))
            {
                string op = la_.val;
                index_++;
                string value = Unary();
                if (!exec_)
                {
                    return string.Empty;
                }
                return op == "!" ? ScriptSystem.ToString(!IsTrue(value)) : ScriptSystem.ToString(-ScriptSystem.ToFloat(value));
            }

            return Primary();
        }

        private string Primary()
        {
            Token token = la_;
            if (token.kind == TokenKind.Number || token.kind == TokenKind.String)
            {
                index_++;
                return token.val;
            }

            if (IsOp("("))
            {
                index_++;
                string value = Expr(1);
                Expect(")");
                return value;
            }

            if (token.kind != TokenKind.Ident)
            {
                SynErr(token.kind == TokenKind.EOF ? "value expected at end of script" : "unexpected '" + token.val + "'");
            }

            index_++;
            if (token.val[0] != '@' && IsOp("("))
            {
                index_++;
                List<string> arguments = new List<string>();
                if (!IsOp(")"))
                {
                    arguments.Add(Expr(1));
                    while (IsOp(","))
                    {
                        index_++;
                        arguments.Add(Expr(1));
                    }
                }
                Expect(")");
                return exec_ ? ReadBool(ScriptSystem.RunFunction(token.val, arguments)) : string.Empty;
            }

            return exec_ ? ReadBool(ScriptSystem.Lookup(token.val)) : string.Empty;
        }

        private string Apply(string op, string lhs, string rhs)
        {
            if (!exec_)
            {
                return string.Empty;
            }

            switch (op)
            {
                case "||": return ScriptSystem.ToString(IsTrue(lhs) || IsTrue(rhs));
                case "&&": return ScriptSystem.ToString(IsTrue(lhs) && IsTrue(rhs));
                case "==": return ScriptSystem.ToString(ScriptSystem.IsEqual(lhs, rhs));
                case "!=": return ScriptSystem.ToString(!ScriptSystem.IsEqual(lhs, rhs));
                case "+": return ScriptSystem.Add(lhs, rhs);
            }

            float l = ScriptSystem.ToFloat(lhs);
            float r = ScriptSystem.ToFloat(rhs);
            switch (op)
            {
                case "<": return ScriptSystem.ToString(l < r);
                case "<=": return ScriptSystem.ToString(l <= r);
                case ">": return ScriptSystem.ToString(l > r);
                case ">=": return ScriptSystem.ToString(l >= r);
                case "-": return ScriptSystem.ToString(l - r);
                case "*": return ScriptSystem.ToString(l * r);
                case "/": return ScriptSystem.ToString(l / r);
                default: return ScriptSystem.ToString(l % r);
            }
        }

        private static int Precedence(Token token)
        {
            if (token.kind != TokenKind.Operator)
            {
                return 0;
            }

            switch (token.val)
            {
                case "||": return 1;
                case "&&": return 2;
                case "==": case "!=": return 3;
                case "<": case "<=": case ">": case ">=": return 4;
                case "+": case "-": return 5;
                case "*": case "/": case "%": return 6;
                default: return 0;
            }
        }

        private static bool IsTrue(string value)
        {
            return !ScriptSystem.IsNull(value);
        }

        /// <summary>
        /// bool.ToString's "True"/"False" (returned by some functions and variables) as the script's "true"/"false".
        /// </summary>
        private static string ReadBool(string value)
        {
            if (value == bool.TrueString)
            {
                return ScriptSystem.TRUE;
            }
            return value == bool.FalseString ? ScriptSystem.FALSE : value;
        }

        private bool IsOp(string op)
        {
            return la_.kind == TokenKind.Operator && la_.val == op;
        }

        private void Expect(string op)
        {
            if (!IsOp(op))
            {
                SynErr("'" + op + "' expected");
            }
            index_++;
        }

        private void SynErr(string msg)
        {
            errors.SynErr(la_.pos, msg);
            throw new SyntaxError();
        }
    }
}
