using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Game controller for the context menu overlay. This menu is called up when the player taps on a world object
/// that can be manipulated, and the game is not in ring mode.
/// </summary>
public class ContextMenu : MonoBehaviour
{
    [Tooltip("The set of context menu entries that are available for all world objects")]
    public GameObject[] m_defaultMenuEntries;

    [Tooltip("Amount of time in seconds for the rotation ring to appear")]
    public float m_ringDisplayTime = 0.5f;

	[Tooltip("Prefab used to instantiate a menu item for the custom context menu entries described by a world object")]
	public GameObject m_contextMenuEntryPrefab;

	[Tooltip("The parent transform that houses all of the context menu entries")]
    public Transform m_entryContainer;

    [Tooltip("Radius in pixel away from the center of the context menu to position context menu entries")]
    public float m_radius = 150.0f;

    [Tooltip("Time in seconds it takes to animate each context menu entry into existance")]
    public float m_animateInTime = 0.5f;

    [Tooltip("Time in seconds between each context menu entry appearing")]
    public float m_entryApparanceDelay = 0.1f;

	[Tooltip("Easing function to use during the scaling animation of each context menu entry")]
    public LeanTweenType m_animationInTweenType = LeanTweenType.easeSpring;

    [Tooltip("Graphic for half of the rotation ring")]
    public Image m_ringDisplay;

    [Tooltip("Graphic for the other half of the rotation ring")]
    public Image m_ringDisplay2;

    [Tooltip("Reference to the player's inventory used by some context menu entries")]
    public Inventory m_inventory;

    // Cached
    List<ContextMenuEntry> m_entries = new List<ContextMenuEntry>();
    /// <summary>
    /// The selected world object, or null while the menu is closed.
    /// </summary>
    BaseWorldObject m_target;
    public BaseWorldObject Target
    {
        get { return m_target; }
    }

	/// <summary>
	/// When awakening, ensure the entry container is set to this transform if it isn't already
	/// </summary>
    void Awake()
    {
        if (m_entryContainer == null)
        {
            m_entryContainer = transform;
        }

		// Registration lasts from Awake to OnDestroy, regardless of whether this component is
		// enabled.
		GameplayEventManager.Register(GameplayEventId.ContextMenuSelectionChanged,
			OnContextMenuSelectionChanged);
	}

	/// <summary>
	/// When the game starts, look for an inventory if one isn't already set to have
	/// reference for when context menu entried are initialized
	/// </summary>
	void Start()
	{
		if (m_inventory == null)
		{
			m_inventory = FindObjectOfType<Inventory>();
		}
	}

	/// <summary>
	/// Update this every frame to always stay in the correct screen space locaiton
	/// </summary>
	void LateUpdate()
    {
        // Runs after the other updates each frame, so the menu follows the target's bounds center.
        if( m_target != null )
        {
            // positions this ui element in screen space over the selected object
            transform.localPosition = UIManager.Instance.WorldToCanvasPos(m_target.GetBounds().center);
        }
    }

	/// <summary>
	/// Cleanup the callback when this is destroyed
	/// </summary>
	void OnDestroy() 
	{
		GameplayEventManager.Unregister(GameplayEventId.ContextMenuSelectionChanged, 
			OnContextMenuSelectionChanged);
    }

    /// <summary>
    /// data is expected to be a BaseWorldObject or null. Any other type casts to null and acts as a
    /// deselection.
    /// </summary>
    public void OnContextMenuSelectionChanged( object data )
    {
        var selectedTarget = data as BaseWorldObject;

        // If the selected target object is the same as before, do nothing
        if (selectedTarget == m_target)
        {
            // Reselecting the current target keeps the open menu and its animations.
            return;
        }

        // CloseMenu clears m_target, so the new target must be assigned after it.
        CloseMenu();

        m_target = selectedTarget;
        
        // Deselected
        if (m_target == null)
        {
            return;
        }

        // Default entries are added only for manipulable objects, and each one is filtered by
        // IsAllowed on its prefab component. The object's own entries are added either way, minus
        // the disabled ones.
        if (m_target.m_canBeManipulated)
        {
            // Add default menu entries
            int defaultCount = m_defaultMenuEntries.Length;
            for (int i = 0; i < defaultCount; i++)
            {
                // Every default entry prefab must carry a ContextMenuEntry component.
                if( m_defaultMenuEntries[i].GetComponent<ContextMenuEntry>().IsAllowed( m_target )) 
                    AddMenuEntry(m_defaultMenuEntries[i]);
            }
        }

        // Add the object specific menu entries
        int entryCount = m_target.m_contextMenuEntries.Length;
        for (int i = 0; i < entryCount; i++)
        {
            if (m_target.m_contextMenuEntries[i].m_enabled)
                AddMenuEntry(m_target.m_contextMenuEntries[i]);
        }

        // Animate in
        AnimateMenuIn();
    }

