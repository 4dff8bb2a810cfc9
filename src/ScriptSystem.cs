/*
 * Connects the game's text scripts to game state, with every value passed around as a string.
 * RunScript sends text that begins with '{' or '[' to the TDExpression parser and any other text
 * to the TDScript parser. Lookup, Assign and RunFunction resolve script names. Names starting with
 * '@' are variables of the current location, and unmatched names fall back to the global
 * ScriptVariables. Other names are matched by reflection against public static methods of this
 * class: parameterless getters and single-string setters behave as variables, methods taking
 * List<string> behave as functions, and Macros is the fallback for function names. Static fields
 * such as CurrentUnit, CurrentNPC and GoldFromAssignment act as implicit context for several
 * functions.
 */
using UnityEngine;
using System.IO;
using TDScript;
using System.Collections.Generic;
using TDExpression;
using System.Reflection;
using System;
using System.Linq;
using Random = UnityEngine.Random;
using SimpleJSON;

public static class ScriptSystem
{
    /// <summary>
    /// These are the script-level null, true and false values. IsNull treats NULL, FALSE and "0"
    /// alike, and Assign deletes a variable when it is given any of them.
    /// </summary>
    public static string NULL = string.Empty;
    public static string TRUE = "true";
    public static string FALSE = "false";

    /// <summary>
    /// When true, ParseInstruction lets parse errors escape as exceptions instead of logging them,
    /// so an enclosing evaluation can react to the failure.
    /// </summary>
    public static bool CallingFromExpression = false;

    /// <summary>
    /// Holds global script variables, for names without a leading '@'. Assign removes an entry
    /// instead of storing an empty-like value, so a missing key and an assigned "0" both read back
    /// through Lookup as an empty string.
    /// </summary>
    public static Dictionary<string, string> ScriptVariables = new Dictionary<string, string>();
    /// <summary>
    /// Maps a name to script text registered by set_macro. RunFunction runs that text through
    /// RunScript when no public static method of the same name exists.
    /// </summary>
    public static Dictionary<string, string> Macros = new Dictionary<string, string>();

    public static Dictionary<string, ScriptVarAttribute> NotableScriptVariables = new Dictionary<string, ScriptVarAttribute>();

    public static bool ShowAllGoodsInfo = false;// used to show all goods info in market

    /// <summary>
    /// Read by the gold setter. While it is true, any gold increase is scaled by the current
    /// location's GuildRewardModifier and booked as an assignment reward instead of other income.
    /// The setter never resets it.
    /// </summary>
    public static bool GoldFromAssignment = false;

    /// <summary>
    /// Holds the boosted increase from the most recent gold assignment made while
    /// GoldFromAssignment was set. Scripts read it through last_guild_quest_reward.
    /// </summary>
    static int LastGuildQuestReward = 0;

    /// <summary>
    /// Holds the image of the rumor last returned by get_rumor, or an empty string when that call
    /// found none. get_rumor_image reads it.
    /// </summary>
    static string RumorImage = string.Empty;

    /// <summary>
    /// Exposed to scripts through spawn_point_random; nothing in this class writes it.
    /// </summary>
    public static int CurrentSpawnRandom = 0;

    public static bool EnableAllWagons = false;
    public static bool EnableAllQuests = false;
    public static bool CompleteAllQuests = false;

    /// <summary>
    /// Used as the default NPC ID by is_companion and companion_last_location_id when no ID
    /// parameter is given.
    /// </summary>
    public static string CurrentNPC;

