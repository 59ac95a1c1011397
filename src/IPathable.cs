using UnityEngine;

/// <summary>
/// Implemented by world objects that offer a path for ground actors to follow (e.g. into a house or up a pyramid).
/// </summary>
public interface IPathable
{
    /// <summary>
    /// Gets the waypoints of the path in order.
    /// </summary>
    Transform[] GetPath();

    /// <summary>
    /// Whether or not the given follower may start following the path now.
    /// </summary>
    /// <param name="pathFollower">Object that wants to follow the path.</param>
    bool CanPath(GameObject pathFollower);

    /// <summary>
    /// Whether or not a follower may leave the path before completing it.
    /// </summary>
    bool CanBreakAway();

    /// <summary>
    /// Called when a follower starts following the path.
    /// </summary>
    /// <param name="pathFollower">Object following the path.</param>
    void OnPathStart(GameObject pathFollower);

    /// <summary>
    /// Called when a follower reaches the end of the path.
    /// </summary>
    /// <param name="pathFollower">Object following the path.</param>
    void OnPathCompleted(GameObject pathFollower);

    /// <summary>
    /// Called when a follower leaves the path.
    /// </summary>
    /// <param name="pathFollower">Object following the path.</param>
    void OnLeavePath(GameObject pathFollower);
}
