using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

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
            int num = 0;
            if (caller != null)
            {
                num++;
            }
            foreach (ConnectionInfo connectionInfo in Connections)
            {
                if (!(connectionInfo.To == caller))
                {
                    if (connectionInfo.To.IsKnownToPlayer(this))
                    {
                        num++;
                    }
                    if (num == 2)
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
        return null;
    }

    public LocationInfo GetLocationInfo()
    {
        if (IsTown)
        {
            return Game.GetLocationInfo(LocationDataFile);
        }
        return null;
    }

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

    public int GetTimeToReach(LocationWaypoint destination, LocationWaypoint from = null)
    {
        int num = 1;
        ConnectionInfo nextRouteTo = GetNextRouteTo(destination);
        while (nextRouteTo != null)
        {
            if (nextRouteTo.To.IsDayMarker)
            {
                num++;
            }
            nextRouteTo = nextRouteTo.To.GetNextRouteTo(destination);
        }
        return num;
    }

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

    public List<LocationWaypoint> GetConnectedTowns(bool includeLockedRoute = false, LocationWaypoint from = null)
    {
        List<LocationWaypoint> list = new List<LocationWaypoint>();
        foreach (ConnectionInfo connectionInfo in Connections)
        {
            if (includeLockedRoute || !connectionInfo.IsLocked)
            {
                if (!(connectionInfo.To == from))
                {
                    if (connectionInfo.To.IsTown)
                    {
                        list.Add(connectionInfo.To);
                    }
                    else
                    {
                        foreach (LocationWaypoint item in connectionInfo.To.GetConnectedTowns(includeLockedRoute, this))
                        {
                            if (item.IsTown && item != from)
                            {
                                list.Add(item);
                            }
                        }
                    }
                }
            }
        }
        return list;
    }

    public List<List<LocationWaypoint>> GetTownsSortedByDistance(int distance, bool includeLockedRoute = false)
    {
        List<List<LocationWaypoint>> list = new List<List<LocationWaypoint>>();
        if (distance >= 1)
        {
            List<LocationWaypoint> connectedTowns = GetConnectedTowns(includeLockedRoute, null);
            list.Add(connectedTowns.ToList<LocationWaypoint>());
            for (int i = 1; i < distance; i++)
            {
                List<LocationWaypoint> list2 = new List<LocationWaypoint>();
                list.Add(list2);
                foreach (LocationWaypoint locationWaypoint in list[i - 1])
                {
                    foreach (LocationWaypoint item in locationWaypoint.GetConnectedTowns(includeLockedRoute, null))
                    {
                        if (!connectedTowns.Contains(item))
                        {
                            connectedTowns.Add(item);
                            list2.Add(item);
                        }
                    }
                }
            }
        }
        return list;
    }

    public void CalculateGoodsPriceModifiers()
    {
        List<List<LocationWaypoint>> townsSortedByDistance = GetTownsSortedByDistance(3, true);
        LocationInfo locationInfo = GetLocationInfo();
        foreach (KeyValuePair<string, GoodInfo> keyValuePair in locationInfo.GoodInfos)
        {
            if (!(keyValuePair.Value.PriceModifier > 0f))
            {
                if (keyValuePair.Value.IsEquipment)
                {
                    keyValuePair.Value.PriceModifier = 1f;
                }
                else
                {
                    float num = 1f;
                    bool flag = false;
                    foreach (LocationWaypoint locationWaypoint in townsSortedByDistance[0])
                    {
                        LocationInfo locationInfo2 = locationWaypoint.GetLocationInfo();
                        if (locationInfo2.IsProducing(keyValuePair.Key))
                        {
                            num *= 0.9f;
                            flag = true;
                        }
                    }
                    foreach (LocationWaypoint locationWaypoint2 in townsSortedByDistance[1])
                    {
                        LocationInfo locationInfo3 = locationWaypoint2.GetLocationInfo();
                        if (locationInfo3.IsProducing(keyValuePair.Key))
                        {
                            num *= 1f;
                            flag = true;
                        }
                    }
                    if (flag)
                    {
                        keyValuePair.Value.PriceModifier = num;
                    }
                    else
                    {
                        keyValuePair.Value.PriceModifier = 1.15f;
                        foreach (LocationWaypoint locationWaypoint3 in townsSortedByDistance[2])
                        {
                            LocationInfo locationInfo4 = locationWaypoint3.GetLocationInfo();
                            if (locationInfo4.IsProducing(keyValuePair.Key))
                            {
                                keyValuePair.Value.PriceModifier = 1.1f;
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
    public string LocationDataFile = string.Empty;
    public string SceneFile = string.Empty;
    public List<ConnectionInfo> Connections = new List<ConnectionInfo>();
    public bool IsKnown = true;
}
