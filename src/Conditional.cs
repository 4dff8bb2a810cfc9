using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows its object only while the script condition holds: it joins the screen manager's
/// Conditionals, which ScreenManager.UpdateConditionals evaluates, and leaves them when destroyed.
/// </summary>
public class Conditional : MonoBehaviour
{
	public string Condition = string.Empty;

	List<Conditional> conditionals_;

	void Awake()
	{
		conditionals_ = ScreenManager.Current.Conditionals;
		conditionals_.Add(this);
	}

	void OnDestroy()
	{
		conditionals_.Remove(this);
	}
}
