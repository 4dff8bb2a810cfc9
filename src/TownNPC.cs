using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Very basic AI class for a bouncy NPC who moves between Waypoints
/// </summary>
public class TownNPC : MonoBehaviour
{
    static private GameObject npcRoot_;  

    // Pathing and movement
    public Waypoint CurrentWaypoint;
    public Transform Character;
    private SpriteRenderer ImageSprite;
    private SpriteRenderer Shadow;
    public Vector3 Position;
    public Vector3 Destination;
    public float Elevation;
    public float UpVelocity;
    public Vector3 KnockBack;
    [Range(-1, 2)]
    public float MaxSpeed = -1;
    public float BounceVelocity = 0.015f;
    public float Gravity = 0.001f;

    // State
    public enum States
    {
        Spawning,
        Stationary,
        Moving,
        Attacking,
        Knockback,
        Dying,
        Dead,
    };
    public States CurrentState;
    public int CoolDown;
    [Range(-1, 10)]
    public int LocationStateToAppear; // Spawns when Location state == this value.
    public bool HideWhenNotInUsed;
    public float Acceleration;

    public JSONClass Data; // The NPC is a "live" node not a copy
    public GameObject SpeechBubble;
    public JSONNode SpeechData;

    public TownNPC()
    {
    }

    static public Transform NPCRoot
    {
        get
        {
            if (npcRoot_ == null)
            {
                npcRoot_ = new GameObject("NPCRoot");
            }
            return npcRoot_.transform;
        }
    }

    /// <summary>
    /// Create an NPC at the Waypoint with the given data.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="waypoint"></param>
    /// <returns></returns>
    static public GameObject Spawn(string name, Waypoint waypoint, JSONClass data = null)
    {
        var res = Utilities.CreateFromPrefab("Characters/" + name, new Vector3(0, 0, 0));
        res.transform.parent = NPCRoot;
        TownNPC npc = res.AddComponent<TownNPC>();
        npc.SetWaypoint(waypoint);
        if (data != null )
        {
            npc.Data = data;
            npc.UpdateSpeech(false);
        }

        return res;
    }

    public string ID
    {
        get
        {
            return Data.ID;
        }
    }

    /// <summary>
    /// Look up the Speech and store it in SpeechData and create/destroy
    /// a speech marker if necessary
    /// </summary>
    public void UpdateSpeech(bool continueFromLast = false)
    {
        // Bad: the NPC JSONNode data doesn't have an ID
        //  thus we need to use the legacy speak method
        if (Data == null)
        {
            return;
        }

        // Ugliness due to legacy method of speaking, which just uses the shopID
        //  instead of the current NPC ID.
        ScriptSystem.CurrentNPC = this.ID;

        //Remove the speech marker if it exists
        if (SpeechBubble != null)
        {
            GameObject.Destroy(SpeechBubble);
            SpeechBubble = null;
        }

        // Could use the Ext methods, but this is more legible.  I *think*.
        List<JSONNode> speech = new List<JSONNode>();
        if (continueFromLast)
        {
            // First, add all the speech *after* the last Speech's node
            bool found = false;
            foreach (var dialog in Data["Dialog"].AsArray)
            {
                if (found)
                {
                    speech.Add(dialog);
                }
                else if (dialog == SpeechData)
                {
                    found = true;
                }
            }
            // Next, add all the speech till we reach the last Speech's node
            foreach (var dialog in Data["Dialog"].AsArray)
            {
                if (dialog != SpeechData)
                {
                    speech.Add(dialog);
                }
                else
                {
                    speech.Add(dialog);
                    break;
                }
            }
        }
        else
        {
            // Reset from the beginning
            foreach (var dialog in Data["Dialog"].AsArray)
            {
                speech.Add(dialog);
            }
        }

        //Now see what speech the Player qualifies for
        SpeechData = null;
        foreach (var say in speech)
        {
            if (ScriptSystem.ParseCondition(say["Condition"]))
            {
                if (say.Contains("StartQuest"))
                {
                    // PC can't already have the Quest
                    if (Player.GetCurrentQuest(say["StartQuest"].Value) == null)
                    {
                        SpeechData = say;
                        break;
                    }
                }
                else if (say.Contains("EndQuest"))
                {
				    if (Player.GetCurrentQuest(say["EndQuest"].Value) != null)
                    {
					    SpeechData = say;
					    break;
				    }
                }
                else
                {
				    SpeechData = say;
				    break;
			    }
            }
        }

        // If we've found some Speech, create a bouncing icon above this NPC's head
        if (SpeechData != null)
        {
            if (SpeechData.Contains("SpeechMarker"))
            {
                SpeechBubble = Utilities.CreateFromPrefab(gameObject, "prefabs/" + SpeechData["SpeechMarker"].Value, new Vector3(0, 0, 0));

            }
            else if (SpeechData.Contains("StartQuest") || SpeechData.Contains("EndQuest") || SpeechData.Contains("OnTransferGoodsScript"))
            {
                SpeechBubble = Utilities.CreateFromPrefab(gameObject, "prefabs/NPCQuest", new Vector3(0, 0, 0));
            }
            else
            {
                SpeechBubble = Utilities.CreateFromPrefab(gameObject, "prefabs/NPCSpeech", new Vector3(0, 0, 0));
            }
        }
    }

