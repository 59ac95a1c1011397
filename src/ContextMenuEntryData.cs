/*
 * Serializable settings for one context menu entry. ContextMenu adds an object's entry only when
 * m_enabled is true, and ContextMenuEntry uses the other fields to draw the entry, pulse it and
 * run its action.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Data describing an entry that should appear in the context menu
/// </summary>
[System.Serializable]
public class ContextMenuEntryData
{
	/// <summary>
	/// InvokeAction clears this on the shared data instance, so an entry that has been chosen stops
	/// pulsing the next time the menu opens.
	/// </summary>
	[Tooltip("Whether or not this menu entry should pulse when it is displayed")]
	public bool m_shouldPulse = false;

	[Tooltip("Icon to display for this menu entry")]
	public Texture m_icon;

	[Tooltip("The label to display for this menu entry")]
	public string m_label;

	[Tooltip("The functions to call when this menu entry is pressed")]
	public UnityEvent m_action;

	[Tooltip("The audio event to play when this menu entry is pressed")]
	public AudioEventData m_actionAudioEventData;

    [Tooltip("Whether or not to display this menu entry in the context menu")]
    public bool m_enabled = true;
}
