using System.IO;
using System.Text;

namespace TDScript
{
    /// <summary>
    /// The kinds of token a TDScript instruction is made of.
    /// </summary>
    public enum TokenKind
    {
        EOF,
        Ident,
        Number,
        String,
        Operator,
        Invalid
    }

    /// <summary>
    /// One token: its kind, its text (a string literal's text without quotes, escapes undone) and its column.
    /// </summary>
    public class Token
    {
        public TokenKind kind;
        public string val;
        public int pos;
    }

    /// <summary>
    /// Splits one TDScript instruction, read from a UTF-8 stream, into tokens:
    /// identifiers (<c>gold</c>, <c>@rumor_heard</c>), numbers (<c>1</c>, <c>0.5</c>), strings in double or single
    /// quotes and the operators. Blanks, tabs and line breaks between tokens are skipped.
    /// </summary>
    public class Scanner
    {
        const string TwoCharOperators = "||&&==!=<=>=";
        const string OneCharOperators = "<>+-*/%!(),=;";

        private string text_;
        private int pos_;

        public Scanner(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                text_ = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reads the next token; at the end of the text it gives EOF, as often as it is asked.
        /// </summary>
        public Token Scan()
        {
            while (pos_ < text_.Length && char.IsWhiteSpace(text_[pos_]))
            {
                pos_++;
            }

            Token token = new Token();
            token.pos = pos_;
            int start = pos_;

            if (pos_ >= text_.Length)
            {
                token.kind = TokenKind.EOF;
                token.val = string.Empty;
                return token;
            }

            char c = text_[pos_];
            if (IsLetter(c) || (c == '@' && pos_ + 1 < text_.Length && IsLetter(text_[pos_ + 1])))
            {
                pos_++;
                while (pos_ < text_.Length && (IsLetter(text_[pos_]) || IsDigit(text_[pos_])))
                {
                    pos_++;
                }
                token.kind = TokenKind.Ident;
            }
            else if (IsDigit(c))
            {
                SkipDigits();
                if (pos_ + 1 < text_.Length && text_[pos_] == '.' && IsDigit(text_[pos_ + 1]))
                {
                    pos_++;
                    SkipDigits();
                }
                token.kind = TokenKind.Number;
            }
            else if (c == '"' || c == '\'')
            {
                return ScanString(token, c);
            }
            else if (IsOperator(TwoCharOperators, 2))
            {
                pos_ += 2;
                token.kind = TokenKind.Operator;
            }
            else if (IsOperator(OneCharOperators, 1))
            {
                pos_++;
                token.kind = TokenKind.Operator;
            }
            else
            {
                pos_++;
                token.kind = TokenKind.Invalid;
            }

            token.val = text_.Substring(start, pos_ - start);
            return token;
        }

        /// <summary>
        /// A string literal: <c>\"</c>, <c>\'</c> and <c>\\</c> are undone, any other backslash stays as it is
        /// (so <c>\n</c> reaches GetDisplayString). Without its closing quote it is an Invalid token.
        /// </summary>
        private Token ScanString(Token token, char quote)
        {
            StringBuilder value = new StringBuilder();
            pos_++;
            while (pos_ < text_.Length && text_[pos_] != quote)
            {
                if (text_[pos_] == '\\' && pos_ + 1 < text_.Length && "\"'\\".IndexOf(text_[pos_ + 1]) >= 0)
                {
                    pos_++;
                }
                value.Append(text_[pos_]);
                pos_++;
            }

            if (pos_ >= text_.Length)
            {
                token.kind = TokenKind.Invalid;
                token.val = text_.Substring(token.pos);
                return token;
            }

            pos_++;
            token.kind = TokenKind.String;
            token.val = value.ToString();
            return token;
        }

        private bool IsOperator(string operators, int length)
        {
            if (pos_ + length > text_.Length)
            {
                return false;
            }

            string candidate = text_.Substring(pos_, length);
            for (int i = 0; i < operators.Length; i += length)
            {
                if (string.CompareOrdinal(operators, i, candidate, 0, length) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void SkipDigits()
        {
            while (pos_ < text_.Length && IsDigit(text_[pos_]))
            {
                pos_++;
            }
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_';
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
