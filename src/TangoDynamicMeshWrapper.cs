using UnityEngine;
using System.Collections.Generic;
using Tango;

public class TangoDynamicMeshWrapper : TangoDynamicMesh
{
    public void SetMaterial(Material mat)
    {
        Utils.SetMaterial(gameObject, mat);
    }

    public void UpdateTargetingPositionPoint(Vector3 worldPos)
    {
        foreach (KeyValuePair<Tango3DReconstruction.GridIndex, MeshBatcher> entry in m_batchedMeshes)
        {
            entry.Value.m_renderer.material.SetVector("_TargetingPosition", worldPos);
        }
    }
}
