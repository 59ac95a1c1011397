using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the waypoints of a path as its child transforms, in sibling order. Moving or scaling the container moves or
/// scales the whole path (the final rocket flight path is fitted to the room this way).
/// </summary>
public class PathContainer : MonoBehaviour
{
    /// <summary>
    /// Gets the world positions of the waypoints in order.
    /// </summary>
    /// <returns>One world position per child transform.</returns>
    public Vector3[] GetPath()
    {
        List<Vector3> path = new List<Vector3>();
        foreach (Transform waypoint in transform)
        {
            path.Add(waypoint.position);
        }

        return path.ToArray();
    }
}