    /// <summary>
    /// Wraps script text in a stream for the scanners. The writer is flushed but not disposed,
    /// because disposing a StreamWriter also closes the underlying MemoryStream. The position is
    /// rewound to 0 so the scanner reads from the first byte.
    /// </summary>
    public static MemoryStream StringToStream(string script)
    {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        writer.Write(script);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// The JSONNode overloads here and below evaluate the node's string Value, so script text can
    /// be taken straight from loaded JSON data.
    /// </summary>
    public static string ParseInstruction(JSONNode node)
    {
        return ParseInstruction(node.Value);
    }

    /// <summary>
    /// Runs one statement through the TDScript grammar and returns the parser's result string. Null
    /// or empty input returns an empty string without creating a parser.
    /// </summary>
    public static string ParseInstruction(string instruction)
    {
        if (instruction == null || instruction.Length == 0)
        {
            return string.Empty;
        }

        TDScript.Scanner scanner = new TDScript.Scanner(ScriptSystem.StringToStream(instruction));
        TDScript.Parser tdParser = new TDScript.Parser(scanner);

        // Inside an expression evaluation, errors are thrown so they reach the caller. Otherwise,
        // reported errors and thrown exceptions are both logged together with the offending text,
        // and whatever result the parser reached is still returned.
        if (CallingFromExpression)
        {
            tdParser.Parse();
            if (tdParser.errors.count > 0)
            {
                throw new Exception();
            }
        }
        else
        {
            try
            {
                tdParser.Parse();
                if (tdParser.errors.count > 0)
                {
                    Debug.LogError("Error at: " + instruction + " " + tdParser.errors);
                }
            }
            catch (Exception)
            {
                Debug.LogError("Error at: " + instruction + " " + tdParser.errors);
            }
        }

        return tdParser.result;
    }

    public static bool ParseCondition(JSONNode node)
    {
        return ParseCondition(node.Value);
    }

    /// <summary>
    /// An empty condition counts as true. Otherwise the instruction result must parse as a boolean.
    /// bool.TryParse ignores letter case, so "True" works, but when it fails it writes false into
    /// result. So results such as "1" or an empty string make the condition false.
    /// </summary>
    public static bool ParseCondition(string condition)
    {
        if (condition.Length == 0)
        {
            return true;
        }

        bool result = true;
        bool.TryParse(ParseInstruction(condition), out result);
        return result;
    }

    public static string ParseExpressionScript(JSONNode node)
    {
        return ParseExpressionScript(node.Value);
    }

    /// <summary>
    /// Evaluates text with the TDExpression grammar. Errors and exceptions are only logged, and the
    /// parser's result is still passed through GetDisplayString, so escaped "\n" sequences become
    /// real line breaks.
    /// </summary>
    public static string ParseExpressionScript(string script)
    {
        TDExpression.Scanner scanner = new TDExpression.Scanner(ScriptSystem.StringToStream(script));
        TDExpression.Parser tdParser = new TDExpression.Parser(scanner);
        bool hasException = false;
        try
        {
            tdParser.Parse();
        }
        catch (Exception){
            hasException = true;
        }

        if (tdParser.errors.count > 0 || hasException)
        {
            Debug.LogError("Error at: " + script + " " + tdParser.errors);
        }

        return GetDisplayString(tdParser.result);
    }

    public static string RunScript(JSONNode node)
    {
        return RunScript(node.Value);
    }

    /// <summary>
    /// Chooses the grammar from the first character. Text beginning with '{' or '[' is treated as
    /// an expression and goes to ParseExpressionScript; any other non-empty text goes to
    /// ParseInstruction. An empty script returns an empty string.
    /// </summary>
    public static string RunScript(string script)
    {
        if (script.Length > 0)
        {
            // interpret as expression
            if (script[0] == '{' || script[0] == '[')
            {
                return ParseExpressionScript(script);
            }

            return ParseInstruction(script);
        }

        return string.Empty;
    }

    /// <summary>
    /// Loads a text asset from Resources and runs it line by line through RunScript. Empty lines
    /// and lines starting with "//" are skipped. Each line runs on its own, so a statement cannot
    /// span lines. When the asset is not found, nothing runs.
    /// </summary>
    public static void ParseScriptFile(string fileName)
    {
        TextAsset textFile = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
        if (textFile != null)
        {
            StringReader reader = new StringReader(textFile.ToString());

            string line = reader.ReadLine();
            while (line != null)
            {
                if (line.Length > 0 && !line.StartsWith("//"))
                {
                    // The line must match exactly, so surrounding spaces or a trailing comment
                    // stop it from ending the file.
                    if (line == "break" || line == "return")
                    {
                        break;
                    }

                    RunScript(line);
                }

                line = reader.ReadLine();
            }
        }
    }

    /// <summary>
    /// Evaluates every line not starting with "//" as an expression and appends each result to
    /// result, separated by newlines. A newline also goes before the first result when result
    /// already holds text. Unlike the other overload, empty lines are evaluated and "break" or
    /// "return" have no special meaning.
    /// </summary>
    public static void ParseScriptFile(string fileName, ref string result)
    {
        TextAsset textFile = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
        StringReader reader = new StringReader(textFile.ToString());

        string line = reader.ReadLine();
        while (line != null)
        {
            if (!line.StartsWith("//"))
            {
                if (result.Length != 0)
                {
                    result += Environment.NewLine;
                }

                result += ParseExpressionScript(line);
            }
			
			line = reader.ReadLine();
        }

        // This applies to the whole accumulated text, including whatever result held on entry.
        result = GetDisplayString(result);
    }

    /// <summary>
    /// Resolves a script name to its string value, trying in order: '@' names in the current
    /// location's variables, the literals true and false, "null", a public static parameterless
    /// method of this class with exactly that name, then ScriptVariables. An unknown name gives an
    /// empty string.
    /// </summary>
    public static string Lookup(string key)
    {
        if (key.StartsWith("@"))
        {
            string value = string.Empty;
            // The key keeps its '@' in the location's dictionary. So set_location_var and
            // get_location_var must include the '@' to share a variable with this lookup.
            if (Game.CurrentLocationInfo.ScriptVariables.TryGetValue( key, out value))
            {
                return value;
            }
            else
            {
                return string.Empty;
            }
        }
        else if (key == TRUE || key == FALSE)
        {
            return key;
        }
        else if (key == "null")
        {
            return NULL;
        }
        else
        {
            // The empty type array limits the match to a public overload with no parameters.
            // Setter overloads such as gold(string) and functions taking List<string> are
            // therefore never picked here.
            MethodInfo func = typeof(ScriptSystem).GetMethod(key, new Type[]{});

            if (func != null)
            {
                return func.Invoke(null, null).ToString();
            }
        }

        // Reached only when no matching method exists, because every earlier branch that finds
        // something returns.
        if (ScriptVariables.ContainsKey(key))
        {
            return ScriptVariables[key];
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes a script variable. The values "", "0" and "false" delete the variable instead of
    /// storing it, for both '@' location variables and globals; any other value is stored
    /// unchanged. A name that matches a public static method taking one string is treated as a
    /// setter and receives the value every time, even an empty-like one.
    /// </summary>
    public static void Assign(string key, string val)
    {
        bool valueIsEmpty = val == string.Empty || val == "0" || val == FALSE;
        if (key.StartsWith("@"))
        {
            if (valueIsEmpty)
            {
                Game.CurrentLocationInfo.ScriptVariables.Remove(key);
            }
            else
            {
                Game.CurrentLocationInfo.ScriptVariables[key] = val;
            }
        }
        else
        {
            // For example, assigning "250" to gold calls gold(string), which updates the player's
            // gold and this year's stats instead of storing a variable.
            MethodInfo func = typeof(ScriptSystem).GetMethod(key, new Type[] {typeof(string)});
            if (func != null)
            {
                func.Invoke(null, new object[]{val});
            }
            else
            {
                if (valueIsEmpty)
                {
                    ScriptVariables.Remove(key);
                }
                else
                {
                    ScriptVariables[key] = val;
                }
            }
        }
    }

    /// <summary>
    /// Calls the public static method named functionName, passing the argument list as its single
    /// argument, and returns the result as a string. If no such method exists, a macro of that name
    /// runs instead. An exception inside the function, or an unknown name, is logged with the call
    /// written out, and an empty string is returned.
    /// </summary>
    public static string RunFunction(string functionName, List<string> parameters)
    {
        MethodInfo func = typeof(ScriptSystem).GetMethod(functionName);

        string error = null;
        if (func != null)
        {
            if (error == null)
            {
                try
                {
                    return func.Invoke(null, new object[] { parameters }).ToString();
                }
                catch (Exception)
                {
                    error = "Error Running Function: ";
                }
            }
        }
        else
        {
            string macro = null;
            // The macro text is run through RunScript as stored; the call's parameters are not
            // passed into it.
            if (Macros.TryGetValue(functionName, out macro))
            {
                return RunScript(macro);
            }
            else
            {
                error = "Function not found: ";
            }
        }

        if (error != null)
        {
            // Rebuilds the argument list for the log message, so parameters ["a","b"] on function
            // f appear as "f(a, b)".
            string parms = string.Empty;
            bool first = true;
            foreach (string parm in parameters)
            {
                if (first)
                {
                    parms += parm;
                    first = false;
                }
                else
                {
                    parms += ", ";
                    parms += parm;
                }
            }
            Debug.LogError(error + functionName + "(" + parms + ")");
        }

        return string.Empty;
    }

    /// <summary>
    /// The comparison is exact, so "False", "0.0" and " 0" do not count as null.
    /// </summary>
    public static bool IsNull(string val)
    {
        if (val == string.Empty)
        {
            return true;
        }

        if (val == FALSE)
        {
            return true;
        }

        if (val == "0")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Identical strings match, and so do any two null-like values: "0", "false" and "" all compare
    /// equal to each other.
    /// </summary>
    public static bool IsEqual(string lhs, string rhs)
    {
        if (lhs == rhs)
            return true;

        if (IsNull(lhs) && IsNull(rhs))
            return true;

        return false;
    }

    /// <summary>
    /// Returns the numeric sum when both sides parse as floats, and joins the strings otherwise.
    /// Add("2","3") gives "5"; Add("2","a") gives "2a".
    /// </summary>
    public static string Add(string lhs, string rhs)
    {
        float lNum, rNum;
        if (float.TryParse(lhs, out lNum) && float.TryParse(rhs, out rNum))
        {
            return Convert.ToString(lNum + rNum);
        }

        return lhs + rhs;
    }

    /// <summary>
    /// Strict conversion: empty input gives 0, but text that does not parse is logged and throws.
    /// GetFloat is the lenient version that falls back to a default.
    /// </summary>
    public static float ToFloat(string value)
    {
        if (value == string.Empty)
        {
            return 0f;
        }

        float result = 0;

        if (float.TryParse(value, out result))
        {
            return result;
        }

        Debug.LogError("Invalid conversion for: " + value + " to float");
        throw new Exception();
    }


    /// <summary>
    /// int.TryParse accepts no decimals, so "2.5" is logged and throws here, although ToFloat would
    /// accept it.
    /// </summary>
    public static int ToInt(string value)
    {
        if (value == string.Empty)
        {
            return 0;
        }

        int result = 0;

        if (int.TryParse(value, out result))
        {
            return result;
        }

        Debug.LogError("Invalid conversion for: " + value + " to int");
        throw new Exception();
    }

    /// <summary>
    /// Empty input gives false. bool.TryParse accepts "true" and "false" in any letter case, so
    /// "True" from bool.ToString is read back correctly. Any other text throws.
    /// </summary>
    public static bool ToBool(string value)
    {
        if (value == string.Empty)
        {
            return false;
        }

        bool result = false;

        if (bool.TryParse(value, out result))
        {
            return result;
        }

        Debug.LogError("Invalid conversion for: " + value + " to bool");
        throw new Exception();
    }

    /// <summary>
    /// Booleans handed back to scripts should use these, which give lowercase "true" and "false".
    /// Plain bool.ToString, used elsewhere in this class, gives "True" and "False".
    /// </summary>
    public static string ToString(bool val)
    {
        return val ? TRUE : FALSE;
    }

    public static string ToString(int val)
    {
        return val.ToString();
    }

    public static string ToString(float val)
    {
        return val.ToString();
    }

    /// <summary>
    /// Lenient lookups. The variable's text is parsed, and defaultValue is returned when the name
    /// is unknown (Lookup gives an empty string) or the text does not parse.
    /// </summary>
    public static float GetFloat(string key, float defaultValue)
    {
        float result = 0f;
        if (float.TryParse(Lookup(key), out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        bool result = false;
        if (bool.TryParse(Lookup(key), out result))
        {
            return result;
        }

        return defaultValue;
    }

    public static int GetInt(string key, int defaultValue)
    {
        int result = 0;
        if (int.TryParse(Lookup(key), out result))
        {
            return result;
        }

        return defaultValue;
    }

    /// <summary>
    /// return a string with new lines and such applied
    /// </summary>
    /// <param name="str">will apply string.replace("\\n", "\n")</param>
    /// <returns>newly formated string</returns>
    public static string GetDisplayString(string str)
    {
        return str.Replace("\\n", "\n");
    }

    /// <summary>
    /// Runs a resource script file from inside a script. The nested file works on the same global
    /// and location variables as its caller.
    /// </summary>
    [ScriptFunctionAttribute("fileName", "run a script file", 1, 1)]
    public static string run_script_file(List<string> parameters)
    {
        ParseScriptFile(parameters[0]);
        return string.Empty;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes the upper bound. So rand(3) gives 0, 1 or 2, and
    /// rand(2, 5) gives 2, 3 or 4. Both bounds go through ToInt, so decimal text throws.
    /// </summary>
    [ScriptFunctionAttribute("(optional) min, max", "return number from min(1) to max, rand(3) give 0, 1, 2", 1, 2)]
    public static string rand(List<string> parameters)
    {
        if (parameters.Count == 1)
            return UnityEngine.Random.Range(0, ToInt(parameters[0])).ToString();
        else
            return UnityEngine.Random.Range(ToInt(parameters[0]), ToInt(parameters[1])).ToString();
    }

    [ScriptFunctionAttribute("text", "print text in console", 1, 1)]
    public static string print(List<string> parameters)
    {
        Debug.Log(parameters[0]);
        return string.Empty;
    }

    /// <summary>
    /// Picks one of the parameters using TDMath.Random over the parameter count. With no parameters
    /// it returns an empty string.
    /// </summary>
    [ScriptFunctionAttribute("param", "randomly choose one of the parameters", 1, -1)]
    public static string any(List<string> parameters)
    {
        if (parameters.Count > 0)
        {
            return parameters[TDMath.Random(parameters.Count)];
        }
        return string.Empty;
    }

    /// <summary>
    /// ToFloat turns empty input into 0 and makes non-numeric input throw. "2.1" gives "3" and
    /// "-2.1" gives "-2".
    /// </summary>
    [ScriptFunctionAttribute("number", "round up the number", 1, 1)]
    public static string ceil(List<string> parameters)
    {
        return Mathf.CeilToInt(ToFloat(parameters[0])).ToString();
    }

    /// <summary>
    /// Rounds toward negative infinity: "2.9" gives "2" and "-2.1" gives "-3".
    /// </summary>
    [ScriptFunctionAttribute("number", "round down the number", 1, 1)]
    public static string floor(List<string> parameters)
    {
        return Mathf.FloorToInt(ToFloat(parameters[0])).ToString();
    }

    /// <summary>
    /// Every parameter is converted, so each must be numeric or empty, but only the first three are
    /// used: number, min, max.
    /// </summary>
    [ScriptFunctionAttribute("number, min, max", "clamp the number to between min and max", 3, 3)]
    public static string clamp(List<string> parameters)
    {
        float[] fParams = new float[parameters.Count];
        for (int i = 0; i < parameters.Count; i++)
        {
            fParams[i] = ToFloat(parameters[i]);
        }

        return Mathf.Clamp(fParams[0], fParams[1], fParams[2]).ToString();
    }

    /// <summary>
    /// Works over any number of parameters; each one is converted with ToFloat before comparing.
    /// </summary>
    [ScriptFunctionAttribute("min", "return the min number", 1, -1)]
    public static string min(List<string> parameters)
    {
        float[] fParams = new float[parameters.Count];
        for (int i = 0; i < parameters.Count; i++)
        {
            fParams[i] = ToFloat(parameters[i]);
        }

        return Mathf.Min(fParams).ToString();
    }

    [ScriptFunctionAttribute("max", "return the max number", 1, -1)]
    public static string max(List<string> parameters)
    {
        float[] fParams = new float[parameters.Count];
        for (int i = 0; i < parameters.Count; i++)
        {
            fParams[i] = ToFloat(parameters[i]);
        }

        return Mathf.Max(fParams).ToString();
    }

    [ScriptFunctionAttribute("uiName", "show a ui in front of the player", 1, 1)]
    public static string push_screen(List<string> parameters)
    {
        ScreenManager.Current.PushScreen(parameters[0], null);
        return string.Empty;
    }

    [ScriptFunctionAttribute("remove top most ui", "24/8/15")]
    public static string pop_screen(List<string> parameters)
    {
        ScreenManager.Current.PopScreen();
        return string.Empty;
    }

    [ScriptFunctionAttribute("animationName", "play an animation in this scene", 1, 1)]
    public static string play_animation(List<string> parameters)
    {
        ScreenManager.Current.PlayAnimation(parameters[0], null);
        return string.Empty;
    }

    /// <summary>
    /// Registers script text under a name that scripts can then call like a function through
    /// RunFunction. An existing macro with the same name is replaced, and a warning is logged.
    /// </summary>
    [ScriptFunctionAttribute("macroName, marcoFunction", "add a macro", 2, 2)]
    public static string set_macro(List<string> parameters)
    {
        if (Macros.ContainsKey(parameters[0]))
        {
            Macros[parameters[0]] = parameters[1];
            Debug.LogWarning("Macro already exists: " + parameters[0] + " overriding previous.");
        }
        else
        {
            Macros.Add(parameters[0], parameters[1]);
        }

        return string.Empty;
    }
	
	// show all goods info if set to true
    [ScriptVarAttribute("show all goods info if set to true", "28/9/15")]
    public static string show_all_goods_info()
    {
        return ShowAllGoodsInfo.ToString();
    }
    /// <summary>
    /// Together, the getter and this setter make show_all_goods_info a script variable: Lookup
    /// finds the parameterless overload and Assign finds the string overload. The getter returns
    /// "True" or "False", which ToBool reads back.
    /// </summary>
    public static void show_all_goods_info(string value)
    {
        ShowAllGoodsInfo = ToBool(value);
    }

    /// <summary>
    /// Counts above 1 take the plural: ("3","egg","eggs") gives "3 eggs". A count of 1, 0 or less
    /// takes the singular, so 0 gives "0 egg".
    /// </summary>
    [ScriptFunctionAttribute("whole number, singular, pural", "return a formatted numerical noun eg 1 egg or 3 eggs", 3, 3, "1/1/15")]
    public static string format_noun(List<string> parameters)
    {
        int count = ToInt(parameters[0]);
        if (count > 1)
        {
            return count + " " +parameters[2];
        }
        else
        {
            return count + " " + parameters[1];
        }
    }

    /// <summary>
    /// The condition goes through ToBool. It must therefore be "true" or "false" in any letter
    /// case, or empty, which counts as false; any other text throws.
    /// </summary>
    [ScriptFunctionAttribute("true/false, returnIfTrue, returnIfFalse", 3, 3, "1/1/15")]
    public static string choose_if(List<string> parameters)
    {
        if (ToBool(parameters[0]))
        {
            return parameters[1];
        }

        return parameters[2];
    }

    /// <summary>
    /// Loads a JSON object and registers each top-level key as a dialog in ScreenManager.Dialogs.
    /// </summary>
    [ScriptFunctionAttribute("jsonFileName", 1, 1)]
    public static string load_dialogs(List<string> parameters)
    {
        JSONClass dialogs = Utilities.LoadJsonClass(parameters[0], false);

        foreach (KeyValuePair<string, JSONNode> pair in dialogs)
        {
            ScreenManager.Dialogs.Add(pair.Key, pair.Value);
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("tutorialScreenName", 1, 1, "13/9/15")]
    public static string show_tutorial(List<string> parameters)
    {
        Tutorial.ShowTutorial(parameters[0]);
        return string.Empty;
    }

    [ScriptVarAttribute("get the graphics quality 0 is lowest", "24/10/15")]
    public static string graphics_quality()
    {
        return Game.GraphicsQuality.ToString();
    }

    [ScriptFunctionAttribute("get player gold to displayed")]
    public static string gold_displayed(List<string> parameters)
    {
        return Game.GoldDisplay.ToString();
    }

    [ScriptVarAttribute("get last guild quest reward", "29/10/15")]
    public static string last_guild_quest_reward()
    {
        return LastGuildQuestReward.ToString();
    }
	
	[ScriptVarAttribute("get and set player gold")]
    public static string gold()
    {
        return Game.GameData.Gold.ToString();
    }

    /// <summary>
    /// Sets gold from text and books the difference in this year's stats. The text is parsed as a
    /// float and then rounded; Mathf.RoundToInt rounds halves to the even number, so "10.5" becomes
    /// 10. A decrease is added to OtherExpenditure as a negative amount, and an unchanged value
    /// touches no stats.
    /// </summary>
    public static void gold(string value)
    {
        int gold = Mathf.RoundToInt(float.Parse(value));
        int change = gold - Game.GameData.Gold;

        if (change > 0)
        {
            if (GoldFromAssignment)
            {
                // Worked example with GuildRewardModifier 1.2 and a change of 100: bonus is
                // round(120) - 100 = 20. The player receives 120, and both LastGuildQuestReward
                // and AssignmentRewards record 120.
                int bonus = Mathf.RoundToInt(change * Game.CurrentLocationInfo.GetLocationModifier().GuildRewardModifier) - change;
                change += bonus;
                gold += bonus;
                LastGuildQuestReward = change;
                Game.GameData.ThisYearStats.AssignmentRewards += change;
            }
            else
            {
                Game.GameData.ThisYearStats.OtherIncome += change;
            }
        }
        else if (change < 0)
        {
            Game.GameData.ThisYearStats.OtherExpenditure += change;
        }

        Game.GameData.Gold = gold;
    }

    [ScriptVarAttribute("get and set player max assignments")]
    public static string max_assignments()
    {
        return Player.MaxAssignments.ToString();
    }

    /// <summary>
    /// int.Parse throws on empty or decimal text, unlike ToInt.
    /// </summary>
    public static void max_assignments(string value)
    {
        Player.MaxAssignments = int.Parse(value);
    }

    /// <summary>
    /// Counts guild quests from Game.GetNewGuildQuests whose IDs are not already in the current
    /// location's CurrentGuildQuests.
    /// </summary>
    [ScriptVarAttribute()]
    public static string new_assignments_count()
    {
        int count = 0;
        foreach (JSONNode node in Game.GetNewGuildQuests())
        {
            if (!Game.CurrentLocationInfo.CurrentGuildQuests.Contains(node.AsObject.ID))
            {
                count++;
            }
        }

        return count.ToString();
    }

    [ScriptVarAttribute("get number of wagon spaces", "26/10/15")]
    public static string wagon_spaces()
    {
        return Player.WagonSpaces.ToString();
    }

    [ScriptVarAttribute("get and set wagon speed modifier")]
    public static string wagon_speed()
    {
        return WorldController.WagonSpeedModifier.ToString();
    }

    /// <summary>
    /// float.Parse throws on empty or invalid text.
    /// </summary>
    public static void wagon_speed(string value)
    {
        WorldController.WagonSpeedModifier = float.Parse(value);
    }
	
	[ScriptVarAttribute("get and set wagon health")]
    public static string health()
    {
        return Game.GameData.Health.ToString();
    }

    /// <summary>
    /// The parsed value is clamped to 0..Player.MaxHealth. With a max of 100, "150" stores 100 and
    /// "-5" stores 0. int.Parse throws on decimal text.
    /// </summary>
    public static void health(string value)
    {
        Game.GameData.Health = int.Parse(value);
        Game.GameData.Health = Mathf.Clamp(Game.GameData.Health, 0, Player.MaxHealth);
    }

    [ScriptVarAttribute("get wagon max health")]
    public static string max_health()
    {
        return Player.MaxHealth.ToString();
    }

	[ScriptVarAttribute("get and set house level")]
    public static string house_level()
    {
        return Game.GameData.HouseLevel.ToString();
    }

    public static void house_level(string value)
    {
        Game.GameData.HouseLevel = int.Parse(value);
    }

    [ScriptVarAttribute("get the total value of player's cargo in wagon")]
    public static string player_cargo_value()
    {
        return Player.GetValueOfGoods().ToString();
    }

    /// <summary>
    /// Only the first loan in the list is reported, and "0" is returned when there is none.
    /// loan_start follows the same rule.
    /// </summary>
    [ScriptFunctionAttribute("get the amount owe to guild", "8/9/15")]
    public static string loan_amount(List<string> parameters)
    {
        if (Game.GameData.Loans.Count > 0)
        {
            return Game.GameData.Loans[0].Repay.ToString();
        }
        else
        {
            return "0";
        }
    }

    [ScriptFunctionAttribute("return the start date of current loan", "8/9/15")]
    public static string loan_start(List<string> parameters)
    {
        if (Game.GameData.Loans.Count > 0)
        {
            return Game.GameData.Loans[0].Start.ToString();
        }
        else
        {
            return "0";
        }
    }

    [ScriptFunctionAttribute("return true if loan is dued", "29/10/15")]
    public static string is_loan_overdue(List<string> parameters)
    {
        return ToString(Loan.HaveOverdueLoan());
    }

    /// <summary>
    /// With an amount, that amount (rounded) comes off both the first loan and the player's gold.
    /// Once the loan's Repay reaches 0 or below, the whole loan list is cleared. With no amount,
    /// the first loan's full Repay is deducted and the list is cleared. In both cases expenditure
    /// is booked as a negative amount, as the gold setter does.
    /// </summary>
    [ScriptFunctionAttribute("clear the current loan of player", "8/9/15", 0, 1)]
    public static string repay_loan(List<string> parameters)
    {
        if (parameters.Count == 1)
        {
            if (Game.GameData.Loans.Count > 0)
            {
                int repayment = Mathf.RoundToInt(ToFloat(parameters[0]));
                // For example, Repay 500 with an amount of "200" leaves 300. A later call with
                // "300" brings it to 0 and clears the loans.
                Game.GameData.Loans[0].Repay -= repayment;
                Game.GameData.Gold -= repayment;
                Game.GameData.ThisYearStats.OtherExpenditure -= repayment;

                if (Game.GameData.Loans[0].Repay <= 0)
                {
                    Game.GameData.Loans.Clear();
                }
            }
        }
        else
        {
            if (Game.GameData.Loans.Count > 0)
            {
                Game.GameData.Gold -= Game.GameData.Loans[0].Repay;
                Game.GameData.ThisYearStats.OtherExpenditure -= Game.GameData.Loans[0].Repay;
            }
            Game.GameData.Loans.Clear();
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Sorts each event in a JSON array into one of four lists by its trigger. An explicit second
    /// parameter overrides every node's own Trigger field. Both are lowercased, and only
    /// "onarrive", "ondepart", "location" and "daily" are recognised; an event with any other
    /// trigger is dropped without a message.
    /// </summary>
    [ScriptFunctionAttribute("jsonFileName, (optional) (World|Location|Daily)", 1, 2)]
    public static string load_events(List<string> parameters)
    {
        JSONArray events = Utilities.LoadJsonArray(parameters[0]);
        string preference = null;

        if (parameters.Count > 1)
        {
            preference = parameters[1].ToLower();
        }

        foreach (JSONNode node in events)
        {
            string trigger = preference;
            if (trigger == null)
            {
                trigger = node["Trigger"].Value.ToLower();
            }

            if (trigger == "onarrive")
            {
                Game.OnArriveEvents.Add(node);
            }
            else if (trigger == "ondepart")
            {
                Game.OnDepartEvents.Add(node);
            }
            else if (trigger == "location")
            {
                Game.LocationEvents.Add(node);
            }
            else if (trigger == "daily")
            {
                Game.DailyEvents.Add(node);
            }
        }

        return string.Empty;
    }
	
	/// <summary>
	/// Registers each occasion under its key. Its optional nested event arrays are then routed into
	/// the matching global event lists through Game.LoadEvents, and any Quests object goes to
	/// Game.LoadNPCQuests.
	/// </summary>
	[ScriptFunctionAttribute("jsonFileName", 1, 1)]
    public static string load_special_occasions(List<string> parameters)
    {
        JSONClass all = Utilities.LoadJsonClass(parameters[0], true);

        foreach (KeyValuePair<string, JSONNode> pair in all)
        {
            Game.SpecialOccasions.Add(pair.Key, pair.Value);

            if (pair.Value.Contains("DailyEvents"))
            {
                Game.LoadEvents(pair.Value["DailyEvents"].AsArray, Game.DailyEvents);
            }

            if (pair.Value.Contains("OnArriveEvents"))
            {
                Game.LoadEvents(pair.Value["OnArriveEvents"].AsArray, Game.OnArriveEvents);
            }

            if (pair.Value.Contains("OnDepartEvents"))
            {
                Game.LoadEvents(pair.Value["OnDepartEvents"].AsArray, Game.OnDepartEvents);
            }

            if (pair.Value.Contains("LocationEvents"))
            {
                Game.LoadEvents(pair.Value["LocationEvents"].AsArray, Game.LocationEvents);
            }

            JSONNode quests = pair.Value["Quests"];
            if (!quests.IsNull())
            {
                Game.LoadNPCQuests(quests.AsObject);
            }
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("jsonFileName", 1, 1)]
    public static string load_npcs(List<string> parameters)
    {
        JSONClass all = Utilities.LoadJsonClass(parameters[0], true);

        Game.LoadNPC(all);
        return string.Empty;
    }

    /// <summary>
    /// The IsGuildQuest flag is written into the node before it is added. The same node goes into
    /// both GuildQuests and Quests, so either lookup sees the flag. An embedded NPC object is
    /// loaded as well.
    /// </summary>
    [ScriptFunctionAttribute("jsonFileName", 1, 1)]
    public static string load_guild_quests(List<string> parameters)
    {
        JSONClass all = Utilities.LoadJsonClass(parameters[0], true);

        foreach (KeyValuePair<string, JSONNode> pair in all)
        {
            pair.Value["IsGuildQuest"] = "true";
            Game.GuildQuests.Add(pair.Key, pair.Value);
            Game.Quests.Add(pair.Key, pair.Value);

            JSONNode npc = pair.Value["NPC"];
            if (!npc.IsNull())
            {
                Game.LoadNPC(npc.AsObject);
            }
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("jsonFileName", 1, 1)]
    public static string load_npc_quests(List<string> parameters)
    {
        JSONClass all = Utilities.LoadJsonClass(parameters[0], false);

        Game.LoadNPCQuests(all);
        return string.Empty;
    }

    /// <summary>
    /// Pattern shared by the town functions below: with no town parameter the current location is
    /// used; otherwise Game.GetLocationInfo resolves the given name or ID.
    /// </summary>
    [ScriptFunctionAttribute("gold spend repairing in town", "(optional) townName", 0, 1, "5/8/15")]
    public static string repair_spent_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.GoldSpentForRepairs.ToString();
    }

    [ScriptFunctionAttribute("gold spend buying wagon in town", "(optional) townName", 0, 1, "5/8/15")]
    public static string wagon_spent_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.GoldSpentForWagons.ToString();
    }

    [ScriptFunctionAttribute("(optional) townName", "gold spend buying equipment in town", 0, 1, "5/8/15")]
    public static string  equipment_spent_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.GoldSpentForEquipments.ToString();
    }

    [ScriptFunctionAttribute("(optional) townName", "gold spend buying goods in town", 0, 1)]
    public static string  good_spent_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.GoldSpentForGoods.ToString();
    }

    [ScriptFunctionAttribute("(optional) townName", "gold earn from selling goods in town", 0, 1)]
    public static string gold_earned_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.GoldEarned.ToString();
    }

    [ScriptFunctionAttribute()]
    public static string has_vehicles_for_sale(List<string> parameters)
    {
        return ToString(Game.HasVehiclesForSale());
    }

    [ScriptFunctionAttribute()]
    public static string has_equipments_for_sale(List<string> parameters)
    {
        return ToString(Game.HasEquipmentsForSale());
    }

    /// <summary>
    /// Returns true as soon as one current quest reports completion; the remaining quests are not
    /// checked.
    /// </summary>
    [ScriptFunctionAttribute()]
    public static string has_completed_quest(List<string> parameters)
    {
        foreach (Quest q in Game.GameData.CurrentQuests)
        {
            if (q.IsCompleted())
            {
                return TRUE;
            }
        }

        return FALSE;
    }

    [ScriptFunctionAttribute()]
    public static string has_guild_quest(List<string> parameters)
    {
        return ToString(Game.HasGuildQuests());
    }

    /// <summary>
    /// Game.GameData.Goods maps a cargo ID to one Good per unit carried, so the list lengths are
    /// summed. Without a parameter every good counts. With one, an entry counts when its ID, Name
    /// or one of its tags matches.
    /// </summary>
    [ScriptFunctionAttribute("(optional) goodNameIDOrTag", 0, 1)]
    public static string player_good_quantity(List<string> parameters)
    {
        int count = 0;
        foreach (KeyValuePair<string, List<Good>> pair in Game.GameData.Goods)
        {
            // match
            if (parameters.Count == 0 || MatchCargoIDNameOrTag(pair.Key, parameters[0]))
            {
                count += pair.Value.Count;
            }
        }

        return count.ToString();
    }

    /// <summary>
    /// Resolves the name or ID with GetCargoID, then removes up to quantity units from the front of
    /// that good's list. When fewer units are carried, the remaining loop passes do nothing.
    /// </summary>
    [ScriptFunctionAttribute("goodName, (optional) quantity", 1, 2)]
    public static string player_remove_good(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        int quantity = 1;
        if (parameters.Count > 1)
        {
            quantity = ScriptSystem.ToInt(parameters[1]);
        }

        List<Good> goods = Game.GameData.Goods[cargoID];
        for (int i = 0; i < quantity; i++)
        {
            if (goods.Count > 0)
            {
                goods.RemoveAt(0);
            }
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string player_add_good(List<string> parameters)
    {
        Player.AddGood(GetCargoID(parameters[0]), true);
        return string.Empty;
    }

    /// <summary>
    /// Builds a temporary Good and asks InventoryGridHelper whether it fits into the grid from
    /// GetOccuppiedInventoryGrid. Nothing is added to the player's cargo.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string player_have_space_for_good(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);
        char[,] grid = Player.GetOccuppiedInventoryGrid();
        Good good = new Good(cargoID);

        if (InventoryGridHelper.SlotGoodInInventory(grid, cargoID, good))
        {
            return TRUE;
        }

        return FALSE;
    }

	/// <summary>
	/// Marks the good as both in demand and produced at the town, adding it to each list at most
	/// once. Afterwards has_goodinfo and can_produce report true for it.
	/// </summary>
	[ScriptFunctionAttribute("goodName, (optional) townName", 1, 2)]
    public static string reveal_goodinfo(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        if (!info.GoodsInDemand.Contains(cargoID))
        {
            info.GoodsInDemand.Add(cargoID);
        }

        if (!info.GoodsProduced.Contains(cargoID))
        {
            info.GoodsProduced.Add(cargoID);
        }

        return string.Empty;
    }

    /// <summary>
    /// An exact ID match returns that count directly. Otherwise TryGetValue has reset count to 0.
    /// Kills are then summed over every enemy whose Tags contain the parameter, or over every enemy
    /// when there is no parameter. Example: with kills {wolf: 3, bear: 2}, both tagged beast,
    /// enemies_killed(beast) gives 5.
    /// </summary>
    [ScriptFunctionAttribute("enemyIDOrTag", 0, 1)]
    public static string enemies_killed(List<string> parameters)
    {
        int count = 0;

        // get count from specific id
        if (parameters.Count > 0 && Game.GameData.EnemiesKilled.TryGetValue(parameters[0], out count))
        {
            return count.ToString();
        }

        bool matchAll = parameters.Count == 0;
        foreach (KeyValuePair<string, int> pair in Game.GameData.EnemiesKilled)
        {
            // match tags
            if (matchAll || Game.Enemies[pair.Key]["Tags"].ContainsValue(parameters[0]))
            {
                count += pair.Value;
                continue;
            }
        }

        return count.ToString();
    }
	
	/// <summary>
	/// Advances the game by one day, then runs the Scripts/StationAtLocation resource file, in that
	/// order.
	/// </summary>
	[ScriptFunctionAttribute()]
    public static string new_day(List<string> parameters)
    {
        Game.NewDay(true, false, true);
        ParseScriptFile("Scripts/StationAtLocation");
        return string.Empty;
    }

    /// <summary>
    /// Removes the unlocked route in both directions. It then walks from start toward end with
    /// GetNextRouteTo, locking each connection until that returns null, and repeats from end toward
    /// start. Setting RequireUpdateRoads asks WorldController to refresh the roads.
    /// </summary>
    [ScriptFunctionAttribute("start, end", 2, 2)]
    public static string lock_both_routes(List<string> parameters)
    {
        LocationInfo start = Game.GetLocationInfo(parameters[0]);
        LocationInfo end = Game.GetLocationInfo(parameters[1]);

        Game.GameData.UnlockedRoutes.Remove(new KeyValuePair<string, string>(start.ID, end.ID));
        Game.GameData.UnlockedRoutes.Remove(new KeyValuePair<string, string>(end.ID, start.ID));

        LocationWaypoint startWp = Game.GetLocationWaypointByID(start.ID);
        LocationWaypoint endWp = Game.GetLocationWaypointByID(end.ID);

        // update roads
        ConnectionInfo route = startWp.GetNextRouteTo(endWp);
        while (route != null)
        {
            route.IsLocked = true;
            route = route.To.GetNextRouteTo(endWp);
        }

        route = endWp.GetNextRouteTo(startWp);
        while (route != null)
        {
            route.IsLocked = true;
            route = route.To.GetNextRouteTo(startWp);
        }

        WorldController.RequireUpdateRoads = true;

        return string.Empty;
    }

    /// <summary>
    /// Marks both towns as known and records the route in both directions, then flags the roads for
    /// refresh.
    /// </summary>
    [ScriptFunctionAttribute("start, end", 2, 2)]
    public static string unlock_both_routes(List<string> parameters)
    {
        LocationInfo start = Game.GetLocationInfo(parameters[0]);
        LocationInfo end = Game.GetLocationInfo(parameters[1]);
        Game.GameData.KnownTowns.Add(start.ID);
        Game.GameData.KnownTowns.Add(end.ID);
        Game.GameData.UnlockedRoutes.Add(new KeyValuePair<string, string>(start.ID, end.ID));
        Game.GameData.UnlockedRoutes.Add(new KeyValuePair<string, string>(end.ID, start.ID));

        WorldController.RequireUpdateRoads = true;

        return string.Empty;
    }

    [ScriptFunctionAttribute("questID", 1, 1)]
    public static string accept_quest(List<string> parameters)
    {
        return Player.AcceptQuest(parameters[0]).ToString();
    }
	
    [ScriptFunctionAttribute()]
    public static string rumor_count(List<string> parameters)
    {
        return Game.RumorCount.ToString();
    }

    /// <summary>
    /// RumorImage is cleared first, so get_rumor_image returns an empty string after a call that
    /// found no rumor. A found rumor is marked as heard, its image stored, and the set of valid
    /// rumors recalculated before its speech is returned.
    /// </summary>
    [ScriptFunctionAttribute("get a rumor, return ... if no rumor", "4/9/15")]
    public static string get_rumor(List<string> parameters)
    {
        RumorImage = string.Empty;
        Rumor rumor = Game.GetRumor();
        if (rumor != null)
        {
            rumor.FinishHearing();
            RumorImage = rumor.Image;
            Game.CalculateValidRumors();
            return rumor.Speech;
        }
        else
        {
            return "...";
        }
    }

    /// <summary>
    /// Returns whatever image the last get_rumor call stored, so it is only meaningful after that
    /// call.
    /// </summary>
    [ScriptFunctionAttribute("get the image of the last rumor if any", "4/9/15")]
    public static string get_rumor_image(List<string> parameters)
    {
        return RumorImage;
    }

    [ScriptFunctionAttribute("wagonName", 1, 1)]
    public static string change_wagon(List<string> parameters)
    {
        Player.ChangeVehicle(parameters[0]);
        return string.Empty;
    }

    /// <summary>
    /// Gives the catalogue price of the current vehicle, or 0 when it has no Price field.
    /// </summary>
    [ScriptFunctionAttribute("14/9/15")]
    public static string wagon_value(List<string> parameters)
    {
        return Player.VehicleData["Price"].GetInt(0).ToString();
    }

    [ScriptFunctionAttribute("get the random number associate with the spawn point", "1/9/15")]
    public static string spawn_point_random(List<string> parameters)
    {
        return CurrentSpawnRandom.ToString();
    }

    /// <summary>
    /// Modifiers stack: each call appends a new entry to the unit's list, creating the list on
    /// first use.
    /// </summary>
    [ScriptFunctionAttribute("unitName, modifier, duration, (optional) statusEffect", 3, 4)]
    public static string set_unit_spawn_modifier(List<string> parameters)
    {
        UnitSpawnModifier modifier = new UnitSpawnModifier();
        modifier.SpawnCountModifier = ToFloat(parameters[1]);
        modifier.Duration = ToInt(parameters[2]);

        if (parameters.Count >= 4)
        {
            modifier.StatusEffect = parameters[3];
        }

        if (!Game.GameData.UnitSpawnModifiers.ContainsKey(parameters[0]))
        {
            Game.GameData.UnitSpawnModifiers.Add(parameters[0], new List<UnitSpawnModifier>());
        }

        Game.GameData.UnitSpawnModifiers[parameters[0]].Add(modifier);
        return string.Empty;
    }

    /// <summary>
    /// The NPC's Prefab field is evaluated as an expression, with the NPC ID passed to GetString as
    /// the fallback. npc_name does the same with the Name field.
    /// </summary>
    [ScriptFunctionAttribute("npcID", 1, 1)]
    public static string npc_prefab(List<string> parameters)
    {
        return ParseExpressionScript(Game.NPC[parameters[0]]["Prefab"].GetString(parameters[0]));
    }

    [ScriptFunctionAttribute("npcID", 1, 1)]
    public static string npc_name(List<string> parameters)
    {
        return ParseExpressionScript(Game.NPC[parameters[0]]["Name"].GetString(parameters[0]));
    }

    [ScriptVarAttribute("enable all wagons")]
    public static string all_wagons()
    {
        return EnableAllWagons.ToString();
    }

    public static void all_wagons(string value)
    {
        EnableAllWagons = ToBool(value);
    }

    [ScriptVarAttribute("enable all quests")]
    public static string all_quests()
    {
        return EnableAllQuests.ToString();
    }

    public static void all_quests(string value)
    {
        EnableAllQuests = ToBool(value);
    }

    [ScriptVarAttribute("complete all quests")]
    public static string complete_all_quests()
    {
        return CompleteAllQuests.ToString();
    }

    public static void complete_all_quests(string value)
    {
        CompleteAllQuests = ToBool(value);
    }

    /// <summary>
    /// Forwards to TestingHelper.UnlockAllRoutes. Like the other flag getters here, it returns
    /// "True" or "False".
    /// </summary>
    [ScriptVarAttribute("unlock all routes")]
    public static string unlock_all_routes()
    {
        return TestingHelper.UnlockAllRoutes.ToString();
    }

    public static void unlock_all_routes(string value)
    {
        TestingHelper.UnlockAllRoutes = ToBool(value);
    }

    [ScriptFunctionAttribute("return id of current companion")]
    public static string companion(List<string> parameters)
    {
        if (Player.CurrentCompanion != null)
        {
            return Player.CurrentCompanion.ID;
        }

        return ScriptSystem.NULL;
    }

    /// <summary>
    /// Compares against CurrentNPC unless an ID is passed. Returns false when the player has no
    /// companion.
    /// </summary>
    [ScriptFunctionAttribute("check is the current npc a companion of the player")]
    public static string is_companion(List<string> parameters)
    {
        string id = ScriptSystem.CurrentNPC;
        if (parameters.Count > 0)
        {
            id = parameters[0];
        }

        bool result = false;
        if (Player.CurrentCompanion != null && Player.CurrentCompanion.ID == id)
        {
            result = true;
        }

        return ScriptSystem.ToString(result);
    }
	
    /// <summary>
    /// Looks the companion up by ID in GameData.Companions, so it also works for a companion who is
    /// not in the party. Returns an empty string when the ID is unknown.
    /// </summary>
    [ScriptFunctionAttribute("(optional) companionID", "return the last location where current speaking npc or the companionID is stationed", 0, 1, "16/9/15")]
    public static string companion_last_location_id(List<string> parameters)
    {
        string id = ScriptSystem.CurrentNPC;
        if (parameters.Count > 0)
        {
            id = parameters[0];
        }

        Companion companion = null;
        if (Game.GameData.Companions.TryGetValue(id, out companion))
        {
            return companion.LocationID;
        }

        return ScriptSystem.NULL;
    }

    /// <summary>
    /// With no name, the current companion leaves the party; with a name, that companion joins
    /// through Companion.JoinParty.
    /// </summary>
    [ScriptFunctionAttribute("(optional) companionName", "current companion would leave the party if companionName is not provided", 0, 1, "16/9/15")]
    public static string change_companion(List<string> parameters)
    {
        if (parameters.Count == 0)
        {
            Companion.LeaveParty();
        }
        else
        {
            Companion.JoinParty(parameters[0]);
        }

        return string.Empty;
    }

    /// <summary>
    /// Unlike change_companion with no name, nothing happens unless the named companion is the
    /// current one.
    /// </summary>
    [ScriptFunctionAttribute("companionName", "current companion of companionName would leave the player", 1, 1)]
    public static string remove_companion(List<string> parameters)
    {
        if (Player.CurrentCompanion != null && Player.CurrentCompanion.ID == parameters[0])
        {
            Companion.LeaveParty();
        }

        return string.Empty;
    }

    /// <summary>
    /// start_game, save and load carry no ScriptFunctionAttribute, but RunFunction still finds
    /// them, because it matches any public static method by name.
    /// </summary>
    public static string start_game(List<string> parameters)
    {
        Game.StartGame();
        return string.Empty;
    }

    public static string save(List<string> parameters)
    {
        Game.Save();
        return string.Empty;
    }

    public static string load(List<string> parameters)
    {
        Game.Load();
        return string.Empty;
    }

    /// <summary>
    /// finish_transaction reads this flag and clears it; no other code in this class sets it.
    /// </summary>
    public static bool FinishTransaction = false;
    /// <summary>
    /// Read-and-reset: the first call after a transaction returns "True", and later calls return
    /// "False" until the flag is set again.
    /// </summary>
    [ScriptVarAttribute("return true if player just finish a transaction, would reset back to false after calling this function")]
    public static string finish_transaction()
    {
        string result = FinishTransaction.ToString();
        FinishTransaction = false;
        return result;
    }

    /// <summary>
    /// Adds up gold, the current vehicle's price, a fixed 30000 when HouseLevel is above 0, and
    /// catalogue Price times unit count for goods both carried and in storage. Example: 1000 gold,
    /// a vehicle priced 500, house level 1 and 3 goods priced 20 give 1000 + 500 + 30000 + 60 =
    /// 31560.
    /// </summary>
    [ScriptFunctionAttribute("return the networth of player (very expensive to calculate)", "18/9/15")]
    public static string calculate_player_net_worth(List<string> parameters)
    {
        int netWorth = Game.GameData.Gold;

        netWorth += Player.VehicleData["Price"].GetInt(0);

        if (Game.GameData.HouseLevel > 0)
        {
            netWorth += 30000;
        }

        foreach (KeyValuePair<string, List<Good>> goodPair in Game.GameData.Goods)
        {
            if (goodPair.Value.Count > 0)
            {
                netWorth += goodPair.Value.Count * Game.Cargo[goodPair.Key]["Price"].GetInt(0);
            }
        }

        foreach (KeyValuePair<string, List<Good>> goodPair in Game.GameData.GoodsInStorage)
        {
            if (goodPair.Value.Count > 0)
            {
                netWorth += goodPair.Value.Count * Game.Cargo[goodPair.Key]["Price"].GetInt(0);
            }
        }

        return netWorth.ToString();
    }

    [ScriptVarAttribute()]
    public static string day()
    {
        return Game.GameData.CurrentDay.ToString();
    }

    /// <summary>
    /// Goes through ToInt, so decimal text throws and empty text sets day 0.
    /// </summary>
    public static void day(string val)
    {
        Game.GameData.CurrentDay = ToInt(val);
    }

    [ScriptVarAttribute()]
    public static string day_of_the_season()
    {
        return Game.DayOfTheSeason.ToString();
    }

    [ScriptVarAttribute()]
    public static string day_of_the_week()
    {
        return Game.DayOfTheWeek.ToString();
    }

    /// <summary>
    /// Maps 0 to Sunday through 6 to Saturday; any other value also gives Saturday.
    /// </summary>
    [ScriptVarAttribute()]
    public static string day_of_the_week_name()
    {
        int day = Game.DayOfTheWeek;
        switch(day)
        {
            case 0:
            return "Sunday";
            case 1:
            return "Monday";
            case 2:
            return "Tuesday";
            case 3:
            return "Wednesday";
            case 4:
            return "Thursday";
            case 5:
            return "Friday";
            case 6:
            return "Saturday";
            default:
            return "Saturday";
        }
    }

    [ScriptVarAttribute()]
    public static string day_of_the_year()
    {
        return Game.DayOfTheYear.ToString();
    }

    [ScriptVarAttribute()]
    public static string season()
    {
        return Game.Season.ToString();
    }

    [ScriptVarAttribute()]
    public static string season_name()
    {
        return Game.SeasonName.ToString();
    }

    [ScriptVarAttribute()]
    public static string season_count()
    {
        return Game.GetSeasonCount(Game.GameData.CurrentDay).ToString();
    }

    [ScriptVarAttribute()]
    public static string year()
    {
        return Game.Year.ToString();
    }

    /// <summary>
    /// Returns the number of days until the occasion's listed day, negative once it has passed. Day
    /// 120 with current day 117 gives 3. An occasion not in CurrentSpecialOccasions gives -9999.
    /// </summary>
    [ScriptFunctionAttribute("specialOccasionID", "return number of days from special occasion", 1, 1)]
    public static string days_from_special_occasion(List<string> parameters)
    {
        int date;
        if (!Game.CurrentSpecialOccasions.TryGetValue(parameters[0], out date))
        {
            date = -9999;
        }
        else
        {
            date -= Game.GameData.CurrentDay;
        }

        return date.ToString();
    }

    /// <summary>
    /// Returns the listed day itself instead of a difference, and -9999 when the occasion is not
    /// listed.
    /// </summary>
    [ScriptFunctionAttribute("specialOccasionID", "return the day of special occasion within +-5 days from now", 1, 1)]
    public static string special_occasion_date(List<string> parameters)
    {
        int date;
        if (!Game.CurrentSpecialOccasions.TryGetValue(parameters[0], out date))
        {
            date = -9999;
        }

        return date.ToString();
    }

    /// <summary>
    /// Only the first call for a given occasion has an effect. The occasion is queued in
    /// LocationController.SpecialOccasionUnlocked unless the second parameter is false, and is then
    /// recorded as known.
    /// </summary>
    [ScriptFunctionAttribute("specialOccasionID, (optional) hideEventDialog", 1, 2)]
    public static string add_special_occasion_to_calendar(List<string> parameters)
    {
        if (!Game.GameData.KnownSpecialOccasions.Contains(parameters[0]))
        {
            if (parameters.Count == 1 || ToBool(parameters[1]))
            {
                LocationController.SpecialOccasionUnlocked.Add(parameters[0]);
            }

            Game.GameData.KnownSpecialOccasions.Add(parameters[0]);
        }

        return string.Empty;
    }

    /// <summary>
    /// Marks every loaded occasion as known without queuing any of them in SpecialOccasionUnlocked.
    /// </summary>
    public static string add_all_special_occasions_to_calendar(List<string> parameters)
    {
        foreach (KeyValuePair<string, JSONNode> pair in Game.SpecialOccasions)
        {
            if (!Game.GameData.KnownSpecialOccasions.Contains(pair.Key))
            {
                Game.GameData.KnownSpecialOccasions.Add(pair.Key);
            }
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("return the number of guild quests completed", "9/9/15")]
    public static string guild_quests_completed(List<string> parameters)
    {
        return Game.GameData.GuildQuestsCompleted.ToString();
    }

    /// <summary>
    /// Returns true when matchingValue equals the cargo ID, the cargo's Name field or one of its
    /// Tags, checked in that order.
    /// </summary>
    public static bool MatchCargoIDNameOrTag(string cargoID, string matchingValue)
    {
        if (cargoID == matchingValue)
        {
            return true;
        }

        JSONNode cargo = Game.Cargo[cargoID];
        if (cargo["Name"] == matchingValue)
        {
            return true;
        }

        if (cargo["Tags"].ContainsValue(matchingValue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Accepts either a display name or an ID. The name table is tried first, so a string that is
    /// one good's name and another good's ID resolves by name. Returns the _ID_ field of the entry
    /// found.
    /// </summary>
    public static string GetCargoID(string goodNameOrID)
    {
        JSONNode node = Game.CargoByName[goodNameOrID];
        if (node.IsNull())
        {
            // name not found so its probably ID
            node = Game.Cargo[goodNameOrID];
        }

        return node["_ID_"].Value;
    }

    /// <summary>
    /// Looks up by name only, without the ID fallback of GetCargoID.
    /// </summary>
    public static string GetCargoIDByName(string goodName)
    {
        return Game.CargoByName[goodName]["_ID_"].Value;
    }

    /// <summary>
    /// Gives the Name of a cargo ID, falling back to the ID itself.
    /// </summary>
    public static string GetCargoNameByID(string goodID)
    {
        return Game.Cargo[goodID]["Name"].GetString(goodID);
    }

    [ScriptFunctionAttribute("goodID", "get a random number assigned to the good at the start of game", 1, 1, "28/9/15")]
    public static string good_random_number(List<string> parameters)
    {
        return Game.GameData.GoodRandomNumbers[parameters[0]].ToString();
    }

    [ScriptFunctionAttribute("return a random good")]
    public static string random_good(List<string> parameters)
    {
        JSONNode goodNode = Game.Goods[TDMath.Random(Game.Goods.Count)];
        return goodNode["_ID_"].Value;
    }

    /// <summary>
    /// A cargo qualifies when it has any of the given tags. The break keeps a cargo with several
    /// matching tags from being added twice, which would raise its chance of being picked. Returns
    /// an empty string when nothing matches.
    /// </summary>
    [ScriptFunctionAttribute("one or more tag", "return a random cargo with tag", 1, -1, "25/8/15")]
    public static string random_cargo(List<string> parameters)
    {
        List<string> valid = new List<string>();
        foreach (KeyValuePair<string, JSONNode> pair in Game.Cargo)
        {
            foreach (string tag in parameters)
            {
                if (pair.Value["Tags"].ContainsValue(tag))
                {
                    valid.Add(pair.Key);
                    break;
                }
            }
        }

        if (valid.Count > 0)
        {
            return valid[TDMath.Random(valid.Count)];
        }

        return string.Empty;
    }

    /// <summary>
    /// Reports the cargo's Singular flag as lowercase true or false, with false when the flag is
    /// absent.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string good_singular(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        JSONNode node = Game.Cargo[cargoID];
        return ToString(node["Singular"].GetBool(false));
    }

    /// <summary>
    /// Reads the catalogue Price from Game.Cargo, with 1 when it is missing. A town's own prices
    /// come from town_buy_price and town_sell_price.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string good_price(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        JSONNode node = Game.Cargo[cargoID];
        return node["Price"].GetInt(1).ToString();
    }

    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string good_size(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        JSONNode node = Game.Cargo[cargoID];
        return node["Size"].GetInt(1).ToString();
    }
	
	[ScriptFunctionAttribute("goodName", 1, 1)]
    public static string good_id(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        return cargoID;
    }

    /// <summary>
    /// Quantities above 1 use the Name field, and 1 or less use SingularName; either falls back to
    /// the ID when missing.
    /// </summary>
    [ScriptFunctionAttribute("goodName, quantity", 2, 2, "4/8/15")]
    public static string get_formatted_good_name(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        if (ToInt(parameters[1]) > 1)
        {
            return Game.Cargo[cargoID]["Name"].GetString(cargoID);
        }
        else
        {
            return Game.Cargo[cargoID]["SingularName"].GetString(cargoID);
        }
    }

    /// <summary>
    /// Chooses by the cargo's Singular flag, not by a quantity: true picks singularParticle, and
    /// false or missing picks pluralParticle.
    /// </summary>
    [ScriptFunctionAttribute("select the correct particle depending if good is singular or plural", "goodName, singularParticle, pluralParticle", 3, 3, "4/8/15")]
    public static string good_particle(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);
        JSONNode info = Game.Cargo[cargoID];

        if (info["Singular"].GetBool(false))
        {
            return parameters[1];
        }
        else
        {
            return parameters[2];
        }
    }

    [ScriptFunctionAttribute("goodName", 1, 1, "4/8/15")]
    public static string good_singular_name(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        return Game.Cargo[cargoID]["SingularName"].GetString(cargoID);
    }

    /// <summary>
    /// Falls back from Name to SingularName, then to the cargo ID.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1, "4/8/15")]
    public static string good_plural_name(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        JSONNode info = Game.Cargo[cargoID];
        return info["Name"].GetString(info["SingularName"].GetString(cargoID));
    }

    /// <summary>
    /// Unlike the other good functions, the first parameter is used directly as a GoodInfos key, so
    /// it must be a cargo ID, not a name.
    /// </summary>
    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2)]
    public static string good_quantity(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        // lazy floor
        return ((int)info.GoodInfos[parameters[0]].Quantity).ToString();
    }
	
	/// <summary>
	/// Candidates are goods the shop produces and sells, excluding equipment, whose
	/// CalculatedBuyModifier is below Game.GoodProducedExpensiveFactor. One is picked at random, or
	/// NULL is returned when none qualify.
	/// </summary>
	[ScriptFunctionAttribute("(optional) townName", 0, 1)]
    public static string get_cheap_good(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        List<string> goods = new List<string>();
        foreach (KeyValuePair<string, GoodInfo> pair in info.GoodInfos)
        {
            if (pair.Value.IsProducedAndSoldByShop && !pair.Value.IsEquipment && pair.Value.CalculatedBuyModifier < Game.GoodProducedExpensiveFactor)
            {
                goods.Add(pair.Key);
            }
        }

        if (goods.Count > 0)
        {
            return goods[TDMath.Random(goods.Count)];
        }

        return ScriptSystem.NULL;
    }

    /// <summary>
    /// Sums the Sold counter of every good at the town that matches the ID, name or tag, so a tag
    /// gives a total across several goods. goods_bought_in_town does the same with Bought.
    /// </summary>
    [ScriptFunctionAttribute("goodIDOrTag, (optional) townName", 1, 2)]
    public static string goods_sold_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        int sold = 0;
        foreach (KeyValuePair<string, GoodInfo> pair in info.GoodInfos)
        {
            if (MatchCargoIDNameOrTag(pair.Key, parameters[0]))
            {
                sold += pair.Value.Sold;
            }
        }

        return sold.ToString();
    }

    [ScriptFunctionAttribute("goodIDOrTag, (optional) townName", 1, 2)]
    public static string goods_bought_in_town(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        int bought = 0;
        foreach (KeyValuePair<string, GoodInfo> pair in info.GoodInfos)
        {
            if (MatchCargoIDNameOrTag(pair.Key, parameters[0]))
            {
                bought += pair.Value.Bought;
            }
        }

        return bought.ToString();
    }

    /// <summary>
    /// Picks among goods the shop produces and sells, excluding equipment, and logs an error when
    /// the town has none.
    /// </summary>
    [ScriptFunctionAttribute("(optional) townName", 0, 1)]
    public static string random_good_produced(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        if (info != null)
        {
            List<string> goodsProduced = new List<string>();
            foreach (KeyValuePair<string, GoodInfo> infoPair in info.GoodInfos)
            {
                if (infoPair.Value.IsProducedAndSoldByShop && !infoPair.Value.IsEquipment)
                {
                    goodsProduced.Add(infoPair.Key);
                }
            }

            if (goodsProduced.Count > 0)
            {
                return goodsProduced[TDMath.Random(goodsProduced.Count)];
            }

            Debug.LogError("No goods produced in: " + info.ID);
        }

        return string.Empty;
    }

    /// <summary>
    /// Candidates are goods the shop cannot sell, excluding equipment and quest items.
    /// </summary>
    [ScriptFunctionAttribute("(optional) townName", 0, 1)]
    public static string random_good_not_produced(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        if (info != null)
        {
            List<string> goodsNotProduced = new List<string>();
            foreach (KeyValuePair<string, GoodInfo> infoPair in info.GoodInfos)
            {
                if (!infoPair.Value.CanBeSoldByShop && !infoPair.Value.IsEquipment && !infoPair.Value.IsQuestItem)
                {
                    goodsNotProduced.Add(infoPair.Key);
                }
            }

            if (goodsNotProduced.Count > 0)
            {
                return goodsNotProduced[TDMath.Random(goodsNotProduced.Count)];
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Counts units in InventoryGUI.CurrentGoodDiscarded that match the ID, name or tag, and gives
    /// 0 when nothing is recorded there.
    /// </summary>
    [ScriptFunctionAttribute("(optional) goodIDOrTag", 0, 1)]
    public static string number_of_discarded_goods(List<string> parameters)
    {
        int count = 0;

        if (InventoryGUI.CurrentGoodDiscarded != null)
        {
            foreach (KeyValuePair<string, List<Good>> pair in InventoryGUI.CurrentGoodDiscarded)
            {
                if (parameters.Count == 0 || MatchCargoIDNameOrTag(pair.Key, parameters[0]))
                {
                    count += pair.Value.Count;
                }
            }
        }

        return count.ToString();
    }

    /// <summary>
    /// Values discarded units at their catalogue Price, not at any town's current price.
    /// </summary>
    [ScriptFunctionAttribute("(optional) goodIDOrTag", 0, 1)]
    public static string discarded_goods_worth(List<string> parameters)
    {
        int count = 0;

        if (InventoryGUI.CurrentGoodDiscarded != null)
        {
            foreach (KeyValuePair<string, List<Good>> pair in InventoryGUI.CurrentGoodDiscarded)
            {
                if (parameters.Count == 0 || MatchCargoIDNameOrTag(pair.Key, parameters[0]))
                {
                    count += Game.Cargo[pair.Key]["Price"].GetInt(0) * pair.Value.Count;
                }
            }
        }

        return count.ToString();
    }

    [ScriptVarAttribute("Number of known places with demand for goods produced in current town")]
    public static string profitable_trade_count()
    {
        return Game.ProfitableTrades.Count.ToString();
    }

    /// <summary>
    /// Each entry of Game.ProfitableTrades pairs a good (Key) with a location (Value). Passing the
    /// same index here and to profitable_trade_location reads both halves of one trade. An index
    /// outside 0..count-1 gives NULL.
    /// </summary>
    [ScriptFunctionAttribute("index", "A random good produced here which is valued by a known town", 1, 1)]
    public static string profitable_trade_good(List<string> parameters)
    {
        int index = ToInt(parameters[0]);
        if (index >= 0 && index < Game.ProfitableTrades.Count)
        {
            return Game.ProfitableTrades[index].Key;
        }

        return ScriptSystem.NULL;
    }

     [ScriptFunctionAttribute("index", "A random known town which is demanding a good produced here", 1, 1)]
    public static string profitable_trade_location(List<string> parameters)
    {
        int index = ToInt(parameters[0]);
        if (index >= 0 && index < Game.ProfitableTrades.Count)
        {
            return Game.ProfitableTrades[index].Value;
        }

        return ScriptSystem.NULL;
    }

    /// <summary>
    /// Edits the current location's raw Goods data: when MaxSupply is missing or not positive,
    /// MaxSupply and PriceModifier are both set to 1. The quantity is then set, and prices are
    /// recomputed after both changes.
    /// </summary>
    [ScriptFunctionAttribute("goodID, quantity", "enable the good to be sold in this town", 2, 2, "11/9/15")]
    public static string enable_good_for_sale(List<string> parameters)
    {
        JSONNode entry = Game.CurrentLocationInfo.Data["Goods"][parameters[0]];

        if (entry["MaxSupply"].GetInt(0) <= 0)
        {
            entry["MaxSupply"] = "1";
            entry["PriceModifier"] = "1";
        }

        Game.CurrentLocationInfo.GoodInfos[parameters[0]].Quantity = ToInt(parameters[1]);

        Game.CurrentLocationInfo.UpdatePrices();

        return ScriptSystem.NULL;
    }
	
    [ScriptVarAttribute("get and set current location using location name")]
    public static string location()
    {
        return Game.CurrentLocationInfo.Name;
    }

    /// <summary>
    /// Takes a location name; an unknown name leaves the current location unchanged. The new
    /// location is also added to KnownTowns.
    /// </summary>
    public static void location(string value)
    {
        LocationInfo info = Game.GetLocationInfoByName(value);
        if (info != null)
        {
            Game.CurrentLocation = info.ID;
            Game.GameData.KnownTowns.Add(info.ID);
        }
    }

    [ScriptVarAttribute("get and set location id")]
    public static string location_id()
    {
        return Game.CurrentLocation;
    }

    /// <summary>
    /// Takes an ID and applies it without checking that such a location exists.
    /// </summary>
    public static void location_id(string value)
    {
        Game.CurrentLocation = value;
        Game.GameData.KnownTowns.Add(value);
    }

    [ScriptFunctionAttribute("(optional) locationID", "get a random number assigned to location at the start of game", 0, 1, "28/9/15")]
    public static string location_random(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.LocationRandom.ToString();
    }

    /// <summary>
    /// Derived from LocationRandom. For an integer value of 5000, 5000 / 3 = 1666 and 5000 % 1013 =
    /// 948, giving 2614.
    /// </summary>
    [ScriptFunctionAttribute("(optional) locationID", "get the 2nd random number assigned to location at the start of game", 0, 1, "28/9/15")]
    public static string location_random2(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return (info.LocationRandom / 3 + info.LocationRandom % 1013).ToString();
    }

    /// <summary>
    /// Returns true when the current location ID equals any one of the parameters.
    /// </summary>
    [ScriptFunctionAttribute("...", "return true if the current location_id is one of the parameters", 1, -1, "11/9/15")]
    public static string is_location_id(List<string> parameters)
    {
        foreach (string param in parameters)
        {
            if (Game.CurrentLocation == param)
            {
                return TRUE;
            }
        }

        return FALSE;
    }

    [ScriptVarAttribute("get and set current location rank")]
    public static string location_rank()
    {
        return Game.CurrentLocationInfo.Rank.ToString();
    }

    public static void location_rank(string value)
    {
        Game.CurrentLocationInfo.Rank = ToInt(value);
    }

    [ScriptVarAttribute("get and set current location state")]
    public static string location_state()
    {
        return Game.CurrentLocationInfo.LocationState.ToString();
    }

    public static void location_state(string value)
    {
        Game.CurrentLocationInfo.LocationState = ToInt(value);
    }
	
	[ScriptFunctionAttribute("locationID", 1, 1)]
    public static string location_name(List<string> parameters)
    {
        return Game.GetLocationInfo(parameters[0]).Name;
    }
	
	/// <summary>
	/// Returns an empty string when there is no last location and its name otherwise;
	/// last_location_id returns the raw ID instead.
	/// </summary>
	[ScriptVarAttribute("return last location")]
    public static string last_location()
    {
        if (Game.GameData.LastLocation == string.Empty)
        {
            return string.Empty;
        }

        return Game.GetLocationInfo(Game.GameData.LastLocation).Name;
    }

    [ScriptVarAttribute("return last location id")]
    public static string last_location_id()
    {
        return Game.GameData.LastLocation;
    }

    /// <summary>
    /// Writes the variable on every location returned by Game.GetLocations for the first parameter.
    /// Unlike Assign, empty or "0" values are stored, not removed. The name needs its '@' to be
    /// readable by @-prefixed lookups.
    /// </summary>
    [ScriptFunctionAttribute("locationIDNameOrTag, varName, value", "set the value of a location var", 3, 3, "30/8/15")]
    public static string set_location_var(List<string> parameters)
    {
        List<LocationInfo> locations = Game.GetLocations(parameters[0]);
        foreach (LocationInfo info in locations)
        {
            if (info.ScriptVariables.ContainsKey(parameters[1]))
            {
                info.ScriptVariables[parameters[1]] = parameters[2];
            }
            else
            {
                info.ScriptVariables.Add(parameters[1], parameters[2]);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Reads from one location only, and returns an empty string when the variable is not set.
    /// </summary>
    [ScriptFunctionAttribute("locationIDOrName, varName", "get the value of a location var", 2, 2, "30/8/15")]
    public static string get_location_var(List<string> parameters)
    {
        LocationInfo info = Game.GetLocationInfo(parameters[0]);

        string result;
        if (!info.ScriptVariables.TryGetValue(parameters[1], out result))
        {
            result = string.Empty;
        }
        return result;
    }

    [ScriptFunctionAttribute("(optional) nameOfLocation", "the number of times the player arrive at the location, camping is not counted", 0, 1, "27/8/15")]
    public static string visited_count(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.Visited.ToString();
    }

    /// <summary>
    /// Samples random locations until one differs from the current one. With one location or none,
    /// it returns an empty string at once.
    /// </summary>
    [ScriptFunctionAttribute("return a random location which is not current")]
    public static string random_other_location(List<string> parameters)
    {
        while (Game.GameData.LocationInfos.Values.Count > 1)
        {
            LocationInfo info = Game.GameData.LocationInfos.Values.ElementAt(Random.Range(0, Game.GameData.LocationInfos.Count));
            if (info != Game.CurrentLocationInfo)
            {
                return info.Name;
            }
        }

        return string.Empty;
    }
	
	/// <summary>
	/// Picks among the towns connected to the target through GetConnectedTowns(true). A first
	/// parameter of true also adds the target itself to the pool. Returns the chosen town's name.
	/// </summary>
	[ScriptFunctionAttribute("includeTargetLocation, (optional) targetLocationID", "return a random location which is beside targetLocationID, currentLocation is used when targetLocationID is not specified", 1, 2, "23/9/15")]
    public static string random_location_beside(List<string> parameters)
    {
        LocationInfo location;
        if (parameters.Count == 1)
        {
            location = Game.CurrentLocationInfo;
        }
        else
        {
            location = Game.GetLocationInfo(parameters[1]);
        }

        LocationWaypoint currentWp = Game.GetLocationWaypointByID(location.ID);
        List<LocationWaypoint> townsConnected = currentWp.GetConnectedTowns(true);
        if (ToBool(parameters[0]))
        {
            townsConnected.Add(currentWp);
        }

        if (townsConnected.Count > 0)
        {
            return townsConnected[TDMath.Random(townsConnected.Count)].GetLocationInfo().Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns true when the location is the current one or appears among its connected towns.
    /// </summary>
    [ScriptFunctionAttribute("locationID", "return true is location is beside or is current location", 1, 1, "18/10/15")]
    public static string is_location_beside_current(List<string> parameters)
    {
        LocationInfo location = Game.GetLocationInfo(parameters[0]);
        LocationWaypoint wp = Game.GetLocationWaypointByID(location.ID);
        LocationWaypoint currentWp = Game.GetLocationWaypointByID(Game.CurrentLocation);

        if (wp == currentWp)
        {
            return TRUE;
        }

        List<LocationWaypoint> townsConnected = wp.GetConnectedTowns();
        if (townsConnected.Contains(currentWp))
        {
            return TRUE;
        }

        return FALSE;
    }

    /// <summary>
    /// Scans every waypoint under Game.TradeRoutes. Known towns are collected, and each unknown
    /// town connected to a known one is collected once. An unknown town is preferred; failing that
    /// a random known town; failing that NULL.
    /// </summary>
    [ScriptFunctionAttribute("return a unknown and accessible location if possible, or a random known location")]
    public static string random_location_to_explore(List<string> parameters)
    {
        List<LocationWaypoint> unknown = new List<LocationWaypoint>();
        List<LocationWaypoint> known = new List<LocationWaypoint>();

        foreach (Transform t in Game.TradeRoutes.transform)
        {
            LocationWaypoint wp = t.GetComponent<LocationWaypoint>();
            if (wp.IsTown && wp.IsKnownToPlayer())
            {
                known.Add(wp);
                foreach (LocationWaypoint connectedWp in wp.GetConnectedTowns())
                {
                    if (!connectedWp.IsKnownToPlayer() && !unknown.Contains(connectedWp))
                    {
                        unknown.Add(connectedWp);
                    }
                }
            }
        }

        if (unknown.Count > 0)
        {
            return unknown[TDMath.Random(unknown.Count)].GetLocationInfo().Name;
        }
        if (known.Count > 0)
        {
            return known[TDMath.Random(known.Count)].GetLocationInfo().Name;
        }

        return ScriptSystem.NULL;
    }

    /// <summary>
    /// The result may be the current location.
    /// </summary>
    [ScriptFunctionAttribute("return a random location")]
    public static string random_location(List<string> parameters)
    {
            LocationInfo info = Game.GameData.LocationInfos.Values.ElementAt(Random.Range(0, Game.GameData.LocationInfos.Count));
            return info.Name;
    }

    /// <summary>
    /// Picks a random ID from KnownTowns. Returns an empty string when there are none or the ID has
    /// no LocationInfo.
    /// </summary>
    [ScriptFunctionAttribute("return a random known location")]
    public static string random_known_location(List<string> parameters)
    {
        if (Game.GameData.KnownTowns.Count > 0)
        {
            string id = Game.GameData.KnownTowns.ElementAt(TDMath.Random(Game.GameData.KnownTowns.Count));
            LocationInfo info = Game.GetLocationInfo(id);

            if (info != null)
            {
                return info.Name;
            }
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("tag, (optional) townName", 1, 2)]
    public static string location_has_tag(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        return ToString(info.Data["Tags"].ContainsValue(parameters[0]));
    }

    /// <summary>
    /// Checks the town's GoodsProduced list, which reveal_goodinfo and the town good modifiers also
    /// add to.
    /// </summary>
    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2)]
    public static string can_produce(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        if (info.GoodsProduced.Contains(cargoID))
        {
            return TRUE;
        }

        else return FALSE;
    }

    [ScriptFunctionAttribute("(optional) townName", 0, 1)]
    public static string get_location_state(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        return info.LocationState.ToString();
    }

    /// <summary>
    /// Has the same effect as assigning location_state, but can target another town.
    /// </summary>
    [ScriptFunctionAttribute("locationState, (optional) townName", 1, 2)]
    public static string set_location_state(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        info.LocationState = ToInt(parameters[0]);

        return string.Empty;
    }

    /// <summary>
    /// Reads the base PriceModifier from the town's raw Goods data, defaulting to 1.
    /// </summary>
    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2)]
    public static string base_price_modifier(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        return info.Data["Goods"][cargoID]["PriceModifier"].GetFloat(1f).ToString();
    }

    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2, "17/9/15")]
    public static string town_buy_price(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        return info.GoodInfos[cargoID].BuyPrice.ToString();
    }

    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2, "17/9/15")]
    public static string town_sell_price(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        return info.GoodInfos[cargoID].SellPrice.ToString();
    }

    /// <summary>
    /// Uses bool.ToString, so the result is "True" or "False" with a capital letter.
    /// </summary>
    [ScriptFunctionAttribute("perkID, (optional) townName", 1, 2, "17/9/15")]
    public static string has_town_perk(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        return info.Perks.Contains(parameters[0]).ToString();
    }

    [ScriptFunctionAttribute("goodName, (optional) townName", 1, 2)]
    public static string has_goodinfo(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        if (info.GoodsInDemand.Contains(cargoID) || info.GoodsProduced.Contains(cargoID))
        {
            return TRUE;
        }

        else return FALSE;
    }

    /// <summary>
    /// Adds the amount, which may be negative or fractional, to the town's stock;
    /// set_town_good_quantity below replaces the stock instead.
    /// </summary>
    [ScriptFunctionAttribute("goodName, amount, (optional) townName", 2, 3)]
    public static string change_town_good_quantity(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 2)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[2]);
        }

        GoodInfo gInfo = info.GoodInfos[cargoID];
        gInfo.Quantity += ToFloat(parameters[1]);

        return string.Empty;
    }

    [ScriptFunctionAttribute("goodName, amount, (optional) townName", 2, 3)]
    public static string set_town_good_quantity(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        LocationInfo info;
        if (parameters.Count == 2)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[2]);
        }

        GoodInfo gInfo = info.GoodInfos[cargoID];
        gInfo.Quantity = ToFloat(parameters[1]);

        return string.Empty;
    }

    /// <summary>
    /// Each town's quantity is floored before summing, so 2.6 and 3.7 give 2 + 3 = 5, not 6. A tag
    /// limits which towns are counted.
    /// </summary>
    [ScriptFunctionAttribute("goodName, (optional) tag", 1, 2)]
    public static string get_all_towns_good_quantity(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        List<LocationInfo> infos;
        if (parameters.Count == 1)
        {
            infos = Game.GameData.LocationInfos.Values.ToList<LocationInfo>();
        }
        else
        {
            infos = Game.GetLocations(parameters[1]);
        }

        int quantity = 0;
        foreach (LocationInfo info in infos)
        {
            GoodInfo gInfo = info.GoodInfos[cargoID];
            quantity += Mathf.FloorToInt(gInfo.Quantity);

        }

        return quantity.ToString();
    }

    /// <summary>
    /// Every selected town receives the same quantity.
    /// </summary>
    [ScriptFunctionAttribute("goodName, amount, (optional) tag", 2, 3)]
    public static string set_all_towns_good_quantity(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        List<LocationInfo> infos;
        if (parameters.Count == 2)
        {
            infos = Game.GameData.LocationInfos.Values.ToList<LocationInfo>();
        }
        else
        {
            infos = Game.GetLocations(parameters[2]);
        }

        float quantity = ToFloat(parameters[1]);

        foreach (LocationInfo info in infos)
        {
            GoodInfo gInfo = info.GoodInfos[cargoID];
            gInfo.Quantity = quantity;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the name of a random town that does not produce the good, possibly the current one.
    /// Returns an empty string when the good resolves to no ID or every town produces it.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string get_random_town_not_producing(List<string> parameters)
    {
        string goodID = GetCargoID(parameters[0]);

        if (goodID == string.Empty)
        {
            return string.Empty;
        }

        List<string> locations = new List<string>();
        foreach (KeyValuePair<string, LocationInfo> pair in Game.GameData.LocationInfos)
        {
            if (!pair.Value.IsProducing(goodID))
            {
                locations.Add(pair.Value.Name);
            }
        }

        if (locations.Count == 0)
        {
            return string.Empty;
        }

        return locations[Random.Range(0, locations.Count)];
    }

    /// <summary>
    /// Logs an error when no town produces the good.
    /// </summary>
    [ScriptFunctionAttribute("goodName", 1, 1)]
    public static string get_random_town_producing(List<string> parameters)
    {
        string cargoID = GetCargoID(parameters[0]);

        List<string> locations = new List<string>();
        foreach (KeyValuePair<string, LocationInfo> pair in Game.GameData.LocationInfos)
        {
            if (pair.Value.IsProducing(cargoID))
            {
                locations.Add(pair.Value.Name);
            }
        }

        if (locations.Count > 0)
        {
            return locations[Random.Range(0, locations.Count)];
        }

        Debug.LogError("No town producing: " + parameters[0]);

        return string.Empty;
    }

    /// <summary>
    /// Returns the minimum of Player.GetRoadLevel over the roads from the town to each connected
    /// town. It starts from 2, so a town without connections reports 2.
    /// </summary>
    [ScriptFunctionAttribute("(optional) townName", 0, 1, "17/9/15")]
    public static string lowest_surrounding_road_level(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 0)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[0]);
        }

        int min = 2;
        foreach (LocationWaypoint wp in Game.GetLocationWaypointByID(info.ID).GetConnectedTowns(true))
        {
            min = Mathf.Min(min, Player.GetRoadLevel(info.ID, wp.ID));
        }

        return min.ToString();
    }

    /// <summary>
    /// Adds the perk and clears IsPerkModifierCurrent only when the perk is new, so repeating the
    /// call changes nothing.
    /// </summary>
    [ScriptFunctionAttribute("", "perkName, (optional) townName", 1, 2)]
    public static string unlock_town_perk(List<string> parameters)
    {
        LocationInfo info;
        if (parameters.Count == 1)
        {
            info = Game.CurrentLocationInfo;
        }
        else
        {
            info = Game.GetLocationInfo(parameters[1]);
        }

        if (!info.Perks.Contains(parameters[0]))
        {
            info.Perks.Add(parameters[0]);
            info.IsPerkModifierCurrent = false;
        }

        return string.Empty;
    }
	
	[ScriptVarAttribute("get and set global price modifier")]
    public static string global_price_modifier()
    {
        return Game.GameData.GlobalPriceModifier.ToString();
    }

    public static void global_price_modifier(string value)
    {
        Game.GameData.GlobalPriceModifier = float.Parse(value);
    }

    /// <summary>
    /// Appends a timed price modifier to the town's list for one good. It also reveals the good
    /// there by adding it to GoodsInDemand and GoodsProduced, at most once each.
    /// </summary>
    private static void SetTownGoodModifier(string goodID, LocationInfo info, float priceModifier, int duration)
    {
        PriceModifier pModifier = new PriceModifier();
        pModifier.Modifier = priceModifier;
        pModifier.Duration = duration;

        info.GoodPriceModifiers[goodID].Add(pModifier);

        if (!info.GoodsInDemand.Contains(goodID))
        {
            info.GoodsInDemand.Add(goodID);
        }
        if (!info.GoodsProduced.Contains(goodID))
        {
            info.GoodsProduced.Add(goodID);
        }
    }

    /// <summary>
    /// Game.GetGoods expands the first parameter into cargo IDs. Each ID gets the modifier at the
    /// current location, or at every town from Game.GetLocations; that town lookup runs once per
    /// good.
    /// </summary>
    [ScriptFunctionAttribute("goodNameIDOrTag, modifier, duration, (optional) townNameIDOrTag", 3, 4)]
    public static string set_town_good_modifier(List<string> parameters)
    {
        float priceModifier = ToFloat(parameters[1]);
        int duration = ToInt(parameters[2]);

        List<string> goodIDs = Game.GetGoods(parameters[0]);

        foreach (string goodID in goodIDs)
        {
            if (parameters.Count == 3)
            {
                SetTownGoodModifier(goodID, Game.CurrentLocationInfo, priceModifier, duration);
            }
            else
            {
                List<LocationInfo> allInfo = Game.GetLocations(parameters[3]);

                foreach (LocationInfo info in allInfo)
                {
                    SetTownGoodModifier(goodID, info, priceModifier, duration);
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Global version: each matching good gets its own entry in GameData.GoodPriceModifiers,
    /// independent of any town.
    /// </summary>
    [ScriptFunctionAttribute("goodNameIDOrTag, modifier, duration", 3, 3)]
    public static string set_good_modifier(List<string> parameters)
    {
        float priceModifier = ToFloat(parameters[1]);
        int duration = ToInt(parameters[2]);

        List<string> goodIDs = Game.GetGoods(parameters[0]);

        foreach (string goodID in goodIDs)
        {
            PriceModifier pModifier = new PriceModifier();
            pModifier.Modifier = priceModifier;
            pModifier.Duration = duration;

            Game.GameData.GoodPriceModifiers[goodID].Add(pModifier);
        }
        
        return string.Empty;
    }

    /// <summary>
    /// A new PriceModifier is created for each town, so no two towns share one modifier object.
    /// </summary>
    [ScriptFunctionAttribute("modifier, duration, (optional) townNameIDOrTag", 2, 3)]
    public static string set_town_price_modifier(List<string> parameters)
    {
        float priceModifier = ToFloat(parameters[0]);
        int duration = ToInt(parameters[1]);

        if (parameters.Count == 2)
        {
            PriceModifier pModifier = new PriceModifier();
            pModifier.Modifier = priceModifier;
            pModifier.Duration = duration;

            Game.CurrentLocationInfo.TownPriceModifier.Add(pModifier);
        }
        else
        {
            List<LocationInfo> allInfo = Game.GetLocations(parameters[2]);
            foreach (LocationInfo info in allInfo)
            {
                PriceModifier pModifier = new PriceModifier();
                pModifier.Modifier = priceModifier;
                pModifier.Duration = duration;

                info.TownPriceModifier.Add(pModifier);
            }
        }


        return string.Empty;
    }

    /// <summary>
    /// Same shape as set_town_price_modifier, but writes TownBuyPriceModifier.
    /// </summary>
    [ScriptFunctionAttribute("modifier, duration, (optional) townNameIDOrTag", 2, 3, "12/8/15")]
    public static string set_town_buy_price_modifier(List<string> parameters)
    {
        float priceModifier = ToFloat(parameters[0]);
        int duration = ToInt(parameters[1]);

        if (parameters.Count == 2)
        {
            PriceModifier pModifier = new PriceModifier();
            pModifier.Modifier = priceModifier;
            pModifier.Duration = duration;

            Game.CurrentLocationInfo.TownBuyPriceModifier.Add(pModifier);
        }
        else
        {
            List<LocationInfo> allInfo = Game.GetLocations(parameters[2]);
            foreach (LocationInfo info in allInfo)
            {
                PriceModifier pModifier = new PriceModifier();
                pModifier.Modifier = priceModifier;
                pModifier.Duration = duration;

                info.TownBuyPriceModifier.Add(pModifier);
            }
        }


        return string.Empty;
    }

    /// <summary>
    /// Gives health as a fraction of max health, so 30 of 120 gives 0.25. Returns "0" before the
    /// game starts. Reads CurrentUnit.
    /// </summary>
    [ScriptVarAttribute("return current unit health percentage")]
    public static string unit_health()
    {
        if (Game.HasGameStarted)
        {
            return ((float)CurrentUnit.Health / (float)CurrentUnit.MaxHealth).ToString();
        }

        return "0";
    }

    /// <summary>
    /// Returns "9999" before the game starts; afterwards it measures from CurrentUnit.
    /// </summary>
    [ScriptVarAttribute("return distance to wagon")]
    public static string unit_distance_to_wagon()
    {
        if (Game.HasGameStarted)
        {
            return Vector3.Distance(CurrentUnit.transform.position, Wagon.Instance.transform.position).ToString();
        }

        return "9999";
    }

    /// <summary>
    /// Before the game starts, the state is a random number from 0 to 98, since Random.Range
    /// excludes 99.
    /// </summary>
    [ScriptVarAttribute("get and set unit state")]
    public static string unit_state()
    {
        if (Game.HasGameStarted)
        {
            return CurrentUnit.UnitState.ToString();
        }

        return UnityEngine.Random.Range(0, 99).ToString();
    }

    public static void unit_state(string value)
    {
        if (Game.HasGameStarted)
        {
            CurrentUnit.UnitState = ToInt(value);
        }
    }

    /// <summary>
    /// The unit that unit_health, unit_distance_to_wagon, unit_state and kill_unit act on. Once the
    /// game has started, it has to be assigned before any of them runs.
    /// </summary>
    public static Enemy CurrentUnit = null;// will be set from enemy when needs

    [ScriptFunctionAttribute()]
    public static string kill_unit(List<string> parameters)
    {
        if (Game.HasGameStarted)
        {
            CurrentUnit.Die(true);
        }

        return string.Empty;
    }

    [ScriptFunctionAttribute("unitID", 1, 1)]
    public static string unit_name(List<string> parameters)
    {
        return Game.Enemies[parameters[0]]["Name"].GetString(parameters[0]);
    }

    /// <summary>
    /// Falls back from PluralName to Name plus "s", then to the ID plus "s". A unit named Wolf with
    /// no PluralName gives "Wolfs".
    /// </summary>
    [ScriptFunctionAttribute("unitID", 1, 1)]
    public static string unit_plural_name(List<string> parameters)
    {
        JSONNode node = Game.Enemies[parameters[0]];
        return node["PluralName"].GetString(node["Name"].GetString(parameters[0]) + "s");
    }

    /// <summary>
    /// The QuestReward field is evaluated as an expression, converted with ToFloat and rounded. A
    /// non-numeric result throws. unit_quest_count and unit_gold_drop work the same way.
    /// </summary>
    [ScriptFunctionAttribute("unitID", 1, 1, "23/10/15")]
    public static string unit_quest_reward(List<string> parameters)
    {
        return Mathf.RoundToInt(ToFloat(ParseExpressionScript(Game.Enemies[parameters[0]]["QuestReward"]))).ToString();
    }

    [ScriptFunctionAttribute("unitID", 1, 1, "23/10/15")]
    public static string unit_quest_count(List<string> parameters)
    {
        return Mathf.RoundToInt(ToFloat(ParseExpressionScript(Game.Enemies[parameters[0]]["QuestCount"]))).ToString();
    }

    [ScriptFunctionAttribute("unitID", 1, 1, "23/10/15")]
    public static string unit_gold_drop(List<string> parameters)
    {
        return Mathf.RoundToInt(ToFloat(ParseExpressionScript(Game.Enemies[parameters[0]]["GoldDrop"]))).ToString();
    }

    /// <summary>
    /// Uses the same any-tag selection as random_cargo, over Game.Enemies, and returns NULL when
    /// nothing matches.
    /// </summary>
    [ScriptFunctionAttribute("", "return a random unit with one or more tags", 1, -1, "19/8/15")]
    public static string random_unit_with_tag(List<string> parameters)
    {
        List<string> valid = new List<string>();
        foreach (KeyValuePair<string, JSONNode> pair in Game.Enemies)
        {
            foreach (string tag in parameters)
            {
                if (pair.Value["Tags"].ContainsValue(tag))
                {
                    valid.Add(pair.Key);
                    break;
                }
            }
        }

        if (valid.Count > 0)
        {
            return valid[TDMath.Random(valid.Count)];
        }

        return ScriptSystem.NULL;
    }
}
