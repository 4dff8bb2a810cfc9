/*
 * Builds a GUIManager over this GameObject's hierarchy once, in Awake, for subclasses to query.
 */
using UnityEngine;

public class GUIManagerComponent : MonoBehaviour
{
    protected GUIManager uiManager_ = null;
    virtual public void Awake()
    {
        if (uiManager_ == null)
        {
            uiManager_ = new GUIManager(this.gameObject);
        }
    }
}
