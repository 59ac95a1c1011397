using UnityEngine;

/// <summary>
/// Deletes the target
/// </summary>
public class DeleteContextMenuEntry : ContextMenuEntry
{
	public override bool IsAllowed( BaseWorldObject obj )
	{
		// The entry is hidden for objects that cannot be deleted.
		return obj.m_canBeDeleted;
	}

	/// <summary>
	/// Adds the target to the inventory
	/// </summary>
	public void DeleteTarget()
    {
		UIManager.Instance.PutWorldObjectIntoInventory(m_parent.Target);
		
		// Passing null is handled as a deselection, which closes the menu.
		m_parent.OnContextMenuSelectionChanged(null);
    }
}
