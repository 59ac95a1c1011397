using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A file for an extension class that contains a bunch of utility functions for various uses
/// and calculations
/// </summary>

public static class Utils
{
	/// <summary>
	/// These are the limits for ModifySize, checked against world X scale. Both ends are exclusive.
	/// </summary>
	public const float kMinSize = 0.5f;
	public const float kMaxSize = 10.0f;

	// mask containing all layers that selecting a world object should be able to hit
	public static readonly int kSelectionLayerMask = ~LayerMask.GetMask("Water", "Ignore Raycast", "TransparentFX", "MagicHand", "Terrain", "WorldBounds");

	/// <summary>
	/// Masks built with ~ include every layer not named, unnamed layers included.
	/// </summary>
	public static readonly int kAllButWaterLayerMask = ~LayerMask.GetMask("Water", "Ignore Raycast", "TransparentFX", "UI", "MagicHand");
	public static readonly int kDefaultLayerMask = ~LayerMask.GetMask("Ignore Raycast", "TransparentFX", "UI", "MagicHand");
	public static readonly int kTerrainAndWorldBoundsLayerMask = LayerMask.GetMask("Terrain", "WorldBounds");
	public static readonly int kTerrainOnlyLayerMask = LayerMask.GetMask("Terrain");
	public static readonly int kWorldBoundsOnlyLayerMask = LayerMask.GetMask("WorldBounds");
	public static readonly int kARImageOnlyLayerMask = LayerMask.GetMask("ARImage");
	public static readonly int kUFOOnlyLayerMask = LayerMask.GetMask("UFO");
	public static readonly int kUIOnlyLayerMask = LayerMask.GetMask("UI");

	public static readonly int kThumbnailCaptureLayerMask = LayerMask.GetMask("Default", "Water", "Terrain", "WorldBounds", "UFO", "ARImage");

	/// <summary>
	/// NameToLayer returns -1 for a layer name the project does not define.
	/// </summary>
	public static readonly int kTerrainLayerIndex = LayerMask.NameToLayer("Terrain");
	public static readonly int kWorldBoundsLayerIndex = LayerMask.NameToLayer("WorldBounds");
	public static readonly int kARImageLayerIndex = LayerMask.NameToLayer("ARImage");
	public static readonly int kUFOLayerIndex = LayerMask.NameToLayer("UFO");
	public static readonly int kUILayerIndex = LayerMask.NameToLayer("UI");
	public static readonly int kRaycastIgnoreLayerIndex = LayerMask.NameToLayer("Ignore Raycast");

	public static readonly Vector3[] kDirections = new Vector3[] { Vector3.up, Vector3.down, Vector3.left, Vector3.right };

