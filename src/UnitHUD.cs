using UnityEngine;

/// <summary>
/// A GUI widget that follows a world object, sized by how far the camera is. It goes when its
/// target is destroyed.
/// </summary>
public class UnitHUD : MonoBehaviour
{
	/// <summary>
	/// The camera distance at which a HUD has its own size.
	/// </summary>
	public static float StartingCameraZ = 20f;

	public Transform target;
	public Vector3 Offset;
	public float Scale = 1f;

	void LateUpdate()
	{
		if (target == null)
		{
			Destroy(gameObject);
			return;
		}
		Vector3 position = target.position + Offset;
		transform.position = NGUIExtension.WorldToGUIPosition(position);
		float distance = Mathf.Abs(Camera.main.transform.position.z - position.z);
		transform.localScale = Vector3.one * (Scale * StartingCameraZ / distance);
	}
}