    /// <summary>
    /// Pick the next Waypoint to move to
    /// </summary>
    private void ChooseNextDestination()
    {
        if (CurrentWaypoint != null)
        {
            if (CurrentWaypoint.ConnectedTo.Count > 0)
            {
                CurrentWaypoint = CurrentWaypoint.ConnectedTo[UnityEngine.Random.Range(0, CurrentWaypoint.ConnectedTo.Count)];
            }
            Destination = CurrentWaypoint.transform.position;
        }
    }

    public void SetWaypoint(Waypoint waypoint)
    {
        var newPos = waypoint.transform.position;
        if (waypoint.ConnectedTo.Count > 0)
        {
            newPos += (waypoint.ConnectedTo[TDMath.Random(waypoint.ConnectedTo.Count)].transform.position - newPos) * UnityEngine.Random.Range(0f, 0.1f);
        }
        transform.position = newPos;
        Position = newPos;
        CurrentWaypoint = waypoint;
        this.ChooseNextDestination();
    }

    private void Start()
    {
        if (this.MaxSpeed < 0)
        {
            this.MaxSpeed = UnityEngine.Random.Range(0.017f, 0.03f);
        }

        CurrentState = States.Spawning;

        Character = gameObject.transform.FindChild("Character");
        ImageSprite = Character.GetComponent<SpriteRenderer>();

        Position = gameObject.transform.position;
        Elevation = 0.0f;
        Elevation = UpVelocity = UnityEngine.Random.Range(0.0f, 0.03f);
        KnockBack = Vector3.zero;

        var shadow = gameObject.transform.FindChild("Shadow");
        if (shadow != null)
        {
            Shadow = shadow.GetComponent<SpriteRenderer>();
        }

        // If waypoint is not set, see if we can light from one on stage
        if (CurrentWaypoint == null)
        {
            Waypoint waypoint = UnityEngine.Object.FindObjectOfType<Waypoint>();
            if (waypoint != null)
            {
                SetWaypoint(waypoint);
            }
        }
    }

    void FixedUpdate()
    {
        if (Game.IsPaused)
        {
            return;
        }

        switch (CurrentState)
        {
            case States.Stationary:
                // See if our bouncing speech marker should go away
                if (SpeechBubble != null)
                {
                    GameObject.Destroy(SpeechBubble);
                    SpeechBubble = null;
                }
                break;

            case States.Spawning:
                ImageSprite.color = new Color(1, 1, 1, ImageSprite.color.a + 0.05f);
                if (ImageSprite.color.a >= 1.0f)
                {
                    CurrentState = States.Moving;
                }
                break;

            case States.Moving:
                if (ImageSprite.color.a <= 1.0f)
                {
                    ImageSprite.color = new Color(1, 1, 1, 1.0f);
                }
                if (MaxSpeed > 0.0f)
                {
                    Vector3 Movement = Destination - Position;
                    float distance = Movement.magnitude;
                    if (distance > 0.5f)
                    {
                        Position += (Movement * (this.MaxSpeed / distance));
                        if (Elevation == 0) //if npc is jumped, do not jump again unless it has been landed
                        {
                            UpVelocity += BounceVelocity;
                        }
                    }
                    else
                    {
                        ChooseNextDestination();
                    }
                }
                break;

            case States.Attacking:
                CoolDown--;
                if (CoolDown <= 0)
                {
                    CurrentState = States.Moving;
                }
                break;

            case States.Knockback:
                Position += KnockBack;
                Character.rotation = UnityEngine.Quaternion.Euler(Character.rotation.eulerAngles + new Vector3(0, 0, 2.1f));
                if (Elevation == 0)
                {
                    KnockBack = Vector3.zero;
                    CurrentState = States.Moving;
                    Character.rotation = Quaternion.identity;
                }
                break;

            case States.Dying:
                ImageSprite.color = new Color(1, 1, 1, ImageSprite.color.a - 0.05f);
                if (ImageSprite.color.a <= 0.0f)
                {
                    GameObject.Destroy(gameObject);
                }
                return;
        }
        Elevation += UpVelocity;
        UpVelocity -= Gravity;
        if (Elevation < 0)
        {
            UpVelocity = 0;
            Elevation = 0;
        }

        gameObject.transform.position = new Vector3(Position.x, Position.y + Elevation, Position.z);

        if (MaxSpeed>0)
        {
            // Turn left/right if we're facing a new way
            if (Destination.x > transform.position.x + 0.01f)
            {
                transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            }
            else if (Destination.x < transform.position.x - 0.01f)
            {
                transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }


        // Sort the sprites
        SpriteHelper.SortByPosition(ImageSprite);

        if (Shadow)
        {
            Shadow.transform.localPosition = new Vector3(0, -Elevation, 0);
            Shadow.sortingOrder = ImageSprite.sortingOrder - 1;
        }

        if (SpeechBubble)
        {
            SpeechBubble.GetComponentInChildren<SpriteRenderer>().sortingOrder = ImageSprite.sortingOrder;
        }
    }

};
