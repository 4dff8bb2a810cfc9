/*
 * Moves a child sprite named Tap to the pointer while the left or middle mouse button is held,
 * showing it on press and hiding it on release. Start hides the sprite and finds the NGUI camera
 * for this object's layer. OnGUI then maps the mouse screen position through that camera each
 * call.
 */
using UnityEngine;

/// <summary>
/// Shows an effect when the mouse/screen is clicked
/// </summary>
public class ShowMouseTap : MonoBehaviour
{
    private GameObject tapSprite_;

    private Camera mUICam;   // Copied from UIDragCamera

    public ShowMouseTap()
    {
    }

    private void Start()
    {
        tapSprite_ = base.gameObject.FindChild("Tap");
        if (tapSprite_ != null)
        {
            tapSprite_.SetActive(false);
            mUICam = NGUITools.FindCameraForLayer(gameObject.layer);
        }
    }

    private void OnGUI()
    {
        if (tapSprite_ != null)
        {
            bool show = false;
            // Only buttons 0 and 2 are tracked; the right button is ignored.
            if (Input.GetMouseButtonDown(0) ||
                Input.GetMouseButtonDown(2))
            {
                show = true;
                tapSprite_.SetActive(true);
            }
            if (Input.GetMouseButton(0) ||
                Input.GetMouseButton(2))
            {
                show = true;
            }
            if (Input.GetMouseButtonUp(0) ||
                Input.GetMouseButtonUp(2))
            {
                tapSprite_.SetActive(false);
            }

            if (show)
            {
                // mUICam is only looked up when Tap exists, matching this branch's guard.
                var worldPos = mUICam.ScreenToWorldPoint(Input.mousePosition);
                tapSprite_.transform.position = worldPos;
            }

        }
    }
}
