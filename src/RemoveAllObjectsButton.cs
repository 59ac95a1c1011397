/*
 * Taps play the base feedback, then ask the save manager to clear world objects.
 */
using UnityEngine;

public class RemoveAllObjectsButton : BaseButton
{
    public override void OnTap(Vector3 inputPos)
    {
        base.OnTap(inputPos);
        TangoWoorldSaveManager.Instance.ClearAllWorldObjects();
    }
}
