using UnityEngine;
using System.Collections.Generic;

public class TerrainCollisionManager : MonoBehaviour
{
    /// <summary>
    /// Min head room used to check if the object is inside of the dynamic mesh 
    /// </summary>
    [Tooltip("Min head room used to check if the object is inside of the dynamic mesh")]
    public float kMinHeadroom = 0.2f;
    
    private void Update()
    {
        Dictionary<int, BaseWorldObject> worldObjectList = BaseWorldObject.AllWorldObjects;
        // Runs for every world object each frame. The dictionary must not change during the loop,
        // or enumeration throws.
        foreach (KeyValuePair<int, BaseWorldObject> entry in worldObjectList)
        {
            entry.Value.CheckIfInGround(kMinHeadroom);
        }
    }
}
