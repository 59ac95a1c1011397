using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game controller for context menu ui entries
/// </summary>
public class ContextMenuEntry : BaseButton
{
	[Tooltip("The image component used to display the entry's icon")]
	public RawImage m_icon;

	[Tooltip("The text label used to display the entry's name")]
	public Text m_label;

	[Tooltip("The data describing what the entry does when selected")]
	public ContextMenuEntryData m_data;

    // Cached
    protected ContextMenu m_parent;

    /// <summary>
    /// Determines if this entry is applicable to the target world object
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public virtual bool IsAllowed( BaseWorldObject obj )
    {
        // The base entry allows every object. Subclasses override this to filter the default
        // entries.
        return true;
    }

	/// <summary>
	/// Sets up a context menu entry
	/// </summary>
	/// <param name="parent"></param>
    public virtual void Init( ContextMenu parent )
    {
        // Entries built from a default prefab keep the m_data assigned on that prefab.
        m_parent = parent;
        UpdateDisplay();
    }

	/// <summary>
	/// Sets up a contextual menu entry to display data from a ContextMenuEntryData
	/// </summary>
	/// <param name="parent"></param>
	/// <param name="data"></param>
	public virtual void Init( ContextMenu parent, ContextMenuEntryData data )
	{
		m_parent = parent;
		m_data = data;
		UpdateDisplay();
	}

	/// <summary>
	/// Based on the ContextMenuEntryData, this displays this entries icon and/or label
	/// and handles whether this entry should pulse
	/// </summary>
	public virtual void UpdateDisplay()
	{
		// A null icon keeps the prefab's texture, while the label is always overwritten.
		if( m_data.m_icon != null )
		{
			m_icon.texture = m_data.m_icon;
		}

		if( !string.IsNullOrEmpty( m_data.m_label ) )
		{
			m_label.text = m_data.m_label;
        }
        else
        {
            m_label.text = string.Empty;
        }

        if (m_data.m_shouldPulse)
        {
            Pulse(0.5f, LeanTweenType.easeInOutSine, -1, 0f, null);
        }
    }

	/// <summary>
	/// When complete, invoke the action and close the context menu
	/// </summary>
    protected override void OnTapFeedbackComplete()
    {
        base.OnTapFeedbackComplete();

        InvokeAction();
        // CloseMenu destroys this entry, so nothing should follow this call.
        m_parent.CloseMenu();
	}

	/// <summary>
	/// When complete, invoke the action and close the context menu
	/// </summary>
	/// <param name="inputPos"></param>
	public override void OnHoldEnd(Vector3 inputPos)
    {
        base.OnHoldEnd(inputPos);

        InvokeAction();
        // Ending a hold runs the action and closes the menu, the same as a completed tap.
        m_parent.CloseMenu();
    }

	/// <summary>
	/// Calls the action described by the ContextMenuEntryData if possible and
	/// plays the action audio event if one is supplied
	/// </summary>
    public void InvokeAction()
    {
        // For object-specific entries, m_data is the target's own ContextMenuEntryData instance.
        // Clearing the flag here therefore stops that entry from pulsing the next time the menu
        // opens.
        m_data.m_shouldPulse = false;

        if (m_data.m_action != null)
        {
            m_data.m_action.Invoke();
        }

        if ( m_data.m_actionAudioEventData != null )
        {
            AudioManager.Instance.Play( m_data.m_actionAudioEventData );
        }
	}
}
