/*
 * Extends the Tango dynamic mesh with material helpers and a chunk-change notification.
 */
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
        // Each batched chunk has its own renderer, so the targeting position is set on every
        // chunk's material.
        foreach (KeyValuePair<Tango3DReconstruction.GridIndex, MeshBatcher> entry in m_batchedMeshes)
        {
            entry.Value.m_renderer.material.SetVector("_TargetingPosition", worldPos);
        }
    }

    /// <summary>
    /// Tells listeners that the number of mesh chunks changed
    /// </summary>
    public override void OnTango3DReconstructionGridIndicesDirty(List<Tango3DReconstruction.GridIndex> gridIndexList)
    {
        base.OnTango3DReconstructionGridIndicesDirty(gridIndexList);
        // Dispatched after the base has processed the dirty grid indices, so listeners see the
        // updated chunks.
        GameplayEventManager.Dispatch(GameplayEventId.TangoDynamicMeshChunkCountChanged, this);
    }
}
