/*
 * On tap, casts a ray from the main camera along its forward axis. If it hits a world object that
 * can be both manipulated and deleted, the delete effect is spawned at that object's position and
 * the object is deleted.
 */
using UnityEngine;

public class DeleteButton : BaseButton
{
    /// <summary>
    /// The particle system to spawn at the position of the deleted world object
    /// </summary>
    [Tooltip("The particle system to spawn at the position of the deleted world object")]
    public GameObject m_deleteVFXPrefab;

    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);

        RaycastHit raycastHit;
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        if (Physics.Raycast(ray, out raycastHit, float.MaxValue, Utils.kAllButWaterLayerMask))
        {
            // Searches parents so a hit on a child collider still finds its owning world object.
            BaseWorldObject worldObject = raycastHit.collider.GetComponentInParent<BaseWorldObject>();
            if (worldObject != null && worldObject.m_canBeManipulated && worldObject.m_canBeDeleted)
            {
                GameObject particleParent = Instantiate(m_deleteVFXPrefab, worldObject.transform.position, Quaternion.identity);
                // Gives the effect the object's world-space scale, so it matches the size of what
                // was deleted.
                particleParent.transform.localScale = worldObject.transform.lossyScale;

                Utils.DeleteWorldObject(worldObject, true);
            }
        }
    }
}
