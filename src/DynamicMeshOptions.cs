/*
 * Applies a material from the inspector list to the Tango dynamic mesh: the first one at Start,
 * then whichever index OnValueChanged receives.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicMeshOptions : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("List of materials to choose from")]
    public Material[] m_materials;


    //================
    // member methods
    //================
    public void Start()
    {
        TangoAccessor.Instance.TangoDynamicMesh.SetMaterial(m_materials[0]);
    }


    public void OnValueChanged(int i)
    {
        // The index maps straight into m_materials, so the order of the options must match the
        // order of the array.
        TangoAccessor.Instance.TangoDynamicMesh.SetMaterial(m_materials[i]);
    }
}