	/// <summary>
	/// Quickly calculates the sum of 2 Vector3s and places it in the total. Optimized to reduce
	/// garbage collection time of a new vector object
	/// </summary>
	/// <param name="a">Vector3</param>
	/// <param name="b">Vector3</param>
	/// <param name="total">Total Vector3</param>
	public static void AddVector3(ref Vector3 a, ref Vector3 b, ref Vector3 total)
	{
		// Set receives all three sums before writing, so total may be the same variable as a or b.
		total.Set(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	/// <summary>
	/// Quickly calculates the difference of 2 Vector3s and places it in the total. Optimized
	/// to reduce garbage collection time of a new vector object
	/// </summary>
	/// <param name="a">Vector3</param>
	/// <param name="b">Vector3</param>
	/// <param name="total">Total Vector3</param>
	public static void SubtractVector3(ref Vector3 a, ref Vector3 b, ref Vector3 total)
	{
		total.Set(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	/// <summary>
	/// Returns a reversed version of the source array
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="source">Array to reverse</param>
	/// <returns></returns>
	public static T[] Reverse<T>(T[] source)
	{
		// Returns a new array and leaves the source unchanged. An empty source gives an empty
		// array.
		T[] reverse = new T[source.Length];
		for (int i = 0, l = source.Length; i < l; i++)
		{
			// For length 4, index 0 takes source[3] and index 3 takes source[0].
			reverse[i] = source[(l - i) - 1];
		}
		return reverse;
	}

	/// <summary>
	/// Sets whether or not an array of colliders should ignore collisions with each other. This
	/// is a shortcut to calling Physics.IgnoreCollisions across all the colliders
	/// </summary>
	/// <param name="collidersA">First array of colliders</param>
	/// <param name="collidersB">Second array of colliders</param>
	/// <param name="ignore">Whether or not to ignore collisions</param>
	public static void SetIgnoreCollisions(Collider[] collidersA, Collider[] collidersB, bool ignore)
	{
		for (int i = 0, l = collidersA.Length; i < l; i++)
		{
			// Every pair across the two arrays is set, so the cost is A.Length * B.Length calls.
			SetIgnoreCollisions(collidersA[i], collidersB, ignore);
		}
	}

	/// <summary>
	/// Sets whether or not a collider should ignore collisions with the array of colliders given.
	/// This is a shortcut to calling Physics.IgnoreCollision across all the colliders
	/// </summary>
	/// <param name="collider">Collider to set ignore collisions</param>
	/// <param name="otherColliders">Array of other colliders</param>
	/// <param name="ignore">Whether or not to ignore collisions</param>
	public static void SetIgnoreCollisions(Collider collider, Collider[] otherColliders, bool ignore)
	{
		for (int i = 0, l = otherColliders.Length; i < l; i++)
		{
			Physics.IgnoreCollision(collider, otherColliders[i], ignore);
		}
	}

	/// <summary>
	/// Sets whether or not the given game object's renderers are enabled. This is a shortcut to
	/// recursively enable all the GameObject's (and its children's) renderers. 
	/// </summary>
	/// <param name="obj">Game object to set renderers for</param>
	/// <param name="enabled">Whether or not to enable the renderers</param>
	public static void SetRenderersEnabled(GameObject obj, bool enabled)
	{
		// GetComponentsInChildren includes the object itself but skips inactive children.
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		for (int i = 0, l = renderers.Length; i < l; i++)
		{
			renderers[i].enabled = enabled;
		}
	}

	/// <summary>
	/// Returns if the position provided is roughly in view of the primary camera. This uses
	/// the dot product of the direction between the camera and the object with the look direction.
	/// If this value is greater than the threshold, the object is roughly in view of the camera 
	/// </summary>
	/// <param name="pos">Position to check if in view of camera</param>
	/// <returns>Whether or not the position is roughly in view of the primary camera</returns>
	public static bool IsInCameraView(Vector3 pos, float angleThreshold = 0.75f)
	{
		// The threshold is a cosine, so 0.75 is about 41 degrees off the camera forward. A
		// position exactly at the camera normalizes to zero and gives dot 0.
		return Vector3.Dot((pos - Camera.main.transform.position).normalized, Camera.main.transform.forward) > angleThreshold;
	}

	/// <summary>
	/// Sets whether or not an array of game objects is active. This is a shortcut to calling
	/// GameObject.SetActive on every object in the array.
	/// </summary>
	/// <param name="objects">Array of game objects to set active state</param>
	/// <param name="enabled">Whether or not to set the game objects to active</param>
	public static void SetActive(GameObject[] objects, bool enabled)
	{
		for (int i = 0, l = objects.Length; i < l; i++)
		{
			// Null entries are skipped, unlike in the other array helpers here.
			if (objects[i] == null)
				continue;

			objects[i].SetActive(enabled);
		}
	}

	/// <summary>
	/// Calculates a quaternion that represents an orientation towards the camera but with respect
	/// to the given normal that represents an up vector from the perspective of the calling
	/// game object. Otherwise, the game object will face straight at the camera with no respect
	/// to its normal providing a top down view rather than from the side. This will always return
	/// the identity quaternion if the forward orientation of the camera is pointing straight
	/// at/from the normal since it has no direction to apply along the normal
	/// </summary>
	/// <param name="normal">Normal to apply the look to camera orientation in respect to</param>
	/// <returns>Look towards camera rotation in respect to the normal</returns>
	public static Quaternion GetOrientTowardCameraRotation(Vector3 normal)
	{
		return GetOrientTowardsDirectionRotation(-Camera.main.transform.forward, normal);
	}

	/// <summary>
	/// Upright orientation facing the camera
	/// </summary>
	public static Quaternion GetOrientTowardCameraRotation()
	{
		return GetOrientTowardCameraRotation(Vector3.up);
	}

	/// <summary>
	/// Calculates a quaternion that represents an orientation towards the given direction
	/// but with respect to the given normal that represents an up vector from the perspective
	/// of the calling game object. Otherwise, the game object will face straight in the given
	/// direction with no respect to its normal. This will always return the identity quaternion
	/// if the direction vector is pointing straight at/from the normal since it has no direction
	/// to apply along the normal
	/// </summary>
	/// <param name="normal">Normal to apply the look toward rotation in respect to</param>
	/// <returns>Look towards direction rotation in respect to the normal</returns>
	public static Quaternion GetOrientTowardsDirectionRotation(Vector3 direction, Vector3 normal)
	{
		Vector3 projected = Vector3.ProjectOnPlane(direction, normal);
		// A direction parallel to the normal projects to exactly zero. LookRotation would then
		// have no forward, so identity is returned.
		if (projected == Vector3.zero)
			return Quaternion.identity;

		projected.Normalize();
		return Quaternion.LookRotation(projected, normal);
	}

	/// <summary>
	/// Deletes a given world object and dispatches a WorldObjectDeleted event if the
	/// object can be manipulated, this object is not null and hasn't already been deleted
	/// </summary>
	/// <param name="obj">World object to destroy</param>
	/// <param name="optDispatchDeleteEvent">Whether or not to dispatch the deleted event</param>
	public static void DeleteWorldObject(BaseWorldObject obj, bool optDispatchDeleteEvent = true)
	{
		// The mark makes repeat calls no-ops. Destroy is deferred to the end of the frame, so the
		// object still exists for the rest of this frame.
		if (obj == null || obj.m_isMarkedForDeletion)
			return;

		obj.m_isMarkedForDeletion = true;
		obj.DetachAllChildren();

		// Objects that cannot be manipulated are destroyed without dispatching the event.
		if (obj.m_canBeManipulated && optDispatchDeleteEvent)
			GameplayEventManager.Dispatch(GameplayEventId.WorldObjectDeleted, obj);

		UnityEngine.Object.Destroy(obj.gameObject);
	}

	/// <summary>
	/// Applies a force to a rigidbody from a given ray. This will force the body to unattach
	/// from its parent object. Since it still needs to be able to handle collisions though
	/// to handle gravity, it may still collide into its parent
	/// </summary>
	/// <param name="rigidbody">Rigidbody to apply force to</param>
	/// <param name="inputRay">Ray to apply the force to rigidbody with</param>
	/// <param name="force">Force to apply to the rigidbody</param>
	/// <param name="unparent">Whether or not to unparent the rigidbody</param>
	public static void Nudge(Rigidbody rigidbody, Ray inputRay, float force, bool unparent)
	{
		if (rigidbody == null)
			return;

		RaycastHit hit;
		// If the ray hits nothing, the body keeps its parent and kinematic state. The force lands
		// at the hit point, which can be on a different collider than this body.
		if (Physics.Raycast(inputRay, out hit, Mathf.Infinity, Utils.kAllButWaterLayerMask))
        {
			if (unparent)
				rigidbody.transform.SetParent(null);

			rigidbody.isKinematic = false;
            rigidbody.AddForceAtPosition(inputRay.direction * force, hit.point);
		}
	}

	/// <summary>
	/// Applies a force to a rigidbody from a given world position and direction. This will 
	/// force the body to unattach from its parent object. Since it still needs to be able
	/// to handle collisions though to handle gravity, it may still collide into its parent
	/// </summary>
	/// <param name="rigidbody">Rigidbody to apply force to</param>
	/// <param name="worldPos">World position to apply the force</param>
	/// <param name="dir">Direction to apply the force to rigidbody with</param>
	/// <param name="force">Force to apply to the rigidbody</param>
	/// <param name="unparent">Whether or not to unparent the rigidbody</param>
	public static void Nudge(Rigidbody rigidbody, Vector3 worldPos, Vector3 dir, float force, bool unparent)
	{
		if (rigidbody == null) return;

		if (unparent) rigidbody.transform.SetParent(null);

		rigidbody.isKinematic = false;
		// Unlike the ray overload, this one re-enables collision detection and applies the force
		// without a hit test.
		rigidbody.detectCollisions = true;
		rigidbody.AddForceAtPosition(dir * force, worldPos);
	}

	/// <summary>
	/// Sets the size of a target object to the given desired size
	/// </summary>
	/// <param name="target">Game object to set size to</param>
	/// <param name="size">Desired size, in magnitude</param>
	public static void SetSize(GameObject target, Vector3 size)
	{
		// Cancelling first stops any earlier tween on the target from overwriting this size.
		LeanTween.cancel(target);

		Transform parentObjectTransform = target.transform;
		BaseWorldObject worldObj = target.GetComponent<BaseWorldObject>();
		if (worldObj != null)
			parentObjectTransform = worldObj.m_pinnedObjectAttachPos;

		// Only the sign of the magnitude change picks the sound. Equal magnitudes play nothing,
		// for example (1,2,1) to (2,1,1).
		float deltaSize = size.magnitude - target.transform.localScale.magnitude;
		if (deltaSize > 0 && Game.Instance.m_growAudioEventData != null)
			AudioManager.Instance.Play(Game.Instance.m_growAudioEventData, target);
		else if (deltaSize < 0 && Game.Instance.m_shrinkAudioEventData != null)
			AudioManager.Instance.Play(Game.Instance.m_shrinkAudioEventData, target);

		Dictionary<BaseWorldObject, Vector3> childObjsLocalPositionMapping = new Dictionary<BaseWorldObject, Vector3>();
		// Only direct children of the attach point that carry a BaseWorldObject are captured,
		// along with their local positions at tween start.
		foreach (Transform child in parentObjectTransform)
		{
			BaseWorldObject childObj = child.GetComponent<BaseWorldObject>();
			if (childObj != null)
				childObjsLocalPositionMapping.Add(childObj, childObj.transform.localPosition);
		}
			
		LeanTween.value(target, target.transform.localScale, size, 0.5f)
		.setEase(LeanTweenType.easeSpring)
		.setOnUpdate((Vector3 val) => 
		{
			// Children are unparented while scale changes so their world scale is unaffected. They
			// are then reparented and put back at their captured local position.
			foreach (var mapping in childObjsLocalPositionMapping)
				mapping.Key.transform.SetParent(null);
			
			target.transform.localScale = val;

			foreach (var mapping in childObjsLocalPositionMapping)
			{
				mapping.Key.transform.SetParent(parentObjectTransform);
				mapping.Key.transform.localPosition = mapping.Value;
			}
		})
		.setOnComplete(()=> {
			foreach (var mapping in childObjsLocalPositionMapping)
				mapping.Key.transform.SetParent(null);
			
			// Sets the exact end size in case the last update value differs from it.
			target.transform.localScale = size;

			foreach (var mapping in childObjsLocalPositionMapping)
			{
				mapping.Key.transform.SetParent(parentObjectTransform);
				mapping.Key.transform.localPosition = mapping.Value;
			}
		});
	}

	/// <summary>
	/// Modifies the magnitude of the size of a give object by the deltaScale. Where deltaScale
	/// can be -1.0f, 0.0f or 1.0f.
	/// </summary>
	/// <param name="target">Game object whose scale to modify</param>
	/// <param name="deltaScale">Amount to modify the size by</param>
	public static void ModifySize(GameObject target, float deltaScale)
	{
		// Only world X scale is checked. For example, X 9.5 plus 1 gives 10.5 and is rejected; a
		// result of exactly 0.5 or 10 is also rejected.
		float newSize = target.transform.lossyScale.x + deltaScale;
		if (newSize > kMinSize && newSize < kMaxSize)
		{
			Vector3 factor = Vector3.one;

			// Adjust the factor by the parent's lossy scale
			if (target.transform.parent != null)
				factor *= 1.0f / target.transform.parent.lossyScale.x;

			// The same amount is added to every axis, so non-uniform scales keep their
			// differences, not their ratios.
			Utils.SetSize(target, target.transform.localScale + factor * deltaScale);
		}
	}

	// Set the layer of the game object recursively on itself and its children
	public static void SetLayerRecursively(GameObject obj, int layer, bool optExcludeUILayer = true, bool optIncludeLinkedObject = true)
	{
		// A UI-layer object and its whole subtree are left untouched when exclusion is on.
		if (optExcludeUILayer && obj.layer == kUILayerIndex)
			return;

		obj.layer = layer;

		foreach (Transform child in obj.transform)
		{
			// Children pass false, so linked partners are only followed from the top call. This
			// stops two partners recursing into each other.
			SetLayerRecursively(child.gameObject, layer, optExcludeUILayer, false);
		}

		if (optIncludeLinkedObject)
        {
			// Currently just grab the FIRST linked object in the child objects
			LinkedObject linkedObj = obj.GetComponentInChildren<LinkedObject>();
            if (linkedObj != null && linkedObj.m_partner != null)
            {
				SetLayerRecursively(linkedObj.m_partner, layer, optExcludeUILayer, false);
            }
        }
	}

	// Set the color of the given Game Object's renderers
	public static void SetColor(GameObject obj, Color c)
	{
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		for (int i = 0, l = renderers.Length; i < l; i++)
		{
			// Renderer.material makes a per-renderer copy, so shared materials are not changed.
			if (renderers[i].material.HasProperty("_Color"))
				renderers[i].material.color = c;
		}
	}

	/// <summary>
	/// Sets whether or not the given game object's colliders are enabled. This is a shortcut to
	/// recursively enable all the GameObject's (and its children's) colliders. 
	/// </summary>
	/// <param name="obj">Game object to set colliders for</param>
	/// <param name="enabled">Whether or not to enable the colliders</param>
	public static void SetCollidersEnabled(GameObject obj, bool enabled)
	{
		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
		for (int i = 0, l = colliders.Length; i < l; i++)
		{
			colliders[i].enabled = enabled;
		}
	}

	/// <summary>
	/// Get the overall bounds of a GameObject and all its children
	/// </summary>
	/// <param name="obj">Game object to grab colliders and calculate the bounds for</param>
	/// <returns>Bounds of the game object and its children</returns>
	public static Bounds GetObjectBounds(GameObject obj)
	{
		Collider[] colliders = obj.GetComponentsInChildren<Collider>();
		return GetBounds(colliders);
	}

	/// <summary>
	/// Get the overall bounds of an array of colliders
	/// </summary>
	/// <param name="colliders">Colliders to encapsulate in the bounds</param>
	/// <returns>Bounds that encapsulate all the colliders</returns>
	public static Bounds GetBounds(Collider[] colliders)
	{
		Bounds bounds = new Bounds();
		// The inverted start makes the first Encapsulate yield exactly that collider's bounds.
		// With no colliders the result stays inverted and is not a real box.
		bounds.SetMinMax(Vector3.one * float.MaxValue, Vector3.one * float.MinValue);
		for (int i = 0, l = colliders.Length; i < l; i++)
		{
			bounds.Encapsulate(colliders[i].bounds);
		}
		return bounds;	
	}

	/// <summary>
	/// Get the overall bounds of an array of renderers
	/// </summary>
	/// <param name="renderers">Renderers to encapsulate in the bounds</param>
	/// <returns>Bounds that encapsulate all the renderers</returns>
	public static Bounds GetRendererBounds(Renderer[] renderers)
	{
		Bounds bounds = new Bounds();
		// Same inverted start as GetBounds: an empty array returns inverted bounds.
		bounds.SetMinMax(Vector3.one * float.MaxValue, Vector3.one * float.MinValue);
		for (int i = 0, l = renderers.Length; i < l; i++)
		{
			bounds.Encapsulate(renderers[i].bounds);
		}
		return bounds;
	}

	/// <summary>
	/// Sets whether or not the given game object's rigidbodies are kinematic. This is a shortcut to
	/// recursively set the isKinematic property for all GameObject's rigidbodies (and its children's) . 
	/// </summary>
	/// <param name="obj">Game object to set rigidbodies kinematic state for</param>
	/// <param name="isKinematic">Whether or not to set rigidbodies kinematic state</param>
	public static void SetRigidbodyIsKinematic(GameObject obj, bool isKinematic)
	{
		Rigidbody[] rigidbodies = obj.GetComponentsInChildren<Rigidbody>();
		for (int i = 0, l = rigidbodies.Length; i < l; i++)
		{
			rigidbodies[i].isKinematic = isKinematic;
		}
	}

	/// <summary>
	/// Sets the material of an entire object and its children. This will replace all the
	/// renderers' materials
	/// </summary>
	/// <param name="obj">Game object whose materials to set</param>
	/// <param name="mat">Material to set the renderers' materials to</param>
	public static void SetMaterial(GameObject obj, Material mat)
	{
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		for (int i = 0, l = renderers.Length; i < l; i++)
		{
			renderers[i].material = mat;
		}
	}

	/// <summary>
	/// Return the resulting point along the 3 point curve determined by the 3 points given
	/// and the t interval in the range of [0, 1] inclusive
	/// </summary>
	/// <param name="start">Starting point begin curve</param>
	/// <param name="mid">Middle control point</param>
	/// <param name="end">Ending point of the curve</param>
	/// <param name="t">Interpolation point for the curve, where 0 is the start and 1 is the end of the curve</param>
	/// <returns>Point along the 3 point curve determined by the 3 points given</returns>
	public static Vector3 ThreePointLerp(Vector3 start, Vector3 mid, Vector3 end, float t)
	{
		// Doubling the vector to mid makes the curve pass through mid at t 0.5. For example, start
		// 0, mid 1, end 0 gives 1 at t 0.5 and 0 at both ends.
		Vector3 startToMid = mid - start; Vector3 endToMid = mid - end;
		Vector3 first = Vector3.Lerp(start, start + (startToMid * 2), t);
		Vector3 second = Vector3.Lerp(end + (endToMid * 2), end, t);
		return Vector3.Lerp(first, second, t);
	}

	/// <summary>
	/// Converts a transform array into a corresponding array of world space points
	/// </summary>
	/// <param name="transforms">Transform array to convert</param>
	/// <returns>World space point array based on the transform array</returns>
	public static Vector3[] TransformArrayToVectorArray(Transform[] transforms)
	{
		Vector3[] vectors = new Vector3[transforms.Length];
		for (int i = 0, l = transforms.Length; i < l; i++)
		{
			vectors[i] = transforms[i].position;
		}
		return vectors;
	}

	/// <summary>
	/// Returns the interpolated spline points between a set of points in the array using
	/// the given number of segments
	/// </summary>
	/// <param name="points">Points to get spline for</param>
	/// <param name="segmentResolution">Segments per static spline</param>
	/// <returns>Interpolated points between the original points</returns>
	public static Vector3[] GetSpline(Transform[] points, int segmentResolution)
	{
		return GetSpline(TransformArrayToVectorArray(points), segmentResolution);
	}

	/// <summary>
	/// Returns the interpolated spline points between a set of points in the array using
	/// the given number of segments
	/// </summary>
	/// <param name="points">Points to get spline for</param>
	/// <param name="segmentResolution">Segments per static spline</param>
	/// <returns>Interpolated points between the original points</returns>
	public static Vector3[] GetSpline(Vector3[] points, int segmentResolution)
	{
		// Length is (N-1) * segmentResolution + 1, so 4 points at resolution 3 give 10. The loop
		// runs only for N of at least 4; with 2 or 3 points the array stays all zero.
		Vector3[] pts = new Vector3[((points.Length - 1) * segmentResolution) + 1];
		// Each segment covers half of a three-point curve. At resolution 4 the steps are 0.125,
		// 0.25 and 0.375.
		float segmentInc = 0.5f / segmentResolution;
		Vector3 lastPrev;
		Vector3 prev;
		Vector3 next;
		Vector3 nextNext;

		int count = 0;
		// Start at the 1st spline index, end at the 2nd to the last one
		for (int i = 1, l = points.Length - 2; i < l; i++)
		{
			// Get the P values for this spline
			lastPrev = points[i - 1];
			prev = points[i];
			next = points[i + 1];
			nextNext = points[i + 2];

			// Add in the static points at the beginning of the curves
			if (i == 1)
			{
				pts[count] = lastPrev;
				count++;
				for (int j = 1, k = segmentResolution; j < k; j++)
				{
					float p = j * segmentInc;
					pts[count] = ThreePointLerp(lastPrev, prev, next, p);
					count++;
				}
			}

			// Add the left endpoint
			pts[count] = prev;
			count++;

			// Get the right endpoint, and the spline in between them
			for (int j = 1, k = segmentResolution; j < k; j++)
			{
				float p = j * segmentInc;
				// Blends the second half of the previous curve into the first half of the next,
				// weighted by 2p. This makes neighbouring curves meet smoothly.
				pts[count] = Vector3.Lerp(ThreePointLerp(lastPrev, prev, next, 0.5f + p),
										  ThreePointLerp(prev, next, nextNext, p), p * 2f);
				count++;
			}

			// Add in the static points at the end of the curves
			if (i == l - 1)
			{
				pts[count] = next;
				count++;
				for (int j = 1, k = segmentResolution; j < k; j++)
				{
					float p = j * segmentInc;
					pts[count] = ThreePointLerp(prev, next, nextNext, 0.5f + p);
					count++;
				}
				// The last point is written without advancing count, which fills the final slot
				// exactly.
				pts[count] = nextNext;
			}
		}

		return pts;
	}

	/// <summary>
	/// Fires a given projectile from the given position towards the given direction without
	/// any rotation
	/// </summary>
	/// <param name="projectilePrefab">Projectile prefab to spawn</param>
	/// <param name="startPos">Starting world position to spawn the projectile</param>
	/// <param name="startRotation">Starting rotation to spawn the projectile</param>
	/// <param name="fireDirection">Normalized direction of travel of the projectile</param>
	/// <param name="isEnemyProjectile">Whether or not the projectile will damage player ad objects</param>
	/// <returns>Instantiated BaseProjectile component on the fired projectile</returns>
	public static BaseProjectile FireProjectile(GameObject projectilePrefab, Vector3 startPos, Quaternion startRotation, Vector3 fireDirection, bool isEnemyProjectile = false)
	{
		// Returns null when the prefab has no BaseProjectile; the object is still spawned but not
		// fired.
		GameObject projectile = PrefabManager.Instance.SpawnPrefab(projectilePrefab, startPos, startRotation);
		BaseProjectile projectilePhysics = projectile.GetComponent<BaseProjectile>();
		if (projectilePhysics != null)
		{
			projectilePhysics.Fire(fireDirection, isEnemyProjectile);
		}

		return projectilePhysics;
	}

	/// <summary>
	/// Returns a random position inside the bounds of the world with a min distance from player
	/// Since the use case of the function is to spawn the UFO in a region where it is not in
	/// the player's view without making the distance VERY far. But keeping it bounded automatically
	/// so that the UFO cannot get stuck which it could if it the use case was different.
	/// </summary>
	/// <param name="minDistFromPlayer">Mininum distance this position should be from player</param>
	/// <returns>Random world position in the bounds, specified by minDistance from Player</returns>
	public static Vector3 GetRandomPositionInWorldBounds(float minDistFromPlayer = 0.5f)
    {
		Vector3 pos;
		Bounds worldBounds = Game.Instance.m_worldBounds;
		int j = 0;
		do
		{
			pos = worldBounds.extents;
			// Each axis offset is at most half that axis's extent, so positions fall in an
			// ellipsoid filling the inner half of the bounds.
			pos.Scale(Random.insideUnitSphere * 0.5f);
			pos += worldBounds.center;
			// After 50 tries the last position is returned even if it is closer than the minimum
			// distance.
			j++;
		} while (Vector3.Distance(pos, Camera.main.transform.position) < minDistFromPlayer && j < 50);

		return pos;
	}
	
	public static Ray GetRandomGroundRayInWorldBounds()
    {
		Bounds worldBounds = Game.Instance.m_worldBounds;
		Vector3 pos = worldBounds.center;
		pos.x += Random.Range(-worldBounds.extents.x, worldBounds.extents.x);
		pos.z += Random.Range(-worldBounds.extents.z, worldBounds.extents.z);
		// The origin is one full height above the centre, half a height above the top face, so the
		// downward ray starts outside the bounds.
		pos.y += worldBounds.size.y;

		return new Ray(pos, Vector3.down);
	}
	
	public static Ray GetRandomRayFromCamera(float minXRatio = 0.25f, float maxXRatio = 0.75f, float minYRatio = 0.25f, float maxYRatio = 0.75f)
    {
		// Ratios are fractions of the screen size, and the defaults pick from the middle half on
		// each axis. The Vector3 converts to Vector2 by dropping z.
		Vector2 pos = new Vector3
			(Random.Range(minXRatio, maxXRatio) * Screen.width,
			Random.Range(minYRatio, maxYRatio) * Screen.height);
		
		return Camera.main.ScreenPointToRay(pos);
	}
}
