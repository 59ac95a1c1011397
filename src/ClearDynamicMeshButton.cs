/*
 * Taps play the base feedback, then clear the Tango dynamic mesh.
 */
using UnityEngine;

public class ClearDynamicMeshButton : BaseButton
{
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        TangoAccessor.Instance.TangoDynamicMesh.Clear();
    }
}
