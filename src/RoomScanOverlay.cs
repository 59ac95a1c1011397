/// <summary>
/// The room-scan step of the set-up screens after a new world has been named. Only referenced as a field
/// (AreaDescriptionLearningOverlay.m_roomScanOverlay); it behaves as any sequence step.
/// </summary>
public class RoomScanOverlay : SequenceOverlay
{
}
