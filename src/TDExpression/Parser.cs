using System.Collections.Generic;

// TDExpression: the display templates of ScriptSystem (ParseExpressionScript, and RunScript for scripts that start
// with '{' or '[').
//
//   Template = { Text | Code | Group } .
//   Text     = any characters but '{' and '[' (and, inside a Group, '|' and ']'), copied byte for byte.
//   Code     = '{' instruction '}' .          the instruction runs through ScriptSystem.ParseInstruction with
//                                             CallingFromExpression set (restored afterwards) and its value is
//                                             inserted; an assignment inserts "".
//   Group    = '[' Template { '|' Template } ']' .
//
// `result` is built as the template is read, so when an instruction throws, the text before it stays.
//
// Choices where the code is silent [R]:
// - A Group with '|' at its own level is a choice: one alternative is picked at random (TDMath.Random) and only
//   that one is evaluated ("[Hello|Hi], traveller!", "[{gold = gold + 100}|{health = max_health}]").
// - A Group without '|' is text: it is kept with its brackets (NGUI colour codes such as "[ff0000]red[-]"),
//   and its {code} still runs. Outside a Group, '|' and ']' are plain text.
// - The closing '}' of Code is found past quoted strings and nested braces.
// - An unclosed '{' or '[' is a syntax error (errors.count 1); the result is the text before it.
namespace TDExpression
{
    /// <summary>
    /// Recursive-descent parser that evaluates a template as it reads it. All state is per instance, since parses
    /// nest (an instruction may call a function that evaluates another template).
    /// </summary>
    public class Parser
    {
        public TDScript.Errors errors = new TDScript.Errors();

        /// <summary>
        /// The text produced so far; never null.
        /// </summary>
        public string result = string.Empty;

        private List<Token> tokens_ = new List<Token>();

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
            Template(0, tokens_.Count - 1);
        }

        /// <summary>
        /// Evaluates the tokens from <paramref name="from"/> up to, not including, <paramref name="to"/>.
        /// </summary>
        private void Template(int from, int to)
        {
            int i = from;
            while (i < to)
            {
                Token token = tokens_[i];
                switch (token.kind)
                {
                    case TokenKind.Code:
                        result += Run(token.val);
                        i++;
                        break;
                    case TokenKind.Open:
                        i = Group(i, to);
                        break;
                    case TokenKind.Unclosed:
                        errors.SynErr(token.pos, "'}' expected");
                        return;
                    default:
                        result += token.val;
                        i++;
                        break;
                }
            }
        }

        /// <summary>
        /// The Group opened at <paramref name="open"/>; gives the index after its ']'.
        /// </summary>
        private int Group(int open, int to)
        {
            List<int> marks = new List<int>();
            marks.Add(open);
            int depth = 0;
            int close = -1;
            for (int j = open + 1; j < to && close < 0; j++)
            {
                TokenKind kind = tokens_[j].kind;
                if (kind == TokenKind.Open)
                {
                    depth++;
                }
                else if (kind == TokenKind.Close && depth > 0)
                {
                    depth--;
                }
                else if (kind == TokenKind.Close)
                {
                    close = j;
                }
                else if (kind == TokenKind.Bar && depth == 0)
                {
                    marks.Add(j);
                }
            }

            if (close < 0)
            {
                errors.SynErr(tokens_[open].pos, "']' expected");
                return to;
            }

            if (marks.Count == 1)
            {
                result += tokens_[open].val;
                Template(open + 1, close);
                result += tokens_[close].val;
            }
            else
            {
                marks.Add(close);
                int pick = TDMath.Random(marks.Count - 1);
                Template(marks[pick] + 1, marks[pick + 1]);
            }
            return close + 1;
        }

        /// <summary>
        /// Runs one instruction with CallingFromExpression set, so that its failure throws out of Parse.
        /// </summary>
        private static string Run(string instruction)
        {
            bool calling = ScriptSystem.CallingFromExpression;
            ScriptSystem.CallingFromExpression = true;
            try
            {
                return ScriptSystem.ParseInstruction(instruction);
            }
            finally
            {
                ScriptSystem.CallingFromExpression = calling;
            }
        }
    }
}
