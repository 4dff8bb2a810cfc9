using System.IO;
using System.Text;

namespace TDExpression
{
    /// <summary>
    /// The kinds of token a TDExpression template is made of.
    /// </summary>
    public enum TokenKind
    {
        EOF,
        Text,
        Code,
        Open,
        Bar,
        Close,
        Unclosed
    }

    /// <summary>
    /// One token: its kind, its text (a Code token's text is the instruction between the braces) and its column.
    /// </summary>
    public class Token
    {
        public TokenKind kind;
        public string val;
        public int pos;
    }

    /// <summary>
    /// Splits a template, read from a UTF-8 stream, into plain text (kept byte for byte, blanks included),
    /// <c>{code}</c>, and the choice marks <c>[</c>, <c>|</c> and <c>]</c>.
    /// </summary>
    public class Scanner
    {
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
            Token token = new Token();
            token.pos = pos_;
            token.val = string.Empty;

            if (pos_ >= text_.Length)
            {
                token.kind = TokenKind.EOF;
                return token;
            }

            switch (text_[pos_])
            {
                case '{':
                    return ScanCode(token);
                case '[':
                    token.kind = TokenKind.Open;
                    break;
                case '|':
                    token.kind = TokenKind.Bar;
                    break;
                case ']':
                    token.kind = TokenKind.Close;
                    break;
                default:
                    while (pos_ < text_.Length && "{[|]".IndexOf(text_[pos_]) < 0)
                    {
                        pos_++;
                    }
                    token.kind = TokenKind.Text;
                    token.val = text_.Substring(token.pos, pos_ - token.pos);
                    return token;
            }

            token.val = text_.Substring(pos_, 1);
            pos_++;
            return token;
        }

        /// <summary>
        /// <c>{...}</c> up to its matching brace, passing over quoted strings and nested braces; '|' and ']' inside
        /// are part of the code. Without its closing brace the rest of the text is an Unclosed token.
        /// </summary>
        private Token ScanCode(Token token)
        {
            int depth = 0;
            char quote = '\0';
            for (; pos_ < text_.Length; pos_++)
            {
                char c = text_[pos_];
                if (quote != '\0')
                {
                    if (c == '\\')
                    {
                        pos_++;
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}' && --depth == 0)
                {
                    pos_++;
                    token.kind = TokenKind.Code;
                    token.val = text_.Substring(token.pos + 1, pos_ - token.pos - 2);
                    return token;
                }
            }

            pos_ = text_.Length;
            token.kind = TokenKind.Unclosed;
            token.val = text_.Substring(token.pos);
            return token;
        }
    }
}
