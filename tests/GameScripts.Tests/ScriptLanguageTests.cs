/*
 * Tests the script interpreter through ScriptSystem's static entry points: RunScript and
 * ParseInstruction for statements, ParseCondition for true/false tests, and ParseExpressionScript
 * for text templates with {code} and [a|b] choices. Every test starts from a fresh
 * PersistentGameData whose current location is "main1", with script globals and macros cleared,
 * because these are static and shared with other classes in the "Game state" collection. Town
 * variables (names with '@') are read back from the current location, and errors are read by
 * capturing standard error.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

/// <summary>
/// The two script languages (TDScript instructions and conditions, TDExpression templates) through
/// ScriptSystem's entry points: assignments, calls and macros, operators, literals, templates, choices
/// and the syntax-error paths.
/// </summary>
[Collection("Game state")]
public class ScriptLanguageTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this constructor resets the static state
	/// before every test.
	/// </summary>
	public ScriptLanguageTests()
	{
		// Invariant culture keeps number text such as "3.5" from depending on the machine's
		// decimal separator.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Game.GameData = new PersistentGameData();
		// Assignments to '@' names land in the current location's variables, so that location must
		// exist and be current first.
		Game.GameData.LocationInfos["main1"] = new LocationInfo { ID = "main1" };
		Game.GameData.CurrentLocation = "main1";
		// Clearing here keeps one test's leftovers out of the next; a GetLoanTier macro left
		// behind would make the unset call in CallsReachFunctionsAndMacros return "2".
		ScriptSystem.ScriptVariables.Clear();
		ScriptSystem.Macros.Clear();
		ScriptSystem.CallingFromExpression = false;
	}

	static string TownVar(string key)
	{
		string value;
		// Null for an absent key lets a test see that a variable was removed rather than set to
		// "false".
		return Game.CurrentLocationInfo.ScriptVariables.TryGetValue(key, out value) ? value : null;
	}

	/// <summary>
	/// Runs an action and gives what it logged to standard error.
	/// </summary>
	static string Logged(Action action)
	{
		// The old writer is restored in finally, so a failing assertion inside the action does not
		// leave later errors captured.
		TextWriter saved = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetError(saved);
		}
		return log.ToString();
	}

	[Fact]
	public void AssignmentsReachTownVariablesGlobalsAndSetters()
	{
		// An unset variable counts as 0 here: two increments give nothing, then 1, then "2".
		Assert.Equal("", ScriptSystem.RunScript("@guild_quest_completed = @guild_quest_completed + 1"));
		ScriptSystem.RunScript("@guild_quest_completed = @guild_quest_completed + 1");
		Assert.Equal("2", TownVar("@guild_quest_completed"));

		ScriptSystem.RunScript("@is_celebrating = true");
		Assert.True(ScriptSystem.ParseCondition("@is_celebrating"));
		// Assigning false removes the town variable instead of storing it.
		ScriptSystem.RunScript("@is_celebrating = false");
		Assert.Null(TownVar("@is_celebrating"));
		Assert.False(ScriptSystem.ParseCondition("@is_celebrating"));
		Assert.True(ScriptSystem.ParseCondition("!@is_celebrating"));

		ScriptSystem.ParseInstruction("showRate = true");
		Assert.True(ScriptSystem.ParseCondition("showRate == true"));
		Assert.Equal("", ScriptSystem.ParseInstruction("showRate = false"));
		// showRate is not kept among the script globals.
		Assert.False(ScriptSystem.ScriptVariables.ContainsKey("showRate"));

		Game.GameData.Gold = 1000;
		// gold reads and writes Game.GameData.Gold: 1000 + 500 gives 1500.
		ScriptSystem.RunScript("gold = gold + 500");
		Assert.Equal(1500, Game.GameData.Gold);
		Assert.Equal("1500", ScriptSystem.ParseInstruction("gold"));

		// ';' separates statements; the script's value is the last one's.
		Assert.Equal("x", ScriptSystem.ParseInstruction("a = 1; b = 2; 'x'"));
		// a and b persist from the previous script: 1 + 2 gives "3".
		Assert.Equal("3", ScriptSystem.ParseInstruction("a + b"));
	}

	[Fact]
	public void CallsReachFunctionsAndMacros()
	{
		Assert.Equal("3 eggs", ScriptSystem.ParseInstruction("format_noun(3, 'egg', 'eggs')"));
		Assert.Equal("1 egg", ScriptSystem.ParseInstruction("format_noun(1, \"egg\", \"eggs\")"));
		Assert.Contains(ScriptSystem.ParseInstruction("rand(3) + 1"), new[] { "1", "2", "3" });

		Game.GameData.Gold = 12000;
		// An unknown call gives ""; once the macro exists, floor(12000 / 5000) = floor(2.4) gives
		// "2".
		Assert.Equal("", ScriptSystem.RunScript("GetLoanTier()"));
		ScriptSystem.RunScript("set_macro('GetLoanTier', 'floor(gold / 5000)')");
		Assert.Equal("2", ScriptSystem.RunScript("GetLoanTier()"));

		// A variable with a getter and a setter is read bare; called, it is ambiguous and logged.
		Assert.Equal("", ScriptSystem.ParseInstruction("gold()"));
	}

	[Fact]
	public void OperatorsFollowCPrecedenceOnStringValues()
	{
		Assert.Equal("7", ScriptSystem.ParseInstruction("1 + 2 * 3"));
		Assert.Equal("9", ScriptSystem.ParseInstruction("(1 + 2) * 3"));
		// Left to right: (2 - 1) - 2 gives -1.
		Assert.Equal("-1", ScriptSystem.ParseInstruction("2 - 1 - 2"));
		// Division is not integer division; floor brings 3.5 down to 3.
		Assert.Equal("3.5", ScriptSystem.ParseInstruction("7 / 2"));
		Assert.Equal("3", ScriptSystem.ParseInstruction("floor(7 / 2)"));
		// Unary minus and % bind tighter than +: -2 + (5 % 10) gives 3.
		Assert.Equal("3", ScriptSystem.ParseInstruction("-2 + 5 % 10"));
		Assert.Equal("true", ScriptSystem.ParseInstruction("1 + 1 == 2 && 3 > 2"));

		Game.GameData.Gold = 50;
		Game.GameData.CurrentDay = 5;
		Assert.False(ScriptSystem.ParseCondition("gold >= 100 && day > 3"));
		Assert.True(ScriptSystem.ParseCondition("gold >= 100 || day > 3"));
		Assert.Equal("Day 5", ScriptSystem.ParseInstruction("'Day ' + day"));
		// An empty condition holds.
		Assert.True(ScriptSystem.ParseCondition(""));
		Assert.False(ScriptSystem.ParseCondition("showRate == true"));

		// The right side of a decided '&&' / '||' does not run.
		ScriptSystem.ParseInstruction("false && set_macro('m', '1')");
		ScriptSystem.ParseInstruction("true || set_macro('m', '1')");
		// Had either right side run, the macro "m" would exist.
		Assert.False(ScriptSystem.Macros.ContainsKey("m"));

		// A function's C# "False" reads as false.
		ScriptSystem.ScriptVariables["finished"] = "True";
		// With finished true, choose_if gives "False", which ! reads as false and turns into
		// "true".
		Assert.Equal("true", ScriptSystem.ParseInstruction("!choose_if(finished, 'False', 'True')"));
	}

	[Fact]
	public void StringLiteralsTakeBothQuotesAndKeepBackslashN()
	{
		// Inside single quotes, \' is a quote and double quotes stay as they are.
		Assert.Equal("It's \"here\"", ScriptSystem.ParseInstruction("'It\\'s \"here\"'"));
		// An instruction keeps \n as two characters; only a template turns it into a newline, as
		// the next line shows.
		Assert.Equal("a\\nb", ScriptSystem.ParseInstruction("\"a\\nb\""));
		Assert.Equal("a\nb", ScriptSystem.ParseExpressionScript("{'a\\nb'}"));
	}

	[Fact]
	public void TemplatesKeepTextAndInsertValues()
	{
		ScriptSystem.ScriptVariables["var_target_location"] = "Riverton";
		ScriptSystem.ScriptVariables["var_target_location_time"] = "3";
		Assert.Equal("Travel to Riverton? (3 days)",
			ScriptSystem.ParseExpressionScript("Travel to {var_target_location}? ({var_target_location_time} days)"));
		Assert.Equal("", ScriptSystem.ParseExpressionScript(""));
		Assert.Equal("0.5", ScriptSystem.ParseExpressionScript("0.5"));
		// Text outside braces, a lone '|' or ']' included, comes back unchanged.
		Assert.Equal("  <p>Bring wheat | a]b", ScriptSystem.ParseExpressionScript("  <p>Bring wheat | a]b"));
		Assert.Equal("Line one\nLine two", ScriptSystem.ParseExpressionScript("Line one\\nLine two"));
		// A '}' inside a quoted string does not close the brace: '}' + 1 gives "}1".
		Assert.Equal("Größe é }1", ScriptSystem.ParseExpressionScript("Größe é {'}' + 1}"));
		Assert.Equal("[ff0000]Riverton[-]", ScriptSystem.ParseExpressionScript("[ff0000]{var_target_location}[-]"));

		Game.GameData.Gold = 1000;
		Assert.Equal("Well done! You have 1500 gold.",
			ScriptSystem.ParseExpressionScript("{gold = gold + 500}Well done! You have {gold} gold."));
		Assert.Equal("", ScriptSystem.RunScript("{@met_bob = true}"));
		Assert.Equal("true", TownVar("@met_bob"));
	}

	[Fact]
	public void ChoicesRunOneAlternative()
	{
		// Choices are random, so ten rounds are run to catch a run that takes more than one
		// alternative.
		for (int i = 0; i < 10; i++)
		{
			Assert.Contains(ScriptSystem.ParseExpressionScript("[Hello|Hi|Greetings], traveller!"),
				new[] { "Hello, traveller!", "Hi, traveller!", "Greetings, traveller!" });

			ScriptSystem.ScriptVariables.Clear();
			ScriptSystem.RunScript("[{a = 1}|{b = 1}|x]");
			// At most one of a and b is set; the third alternative sets neither.
			Assert.True(ScriptSystem.ScriptVariables.Count <= 1);
		}
	}

	[Fact]
	public void SyntaxErrorsAreLoggedAndRunNothing()
	{
		string log = Logged(() => Assert.Equal("", ScriptSystem.ParseInstruction("c = 5 junk")));
		Assert.Contains("Error at: c = 5 junk -- col 7", log);
		// The rejected statement runs nothing, so c stays unset.
		Assert.False(ScriptSystem.ScriptVariables.ContainsKey("c"));

		Assert.False(ScriptSystem.ParseCondition("gold >"));
		Assert.Equal("", ScriptSystem.ParseInstruction("'open"));
		Assert.Equal("", ScriptSystem.ParseInstruction("f(1,"));
		// After the failed scripts, a plain script still evaluates.
		Assert.Equal("2", ScriptSystem.ParseInstruction("1 + 1"));
	}

	[Fact]
	public void TemplateErrorsKeepTheTextBeforeThem()
	{
		// Only the text before the failing brace is returned; " there" is dropped.
		string log = Logged(() => Assert.Equal("Hi ", ScriptSystem.ParseExpressionScript("Hi {1 +} there")));
		Assert.Contains("Error at: Hi {1 +} there", log);
		// The flag is back to false after the failed template.
		Assert.False(ScriptSystem.CallingFromExpression);

		Assert.Equal("a ", ScriptSystem.ParseExpressionScript("a {x"));
		Assert.Equal("a ", ScriptSystem.ParseExpressionScript("a [b|c"));
		Assert.Contains("']' expected", Logged(() => ScriptSystem.ParseExpressionScript("a [b|c")));
	}
}
