/// <summary>
/// Marks a ScriptSystem getter that scripts read as a variable, with what it means and when it
/// was added; the script counterpart of a function's ScriptFunctionAttribute.
/// </summary>
public class ScriptVarAttribute : System.Attribute
{
	public string Description = string.Empty;

	public System.DateTime Date = new System.DateTime(1981, 1, 1);

	public ScriptVarAttribute() : base()
	{
	}

	public ScriptVarAttribute(string desc) : base()
	{
		Description = desc;
	}

	public ScriptVarAttribute(string desc, string date) : base()
	{
		Description = desc;
		Date = Utilities.ToDateTime(date);
	}
}
