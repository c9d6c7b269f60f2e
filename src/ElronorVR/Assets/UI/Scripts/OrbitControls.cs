/*
 * Turns mouse, scroll-wheel, touch and keyboard input into camera motion around a pivot, in either
 * orbit or first-person placement. Each frame, Update routes input through the event handlers,
 * which only build up pending deltas: sphericalDelta for rotation, scale for dolly or zoom, and
 * panOffset for pivot movement. UpdateControls then applies those deltas to the spherical state,
 * clamps them to angle, distance, zoom and box-collider limits, and places and aims the camera. A
 * separate path moves the pivot through a Rigidbody's velocity, with optional floor checks against
 * the "Appartement" layer. Once input goes quiet, the code switches on selected post effects and
 * anti-aliasing, and can show a supersampled still frame; any new input hides it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace elronor
{
	/// <summary>
	/// The Camera on this object is fetched in Initialize and supplies fieldOfView, pixel sizes and
	/// the off-screen render.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class OrbitControls : MonoBehaviour
	{
		/// <summary>
		/// DOLLY multiplies spherical.radius, which moves the camera; ZOOM multiplies
		/// spherical.fov, which narrows or widens the view.
		/// </summary>
		public enum TYPE_ZOOM {DOLLY, ZOOM};
		
		public string Version{
			get{return "2020.01.17.1";}
		}

		/// <summary>
		/// Pivot transform. If it is null at Initialize, an empty GameObject is created, and target
		/// is pointed at the same transform.
		/// </summary>
		public Transform center;
		private Camera camObject;

		[Tooltip("Current position in spherical coordinates")]
		public Spherical spherical;
		
		/// <summary>
		/// ROTATE, DOLLY and PAN are mouse drags handled by MouseMoveEvent. The TOUCH_ states are
		/// set by TouchStartEvent and read by TouchMoveEvent.
		/// </summary>
		private enum STATE {NONE = -1, ROTATE, DOLLY, PAN, TOUCH_ROTATE, TOUCH_PAN, TOUCH_DOLLY_PAN, TOUCH_DOLLY_ROTATE};
		private STATE state = STATE.NONE;
		
		public bool isEnable = true;
		
		/// <summary>
		/// Pending rotation in degrees, built up by RotateLeft and RotateUp and consumed by
		/// UpdateControls: cleared at once without damping, or decayed by (1 - dampingFactor) each
		/// frame with it.
		/// </summary>
		private Spherical sphericalDelta = new Spherical();
		
		/// <summary>
		/// Snapshot of pivot position and spherical state, written by SaveState and SetState and
		/// restored by ResetState.
		/// </summary>
		private Vector3 target0;
		private Spherical spherical0 = new Spherical();
		private Quaternion rotation;
		/// <summary>
		/// Pending world-space movement of the pivot, consumed by UpdateControls in the same way as
		/// sphericalDelta.
		/// </summary>
		private Vector3 panOffset;
		/// <summary>
		/// Scratch vectors for the per-axis test against panColliderExtrude.
		/// </summary>
		private Vector3 panCollision;
		private Vector3 panTest;
		/// <summary>
		/// Multiplicative dolly or zoom factor for the current frame. DollyIn divides it, DollyOut
		/// multiplies it, and UpdateControls resets it to 1.
		/// </summary>
		private float scale = 1;
		/// <summary>
		/// Value t in [-1,1] shifts the camera by a Lerp between -halfWidth and +halfWidth using
		/// (t+1)/2, so 0 keeps the look-at point centred and 1 moves the camera a full half-width
		/// to the right.
		/// </summary>
		[Range(-1,1)] public float horizontalCenterOffset = 0f;
		[Range(-1,1)] public float verticalCenterOffset = 0f;
		public Transform target;

		//INTERTIAL ROTATION
		private bool clicked = false;
		/// <summary>
		/// Right-click double-click detection: clickTime counts up from the first click and is
		/// compared with the 0.3 s clickDelay window.
		/// </summary>
		private float clickTime = 0;
		private float clickDelay = 0.3f;
		private Vector2 rotateStart;
		private Vector2 rotateEnd;
		private Vector2 rotateDelta;
		
		//PAN
		private Vector2 panStart;
		private Vector2 panEnd;
		private Vector2 panDelta;
		
		//ZOOM
		private Vector2 dollyStart;
        private Vector2 dollyEnd;
        private Vector2 dollyDelta;
		
		//WHEEL ZOOM STOP AUTO-ROTATION
		private bool wheelUsed = false;
		/// <summary>
		/// After the last wheel tick, wheelUsed stays true for this many realtime seconds, which
		/// holds back auto-rotation and the no-motion check in Update.
		/// </summary>
		private float wheelZoomTimer = 1f;
		private Coroutine wheelZoom;

		[Header("Inertia")]
		[Tooltip("Enable/disable damping")]
		public bool enableDamping;
		
		/// <summary>
		/// Fraction of the pending deltas applied each frame when damping is on. At 0.1, 10% is
		/// applied and 90% is carried into the next frame.
		/// </summary>
		public float dampingFactor = 0.1f;
		public TYPE_ZOOM typeZoom = TYPE_ZOOM.DOLLY;
		
		// Set to false to disable zooming
		[Header("Zoom")]
		[Tooltip("Uncheck to disable dollying/zooming")]
		public bool enableZoom = true;
		
		/// <summary>
		/// Used both as the exponent in ZoomScale and as the exponent on the pinch ratio.
		/// </summary>
		public float zoomSpeed = 1f;
		
		// Zoom and DOLLY distance constraints
		[Tooltip("How far you can dolly in")]
		public float minDistance = 0f;

		[Tooltip("How far you can dolly out")]
		public float maxDistance = 1000f;

		[Tooltip("How far you can zoom in")]
		public float minZoom = 30;

		[Tooltip("How far you can zoom out")]
		public float maxZoom = 100;
	
		// Set to false to disable rotating
		[Header("Rotate")]
		[Tooltip("Uncheck to disable rotating")]
		public bool enableRotate = true;

		//orbital mode OR FPS mode
		public bool inverseRotateX = false;
		public bool inverseRotateY = false;
		/// <summary>
		/// Width in degrees of the band next to a non-looping azimuth limit inside which RotateLeft
		/// scales rotation toward that limit down linearly.
		/// </summary>
		public float decelerateOffset = 0;
        private bool isNoMotion = true;
		
		public float rotateSpeed = 1.0f;
		
		// How far you can orbit vertically, upper and lower limits.
		// Range is -90 to 90
		[Tooltip("How far you can orbit vertically, lower limits.")]
        [Range(-90f, 90f)]
        public float minPolarAngle = -90; // up
		/// <summary>
		/// UpdateControls also clamps phi to ±89 after this range is applied.
		/// </summary>
		[Tooltip("How far you can orbit vertically, upper limits.")]
        [Range(-90f, 90f)]
        public float maxPolarAngle = 90; // down
		
		// How far you can orbit horizontally, upper and lower limits.
		// If set, must be a sub-interval of the interval [ - 360, 360 ].
		[Tooltip("How far you can orbit horizontally, lower limits.")]
		[Range(-360f, 360f)]        
		public float minAzimuthAngle = -360; // left
        /// <summary>
        /// When the lower and upper limits are exactly -360 and 360, theta wraps freely and
        /// decelerateOffset has no effect.
        /// </summary>
        [Tooltip("How far you can orbit horizontally, upper limits.")]
		[Range(-360f, 360f)]            
        public float maxAzimuthAngle = 360;  // right

		[Header("Pan")]
		[Tooltip("Uncheck to disable panning")]
		// Is true if mouse pan is enabled
		public bool enablePan = true;	
		
		// Pan multiplier
		public float panSpeed = 1;
		
		/// <summary>
		/// Fraction of the camera's spherical offset whose x component is added to the look-at
		/// point; 0 makes the camera look straight at the pivot.
		/// </summary>
		[Range(0,1)] public float followOffset = 0;
		
		/// <summary>
		/// Only gates the panColliderGlobal clamp; panColliderExtrude is tested whenever the array
		/// is non-null.
		/// </summary>
		public bool enablePanCollider = false;
		public BoxCollider panColliderGlobal;
		public BoxCollider[] panColliderExtrude;

		// How fast you can pan with keys
		[Tooltip("pixels moved per arrow key push")]
		// Key pan speed
		public float keyPanSpeed = 7;
		
		[Tooltip("if checked, pan in screen-space")]
		// if checked, pan in screen-space
		public bool screenSpacePanning = false;	

		[Header("Auto Rotation")]
        [Tooltip("enable/disable auto rotation")]
		public bool autoRotate = false;
		/// <summary>
		/// Realtime seconds of idleness before auto-rotation starts.
		/// </summary>
		public float autoRotateTimer = 5f;
		public float autoRotateSpeed = 2f;
		private bool isAutoRotation = false;
		private Coroutine autoRotation;
		private float AutoRotationAngle {
			// Degrees added per UpdateControls call, so a speed of 2 turns 0.2° per frame, which
			// depends on frame rate.
			get { return 0.1f * autoRotateSpeed; }
		}

		/// <summary>
		/// With zoomSpeed 1 this is 0.95, so DollyOut multiplies radius or fov by 0.95 and DollyIn
		/// multiplies it by about 1.053.
		/// </summary>
		private float ZoomScale {get{ return Mathf.Pow( 0.95f, zoomSpeed); } }
		private bool isAzimuthLooping { get{ return minAzimuthAngle == -360 && maxAzimuthAngle == 360; } }

        [Header("No Motion Lanczos Filtering")]
        [Tooltip("enable/disable no motion Lanczos filtering")]
        public bool enableNMLF = false;
        public RawImage targetRenderTexture;
        private RenderTexture destRt;
        private Material lanczosRender;
		/// <summary>
		/// Supersampling factor: the still frame is rendered at pixelWidth*sampling by
		/// pixelHeight*sampling.
		/// </summary>
		public int sampling = 2;

		[Header("No Motion Anti-aliasing")]
		[Tooltip("enable/disable no motion Anti-aliasing")]
		public bool enableNMAA = false;
		/// <summary>
		/// Mode restored on the PostProcessLayer when motion stops; None is used while moving.
		/// </summary>
		public PostProcessLayer.Antialiasing antialiasing = PostProcessLayer.Antialiasing.TemporalAntialiasing;

		[Header("No Motion Post Processing")]
		[Tooltip("enable/disable no motion post processing")]
		public bool enableNMEffects = false;
		[Tooltip("write name (without space) of post processing to be activate on no motion")]
		public string[] postProcessings;

		[Header("Mouse Over UI Permission")]
		public int allowedCount = 0;
		public string[] ignoreTagList;
		public string[] requireTagList;

		private List<RaycastResult> results = new List<RaycastResult>();
		private PointerEventData eventData;
		private Vector2 eventPosition = Vector2.zero;

		[Header("Target Velocity")]
		public float m_MaxSpeed = 1f;
		/// <summary>
		/// Seconds over which ResetVelocity's snapshot velocity is eased to zero.
		/// </summary>
		public float m_DecelerationTIme = 1f;
		public float m_ShiftMultiplier = 2f;
		public Rigidbody m_TargetRigidbody;
		private Vector3 m_LastVelocity;
		private bool m_NeedResetVelocity = false;
		private float m_ActualDecelerationTime = 1f;
		/// <summary>
		/// Arrival radius for GoToPoint; within it UpdateVelocity starts deceleration.
		/// </summary>
		public float m_DistToPoint = 0.3f;
		private bool m_OnGoingPoint = false;
		private Vector3 m_PointOnGoing;

		/// <summary>
		/// Height of the pivot above the floor hit below it. When isOrbit is false, Update clamps
		/// distFromFloor to [1.5, 2.5] and eases the pivot toward that height.
		/// </summary>
		public float baseDistFromFloor = 1.5f;
		public float distFromFloor = 1.5f;
		public bool isOrbit = true;

		/// <summary>
		/// When set, MoveOnForward and MoveOnRight only allow motion while the floor probed ahead
		/// is this object.
		/// </summary>
		public GameObject m_LockedFloor;

		public Camera m_SubCam;

        /// <summary>
        /// Measures the pivot's height above the first "Appartement" collider straight below it. If
        /// the ray hits nothing, both fields stay unchanged.
        /// </summary>
        public void SetBaseDistanceFromFloor(){
			LayerMask layer = LayerMask.GetMask(new string[]{"Appartement"});

			RaycastHit hit;
			if(Physics.Raycast(new Ray(target.position, Vector3.down), out hit, Mathf.Infinity, layer))
			{
				distFromFloor = Vector3.Distance(hit.point, target.position);
				baseDistFromFloor = distFromFloor;
			}
		}

        /// <summary>
        /// Same measurement from an arbitrary position; isOrbit is only updated when the ray hits.
        /// </summary>
        public void ForceBaseDistFromFloor(Vector3 pos, bool isOrbital){
			LayerMask layer = LayerMask.GetMask(new string[]{"Appartement"});

			RaycastHit hit;
			if(Physics.Raycast(new Ray(pos, Vector3.down), out hit, Mathf.Infinity, layer))
			{
				distFromFloor = Vector3.Distance(hit.point, pos);
				baseDistFromFloor = distFromFloor;
				isOrbit = isOrbital;
			}
		}

		/// <summary>
		/// Eases the pivot's y toward floor + distFromFloor: by 10% per frame when too low, and by
		/// 70% when too high. With floor 0, distFromFloor 1.5 and y 3, the next y is 3 + (1.5 - 3)
		/// * 0.7 = 1.95.
		/// </summary>
		private void SetTargetAtDistance(){
			LayerMask layer = LayerMask.GetMask(new string[]{"Appartement"});
		
			RaycastHit hit;
			if(Physics.Raycast(new Ray(target.position, Vector3.down), out hit, Mathf.Infinity, layer))
			{
				float dist = Vector3.Distance(hit.point, target.position);
				
				if(dist < distFromFloor){
					target.position = Vector3.Lerp(target.position, new Vector3(target.position.x, hit.point.y + distFromFloor, target.position.z), 0.1f);
				}else if (dist > distFromFloor)
				{
					target.position = Vector3.Lerp(target.position, new Vector3(target.position.x, hit.point.y + distFromFloor, target.position.z), 0.7f);
				}
			}
		}

		/// <summary>
		/// Cancels any deceleration in progress and predicts the velocity after this push. It then
		/// probes the floor 0.1 units ahead along that prediction; with a locked floor, a hit on
		/// another object or no hit at all stops the body. Otherwise it adds (1 - angularDrag) *
		/// forward * direction and clamps the speed to m_MaxSpeed * speedMultiplier.
		/// transform.forward is the camera's axis, so the push can have a vertical part.
		/// </summary>
		public void MoveOnForward(int direction, float speedMultiplier){
			m_NeedResetVelocity = false;

			Vector3 _direction = transform.forward * direction * (1 - m_TargetRigidbody.angularDrag);
			Vector3 _finalVelocity = m_TargetRigidbody.velocity + _direction;
			Vector3 _hitDetectionStartPos = transform.position + (_finalVelocity.normalized / 10);

            if(m_LockedFloor != null){
				LayerMask layer = LayerMask.GetMask(new string[]{"Appartement"});
				RaycastHit _hit;
				if(Physics.Raycast(new Ray(_hitDetectionStartPos, -Vector3.up), out _hit, Mathf.Infinity, layer)){
					if(_hit.collider.gameObject != m_LockedFloor){
						// Zeroing before ResetVelocity makes the deceleration snapshot zero, so
						// the body stays stopped.
						m_TargetRigidbody.velocity = Vector3.zero;
						ResetVelocity();
						return;
					}
				}else{
					m_TargetRigidbody.velocity = Vector3.zero;
					ResetVelocity();
					return;
				}
			}

			m_TargetRigidbody.velocity += transform.forward * direction * (1 - m_TargetRigidbody.angularDrag);

			if(m_TargetRigidbody.velocity.magnitude > m_MaxSpeed * speedMultiplier){
				m_TargetRigidbody.velocity = Vector3.ClampMagnitude(m_TargetRigidbody.velocity, m_MaxSpeed * speedMultiplier);
			}
		}

		/// <summary>
		/// Same steps as MoveOnForward, using the camera's right axis.
		/// </summary>
		public void MoveOnRight(int direction, float speedMultiplier){
			m_NeedResetVelocity = false;
			
			Vector3 _direction = transform.right * direction * (1 - m_TargetRigidbody.angularDrag);
			Vector3 _finalVelocity = m_TargetRigidbody.velocity + _direction;
			Vector3 _hitDetectionStartPos = transform.position + (_finalVelocity.normalized / 10);

			if(m_LockedFloor != null){
				LayerMask layer = LayerMask.GetMask(new string[]{"Appartement"});
				RaycastHit _hit;
				if(Physics.Raycast(new Ray(_hitDetectionStartPos, -Vector3.up), out _hit, Mathf.Infinity, layer)){
					if(_hit.collider.gameObject != m_LockedFloor){
						m_TargetRigidbody.velocity = Vector3.zero;
						ResetVelocity();
						return;
					}
				}else{
					m_TargetRigidbody.velocity = Vector3.zero;
					ResetVelocity();
					return;
				}
			}

			m_TargetRigidbody.velocity += transform.right * direction * (1 - m_TargetRigidbody.angularDrag);

			if(m_TargetRigidbody.velocity.magnitude > m_MaxSpeed * speedMultiplier){
				m_TargetRigidbody.velocity = Vector3.ClampMagnitude(m_TargetRigidbody.velocity, m_MaxSpeed * speedMultiplier);
			}
		}

		/// <summary>
		/// Turns the view horizontally by direction * speedMultiplier degrees through RotateLeft,
		/// so inverseRotateX and the azimuth limits apply.
		/// </summary>
		public void RotateCamera(int direction, float speedMultiplier){
			RotateLeft(direction * speedMultiplier);
		}

		/// <summary>
		/// Starts deceleration: snapshots the current velocity for UpdateVelocity to ease toward
		/// zero, and ends any GoToPoint travel.
		/// </summary>
		public void ResetVelocity(){
			m_ActualDecelerationTime = 0f;
			m_LastVelocity = m_TargetRigidbody.velocity;
			m_NeedResetVelocity = true;
			m_OnGoingPoint = false;
		}

		/// <summary>
		/// Flattens the point to the pivot's height and sets a velocity toward it of distance * (1
		/// - angularDrag), capped at 3 * m_MaxSpeed. At 4 units with no drag and m_MaxSpeed 1, the
		/// speed is capped to 3. The velocity is set once; UpdateVelocity ends the trip on arrival.
		/// </summary>
		public void GoToPoint(Vector3 point){
			m_NeedResetVelocity = false;
			m_OnGoingPoint = true;
			point = new Vector3(point.x, target.position.y, point.z);
			m_TargetRigidbody.velocity = (point - target.position).normalized * (1 - m_TargetRigidbody.angularDrag) * Vector3.Distance(point, target.position);
			if(m_TargetRigidbody.velocity.magnitude > m_MaxSpeed * 3f){
				m_TargetRigidbody.velocity = Vector3.ClampMagnitude(m_TargetRigidbody.velocity, m_MaxSpeed * 3f);
			}
			m_PointOnGoing = point;
		}

		/// <summary>
		/// The Lerp parameter is elapsed time divided by m_DecelerationTIme and is clamped at 1, so
		/// velocity stays zero afterwards. With a 1 s time, 0.25 s in leaves 75% of the snapshot.
		/// </summary>
		private void UpdateVelocity(){

			if(m_NeedResetVelocity){
				m_ActualDecelerationTime += Time.deltaTime;
				m_TargetRigidbody.velocity = Vector3.Lerp(m_LastVelocity, Vector3.zero, m_ActualDecelerationTime / m_DecelerationTIme);
			}

			if(m_OnGoingPoint){
				if(Vector3.Distance(target.position, m_PointOnGoing) < m_DistToPoint){
					ResetVelocity();
				}
			}
		}

		private void Start()
		{
			// Initialize must run first so that target is assigned before its Rigidbody is looked
			// up.
			Initialize();
			if(m_TargetRigidbody == null){
				m_TargetRigidbody = target.GetComponent<Rigidbody>();
			}
		}

		/// <summary>
		/// Can be called again, since the material and pivot are only created when missing.
		/// SaveState records the pivot and spherical values present at that moment as the reset
		/// point. An EventSystem is ensured before PointerEventData is built, because
		/// IsPointerOverUI raycasts through it.
		/// </summary>
		public void Initialize()
		{
			camObject = GetComponent<Camera>();
            if (enableNMLF && lanczosRender == null)
            {
                lanczosRender = new Material(Shader.Find("Elronor/LanczosRender"));
                if (targetRenderTexture == null)
                {
                    Debug.LogError("OrbitControls: You have to create a Canvas UI Raw Image and set it to Target Render Texture.");
                }
                else
                {
                    targetRenderTexture.gameObject.SetActive(false);
                }
            }
			
			if(center == null){
				center = new GameObject("Spherical Orbit Target").transform;
			}
			target = center;
			SaveState();

			if(EventSystem.current == null){
				center.gameObject.AddComponent<EventSystem>();
				center.gameObject.AddComponent<StandaloneInputModule>();
			}
			eventData = new PointerEventData(EventSystem.current);
		}

		/// <summary>
		/// Switching off also ends any drag in progress by returning state to NONE.
		/// </summary>
		public void SetActive(bool _active){
			isEnable = _active;
			if(!_active)
			{
				state = STATE.NONE;
			}
		}

		/// <summary>
		/// Replaces the reset snapshot without moving the pivot or the camera.
		/// </summary>
		public void SetState(Vector3 _target, Spherical _spherical)
		{
			target0 = _target;
			spherical0.Set(_spherical);
		}
		
		public void SaveState()
		{
			target0 = target.position;
			spherical0.Set(spherical);
		}

		/// <summary>
		/// Calls OnChangeEvent so the still image and rest effects are removed and the
		/// auto-rotation timer starts again.
		/// </summary>
		public void ResetState()
		{
			spherical.Set(spherical0);
			target.position = target0;
			
			OnChangeEvent();
		}

		/// <summary>
		/// Clamps each bound to [-360, 360]; setting both to the extremes turns on free wrapping.
		/// </summary>
		public void SetAzimuthLimit(float min, float max)
		{
			minAzimuthAngle = Mathf.Max(-360, Mathf.Min(360, min));
			maxAzimuthAngle = Mathf.Max(-360, Mathf.Min(360, max));
		}

		/// <summary>
		/// Moves the pivot and makes that position the new reset position; spherical0 is left as
		/// is.
		/// </summary>
		public void SetTarget(Vector3 _target){
			target.position = _target;
			target0 = target.position;
		}

		public void SetTarget(float x, float y, float z){
			target.position = new Vector3(x, y, z);
			target0 = target.position;
		}

		/// <summary>
		/// Derives the spherical state from the camera offset relative to the new pivot, then saves
		/// both as the reset state.
		/// </summary>
		public void SetSpherical(Vector3 _target, Vector3 _position)
		{
			target.position = _target;
			spherical.Set(_position - target.position);
			SaveState();
		}

		/// <summary>
		/// Returns a new spherical for a position relative to the current pivot without changing
		/// any state.
		/// </summary>
		public Spherical GetSpherical(Vector3 _position)
		{
			return new Spherical().Get(_position - target.position);
		}

		public Spherical GetSpherical(Vector3 _target, Vector3 _position)
		{
			return new Spherical().Get(_position - _target);
		}

		/// <summary>
		/// These overloads also overwrite spherical0, so ResetState returns to the new values.
		/// </summary>
		public void SetSpherical(Spherical _spherical)
		{
			spherical.Set(_spherical);
			spherical0.Set(spherical);
		}

		public void SetSpherical(float _radius, float _phi, float _theta, float _fov)
		{
			spherical.Set(_radius, _phi, _theta, _fov);
			spherical0.Set(spherical);
		}

		public void SetSpherical(float _rX, float _rY, float _rZ, float _phi, float _theta, float _fov)
		{
			spherical.Set(new Vector3(_rX, _rY, _rZ), _phi, _theta, _fov);
			spherical0.Set(spherical);
		}

		/// <summary>
		/// Adds to the pending azimuth change, with the sign set by inverseRotateX. Near a limit it
		/// scales the whole pending delta by the remaining room divided by decelerateOffset.
		/// Example, default sign: max 90, theta 85, offset 10, angle -2 gives a delta of +2, scaled
		/// by 5/10 to +1.
		/// </summary>
		public void RotateLeft(float angle)
		{
			if(inverseRotateX)
			{
				sphericalDelta.theta += angle;
				if(!isAzimuthLooping)
				{
					if(decelerateOffset > 0 && angle > 0 && maxAzimuthAngle - spherical.theta <= decelerateOffset)
					{
						float overlap = (maxAzimuthAngle - spherical.theta) / decelerateOffset;
						sphericalDelta.theta *= overlap;
					}
					else if(decelerateOffset > 0 && angle < 0 && spherical.theta - minAzimuthAngle <= decelerateOffset)
					{
						float overlap = (spherical.theta - minAzimuthAngle) / decelerateOffset;
						sphericalDelta.theta *= overlap;
					}
				}
			}else{
				sphericalDelta.theta -= angle;
				if(!isAzimuthLooping)
				{
					if(decelerateOffset > 0 && angle < 0 && maxAzimuthAngle - spherical.theta <= decelerateOffset)
					{
						float overlap = (maxAzimuthAngle - spherical.theta) / decelerateOffset;
						sphericalDelta.theta *= overlap;
					}
					else if(decelerateOffset > 0 && angle > 0 && spherical.theta - minAzimuthAngle <= decelerateOffset)
					{
						float overlap = (spherical.theta - minAzimuthAngle) / decelerateOffset;
						sphericalDelta.theta *= overlap;
					}
				}
			}
		}

		/// <summary>
		/// The sign is set by inverseRotateY; polar limits are only enforced by the clamp in
		/// UpdateControls.
		/// </summary>
		public void RotateUp(float angle)
		{
			if(inverseRotateY)
			{
				sphericalDelta.phi += angle;
			}
			else{
				sphericalDelta.phi -= angle;
			}
		}

		public void DollyIn(float dollyScale)
		{
			scale /= dollyScale;
		}

		public void DollyOut(float dollyScale)
		{
			scale *= dollyScale;
		}

		/// <summary>
		/// Screen-space panning follows the camera's up axis. Otherwise Cross(up, right) gives a
		/// level vector perpendicular to right, so vertical drags slide the pivot along the ground
		/// plane.
		/// </summary>
		public void PanUp(float distance)
		{
			if(screenSpacePanning)
			{
				panOffset -= transform.up * distance;
			}
			else
			{
				panOffset -= Vector3.Cross(Vector3.up, transform.right) * distance;
			}
		}

		public void PanLeft(float distance)
		{			
			panOffset -= transform.right * distance;
		}

		/// <summary>
		/// Converts a pixel drag to world units using the half-height of the view at the pivot's
		/// distance, with that distance floored at 10. At distance 10 and fov 60, the half-height
		/// is 5.77, so a 100 px drag on a 1080 px screen pans 2*100*5.77/1080 ≈ 1.07 units.
		/// </summary>
		private void Pan (float deltaX, float deltaY)
		{
			Vector3 offset = transform.position - target.position;
            float targetDistance = offset.magnitude;
			targetDistance = Mathf.Max(10.0f, targetDistance);
 			targetDistance *= Mathf.Tan(camObject.fieldOfView / 2 * Mathf.PI / 180.0f);
            PanLeft(2 * deltaX * targetDistance / camObject.pixelHeight);
            PanUp(-2 * deltaY * targetDistance / camObject.pixelHeight);
        }

		/// <summary>
		/// Per-frame pipeline. Apply the rotation delta, wrap and clamp theta and phi, apply scale
		/// to radius or fov, filter and apply the pan, clamp the pivot into the global box, and
		/// place and aim the camera. Finally, decay or clear the deltas.
		/// </summary>
		public void UpdateControls()
		{
			if(isAutoRotation){
				RotateLeft(AutoRotationAngle);
			}

			if(enableDamping)
			{
				spherical.theta += sphericalDelta.theta * dampingFactor;
				spherical.phi += sphericalDelta.phi * dampingFactor;
			}
			else
			{
				spherical.theta += sphericalDelta.theta;
				spherical.phi += sphericalDelta.phi;
			}
			// A single ±360 step is enough because each frame adds only a small delta; the clamp
			// below then applies the limits.
			if(spherical.theta < -360){
				spherical.theta += 360;
			}
			if(spherical.theta > 360){
				spherical.theta -= 360;
			}
			spherical.theta = Mathf.Max(minAzimuthAngle, Mathf.Min(maxAzimuthAngle, spherical.theta));
			spherical.phi = Mathf.Max(minPolarAngle, Mathf.Min(maxPolarAngle, spherical.phi));
			// Keeps the view off the exact poles, where LookAt with the default up vector has no
			// defined roll.
			spherical.phi = Mathf.Max(-89, Mathf.Min(89, spherical.phi));

			switch (typeZoom) {
				case TYPE_ZOOM.DOLLY:
					// radius is a vector, so scaling keeps its direction and changes only the
					// distance.
					spherical.radius *= scale;
				break;
				case TYPE_ZOOM.ZOOM:
					spherical.fov *= scale;
				break;
			}
			// fov is clamped in both modes, so in DOLLY mode camObject.fieldOfView is still held
			// within [minZoom, maxZoom].
			spherical.fov = Mathf.Max(minZoom, Mathf.Min(maxZoom, spherical.fov));
			camObject.fieldOfView = spherical.fov;

			// If the pivot plus this frame's pan would enter an extrude box, only the axis
			// components that alone stay outside it are kept. A move blocked along x can still
			// slide along z.
			if(panColliderExtrude != null)
			{
				Vector3 panTargetOffset = enableDamping ? panOffset * dampingFactor : panOffset;

				for(int i = 0, n = panColliderExtrude.Length; i < n; ++i)
				{
					if(panColliderExtrude[i].bounds.Contains(target.position + panTargetOffset))
					{
						float calcX = panTargetOffset.x;
						float calcY = panTargetOffset.y;
						float calcZ = panTargetOffset.z;
						panCollision.Set(0,0,0);

						panTest.Set(calcX,0,0);
						if(!panColliderExtrude[i].bounds.Contains(target.position + panTest))
						{
							panCollision.x = calcX;
						}
						panTest.Set(0,calcY,0);
						if(!panColliderExtrude[i].bounds.Contains(target.position + panTest))
						{
							panCollision.y = calcY;
						}
						panTest.Set(0,0,calcZ);
						if(!panColliderExtrude[i].bounds.Contains(target.position + panTest))
						{
							panCollision.z = calcZ;
						}
						panOffset = panCollision;
					}
				}
			}

			if(enableDamping)
			{
				target.position += panOffset * dampingFactor;
			}
			else
			{
				target.position += panOffset;
			}

			// If the pivot has left the global box, each axis is clamped back to the box bounds.
			if(enablePanCollider)
			{
				if(panColliderGlobal != null)
				{
					if(!panColliderGlobal.bounds.Contains(target.position))
					{
						float calcX = target.position.x;
						float calcY = target.position.y;
						float calcZ = target.position.z;

						calcX = Mathf.Max(panColliderGlobal.bounds.min.x, Mathf.Min(panColliderGlobal.bounds.max.x, calcX));
						calcY = Mathf.Max(panColliderGlobal.bounds.min.y, Mathf.Min(panColliderGlobal.bounds.max.y, calcY));
						calcZ = Mathf.Max(panColliderGlobal.bounds.min.z, Mathf.Min(panColliderGlobal.bounds.max.z, calcZ));
						
						target.position = new Vector3(calcX, calcY, calcZ);
					}
				}
			}

			spherical.distance = spherical.radius.magnitude;
			// Zero distance means first-person placement: the camera sits on the pivot and its
			// rotation is taken directly from phi and theta.
			if(spherical.distance == 0)
			{
				rotation = Quaternion.Euler(spherical.phi, spherical.theta, 0);
                transform.rotation = rotation;
				transform.position = target.position;
			}
			else
			{
				// Clamps the distance, then rebuilds radius with the same direction at the clamped
				// length.
				spherical.distance = Mathf.Max(minDistance , Mathf.Min(maxDistance, spherical.distance));
				spherical.radius = spherical.radius.normalized * spherical.distance;
				transform.position = spherical.Cartesian + target.position;
                Spherical _s = new Spherical();
                _s.Set(spherical);
                _s.radius *= followOffset;
                Vector3 _lookAt = target.position + new Vector3(_s.Cartesian.x, 0, 0);
				transform.LookAt(_lookAt);

				// HooR is fieldOfView, Unity's vertical angle, in radians; VooR is the matching
				// horizontal angle derived from the aspect ratio.
				float HooR = camObject.fieldOfView * Mathf.Deg2Rad;
				float VooR = 2 * Mathf.Atan(Mathf.Tan (HooR / 2) * camObject.aspect);
				Vector3 LookAt = _lookAt - transform.position;
				float VmoveRate = LookAt.magnitude; 
				// Half-width and half-height of the view at the look-at depth; the centre offsets
				// below lerp between their negative and positive values.
				float horizontalOffset = Mathf.Tan(VooR / 2) * VmoveRate;
				float verticalOffset = Mathf.Tan(camObject.fieldOfView * Mathf.Deg2Rad / 2) * VmoveRate;

				float horizontalOffsetCorrected = Mathf.Lerp(-horizontalOffset, horizontalOffset, ((horizontalCenterOffset + 1) / 2));
				float verticalOffsetCorrected =  Mathf.Lerp(-verticalOffset, verticalOffset, ((verticalCenterOffset + 1) / 2));
				
				transform.position += transform.right * horizontalOffsetCorrected;
				transform.position += transform.up * verticalOffsetCorrected;
			}

			// With damping the remaining deltas fade geometrically; for example, at 0.1 each frame
			// keeps 90% of what was left.
			if(enableDamping)
			{
				sphericalDelta.theta *= 1 - dampingFactor;
				sphericalDelta.phi *= 1 - dampingFactor;
				panOffset *= 1 - dampingFactor;
			}
			else
			{
				sphericalDelta.Set(0,0,0);
				panOffset.Set(0,0,0);
			}
			scale = 1;
		}


		/// <summary>
		/// Realtime waits ignore Time.timeScale, so the idle delays hold even when the game is
		/// paused.
		/// </summary>
		private IEnumerator StartAutoRotate()
		{
			yield return new WaitForSecondsRealtime(autoRotateTimer);
			
			isAutoRotation = true;
		}

		private IEnumerator StartWheelZoom()
		{
			yield return new WaitForSecondsRealtime(wheelZoomTimer);
			
			wheelUsed = false;
		}
		
		/// <summary>
		/// Called on every user input. It marks motion, cancels pending or running auto-rotation so
		/// the timer restarts on the next idle frame, hides the still image and turns rest effects
		/// off.
		/// </summary>
		private void OnChangeEvent()
		{
			isNoMotion = false;
			if(autoRotation != null){
				StopCoroutine(autoRotation);
				autoRotation = null;
			}
			isAutoRotation = false;

			if(enableNMLF)
			{
				targetRenderTexture.gameObject.SetActive(false);
			}
			SetActivePostEffects(false);
		}

		private void Update()
		{
			// Velocity easing and floor following run before the UI check, so they continue while
			// the pointer is over UI.
			UpdateVelocity();
			if(!isOrbit){
				distFromFloor = Mathf.Clamp(distFromFloor, 1.5f, 2.5f);
				SetTargetAtDistance();	
			}

			// Even when input is blocked, UpdateControls still runs so that damped deltas finish.
			if(IsPointerOverUI()){
				UpdateControls();
				return;
			}
			
			if(Input.GetMouseButtonDown(0)){
				MouseDownEvent(0);
				OnChangeEvent();
			}
			if(Input.GetMouseButtonDown(1)){
				MouseDownEvent(1);
				OnChangeEvent();
			}
			if(Input.GetMouseButtonDown(2)){
				MouseDownEvent(2);
				OnChangeEvent();
			}
			IsDoubleTap();
			
			// TouchStartEvent uses the total touch count, so a second finger landing switches from
			// rotate to pinch and pan.
			if(Input.touchCount > 0)
			{
				foreach(Touch _touch in Input.touches){
					switch(_touch.phase){

						case TouchPhase.Began:
							TouchStartEvent();
							OnChangeEvent();
						break;

						case TouchPhase.Moved:
							TouchMoveEvent();
						break;

						case TouchPhase.Ended :
							TouchEndEvent();
						break;
					}
					
				}
			}
			if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
			{
				MouseUpEvent();
			}

			
            // Idle branch, entered only when no drag is active and the wheel timer has expired. It
            // first starts the auto-rotation timer; after that, when both deltas are near zero, it
            // fires the rest effects once, guarded by isNoMotion.
            if (state == STATE.NONE && wheelUsed == false)
            {
                if (autoRotate == true && autoRotation == null)
                {
                    autoRotation = StartCoroutine(StartAutoRotate());
                }
                else if (!isNoMotion && !sphericalDelta.IsMoving() && Mathf.Abs(panOffset.sqrMagnitude) < Mathf.Epsilon * Mathf.Epsilon)
                {
                    isNoMotion = true;
                    SetActivePostEffects(true);
                    StartCoroutine(AntiAliasing());
                }
            }
            else if(state == STATE.ROTATE || state == STATE.DOLLY || state == STATE.PAN){
				MouseMoveEvent();
			}
				
			// Each wheel tick restarts the wheelUsed timer, so it expires wheelZoomTimer seconds
			// after the last tick.
			if(Input.mouseScrollDelta.y != 0){
				if(wheelUsed == true && wheelZoom != null){
					StopCoroutine(wheelZoom);
					wheelZoom = null;
				}
				wheelUsed = true;
				wheelZoom = StartCoroutine(StartWheelZoom());
				MouseWheelEvent();
				OnChangeEvent();
			}

			// Ctrl with keypad 8 or 2 changes the move speed by 0.1 within [0.1, 10]; the message
			// shows it rounded to one decimal.
			if(Input.GetKey(KeyCode.LeftControl)){
				if(Input.GetKeyDown(KeyCode.Keypad8)){
					m_MaxSpeed += 0.1f;
					m_MaxSpeed = Mathf.Clamp(m_MaxSpeed, 0.1f, 10);
					if(CanvasManager.instance.m_Vanishing != null){
						CanvasManager.instance.m_Vanishing.DisplayMessage("speed : " + (Mathf.Round(m_MaxSpeed * 10) / 10), 1f);
					}
				}

				if(Input.GetKeyDown(KeyCode.Keypad2)){
					m_MaxSpeed -= 0.1f;
					m_MaxSpeed = Mathf.Clamp(m_MaxSpeed, 0.1f, 10);
					if(CanvasManager.instance.m_Vanishing != null){
						CanvasManager.instance.m_Vanishing.DisplayMessage("speed : " + (Mathf.Round(m_MaxSpeed * 10) / 10), 1f);
					}
				}
			}

			UpdateControls();
		}

		// Event handlers ---->
		private void MouseDownEvent(int button)
		{
			// Left button with Ctrl or Shift pans, plain left rotates, right pans and middle
			// dollies. If the feature is disabled, state is left unchanged.
			switch(button)
			{
				case 0:
					if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
						if(enablePan == false) return;
						HandleMouseDownPan();
						state = STATE.PAN;
					}else{
						if(enableRotate == false) return;
						HandleMouseDownRotate();
						state = STATE.ROTATE;
					}
				break;
				case 1:
					if(enablePan == false) return;
					HandleMouseDownPan();
					state = STATE.PAN;
				break;
				case 2:
					if(enableZoom == false) return;
					HandleMouseDownDolly();
					state = STATE.DOLLY;
				break;
			}
		}

		// MOUSE EVENT -->
		private void HandleMouseDownRotate()
		{
			rotateStart.Set(Input.mousePosition.x, Input.mousePosition.y);
		}
		private void HandleMouseDownDolly()
		{
			dollyStart.Set( Input.mousePosition.x, Input.mousePosition.y );
		}
		private void HandleMouseDownPan()
		{
			panStart.Set(Input.mousePosition.x, Input.mousePosition.y);
		}

		/// <summary>
		/// A drag of one full pixelHeight equals 360° * rotateSpeed: on a 1080 px screen, 54 px
		/// gives 18°. Moving rotateStart forward makes each frame use only the new movement.
		/// </summary>
		private void HandleMouseMoveRotate()
		{
			rotateEnd.Set(Input.mousePosition.x, Input.mousePosition.y);
			rotateDelta = (rotateEnd - rotateStart) * rotateSpeed;
			RotateLeft(360 * rotateDelta.x / camObject.pixelHeight);   // yes, height
			RotateUp(360 * rotateDelta.y / camObject.pixelHeight);
			rotateStart = rotateEnd;
		}

		/// <summary>
		/// Uses only the direction of vertical movement: any upward drag is one DollyIn step and
		/// any downward drag one DollyOut step per frame.
		/// </summary>
		private void HandleMouseMoveDolly()
		{
			dollyEnd.Set(Input.mousePosition.x, Input.mousePosition.y);
			dollyDelta = dollyEnd - dollyStart;
			if(dollyDelta.y > 0) DollyIn(ZoomScale);
			else if(dollyDelta.y < 0) DollyOut(ZoomScale);
			dollyStart = dollyEnd;
		}

		private void HandleMouseMovePan()
		{
			panEnd.Set(Input.mousePosition.x, Input.mousePosition.y);
			panDelta = (panEnd - panStart) * panSpeed;
			Pan( panDelta.x, panDelta.y );
			panStart = panEnd;
		}

		private void MouseMoveEvent()
		{
			switch(state)
			{
				case STATE.ROTATE:
					if(enableRotate == false) return;
					HandleMouseMoveRotate();
				break;
				case STATE.DOLLY:
					if(enableZoom == false) return;
					HandleMouseMoveDolly();
				break;
				case STATE.PAN:
					if(enablePan == false) return;
					HandleMouseMovePan();
				break;
			}
		}

		/// <summary>
		/// Ends any drag, mouse or touch.
		/// </summary>
		public void MouseUpEvent()
		{
			state = STATE.NONE;
		}

		/// <summary>
		/// Only works while idle or rotating. Scrolling down calls DollyIn, which grows radius or
		/// fov, and scrolling up calls DollyOut. An orthographic camera instead changes size by 0.5
		/// per event.
		/// </summary>
		private void MouseWheelEvent()
		{
			if(enableZoom == false || (state != STATE.NONE && state != STATE.ROTATE)) return;

			if(Input.mouseScrollDelta.y < 0)
			{
				if(!camObject.orthographic){
					DollyIn(ZoomScale);
				}else{
					camObject.orthographicSize += 0.5f;
				}
			}
			else if(Input.mouseScrollDelta.y > 0)
			{
				if(!camObject.orthographic){
					DollyOut(ZoomScale);
				}else{
					camObject.orthographicSize -= 0.5f;
				}
			}
		}

		// TOUCH EVENT -->
		private void TouchEndEvent()
		{
			state = STATE.NONE;
		}

		/// <summary>
		/// One finger rotates and two fingers pinch and pan; three or more leave the state
		/// unchanged.
		/// </summary>
		private void TouchStartEvent()
		{
			switch(Input.touches.Length)
			{
				case 1:
					if(enableRotate == false) return;
					HandleTouchStartRotate();
					state = STATE.TOUCH_ROTATE;
				break;
				case 2:
					if(enableZoom == false && enablePan == false) return;
					HandleTouchStartDollyPan();
					state = STATE.TOUCH_DOLLY_PAN;
				break;
			}
		}

		private void TouchMoveEvent()
		{
			switch(state)
			{
				case STATE.TOUCH_ROTATE:
					if(enableRotate == false) return;
					HandleTouchMoveRotate();
				break;
				case STATE.TOUCH_DOLLY_PAN:
					if(enableZoom == false && enablePan == false) return;
					HandleTouchMoveDollyPan();
				break;
				// A moving touch in any other state, such as a mouse drag, cancels it.
				default:
					state = STATE.NONE;
				break;
			}
		}

		private void HandleTouchMoveRotate()
		{
			rotateEnd.Set(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
			rotateDelta = (rotateEnd - rotateStart) * rotateSpeed;
			RotateLeft(360 * rotateDelta.x / camObject.pixelHeight);   // yes, height
			RotateUp(360 * rotateDelta.y / camObject.pixelHeight);
			rotateStart = rotateEnd;
		}

		/// <summary>
		/// Passes the ratio of the new finger distance to the old one, raised to zoomSpeed, to
		/// DollyIn. Spreading from 200 to 220 px at zoomSpeed 1 gives 1.1, so scale becomes 1/1.1
		/// and radius about 0.909 of its value, which moves closer.
		/// </summary>
		private void HandleTouchMoveDolly()
		{
			float dx = Input.GetTouch(0).position.x - Input.GetTouch(1).position.x;
			float dy = Input.GetTouch(0).position.y - Input.GetTouch(1).position.y;
			float distance = Mathf.Sqrt(dx * dx + dy * dy);
			dollyEnd.Set(0, distance);
			dollyDelta.Set(0, Mathf.Pow(dollyEnd.y / dollyStart.y, zoomSpeed));
			DollyIn(dollyDelta.y);
			dollyStart = dollyEnd;
		}

		/// <summary>
		/// Pans by the movement of the midpoint between the two fingers.
		/// </summary>
		private void HandleTouchMovePan()
		{
			float pt0x = Input.GetTouch(0).position.x;
			float pt1x = Input.GetTouch(1).position.x;
			float pt0y = Input.GetTouch(0).position.y;
			float pt1y = Input.GetTouch(1).position.y;
			float coorx = 0.5f * (pt0x + pt1x);
			float coory = 0.5f * (pt0y + pt1y);
			panEnd.Set(coorx, coory);
			panDelta = (panEnd - panStart) * panSpeed;
			Pan(panDelta.x, panDelta.y);
			panStart = panEnd;
		}

		private void HandleTouchMoveDollyPan()
		{
			if(enableZoom) HandleTouchMoveDolly();
			if(enablePan) HandleTouchMovePan();
		}

		private void HandleTouchStartRotate()
		{
			rotateStart.Set(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
		}

		private void HandleTouchStartDollyPan()
		{
			if(enableZoom) HandleTouchStartDolly();
			if(enablePan) HandleTouchStartPan();
		}

		private void HandleTouchStartDolly()
		{
			float dx = Input.GetTouch(0).position.x - Input.GetTouch(1).position.x;
			float dy = Input.GetTouch(0).position.y - Input.GetTouch(1).position.y;
			float distance = Mathf.Sqrt(dx * dx + dy * dy);
			dollyStart.Set(0, distance);
		}

		private void HandleTouchStartPan()
		{
			float pt0x = Input.GetTouch(0).position.x;
			float pt1x = Input.GetTouch(1).position.x;
			float pt0y = Input.GetTouch(0).position.y;
			float pt1y = Input.GetTouch(1).position.y;
			float coorx = 0.5f * (pt0x + pt1x);
			float coory = 0.5f * (pt0y + pt1y);
			panStart.Set(coorx, coory);
		}
		// <---- Event handlers


		public float GetAnimateTheta(float destination)
		{
			float oR = destination;
			float tD = spherical.theta;
			float oL;
			if(oR < 0) oL = oR + 360f;
			else oL = oR - 360f;
			float tL;
			if(tD < 0) tL = tD + 360f;
			else tL = tD - 360f;
			float[] values = new float[]
			{   
				Mathf.Abs(oR - tD),
				Mathf.Abs(oR - tL),
				Mathf.Abs(oL - tD),
				Mathf.Abs(oL - tL)
			};
			int index = 0;
			for(int i = 1; i < values.Length; i++) {
				if(values[i] < values[index]) index = i;
			}
			switch(index){
				case 0: return oR;
				case 1: spherical.theta = tL;
						return oR;
				case 2: return oL;
				case 3: spherical.theta = tL;
						return oL;
			}
			return oR;
		}

		/// <summary>
		/// True on a right-button second click within clickDelay, or when both of two touches have
		/// a tap count of 2 or more. clickTime advances on every call, and clicked clears once the
		/// window passes.
		/// </summary>
		private bool IsDoubleTap()
		{
			if(Input.GetMouseButtonDown(1))
			{
				if(clicked && clickTime < clickDelay)
				{
					return true;
				}
				else
				{
					clicked = true;
					clickTime = 0;
				}
			}

			clickTime += Time.deltaTime;

			if(clicked && clickTime > clickDelay)
			{
				clicked = false;
			}
			
			if(Input.touchCount == 2)
			{
				if(Input.GetTouch(0).tapCount >= 2)
				{
					if(Input.GetTouch(1).tapCount >= 2)
					{
						return true;
					}
				}
			}
			return false;
		}

		private void SetActivePostEffects(bool active)
		{
			if(enableNMEffects)
			{
				// Requires a PostProcessVolume on the camera whenever enableNMEffects is set.
				foreach (var setting in camObject.GetComponent<PostProcessVolume>().profile.settings)
				{
					foreach (var name in postProcessings)
					{
						if (setting.name.Contains(name))
						{
							setting.active = active;
						}
					}
				}
			}

			if(enableNMAA)
			{
				camObject.GetComponent<PostProcessLayer>().antialiasingMode = active ? antialiasing : PostProcessLayer.Antialiasing.None;
			}

		}

        /// <summary>
        /// Runs after the frame ends. It keeps destRt at the camera's pixel size, recreating it on
        /// resize, and renders the camera once into a temporary target sampling times larger. It
        /// downsamples that with the Lanczos material using _Sample = 1/sampling and shows the
        /// result on the RawImage. At 1920x1080 with sampling 2, the source is 3840x2160.
        /// </summary>
        private IEnumerator AntiAliasing()
        {
            if (!enableNMLF)
            {
                yield break;
            }

			yield return new WaitForEndOfFrame();

            if (destRt != null)
            {
                if (destRt.width != camObject.pixelWidth || destRt.height != camObject.pixelHeight)
                {
                    DestroyImmediate(destRt);
					destRt = null;
				}
            }

            if (destRt == null)
            {
                destRt = new RenderTexture(camObject.pixelWidth, camObject.pixelHeight, 24, RenderTextureFormat.ARGB32);
                destRt.filterMode = FilterMode.Bilinear;
            }

            int samplingX = camObject.pixelWidth * sampling;
            int samplingY = camObject.pixelHeight * sampling;

            RenderTexture subRt = new RenderTexture(samplingX, samplingY, 24, RenderTextureFormat.ARGB32);
            subRt.filterMode = FilterMode.Bilinear;
			
			// RenderTexture.active and the camera target are restored so later rendering goes back
			// to the screen rather than subRt.
			RenderTexture originRt = RenderTexture.active;
			RenderTexture.active = subRt;
			camObject.targetTexture = subRt;
			camObject.Render();
			
			RenderTexture.active = originRt;
			camObject.targetTexture = null;

			lanczosRender.SetTexture("_MainTex", subRt);
            lanczosRender.SetFloat("_Sample", (1f / sampling));

            Graphics.Blit(subRt, destRt, lanczosRender);

            // The supersampled texture is only needed for the Blit and is freed right away; destRt
            // is kept for reuse.
            DestroyImmediate(subRt);

            targetRenderTexture.texture = destRt;

            targetRenderTexture.gameObject.SetActive(true);
        }

		/// <summary>
		/// Raycasts the UI at the first touch or the mouse position. Input is blocked when any
		/// required tag is missing from the hits, or when the hits minus ignored ones exceed
		/// allowedCount plus the number of required tags. With allowedCount 0 and one required tag,
		/// a single hit on that tag passes. Blocking also ends any drag.
		/// </summary>
		private bool IsPointerOverUI()
		{
			if (Input.touchCount > 0)
				eventPosition.Set(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
			else
				eventPosition.Set(Input.mousePosition.x, Input.mousePosition.y);

			eventData.position = eventPosition;
			results.Clear();
			EventSystem.current.RaycastAll(eventData, results);

			int _fullCount = results.Count;

			bool _hasRight = true;

			if(requireTagList.Length > 0){
				_hasRight = false;
			}

			int _validCount = 0;
			// Each required tag counts at most once, however many hits carry it.
			for(int i = 0; i < requireTagList.Length; i++){
				foreach(RaycastResult _result in results){
					if(_result.gameObject.tag == requireTagList[i]){
						_validCount++;
						break;
					}
				}
			}

			if(_validCount == requireTagList.Length){
				_hasRight = true;
			}

			// Each hit is reduced once for every matching entry in ignoreTagList.
			foreach(RaycastResult _result in results){
				for(int i = 0; i < ignoreTagList.Length; i++){
					if(_result.gameObject.tag == ignoreTagList[i]){
						_fullCount--;
					}
				}
			}

			if(!_hasRight || _fullCount > allowedCount + requireTagList.Length){
				state = STATE.NONE;
				return true;
			}else{
				return false;
			}
		}

	} 
}
