/*
 * Runs once at start and turns the explosion 180 degrees about y when that is needed to mirror it
 * against its source unit. The choice depends on three things: how the source faces, which side of
 * the source the explosion lies on, and IsFlipped. When no flip is needed, or there is no Source,
 * the rotation is left as it was.
 */
using UnityEngine;

public class FlipExplosionBasedOnUnit : MonoBehaviour
{
    public Unit Source;
    public bool IsFlipped;

	private void Start()
	{
        if (Source != null)
        {
            Transform t = Source.transform;

            // An unrotated source with IsFlipped false mirrors explosions on its right; e.g. an
            // explosion at x 3 with the source at x 1 is turned.
            if (Mathf.Abs(t.eulerAngles.y) < 10.0f)
            {
                if (transform.position.x < t.position.x)
                {
                    if (IsFlipped)
                    {
                        transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                }
                else
                {
                    if (!IsFlipped)
                    {
                        transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                }
            }
            else
            {
                if (transform.position.x > t.position.x)
                {
                    if (!IsFlipped)
                    {
                        transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                }
                else
                {
                    if (IsFlipped)
                    {
                        transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                }
            }
        }
	}
}
