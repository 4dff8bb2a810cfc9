using UnityEngine;

/// <summary>
/// Lays out the NGUI tables under its object again, and resets its scroll view, at its next Update
/// after HasUpdated is cleared, once the widgets changed in the meantime have their sizes.
/// </summary>
public class UpdateUILayout : MonoBehaviour
{
	public bool HasUpdated = true;

	void Update()
	{
		if (!HasUpdated)
		{
			HasUpdated = true;
			if (GetComponent<UIScrollView>() != null)
			{
				gameObject.RepositionScrollViewContent();
			}
			else
			{
				gameObject.RepositionAllNGUITables();
			}
		}
	}
}
