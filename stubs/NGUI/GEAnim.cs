// Stand-in for GEAnim, the GUI-animation add-on for NGUI: moving in shows the object at its original place and
// moving out hides it. The animations themselves are not played; both take effect at once.
using UnityEngine;

public class GEAnim : MonoBehaviour
{
    private Vector3 originalPosition_;
    private bool hasOriginal_;

    /// <summary>
    /// Records the place the object moves in to.
    /// </summary>
    public void InitOriginalSettings()
    {
        originalPosition_ = transform.localPosition;
        hasOriginal_ = true;
    }

    /// <summary>
    /// Shows the object at its original place.
    /// </summary>
    public void MoveIn()
    {
        if (hasOriginal_)
        {
            transform.localPosition = originalPosition_;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the object.
    /// </summary>
    public void MoveOut()
    {
        gameObject.SetActive(false);
    }
}
