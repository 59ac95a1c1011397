/*
 * Holds the bridge it belongs to, set by Bridge.Init, and when destroyed tells that bridge to
 * destroy itself and both ends.
 */
using UnityEngine;

public class BridgeEnd : BaseWorldObject
{
    private Bridge m_parent;

    public Bridge Parent
    {
        get { return m_parent; }
    }

    public void Init(Bridge parent)
    {
        m_parent = parent;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (m_parent != null)
        {
            m_parent.BridgeEndDestroyed();
        }
    }
}
