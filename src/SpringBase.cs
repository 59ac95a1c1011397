using UnityEngine;

/// <summary>
/// Spring toy base: a world object that carries another world object on top of its spring.
/// </summary>
public class SpringBase : BaseWorldObject
{
    [Tooltip("World object carried on top of the spring; if left empty, the first world object found under this one is used")]
    public BaseWorldObject m_attachedWorldObj;

    protected override void Awake()
    {
        base.Awake();

        if (m_attachedWorldObj == null)
        {
            BaseWorldObject[] childWorldObjs = GetComponentsInChildren<BaseWorldObject>(true);
            for (int i = 0, length = childWorldObjs.Length; i < length; ++i)
            {
                if (childWorldObjs[i] != this)
                {
                    m_attachedWorldObj = childWorldObjs[i];
                    break;
                }
            }
        }

        if (m_attachedWorldObj == null)
        {
            // Without a separate top object the spring carries itself.
            m_attachedWorldObj = this;
        }
    }
}
