/*
 * Counts Duration down by one per FixedUpdate. When it reaches zero on an object with an Enemy, it
 * runs OnDurationEnd and then kills the enemy. This fires only once, and a start value of zero or
 * less never fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class KillEnemyAfterDuration : MonoBehaviour
{
    public int Duration = 300;
    public List<EventDelegate> OnDurationEnd = new List<EventDelegate>();

    private void FixedUpdate()
    {
        if (Duration > 0)
        {
            Duration--;
            if (Duration == 0)
            {
                // Time to die
                Enemy enemy = gameObject.GetComponent<Enemy>();
                if (enemy != null)
                {
                    EventDelegate.Execute(OnDurationEnd);
                    enemy.Die(true);
                }
            }
        }
    }
}
