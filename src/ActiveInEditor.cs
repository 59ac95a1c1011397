using UnityEngine;

/// <summary>
/// Simple script to only active the object in the editor environment.  Used for debug only UI such as debugButtons
/// </summary>
public class ActiveInEditor : MonoBehaviour 
{
    protected void Awake()
    {
        // Runs only once on Awake, so the object stays hidden in player builds.
        gameObject.SetActive( Application.isEditor );
    }
}
