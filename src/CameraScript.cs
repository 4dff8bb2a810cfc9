/*
 * Drives the main camera: keyboard movement and rotation, debug time-scale keys, mouse and touch
 * dragging with inertia, scroll and pinch zoom, screen shake, and scripted moves run as coroutines
 * on the single Instance. The ground is the z = 0 plane, so the camera's height is its negative z,
 * and ConstraintCamera keeps it within MinHeight–MaxHeight and inside a rectangle derived from
 * Bounds in Start. Manual input clears the static CameraIsAutoPanning flag, which each scripted
 * move checks every frame in order to stop early. The MouseLock, ZoomLock and PanLock flags cut
 * Update short in that order, and Unlock or FreeCam clear them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraScript : MonoBehaviour
{
	public static CameraScript Instance;
	const float CameraSpeed = 0.5f;

	/// <summary>
	/// Last frame's drag delta in world units, reused as a decaying velocity once the drag is
	/// released.
	/// </summary>
	public static Vector3 CameraAcceleration = Vector3.zero;
	/// <summary>
	/// Plane with normal along +z through the origin; ScreenToGround projects onto it.
	/// </summary>
	private static Plane groundplane = new Plane(Vector3.forward, new Vector3(0, 0, 0));
    /// <summary>
    /// Tangent of the half field of view: x includes the aspect ratio, so each component is the
    /// half-width or half-height seen per unit of distance.
    /// </summary>
    private Vector2 tanFOV_;
	public GameObject Bounds;
    public float MaxHeight;
    public float MinHeight = 10.0f;
    private Vector4 cameraLimits_ = new Vector4();

	public static bool CameraIsAutoPanning = false;
	public static bool MouseLock = false;
	public static bool ZoomLock = false;
	public static bool PanLock = false;

	void Awake ()
	{
		Instance = this;
	}
	
	void Start ()
	{
		if (Bounds != null)
		{
			//Calculate max height.
			Bounds bounds = Bounds.GetBounds();
            // Each height limit is the distance at which the view spans the full Bounds width or
            // height; MaxHeight defaults to the smaller one so the view fits both ways.
            tanFOV_ = new Vector2(Mathf.Tan(Camera.main.fieldOfView * Mathf.Deg2Rad * 0.5f) * Camera.main.aspect
                , Mathf.Tan(Camera.main.fieldOfView * Mathf.Deg2Rad * 0.5f));
			float heightLimitX = bounds.size.x * 0.5f / tanFOV_.x;
			float heightLimitY = bounds.size.y * 0.5f / tanFOV_.y;
			if (MaxHeight == 0)
			{
                MaxHeight = Mathf.Min(heightLimitX, heightLimitY);
			}
			// tanFOV_ cancels out, leaving ± half the bounds size around the world origin, not the
			// bounds' centre; e.g. a 40×20 bounds gives x in [-20, 20] and y in [-10, 10].
			cameraLimits_.x = -tanFOV_.x * heightLimitX;
			cameraLimits_.y = tanFOV_.x * heightLimitX;
			cameraLimits_.z = -tanFOV_.y * heightLimitY;
			cameraLimits_.w = tanFOV_.y * heightLimitY;
		}
    }
	
	void OnEnable ()
	{
		// Clears leftover inertia so a re-enabled camera does not drift.
		CameraAcceleration = Vector3.zero;
	}
	
	void Update ()
    {
		// Keyboard movement and time-scale keys run before the UI and lock checks, so they still
		// work over UI and while locked.
		if (Input.GetKey(KeyCode.W))
		{
			Camera.main.transform.Translate(Vector3.forward * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.S))
		{
			Camera.main.transform.Translate(Vector3.back * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.A))
		{
			Camera.main.transform.Translate(Vector3.left * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.D))
		{
			Camera.main.transform.Translate(Vector3.right * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.Q))
		{
			Camera.main.transform.Translate(Vector3.up * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.Z))
		{
			Camera.main.transform.Translate(Vector3.down * CameraSpeed);
			CameraIsAutoPanning = false;
		}
		
		
		if (Input.GetKey(KeyCode.UpArrow))
		{
			Camera.main.transform.Rotate(new Vector3(-1, 0, 0), CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.DownArrow))
		{
			Camera.main.transform.Rotate(new Vector3(-1, 0, 0), -CameraSpeed);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			Camera.main.transform.Rotate(new Vector3(0, 1, 0), -CameraSpeed, Space.World);
			CameraIsAutoPanning = false;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			Camera.main.transform.Rotate(new Vector3(0, 1, 0), CameraSpeed, Space.World);
			CameraIsAutoPanning = false;
		}

		if (Input.GetKey(KeyCode.X))
		{
			Time.timeScale = 0;
		}
		
		if (Input.GetKey(KeyCode.C))
		{
			Time.timeScale = 1;
		}
		
		if (UICamera.isOverUI)
		{
			return;
		}
		
		if (MouseLock)
		{
			return;
		}
		
		if (CameraAcceleration != Vector3.zero)
		{
			// Decays 12% per frame and is applied only while the left button is up; a delta of
			// length 1 falls below the 0.001 squared cutoff after about 27 frames.
			CameraAcceleration *= 0.88f;
			
			if (!Input.GetMouseButton(0))
			{
				Camera.main.transform.position -= CameraAcceleration;
				if (CameraAcceleration.sqrMagnitude < 0.001f)
				{
					CameraAcceleration = Vector3.zero;
				}
			}
		}

		if (ShakeDuration > 0)
		{
			ShakeDuration--;
			// The frame on which the shake ends restores the exact original position instead of a
			// random offset.
			transform.position = Shake_OriginalPosition + (ShakeDuration > 0 ? Random.insideUnitSphere * ShakeIntensity : Vector3.zero);
		}
		
		CurrentZoomStatus = ZoomStatus.None;
		if (ZoomLock)
		{
			return;
		}

		float ScrollWheel = Input.GetAxis("Mouse ScrollWheel");
		if (ScrollWheel != 0)
		{
			if (ScrollWheel > 0)
			{
				CurrentZoomStatus = ZoomStatus.ZoomIn;
			}
			if (ScrollWheel < 0)
			{
				CurrentZoomStatus = ZoomStatus.ZoomOut;
			}

			// A positive wheel value moves along the view direction (zoom in), scaled by 10.
			Camera.main.transform.position += Camera.main.transform.forward * (ScrollWheel * 10);
		}
		
		if (PanLock)
		{
			return;
		}
		
		// Mouse dragging is skipped during multi-touch so that the two-finger handler alone moves
		// the camera.
		if (Input.touchCount < 2)
		{
			DragCameraSingleButtonUpdate();
		}

		TwoFingerPanUpdate();

	    // Clamping runs only when no lock returned earlier.
	    Camera.main.transform.position = ConstraintCamera(Camera.main.transform.position);
	}
	
	
    
    private Vector3 Shake_OriginalPosition;
    private float ShakeIntensity = 0.0f;
    private int ShakeDuration = 0;
    
    /// <summary>
    /// Duration counts Update calls, not seconds.
    /// </summary>
    public void Shake(float intensity, int duration)
    {
    	Shake_OriginalPosition = Camera.main.transform.position;
    	ShakeIntensity = intensity;
    	ShakeDuration = duration;
    }
    
    
	Vector3 PreviousMousePosition;
	/// <summary>
	/// Left or middle button: the ground points under the previous and current cursor are compared
	/// and the camera moves by their difference, so the grabbed point stays under the cursor.
	/// </summary>
	public void DragCameraSingleButtonUpdate()
	{
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
		{
			PreviousMousePosition = Input.mousePosition;
			CameraAcceleration = Vector3.zero;
			CameraIsAutoPanning = false;
		}
		
		if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
		{
			Vector3 before = ScreenToGround(PreviousMousePosition);
			Vector3 after = ScreenToGround(Input.mousePosition);
			
			Vector3 diff = after - before;
			CameraAcceleration = diff;
			Camera.main.transform.position -= diff;
			
			CameraIsAutoPanning = false;
		}
		
		// Stored every frame, so the press frame starts from a zero delta.
		PreviousMousePosition = Input.mousePosition;
	}
	
	
	int PreviousTouchCount;
	Vector3 PreviousTwoTouchPosition;
	float PreviousTouchSpan;
	bool ZoomActivated = false;
	
	public void TwoFingerPanUpdate()
	{
		// On the frame a second finger lands, the midpoint and span baselines are reset so the
		// first pan and zoom deltas start from zero.
		if (Input.touchCount == 2 && PreviousTouchCount < 2)
		{
			CameraAcceleration = Vector3.zero;
			Vector2 midpoint = (Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f;
			PreviousTwoTouchPosition = new Vector3(midpoint.x,midpoint.y,0);
			PreviousTouchSpan = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
		}
		
		if (Input.touchCount < 2)
		{
			ZoomActivated = false;
		}
		
		if (Input.touches.Length == 2)
		{
			Vector2 midpoint = (Input.GetTouch(0).position + Input.GetTouch(1).position) * 0.5f;
			Vector3 twoTouchPosition = new Vector3(midpoint.x, midpoint.y, 0);
			Vector3 before = ScreenToGround(PreviousTwoTouchPosition);
			Vector3 after = ScreenToGround(twoTouchPosition);
			
			Vector3 diff = after - before;
			float span = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;
			
			if (!ZoomActivated)
			{
				// Pinch zoom engages only after the span changes by more than 60 pixels from the
				// baseline, so a plain two-finger pan does not zoom; it stays engaged until a
				// finger lifts.
				if (Mathf.Abs(span - PreviousTouchSpan) > 60)
				{
					ZoomActivated = true;
				}
			}
			
			if (ZoomActivated)
			{
				// Ratio of the old span to the new one scales the camera's distance to the ground
				// point under the old midpoint; e.g. spreading from 200 to 250 gives 0.8, moving
				// the camera to 80% of that distance (zoom in).
				float zoom = (PreviousTouchSpan / span);
				if (zoom > 1.01f)
				{
					CurrentZoomStatus = ZoomStatus.ZoomOut;
				}
				if (zoom < 0.99)
				{
					CurrentZoomStatus = ZoomStatus.ZoomIn;
				}
				Vector3 dir = Camera.main.transform.position - before;
				Camera.main.transform.position = before + dir * zoom;
				// The baseline span advances only while zoom is engaged, so the 60-pixel threshold
				// measures the total change since the touch began.
				PreviousTouchSpan = span;
			}
			
			CameraAcceleration = diff;
			Camera.main.transform.position -= diff;
			
			PreviousTwoTouchPosition = twoTouchPosition;
		}
		
		PreviousTouchCount = Input.touchCount;
	}

	
	
	/// <summary>
	/// Returns Vector3.zero when the ray does not hit the plane, for example when it runs parallel
	/// to it.
	/// </summary>
	public static Vector3 ScreenToGround(Vector3 screenpos)
	{
		Ray ray = Camera.main.ScreenPointToRay(screenpos);
		float distance = 0;

		if( groundplane.Raycast(ray, out distance) )
		{	
			Vector3 hit = ray.GetPoint(distance);
			return hit;
		}
		
		return Vector3.zero;
	}
	
	public static Vector3 WorldToScreen(Vector3 worldpos)
	{
		return Camera.main.WorldToScreenPoint(worldpos);
	}
	
	public static Vector3 WorldToScreenNormalised(Vector3 worldpos)
	{
		return Camera.main.WorldToViewportPoint(worldpos);
	}
	
	/// <summary>
	/// One easing step: 2% of the way to the position and 10% of the rotation per call, so it must
	/// be called every frame.
	/// </summary>
	public static void CameraMoveTo(Vector3 desiredposition, Quaternion desiredorientation)
	{
		Camera.main.transform.position = Vector3.Slerp(Camera.main.transform.position, desiredposition, 0.5f * 0.04f);
        Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, desiredorientation, 0.5f * 0.2f);
	}
	
	/// <summary>
	/// With waitforprevious true nothing is stopped, and the new routine runs alongside any that
	/// are still running.
	/// </summary>
	public static void StartCameraMove(IEnumerator routine, bool waitforprevious)
	{
		if (!waitforprevious)
		{
			Instance.StopAllCoroutines();
		}
		Instance.StartCoroutine(routine);
	}
	
	/// <summary>
	/// Keeps the current height and eases 2% per frame for up to 800 frames, stopping early once
	/// manual input clears CameraIsAutoPanning.
	/// </summary>
	public static IEnumerator PanTo(GameObject targetobject)
	{
		Vector3 CamTargetPosition = targetobject.transform.position;
		CamTargetPosition.z = Camera.main.transform.position.z;
		CameraIsAutoPanning = true;
		for (int i=0; i < 800; i++)
		{
			if (!CameraIsAutoPanning)
			{
				break;
			}
			// Needs a CameraScript on the main camera for the clamping.
			Camera.main.transform.position = Camera.main.GetComponent<CameraScript>().ConstraintCamera(Vector3.Slerp(Camera.main.transform.position, CamTargetPosition, 0.5f * 0.04f));
			yield return null;
		}
		CameraIsAutoPanning = false;
	}
	
	public void Pan(Vector3 position, float speed = 0.02f)
	{
		transform.position = ConstraintCamera(Vector3.Slerp(transform.position, position, speed));
	}
	
	/// <summary>
	/// Rises toward (0, 100, 0) while turning to face the target, with world forward as the up
	/// direction, then snaps to the clamped top position.
	/// </summary>
	public static IEnumerator MoveToTopDownView(GameObject targetobject)
	{
		Vector3 CamTargetPosition = targetobject.transform.position;
		Vector3 cameratopposition = new Vector3(0, 100, 0);
		CameraIsAutoPanning = true;
		for (int i=0; i < 800; i++)
		{
			if (!CameraIsAutoPanning)
			{
				break;
			}
			
			Quaternion CamDesiredOrientation = Quaternion.LookRotation(CamTargetPosition - Camera.main.transform.position, Vector3.forward);
			CameraMoveTo(cameratopposition, CamDesiredOrientation);
			yield return null;
		}
		CameraIsAutoPanning = false;
		Camera.main.transform.position = Camera.main.GetComponent<CameraScript>().ConstraintCamera(cameratopposition);
	}
	
	public static IEnumerator MoveToWhileLookingAt(Vector3 cameradestinationpoint, Vector3 cameralookatposition, Vector3 finalupvector, float rotationspeed)
	{
		CameraIsAutoPanning = true;
		Vector3 upvector = Camera.main.transform.up;
		// After n steps the fraction left is (1 − r)^n, so n = −5 / ln(1 − r) leaves about 0.7%,
		// plus two frames; e.g. r = 0.1 gives 47 + 2 = 49 frames. rotationspeed must lie strictly
		// between 0 and 1.
		int timeduration = (int)(-5 / Mathf.Log( 1 - rotationspeed) ) + 2;
		
		for (int i=0; i < timeduration; i++)
		{
			if (!CameraIsAutoPanning)
			{
				break;
			}
			
			Camera.main.transform.position += (cameradestinationpoint - Camera.main.transform.position) * rotationspeed;
			upvector += (finalupvector - upvector) * rotationspeed;
			Camera.main.transform.LookAt(cameralookatposition, upvector);
			
			yield return null;
		}
		CameraIsAutoPanning = false;
		// Snaps to the exact destination in case the easing stopped short or was interrupted.
		Camera.main.transform.position = cameradestinationpoint;
		Camera.main.transform.LookAt(cameralookatposition, upvector);
	}
	
	public static void Unlock()
	{
		PanLock = ZoomLock = MouseLock = false;
	}
	
	public delegate void Callback();

	/// <summary>
	/// Like MoveToTopDownView but limited to 100 frames with an unclamped snap; the callback runs
	/// even when manual input cuts the move short.
	/// </summary>
	public static IEnumerator TopDownTarget(GameObject targetobject, Callback callback)
	{
		Vector3 CamTargetPosition = targetobject.transform.position;
		Vector3 cameratopposition = new Vector3(0, 100, 0);
		CameraIsAutoPanning = true;
		
		for (int i=0; i < 100; i++)
		{
			if (!CameraIsAutoPanning)
			{
				break;
			}
			
			Quaternion CamDesiredOrientation = Quaternion.LookRotation(CamTargetPosition - Camera.main.transform.position, Vector3.forward);
			CameraMoveTo(cameratopposition, CamDesiredOrientation);
			yield return null;
		}
		
		CameraIsAutoPanning = false;
		Camera.main.transform.position = cameratopposition;
		callback();
	}
	
	public static void InstantTopDownTarget(GameObject targetobject)
	{
		Vector3 cameratopposition = new Vector3(0, 100, 0);
		Vector3 CamTargetPosition = targetobject.transform.position;
		// The orientation is computed from the camera's position before it moves; Slerp with t = 1
		// returns the end value, so the camera jumps immediately.
		Quaternion CamDesiredOrientation = Quaternion.LookRotation(CamTargetPosition - Camera.main.transform.position, Vector3.forward);

        Camera.main.transform.position = Vector3.Slerp(Camera.main.transform.position, cameratopposition, 1);
        Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, CamDesiredOrientation, 1);
	}
	
	public static void FreeCam()
	{
		Unlock ();
		Instance.StopAllCoroutines();
	}
	
	/// <summary>
	/// Height outside the Min/Max range is set to the negative limit, then x and y are clamped so
	/// the visible half-extent (−z × tan) stays within the limits; e.g. z = −10 with tanFOV_.x = 1
	/// keeps x within [−10, 10] for ±20 limits.
	/// </summary>
	Vector3 ConstraintCamera(Vector3 position)
	{
        if( Bounds == null )
            return position;
            
		Vector3 ret = position;
        if (Mathf.Abs(ret.z) > Mathf.Abs(MaxHeight))
            ret.z = -MaxHeight;
        if (Mathf.Abs(ret.z) < Mathf.Abs(MinHeight))
            ret.z = -MinHeight;
		float distanceToEdges_LR = -ret.z * tanFOV_.x;
		float distanceToEdges_UD = -ret.z * tanFOV_.y;
		
		// On x, Min caps the margin at the limit, so a view wider than the bounds pins x to 0.
		ret.x = Mathf.Clamp(ret.x, cameraLimits_.x + Mathf.Min(-cameraLimits_.x, distanceToEdges_LR),
				cameraLimits_.y - Mathf.Min(cameraLimits_.y, distanceToEdges_LR));
		ret.y = Mathf.Clamp(ret.y, cameraLimits_.z + distanceToEdges_UD, cameraLimits_.w - distanceToEdges_UD);
            
		return ret;
	}
	
	public enum ZoomStatus
	{
		None,
		ZoomIn,
		ZoomOut,
	}
	
	/// <summary>
	/// Set each frame from scroll or pinch; reset to None on frames that reach the zoom step.
	/// </summary>
	public ZoomStatus CurrentZoomStatus = ZoomStatus.None;
}
