/*
 * Attribute holding metadata for a script function: a description, an argument text, minimum and
 * maximum argument counts and a date. Each constructor sets only some of these, and the rest keep
 * their initializers; for example, the one-string constructor leaves Arguments empty and both
 * counts at zero.
 */
using UnityEngine;

public class ScriptFunctionAttribute : System.Attribute
{
	public string Description = string.Empty;
	public string Arguments = string.Empty;

	/// <summary>
	/// Both counts stay zero unless a constructor or named argument sets them.
	/// </summary>
	public int MinArguments;
	public int MaxArguments;
	
	public System.DateTime Date = new System.DateTime(1981, 1, 1);

	public ScriptFunctionAttribute() : base()
	{
	}

	public ScriptFunctionAttribute(string desc) : base()
	{
		Description = desc;
	}

	public ScriptFunctionAttribute(string desc, string date) : base()
	{
		Description = desc;
		Date = Utilities.ToDateTime(date);
	}
	public ScriptFunctionAttribute(string arguments, int minArguments, int maxArguments) : base()
	{
		Arguments = arguments;
		MinArguments = minArguments;
		MaxArguments = maxArguments;
	}

	public ScriptFunctionAttribute(string arguments, int minArguments, int maxArguments, string date) : base()
	{
		Arguments = arguments;
		MinArguments = minArguments;
		MaxArguments = maxArguments;
		Date = Utilities.ToDateTime(date);
	}

	/// <summary>
	/// Arguments comes before the description here, the reverse of the two-string constructors.
	/// </summary>
	public ScriptFunctionAttribute(string arguments, string desc, int minArguments, int maxArguments) : base()
	{
		Description = desc;
		Arguments = arguments;
		MinArguments = minArguments;
		MaxArguments = maxArguments;
	}
	public ScriptFunctionAttribute(string arguments, string desc, int minArguments, int maxArguments, string date) : base()
	{
		Description = desc;
		Arguments = arguments;
		MinArguments = minArguments;
		MaxArguments = maxArguments;
		Date = Utilities.ToDateTime(date);
	}
}
