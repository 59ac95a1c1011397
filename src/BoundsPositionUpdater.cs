using UnityEngine;

public class BoundsPositionUpdater : MonoBehaviour
{
	protected void Update ()
	{
		RaycastHit hitInfo;

		// Casts along the object's local down axis every frame and snaps onto the first terrain or
		// world bounds surface below.
		bool hitGround = Physics.Raycast(
											transform.position,						//Where the ray starts.
											-transform.up,							//The direction of the ray.
											out hitInfo,							//Output.
											Mathf.Infinity,							//Max distance to cast.
											Utils.kTerrainAndWorldBoundsLayerMask );			//What to hit.
		
		//Make sure the distance isn't too small.  Otherwise collision math done in the bounds object placer might get messed up.
		if ( hitGround == true && hitInfo.distance > 0.025f )
		{
			transform.position = hitInfo.point;
		}
	}
}