    /// <summary>
    /// Animates the rotation ring into view
    /// </summary>
    public void ShowRing()
    {
        // The tween is attached to this gameObject, so the LeanTween.cancel in CloseMenu stops it.
        LeanTween.value(gameObject, 0f, 0.51f, m_ringDisplayTime).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float value) =>
        {
            m_ringDisplay.fillAmount = value;
            m_ringDisplay2.fillAmount = value;
        });
    }

    /// <summary>
    /// Instantiates and initializes a context menu entry prefab
    /// </summary>
    /// <param name="prefab"></param>
    private void AddMenuEntry(GameObject prefab)
    {
        GameObject newEntry = Instantiate<GameObject>(prefab, transform.position, transform.rotation);
        // Passing false keeps the prefab's local layout under the container.
        newEntry.transform.SetParent(m_entryContainer, false);

        ContextMenuEntry contextMenuEntry = newEntry.GetComponent<ContextMenuEntry>();
        contextMenuEntry.Init(this);
        m_entries.Add(contextMenuEntry);
    }

	/// <summary>
	/// Instantiates and initializes a basic context menu entry prefab
	/// </summary>
	/// <param name="data"></param>
	private void AddMenuEntry(ContextMenuEntryData data)
	{
		GameObject newEntry = Instantiate<GameObject>(m_contextMenuEntryPrefab, transform.position, transform.rotation);
		newEntry.transform.SetParent(m_entryContainer, false);

		ContextMenuEntry contextMenuEntry = newEntry.GetComponent<ContextMenuEntry>();
		contextMenuEntry.Init(this, data);
		m_entries.Add(contextMenuEntry);
	}

	/// <summary>
	///  Closes the context menu by removing all entries and resetting state
	/// </summary>
    public virtual void CloseMenu()
    {
        // Cancelling before the fill reset stops a running ring tween from overwriting it.
        LeanTween.cancel(gameObject);

        m_target = null;
        m_ringDisplay.fillAmount = 0;
        m_ringDisplay2.fillAmount = 0;

        transform.rotation = Quaternion.identity;

        RemoveAllEntries();
    }

	/// <summary>
	/// Destroys all the context menu entries
	/// </summary>
    private void RemoveAllEntries()
    {
        // Destroy is deferred until the end of the frame. The list is cleared at once so new
        // entries can be added within the same selection change.
        int entryCount = m_entries.Count;
        for (int i = 0; i < entryCount; i++)
        {
            Destroy(m_entries[i].gameObject);
        }
        m_entries.Clear();
    }

    /// <summary>
    /// Animates the context menu entries into view by spacing them around the center of the menu and animating
	/// their scale
    /// </summary>
    private void AnimateMenuIn()
    {
        int entryCount = m_entries.Count;
        Vector3 offset = Vector3.up * m_radius;
        float angle = 0;
        // Entries are spaced evenly around a circle, starting straight up. For example, 4 entries
        // sit at 0, 90, 180 and 270 degrees. With no entries the loop never runs.
        float angleStep = 360.0f / entryCount;

        for( int i = 0; i < entryCount; i++ )
        {
            Vector3 newOffset = Quaternion.Euler(0, 0, angle) * offset;
            m_entries[i].transform.localPosition = newOffset;

            // Pulsing entries skip the scale-in and appear at full size at once. The others start
            // one after another: with a 0.1s delay, the third entry starts at 0.2s.
            if (!m_entries[i].m_data.m_shouldPulse)
            {
                m_entries[i].transform.localScale = Vector3.zero;
                LeanTween.scale(m_entries[i].gameObject, Vector3.one, m_animateInTime).setDelay(i * m_entryApparanceDelay).setEase(m_animationInTweenType);
            }

            angle += angleStep;
        }
    }
}
