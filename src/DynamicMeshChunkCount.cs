/*
 * Shows the dynamic mesh chunk count against the shutoff threshold. Awake captures the label's
 * authored text as a format string, then Start writes a count of 0 and subscribes to chunk count
 * events, whose TangoDynamicMesh payload supplies the current Meshes count.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicMeshChunkCount : MonoBehaviour
{
    //================
    // public members
    //================
    [Tooltip("Text component that shows the count")]
    public Text m_countlabel;

    private string m_formatString;

    //================
    // member methods
    //================
    private void Awake()
    {
        if (m_countlabel == null)
        {
            m_countlabel = GetComponent<Text>();
        }
        // Must run before any UpdateCount overwrites the text; the authored text supplies {0} for
        // the count and {1} for the threshold, so "{0}/{1}" with 12 chunks and a threshold of 40
        // shows "12/40".
        m_formatString = m_countlabel.text;
    }


    private void Start()
    {
        UpdateCount(0);
        GameplayEventManager.Register(GameplayEventId.TangoDynamicMeshChunkCountChanged, OnChunkCountChanged);
    }


    private void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.TangoDynamicMeshChunkCountChanged, OnChunkCountChanged);
    }


    private void OnChunkCountChanged(object data)
    {
        TangoDynamicMesh tdm = data as TangoDynamicMesh;
        // Events whose payload is not a TangoDynamicMesh are ignored.
        if (tdm != null)
        {
            UpdateCount(tdm.Meshes.Count);
        }
    }


    public void UpdateCount(int current)
    {
        // update central text
        m_countlabel.text = string.Format(m_formatString, current, TangoAccessor.Instance.m_dynamicMeshShutoffChunkThreshold);
    }
}
