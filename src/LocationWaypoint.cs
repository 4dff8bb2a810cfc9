/*
 * Models the trade-route graph: each waypoint is a Unity component whose Connections lead to
 * neighbouring waypoints, and any waypoint that is neither a port nor a day marker counts as a
 * town. Searches recurse through non-town waypoints and stop at towns. Each call passes itself as
 * `from` so that the next step doesn't go straight back, though only that immediate caller is
 * excluded. A town's LocationDataFile links it to its LocationInfo. CalculateGoodsPriceModifiers
 * uses the distance rings from GetTownsSortedByDistance to set base price modifiers from nearby
 * producers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// One directed edge from the waypoint that owns it to To, with a lock flag and the points along
/// the route.
/// </summary>
[Serializable]
public class ConnectionInfo
{
    public LocationWaypoint To;
    public bool IsLocked;
    public List<Vector3> Route = new List<Vector3>();

    public LocationWaypoint NextTown
    {
        get
        {
            if (To.IsTown)
            {
                return To;
            }
            else
            {
                // For a non-town target, this finds the waypoint that owns this connection by
                // searching every waypoint under Game.TradeRoutes, including inactive ones. That
                // owner is then excluded so the search continues forward. If no owner is found,
                // `from` is null and no neighbour is excluded.
                return To.GetFirstConnectedTown(Game.TradeRoutes.GetComponentsInChildren<LocationWaypoint>(true).FirstOrDefault(wp => wp.Connections.Contains(this)));
            }
        }
    }
}

public class LocationWaypoint : MonoBehaviour
{
    public bool IsTown
    {
        get
        {
            return !IsPort && !IsDayMarker;
        }
    }

    public string ID
    {
        get
        {
            return LocationDataFile;
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public bool IsConnectedToWaypoint(LocationWaypoint waypoint)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (connectionInfo.To == waypoint)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Locks are ignored here. The search follows chains of non-town waypoints but does not pass
    /// through other towns.
    /// </summary>
    public bool IsConnectedToTown(LocationWaypoint waypoint, LocationWaypoint from = null)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (connectionInfo.To == waypoint)
            {
                return true;
            }
            if (!(connectionInfo.To == from))
            {
                if (!connectionInfo.To.IsTown)
                {
                    if (connectionInfo.To.IsConnectedToTown(waypoint, this))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A town adds its ID to KnownTowns, which as a HashSet ignores repeats. A port or day marker
    /// passes the call on to every neighbour except its caller, so marking one waypoint reveals the
    /// towns at the ends of its chains.
    /// </summary>
    public void SetPlayerKnown(LocationWaypoint caller = null)
    {
        if (IsTown)
        {
            Game.GameData.KnownTowns.Add(ID);
        }
        else
        {
            foreach (ConnectionInfo connectionInfo in Connections)
            {
                if (!(connectionInfo.To == caller))
                {
                    connectionInfo.To.SetPlayerKnown(this);
                }
            }
        }
    }

    /// <summary>
    /// A non-town waypoint counts as known once two of its sides are known. The caller always
    /// counts as one side. Called with no caller, a waypoint needs two neighbours that report
    /// known; called from a town, it needs one more.
    /// </summary>
    public bool IsKnownToPlayer(LocationWaypoint caller = null)
    {
        if (IsTown)
        {
            if (Game.GameData.KnownTowns.Contains(ID))
            {
                return true;
            }
        }
        else
        {
            int knownSides = 0;
            if (caller != null)
            {
                knownSides++;
            }
            foreach (ConnectionInfo connectionInfo in Connections)
            {
                if (!(connectionInfo.To == caller))
                {
                    if (connectionInfo.To.IsKnownToPlayer(this))
                    {
                        knownSides++;
                    }
                    if (knownSides == 2)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void RemoveConnection(LocationWaypoint waypoint)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (connectionInfo.To == waypoint)
            {
                Connections.Remove(connectionInfo);
                // Leaving the loop right after the removal is required, since continuing a foreach
                // over a list that was just changed throws.
                break;
            }
        }
    }

    public ConnectionInfo GetConnection(LocationWaypoint waypoint)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (connectionInfo.To == waypoint)
            {
                return connectionInfo;
            }
        }
        // Returns null when no direct connection leads to the waypoint; routes through markers are
        // not considered.
        return null;
    }

    public LocationInfo GetLocationInfo()
    {
        if (IsTown)
        {
            return Game.GetLocationInfo(LocationDataFile);
        }
        // Ports and day markers have no LocationInfo.
        return null;
    }

    /// <summary>
    /// Like IsConnectedToTown, but a locked edge cannot be the last step. Only the edge that
    /// reaches destination is checked for a lock; edges into intermediate waypoints are not.
    /// </summary>
    public bool CanTravelTo(LocationWaypoint destination, LocationWaypoint from = null)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (!(connectionInfo.To == from))
            {
                if (connectionInfo.To == destination && !connectionInfo.IsLocked)
                {
                    return true;
                }
                if (!connectionInfo.To.IsTown)
                {
                    if (connectionInfo.To.CanTravelTo(destination, this))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts travel days by walking GetNextRouteTo step by step and adding one per day marker
    /// entered. For example, town, marker, marker, town gives 1 + 2 = 3. When no route exists, the
    /// first step is null and the result is 1.
    /// </summary>
    public int GetTimeToReach(LocationWaypoint destination, LocationWaypoint from = null)
    {
        int days = 1;
        ConnectionInfo nextRouteTo = GetNextRouteTo(destination);
        while (nextRouteTo != null)
        {
            if (nextRouteTo.To.IsDayMarker)
            {
                days++;
            }
            nextRouteTo = nextRouteTo.To.GetNextRouteTo(destination);
        }
        return days;
    }

    /// <summary>
    /// Returns the first connection, in list order, that either reaches destination directly or
    /// leads through non-town waypoints to it; locks are ignored. Returning null at the destination
    /// is what ends the walk in GetTimeToReach.
    /// </summary>
    public ConnectionInfo GetNextRouteTo(LocationWaypoint destination)
    {
        if (destination == this)
        {
            return null;
        }
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (connectionInfo.To == destination)
            {
                return connectionInfo;
            }
            if (!connectionInfo.To.IsTown)
            {
                if (connectionInfo.To.IsConnectedToTown(destination, this))
                {
                    return connectionInfo;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Depth-first over unlocked connections in list order. It returns the first town found, or
    /// null when none can be reached.
    /// </summary>
    public LocationWaypoint GetFirstConnectedTown(LocationWaypoint from = null)
    {
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (!connectionInfo.IsLocked)
            {
                if (!(connectionInfo.To == from))
                {
                    if (connectionInfo.To.IsTown)
                    {
                        return connectionInfo.To;
                    }
                    LocationWaypoint town = connectionInfo.To.GetFirstConnectedTown(this);
                    if (town != null)
                    {
                        return town;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Collects the towns reachable through non-town chains. Locked edges are skipped unless
    /// includeLockedRoute is true. A town reached along two different chains appears twice.
    /// </summary>
    public List<LocationWaypoint> GetConnectedTowns(bool includeLockedRoute = false, LocationWaypoint from = null)
    {
        List<LocationWaypoint> towns = new List<LocationWaypoint>();
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (includeLockedRoute || !connectionInfo.IsLocked)
            {
                if (!(connectionInfo.To == from))
                {
                    if (connectionInfo.To.IsTown)
                    {
                        towns.Add(connectionInfo.To);
                    }
                    else
                    {
                        foreach (LocationWaypoint item in connectionInfo.To.GetConnectedTowns(includeLockedRoute, this))
                        {
                            if (item.IsTown && item != from)
                            {
                                towns.Add(item);
                            }
                        }
                    }
                }
            }
        }
        return towns;
    }

    /// <summary>
    /// Entry 0 holds the directly connected towns, and entry i holds the towns first reached after
    /// i + 1 town-to-town steps. A distance below 1 gives an empty list, and otherwise there is
    /// always one entry per step.
    /// </summary>
    public List<List<LocationWaypoint>> GetTownsSortedByDistance(int distance, bool includeLockedRoute = false)
    {
        List<List<LocationWaypoint>> townsByDistance = new List<List<LocationWaypoint>>();
        if (distance >= 1)
        {
            List<LocationWaypoint> connectedTowns = GetConnectedTowns(includeLockedRoute, null);
            // Ring 0 is copied, because connectedTowns keeps growing as a list of every town seen
            // and is used to keep later rings free of towns already placed.
            townsByDistance.Add(connectedTowns.ToList<LocationWaypoint>());
            for (int i = 1; i < distance; i++)
            {
                List<LocationWaypoint> townsAtDistance = new List<LocationWaypoint>();
                townsByDistance.Add(townsAtDistance);
                foreach (LocationWaypoint locationWaypoint in townsByDistance[i - 1])
                {
                    foreach (LocationWaypoint item in locationWaypoint.GetConnectedTowns(includeLockedRoute, null))
                    {
                        if (!connectedTowns.Contains(item))
                        {
                            connectedTowns.Add(item);
                            townsAtDistance.Add(item);
                        }
                    }
                }
            }
        }
        return townsByDistance;
    }

    /// <summary>
    /// Must be called on a town, because GetLocationInfo returns null otherwise. Only goods whose
    /// PriceModifier is not above 0 are set, such as the -1 left unset by InitAfterLoad. Values
    /// that are already set are kept.
    /// </summary>
    public void CalculateGoodsPriceModifiers()
    {
        List<List<LocationWaypoint>> townsSortedByDistance = GetTownsSortedByDistance(3, true);
        LocationInfo locationInfo = GetLocationInfo();
        foreach (KeyValuePair<string, GoodInfo> good in locationInfo.GoodInfos)
        {
            if (!(good.Value.PriceModifier > 0f))
            {
                if (good.Value.IsEquipment)
                {
                    good.Value.PriceModifier = 1f;
                }
                else
                {
                    float priceModifier = 1f;
                    bool producedNearby = false;
                    foreach (LocationWaypoint town in townsSortedByDistance[0])
                    {
                        if (town.GetLocationInfo().IsProducing(good.Key))
                        {
                            // Each producing direct neighbour lowers the price by 10 percent, so
                            // two producers give 0.9 * 0.9 = 0.81.
                            priceModifier *= 0.9f;
                            producedNearby = true;
                        }
                    }
                    foreach (LocationWaypoint town in townsSortedByDistance[1])
                    {
                        if (town.GetLocationInfo().IsProducing(good.Key))
                        {
                            // A producer one ring further out leaves the factor unchanged but
                            // still counts as nearby, giving 1 when no direct neighbour produces
                            // the good.
                            priceModifier *= 1f;
                            producedNearby = true;
                        }
                    }
                    if (producedNearby)
                    {
                        good.Value.PriceModifier = priceModifier;
                    }
                    else
                    {
                        // With no producer within two rings, the modifier is 1.15, or 1.1 if any
                        // town in the third ring produces the good.
                        good.Value.PriceModifier = 1.15f;
                        foreach (LocationWaypoint town in townsSortedByDistance[2])
                        {
                            if (town.GetLocationInfo().IsProducing(good.Key))
                            {
                                good.Value.PriceModifier = 1.1f;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public bool IsPort;

    public bool IsDayMarker;
    /// <summary>
    /// Also serves as the waypoint's ID and the key passed to Game.GetLocationInfo.
    /// </summary>
    public string LocationDataFile = string.Empty;
    public string SceneFile = string.Empty;
    /// <summary>
    /// Searches walk these edges in list order, and methods returning one result take the first
    /// match.
    /// </summary>
    public List<ConnectionInfo> Connections = new List<ConnectionInfo>();
    public bool IsKnown = true;
}
