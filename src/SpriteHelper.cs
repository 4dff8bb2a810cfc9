using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Draw order of sprites from their ground position: the lower on screen, the more in front.
/// </summary>
public static class SpriteHelper
{
    /// <summary>
    /// Sorting orders per world unit of height.
    /// </summary>
    const float OrdersPerUnit = 100f;

    static ConditionalWeakTable<GameObject, StrongBox<int>> offsets_ = new ConditionalWeakTable<GameObject, StrongBox<int>>();

    /// <summary>
    /// Sets an amount that SortByPosition adds to the object's sorting order.
    /// </summary>
    public static GameObject Offset(this GameObject gameObject, int amount)
    {
        offsets_.AddOrUpdate(gameObject, new StrongBox<int>(amount));
        return gameObject;
    }

    public static void SortByPosition(this Renderer renderer)
    {
        SortByPosition(renderer, renderer.transform.position);
    }

    /// <summary>
    /// Sorts by the given ground position, e.g. the point below a unit in the air.
    /// </summary>
    public static void SortByPosition(Renderer renderer, Vector3 groundPosition)
    {
        StrongBox<int> offset;
        offsets_.TryGetValue(renderer.gameObject, out offset);
        renderer.sortingOrder = Mathf.RoundToInt(-groundPosition.y * OrdersPerUnit) + (offset != null ? offset.Value : 0);
    }
}
