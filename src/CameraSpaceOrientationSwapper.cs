using UnityEngine;

/// <summary>
/// A class that swaps the reference space from camera's debug UI space to a thin slice in front of the camera space
/// when shifting from landscape mode. It also performs the corresponding animations and calculations to move the
/// engine dialog into the same position as the predecessors UI
/// </summary>

public class CameraSpaceOrientationSwapper : MonoBehaviour, IDeviceOrientationHandler
{
	[Tooltip("Transform of the UI overlay controlling rocket engine dialogs")]
	public Transform m_engineDialogParent;

	[Tooltip("How much in world space to shift rocket engines when the device is in portrait so that they appear centered during their dialogs")]
	public Vector3 m_engineDialogPortraitOffset = new Vector3(0.0f, 0.1f, 0.0f);

	[Tooltip("Reference to each magic hands")]
	public MagicHand[] m_magicHands;

	[Tooltip("Whether or not landscape orientation is currently being handled")]
	public bool m_isLandscapeMode = true;

    [Tooltip("Speed of the positional lerp to help make world objects feel more real in the world by giving them a slight delay to the player's movements")]
    public float m_positionLerpFactor = 10.0f;

	[Tooltip("Speed of the rotation slerp to help make world objects feel more real in the world by giving them a slight delay to the player's movements")]
	public float m_rotationLerpFactor = 10.0f;

	[Tooltip("Minimum T value to be used by the rotation lerping system")]
	public float m_minLerpT = 0.33f;

	[Tooltip("Delta angle used to modulate the m_minLerpT to accommedate differences in moved angle")]
	public float m_rotationFixedAngle = 3.0f;

	protected Vector3 m_vec3Vel;

	// Awake is called when the script instance is being loaded
	public void Awake()
	{
		// Without a main camera the object keeps its scene pose and is still unparented below.
		if (Camera.main != null)
		{
			// With worldPositionStays false and a zeroed position, the object sits at the camera
			// and takes its rotation. The unparent below keeps that world pose.
			transform.SetParent(Camera.main.transform, false);
			transform.localPosition = Vector3.zero;
		}

		// Separate from the primary camera's heirarchy after setting initial position and orientation
		// so that camera movement uses a lerp to help it feel smooth and like its in the world
		transform.SetParent(null);
	}

	// Handles swapping to the portrait orientation mode
	public void SwapToPortrait(bool optInstant = false)
	{
		// Repeat calls return early, so the portrait offset and hand update run once per switch.
		if (!m_isLandscapeMode)
			return;

		m_isLandscapeMode = false;
		m_engineDialogParent.localPosition = m_engineDialogPortraitOffset;

		SetMagicHandOrientation(m_isLandscapeMode);
	}

	/// <summary>
	/// Performs an lerp to the given target world pose. This will lerp in world position and rotation towards the
	/// pose to help make it feel more fluid like its in the world
	/// </summary>
	/// <param name="target">Pose to lerp towards</param>
	/// <param name="deltaAngle">How much this pose has changed from last one in angles</param>
	public void LerpToPose(Transform target, float deltaAngle)
	{
		// Change the positional lerp factor based on how far away the held objects are (guessing from the first magic hand)
		float holdLerpFactor = m_positionLerpFactor * Mathf.Abs(m_magicHands[0].m_model.localPosition.z);

		// The effective rate is m_positionLerpFactor * (1 + |z|). For example, factor 10 and z 0.5
		// give 15, so at 60 fps t is 0.25 per frame. A t above 1 is clamped by Lerp, and the
		// object snaps.
		transform.position = Vector3.Lerp(transform.position, target.position, Time.deltaTime * (m_positionLerpFactor + holdLerpFactor));

        // Modifies the lerp time by the delta angle since this function is being called on every frame
        // This helps improve lerp time when moving a lot since it will lerp faster. Without doing this
        // a lot of rotation between frames will cause the lerp to flip between signs of rotation
        // attempting to regain track of the target rotation
        float rotationLerpT = Mathf.Max(m_minLerpT * deltaAngle / m_rotationFixedAngle, Time.deltaTime * m_rotationLerpFactor);
        // With the defaults, a 3 degree change gives t 0.33 and 9 degrees gives 0.99. Slerp clamps
        // t above 1, so larger jumps snap to the target. A zero change still eases at the
        // frame-time rate.
        transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, rotationLerpT);
    }

	// Handles swapping to the landscape orientation mode
	public void SwapToLandscape(bool optInstant = false)
	{
		if (m_isLandscapeMode)
			return;

		m_isLandscapeMode = true;
		m_engineDialogParent.localPosition = Vector3.zero;
		// The object has no parent after Awake, so this resets its world rotation.
		transform.localRotation = Quaternion.identity;

		SetMagicHandOrientation(m_isLandscapeMode);
	}

	// Sets the orientation of all the magic hands in the scene. This iterates through each
	// magic hand and applies the orientation and moves the held object to its hold position
	// in its new oritentation
	protected void SetMagicHandOrientation(bool isLandscape)
	{
		for (int i = 0, l = m_magicHands.Length; i < l; i++)
		{
			MagicHand magicHand = m_magicHands[i];
			// The mode flag is written on every hand before the skips below, so inactive or
			// animating hands still carry the current mode.
			magicHand.m_isLandscapeMode = isLandscape;

			if (!magicHand.gameObject.activeSelf || magicHand.IsAnimating)
				continue;

			if (Game.Instance.m_currentGameMode != Game.GameMode.Shooter)
			{
				// Outside Shooter mode, a hand whose ray is not yet unlocked is left where it is.
				if (magicHand == UIManager.Instance.m_rightGrabButton.m_magicHand && !Game.Instance.HasUnlock(GameplayEventId.UnlockGrowRay))
					continue;
				else if (magicHand == UIManager.Instance.m_leftGrabButton.m_magicHand && !Game.Instance.HasUnlock(GameplayEventId.UnlockShrinkRay))
					continue;

			}

			// Check if the target exists before calling MoveObjectToHoldingPosition
			if (magicHand.Target != null)
			{
				magicHand.MoveObjectToHoldingPosition();
			}
			else
			{
				// A hand holding nothing is retracted instead of repositioned.
				magicHand.Retract();
			}
		}
	}
}
