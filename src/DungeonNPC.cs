/*
 * Makes a background character wander left and right along its starting row, hopping as it walks.
 * Start fixes a speed, finds the Character sprite and optional Shadow, and picks a destination.
 * Each FixedUpdate steps toward the destination and applies gravity to a separate elevation value.
 * It then writes the combined position, turns the sprite to face its heading, and keeps the shadow
 * beneath it.
 */
using UnityEngine;

public class DungeonNPC : MonoBehaviour
{
    public enum States
    {
        Spawning,
        Stationary,
        Moving,
        Attacking,
        Knockback,
        Dying,
        Dead
    }

    public Transform Character;

    private SpriteRenderer ImageSprite;
    private SpriteRenderer Shadow;

    private Vector3 position_;
    private Vector3 destination_;

    [Range(-1, 20)]
    public float MaxSpeed = -1;

    public float Acceleration;

    public float Elevation;
    public float UpVelocity;
    public float BounceVelocity = 1.2f;
    public float Gravity = 0.08f;

    private void ChooseNextDestination()
    {
        // Random.Range on ints excludes the upper bound, so x lands between -20 and 11999 after
        // the +4000 shift; y stays on the current row.
        destination_ = new Vector3(Random.Range(-4020, 8000) + 4000, position_.y, 0);
    }

    void Start()
    {
        // A negative MaxSpeed asks for a random one: 0.02 to 0.04 scaled by 80 gives 1.6 to 3.2
        // units per fixed step.
        if (MaxSpeed < 0)
        {
            MaxSpeed = Random.Range(0.02f, 0.04f);
            MaxSpeed *= 80;     // adjust for updated fps of FixedUpdate
        }

        Character = gameObject.transform.FindChild("Character");
        ImageSprite = Character.GetComponent<SpriteRenderer>();
        position_ = gameObject.transform.localPosition;

        Elevation = 0;
        Elevation = UpVelocity = Random.Range(0.0f, 0.03f) * 80;

        Transform shadow = gameObject.transform.FindChild("Shadow");
        if (shadow != null)
        {
            Shadow = shadow.GetComponent<SpriteRenderer>();
        }

        ChooseNextDestination();
    }

    void FixedUpdate()
    {
        if (Game.IsPaused)
        {
            return;
        }

        if (ImageSprite.color.a <= 1.0f)
        {
            ImageSprite.color = new Color(1, 1, 1, 1);
        }

        // walk to destination //
        if (MaxSpeed > 0)
        {
            Vector3 change = destination_ - position_;
            float distance = change.magnitude;

            // not yet arrived at destination //
            if (distance > 10)
            {
                position_ += change * (MaxSpeed / distance);

                // bounce if not in air //
                if (Elevation == 0)
                {
                    UpVelocity += BounceVelocity;
                }
            }
            else
            {
                ChooseNextDestination();
            }
        }

        // handle gravity //
        Elevation += UpVelocity;
        UpVelocity -= Gravity;

        // bottom of jump - cancel velocity and stop sprite from sinking into ground //
        if (Elevation < 0)
        {
            UpVelocity = 0;
            Elevation = 0;
        }

        // update walk/jump //
        float scaleY = gameObject.transform.localScale.y;
        gameObject.transform.localPosition = new Vector3(position_.x, position_.y + Elevation, position_.z);
        
        // face destination //
        if (destination_.x > this.transform.localPosition.x + 0.01f)
        {
            // Turning 180 degrees about y mirrors the sprite to face right. The 0.01 margin stops
            // flipping when the destination x is almost equal to the current x.
            this.transform.eulerAngles = new Vector3(0, 180, 0);
        }
        else if (destination_.x < this.transform.localPosition.x - 0.01f)
        {
            this.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        
        // sort //
        ImageSprite.SortByPosition();

        // update shadow //
        if (Shadow)
        {
            // The shadow is a child, so its offset is divided by the vertical scale to cancel the
            // elevation in world units and keep it on the ground. It is drawn one sorting step
            // under the sprite.
            Shadow.transform.localPosition = new Vector3(0, -Elevation / scaleY, 0);
            Shadow.sortingOrder = ImageSprite.sortingOrder - 1;
        }
    }
}
