/*
 * Dispatches one WorldObjectNeeded event for each configured menu entry, in array order, then
 * completes immediately. An empty array dispatches nothing.
 */
using UnityEngine;

public class PulseObjectMenuEntryState : BaseScenarioState
{
  [Tooltip("ObjectMenuItemEntries that should pulse")]
  public ObjectMenuEntryData[] m_objectMenuEntryDatas;

  public override void Init(ScenarioManager manager)
  {
    base.Init(manager);

    int count = m_objectMenuEntryDatas.Length;
    for (int i = 0; i < count; ++i)
    {
      GameplayEventManager.Dispatch(GameplayEventId.WorldObjectNeeded, m_objectMenuEntryDatas[i]);
    }

    Complete();
  }
}
