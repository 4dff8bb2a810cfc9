/// <summary>
/// Marks a field whose JSON value is an expression: Utilities.PopulateFromJson stores what
/// ScriptSystem.ParseExpressionScript makes of it.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class PopulateFromScriptAttribute : System.Attribute
{
}
