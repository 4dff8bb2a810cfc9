using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A waypoint in the maze of waypoints for multifarious moving things.
/// </summary>
public class Waypoint : MonoBehaviour
{
    // A list of waypoints this one is connected to.
    public List<Waypoint> ConnectedTo = new List<Waypoint>();

    public Waypoint()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public bool IsConnectedTo(Waypoint waypoint)
    {
        return ConnectedTo.Contains(waypoint);
    }

    /// <summary>
    /// Removes our connection to the other waypoint
    /// </summary>
    /// <param name="waypoint"></param>
    public void RemoveConnection(Waypoint waypoint)
    {
        ConnectedTo.Remove(waypoint);
    }
}
