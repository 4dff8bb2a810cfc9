using UnityEngine;


/// <summary>
/// Makes the player look a little more "straining" when moving fast.
/// </summary>
public class Spinning : MonoBehaviour
{
    private Vector3 lastPos_;

    public Spinning()
    {
    }

    void Start()
    {
        lastPos_ = transform.position;
    }

    void Update()
    {
        var move = transform.position - lastPos_;

        lastPos_ = transform.position;
        float z = 100.0f * Mathf.Max(Mathf.Abs(move.x), Mathf.Abs(move.y));
        transform.Rotate(new Vector3(0, 0, z));
    }
}
