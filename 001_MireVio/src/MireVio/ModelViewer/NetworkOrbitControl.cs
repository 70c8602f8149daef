/*
 * Moves a camera rig with mouse, scroll and touch input taken both from the network and from the
 * local machine. Update runs each pending WELRONORNetworkInput frame, then the local frame,
 * through ProcessInputFrame, and clears all gesture state whenever the source switches. Drags and
 * pinches add to rotation and pan momentum, which Rotate and Pan apply and FixedUpdate decays,
 * while zoom changes the HologramCamera size directly. A double click or tap glides the
 * HologramCamera to the point under NetworkCursor3D and suspends other input until it arrives.
 */
using UnityEngine;

namespace MireVio.ModelViewer {
    /*
        Description: Orbit control. It has three functionalities:
            1) Rotating Holocam about desktop model when user drags mouse
            2) Panning Holocam in world space when user presses middle or right mouse buttons
            3) Zooming Holocam in or out using scroll input
        Note: Rotation is only enabled when mouse button is pressed while cursor is over desktop model window
    */
    public class NetworkOrbitControl : MonoBehaviour {
        // Rotation variables ==================================================================================
        [Header("Rotation variables")]
        [SerializeField][Range(0, 2)] private float rotateSpeed = 0.5f;
        /// <summary>
        /// Fraction of rotation momentum removed each FixedUpdate; 0.1 keeps 90% per fixed step.
        /// </summary>
        [SerializeField][Range(0, 1)] private float rotateDrag = 0.1f;
        /// <summary>
        /// Pitch limits in degrees; Rotate compares yMin as 360 + yMin because eulerAngles.x is
        /// reported in 0..360.
        /// </summary>
        [SerializeField][Range(0, 90)] private float yMax = 80f;
        [SerializeField][Range(-90, 0)] private float yMin = -80f;

        // private vars
        private Vector2 rMomentum;
        /// <summary>
        /// Pointer position at the last rotation sample, either mouse pixels or a remapped touch;
        /// each frame's drag delta is measured from it.
        /// </summary>
        private Vector3 rLastPos;

        // Panning variables ==================================================================================
        [Header("Pan")]
        [SerializeField][Range(0, 2)] private float panSpeed = 0.7f;
        [SerializeField][Range(0, 1)] private float panDrag = 0.1f;

        // private vars
        private Vector2 pMomentum;
        /// <summary>
        /// Pan drag origin: the mouse position, or the midpoint of the first two remapped touches.
        /// </summary>
        private Vector3 pLastPos;

        // Zoom variables =====================================================================================
        [Header("Zoom")]
        [SerializeField][Range(0, 10)] private float mouseZoomSpeed = 1f;
        [SerializeField][Range(0, 0.2f)] private float multitouchZoomSpeed = 0.1f;
        [SerializeField][Range(0, 1)] private float zoomDrag = 0.2f;
        /// <summary>
        /// Change in pinch distance, in remapped pixels, that is ignored before zooming starts;
        /// only the excess zooms.
        /// </summary>
        [SerializeField] private float multitouchZoomThreshold = 20f;
        [SerializeField] private float multitouchMaxJump = 100f;
        [SerializeField] private float minCamSize = 0.01f;
        [SerializeField] private float maxCamSize = 500f;
        // private vars
		private float zMomentum;
		private float zLastYPos;

        // Multitouch Remap =====================================================================================
        [Header("Multitouch Remaps")]
        public Vector2 multitouchRemapCursorY = new Vector2(0.05f, 0.95f);
        /// <summary>
        /// For both remaps, x is an offset as a fraction of the calibration screen size and y is
        /// the scale applied to raw touch coordinates.
        /// </summary>
        public Vector2 multitouchRemapCursorX = new Vector2(0.05f, 0.95f);

        // General use ==========================================================================================
        [System.NonSerialized]
        public bool touchInputThisFrame;
        /// <summary>
        /// Set only by a primary press seen while interaction was allowed and the pointer was off
        /// UI; drags without it don't rotate.
        /// </summary>
        private bool validRotationStart;
        private bool refocusingToPosition;
        private Vector3 refocusToPosition, startRefocusPosition;
        /// <summary>
        /// doubleClickTimer counts time since a first click or tap and is shared by both;
        /// refocusToTimer counts progress of the refocus glide.
        /// </summary>
        private float doubleClickTimer, refocusToTimer;
        private bool oneClick, oneTouch;
        /// <summary>
        /// Position of the first click or tap, compared with the second press against the mouse or
        /// touch distance limit.
        /// </summary>
        private Vector3 oneClickPos;
        /// <summary>
        /// When false, new rotations, panning and zoom are blocked, yet a rotation already under
        /// way continues and rotation momentum keeps being applied.
        /// </summary>
        [System.NonSerialized]
        public bool canInteract = true;

        // Double Click =========================================================================================
        [Header("Double Click")]
        [SerializeField]
		private AnimationCurve refocusToPointCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private float refocusToTime = 0.5f;
        [SerializeField] private float maxDistBetweenClicksMouse = 10f;
        [SerializeField] private float maxDistBetweenClicksTouch = 20f;
        [SerializeField] private float doubleClickTime = 0.5f;
        [SerializeField] private float doubleClickTimeTouch = 1f;

        [HeaderAttribute("UI Event System")]
        [SerializeField] private UnityEngine.EventSystems.EventSystem eventSys;
        
        private static NetworkOrbitControl instance;

        /// <summary>
        /// Finds a NetworkOrbitControl in the scene on first access and caches it for later calls.
        /// </summary>
        public static NetworkOrbitControl Instance {
            get {
                if (instance != null)
                    return instance;

                instance = FindObjectOfType<NetworkOrbitControl>();

                return instance;
            }
        }

        // =======================================================================================================
        // Unity API

		private void Awake() {
        }

		// Use this for initialization
		private void Start() {
            lastTouchPositions = new Vector2[2];
            if (cursorRend == null) {
                cursorRend = FindObjectOfType<NetworkCursor3D>().GetComponentInChildren<Renderer>();
            }
        }

        private Vector2[] lastTouchPositions;
		[UnityEngine.SerializeField]
		private UnityEngine.Renderer cursorRend;
        /// <summary>
        /// Pointer position when touching stopped; the 3D cursor reappears only once the mouse
        /// moves away from it.
        /// </summary>
        private Vector3 mousePosOnTouchEnd;
		
		private WELRONORNetworkInput input;
		/// <summary>
		/// Records which source the last processed frame came from, so a change of source triggers
		/// ResetInputState.
		/// </summary>
		private bool lastInputWasNetwork;
		
		// Update is called once per frame
		private void Update() {
		
			// Every queued network frame is processed in order within one Update, so several
			// frames may advance the rig in a single rendered frame.
			foreach (WELRONORNetworkInput networkInput in WELRONORNetworkInput.GetPendingFrames()) {
				if (!lastInputWasNetwork) {
					ResetInputState();
				}
				
				input = networkInput;
				ProcessInputFrame();
				lastInputWasNetwork = true;
			}
		
			// Local input counts only in the editor or while the main build window has focus.
			if (UnityEngine.Application.isEditor || Win32Utility.IsMainUnityBuildWindowFocused()) {
				if (lastInputWasNetwork) {
					ResetInputState();
				}
				
				input = WELRONORNetworkInput.GetCurrentFrame(false);
				ProcessInputFrame();
				lastInputWasNetwork = false;
			}
		}

		private void LateUpdate() {
			WELRONORNetworkInput.Clear();
		}

		/// <summary>
		/// Clears momentum, drag origins, the pinch baseline, any refocus in progress and
		/// half-finished double clicks, so these don't carry over between network and local input.
		/// </summary>
		private void ResetInputState() {
			rMomentum = new Vector2(0, 0);
			rLastPos = new Vector3(0, 0, 0);
			
			pMomentum = new Vector2(0, 0);
			pLastPos = new Vector3(0, 0, 0);
			
			zMomentum = 0;
			zLastYPos = 0;
			
			validRotationStart = false;
			refocusingToPosition = false;
			refocusToPosition = new Vector3(0, 0, 0);
			startRefocusPosition = new Vector3(0, 0, 0);
			
			doubleClickTimer = 0;
			refocusToTimer = 0;
			
			oneClick = false;
			oneTouch = false;
			oneClickPos = new Vector3(0, 0, 0);
			
			lastTouchPositions = new Vector2[2];
			mousePosOnTouchEnd = new Vector3(0, 0, 0);
		}
		
		/// <summary>
		/// Updates the cursor's visibility, advances any refocus, then starts or continues
		/// rotation, pan and zoom, and finally applies rotation.
		/// </summary>
		private void ProcessInputFrame() {
			bool prevTouchInputThisFrame = touchInputThisFrame;
            touchInputThisFrame = input.touchCount > 0;

            if (touchInputThisFrame) {
                // The 3D cursor is hidden when touching begins and shown again only after touching
                // stops, the mouse has moved from where it was then, and the cursor is not in UI
                // mode.
                if (!prevTouchInputThisFrame && cursorRend.enabled) {
                    cursorRend.enabled = false;
                }
            } else {
                if (prevTouchInputThisFrame) {
                    mousePosOnTouchEnd = input.mousePosition;
                } else {
                    if (!cursorRend.enabled && Vector3.SqrMagnitude(mousePosOnTouchEnd - input.mousePosition) > 0 && !MireVio.ModelViewer.NetworkCursor3D.Instance.uiCursorMode) {
                        cursorRend.enabled = true;
                    }
                }
            }

			bool overUI = false;
			if (eventSys != null) {
				overUI = eventSys.IsPointerOverGameObject();
			}

			if (refocusingToPosition) {
				refocusToTimer += input.deltaTime;
				// Clamping lets the timer reach exactly refocusToTime, which the equality check
				// below needs to end the glide; 0.5 s at 0.02 s frames takes 25 frames.
				refocusToTimer = Mathf.Clamp(refocusToTimer, 0, refocusToTime);
				float curvePoint = refocusToPointCurve.Evaluate(refocusToTimer / refocusToTime);
				HologramCamera.Instance.transform.position = Vector3.Lerp(startRefocusPosition, refocusToPosition, curvePoint);
				
				if (refocusToTimer == refocusToTime) {
					refocusingToPosition = false;
					refocusToTimer = 0;

					//no rotation after a refocus (to prevent "backward" rotations, where the second input event occurs mid-refocus)
					validRotationStart = false;
				}
				else {
					// While the camera is still moving, only double-click tracking runs and the
					// rest of the input is skipped.
					HandleDoubleClick();
					return;
				}
			}

			// Starting a rotation, panning and zooming need interaction allowed and the pointer
			// off UI.
			if (canInteract && ! overUI) {
				RotateInputStart();
				Pan();
				Zoom();
			}
			// Runs regardless, so a drag begun before the pointer crossed onto UI, or before
			// interaction was disabled, keeps rotating.
			RotateInputContinue(overUI);
			
			//single finger input rotates, even in multitouch
			//this prevents rotation interference when zooming and panning in multitouch
			//note: the input.GetMouseButton(0) will be set to false when input.touchCount > 1
			if (!touchInputThisFrame || input.touchCount == 1) {
				Rotate();
			}
		}

        private void RotateInputStart() {
            if (input.GetMouseButtonDown(0)) {
                validRotationStart = true;

                if (!touchInputThisFrame) {
                    rLastPos = input.mousePosition;
                } else {
                    rLastPos = MultitouchPosition(0);
                }

                rMomentum = Vector2.zero;
            }
        }

        private void RotateInputContinue(bool overUI) {
            if (input.GetMouseButton(0)) {
                if (validRotationStart) {
                    Vector3 deltaPos = input.mousePosition - rLastPos;
                    if (touchInputThisFrame) {
                        deltaPos = (Vector3)MultitouchPosition(0) - rLastPos;
                    }

                    // Scaling by frame time makes drag speed independent of frame rate: 120 px in
                    // a 1/60 s frame at speed 0.5 adds 1 degree of momentum.
                    deltaPos *= input.deltaTime * rotateSpeed;

                    // Vertical movement becomes pitch (x) and horizontal movement yaw (y);
                    // momentum accumulates and Rotate applies it every frame until FixedUpdate
                    // decays it.
                    rMomentum += new Vector2(-deltaPos.y, deltaPos.x);

                    rLastPos = input.mousePosition;

                    if (touchInputThisFrame) {
                        rLastPos = MultitouchPosition(0);
                    }
                }
            } else if (input.GetMouseButtonUp(0)) {
                validRotationStart = false;
            }
        }

        private void Rotate() {
            float finalXValue = transform.eulerAngles.x + rMomentum.x;

            //if xRotation goes too far down
            if ((finalXValue < yMin) || (finalXValue < 360 + yMin && finalXValue > 120)) {
                rMomentum = new Vector2(0, rMomentum.y);
                transform.eulerAngles = new Vector3(yMin, transform.eulerAngles.y, 0);
            }
            //if xRotation goes too far up
            else if (finalXValue > yMax && finalXValue < 360 + yMin) {
                rMomentum = new Vector2(0, rMomentum.y);
                transform.eulerAngles = new Vector3(yMax, transform.eulerAngles.y, 0);
            } else {
                transform.RotateAround(transform.position, transform.right, rMomentum.x);
            }
            //rotate about y-axis
            transform.RotateAround(transform.position, Vector3.up, rMomentum.y);
        }

        /// <summary>
        /// Double-click tracking runs here too, so outside a refocus it needs the same interaction
        /// conditions as zoom.
        /// </summary>
        private void Zoom() {
            //simple zoom
            if (!touchInputThisFrame) {
                SimpleZoom();
            } else {
                //touchCount almost always is 1 or 2 (unless accessibility functions are on for systems that use > 5 fingers)
                if (input.touchCount > 1) {
                    MultitouchZoom();
                }
            }

            HandleDoubleClick();
        }

        private void SimpleZoom() {
            //zoomAmt is between -1 and 1, depending on the scroll amt of the mouse
            float zoomAmt = input.GetAxis("Mouse ScrollWheel");
            zoomAmt = Mathf.Clamp(zoomAmt, -1.0f, 1.0f);

            if (zoomAmt != 0) {
                HologramCamera hCam = HologramCamera.Instance;

                float prevViewSize = hCam.CameraProperties.Size;
                // The change is proportional to the current size, so steps feel even: scroll 0.1
                // at speed 1 and size 10 gives size 9.
                float zoomFactor = zoomAmt * mouseZoomSpeed * prevViewSize;

                float newViewSize = prevViewSize - zoomFactor;
                hCam.CameraProperties.Size = Mathf.Clamp(newViewSize, minCamSize, maxCamSize);
            }
        }

        /// <summary>
        /// Linear map from [from1, to1] onto [from2, to2]; 5 in 0..10 maps to 50 in 0..100.
        /// </summary>
        private float Remap(float value, float from1, float to1, float from2, float to2) {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        /// <summary>
        /// Computes raw * scale + screen size * offset; with the defaults and a 1000 px wide
        /// calibration, x 0 maps to 50 and x 1000 stays 1000.
        /// </summary>
        private Vector2 MultitouchPosition(int touchIndex) {
            MireVio.Toolkit.Calibration calibration = HologramCamera.Instance.Calibration;

            float remapOffsetY = calibration.screenH * multitouchRemapCursorY.x;
            float remapOffsetX = calibration.screenW * multitouchRemapCursorX.x;

            float newXPos = input.GetTouch(touchIndex).position.x * multitouchRemapCursorX.y + remapOffsetX;
            float newYPos = input.GetTouch(touchIndex).position.y * multitouchRemapCursorY.y + remapOffsetY;
            return new Vector2(newXPos, newYPos);
        }

        private void MultitouchZoom() {
            // A new second finger only sets the baseline; zooming starts on the next sample.
            if (input.GetTouch(1).phase == TouchPhase.Began) {
                lastTouchPositions[0] = MultitouchPosition(0);
                lastTouchPositions[1] = MultitouchPosition(1);
            } else {
                float prevDist = Vector2.Distance(lastTouchPositions[0], lastTouchPositions[1]);
                float newDist = Vector2.Distance(MultitouchPosition(0), MultitouchPosition(1));
                
                float deltaDist = prevDist - newDist;

                // The baseline is left unchanged here, so a slow pinch builds up until it passes
                // the threshold.
                if (Mathf.Abs(deltaDist) < multitouchZoomThreshold) {
                    return;
                }

                // Removes the dead zone: fingers closing by 35 px with a 20 px threshold leave 15;
                // positive values, fingers moving together, enlarge the view size.
                deltaDist -= multitouchZoomThreshold * Mathf.Sign(deltaDist);

                if (Mathf.Abs(deltaDist) > multitouchMaxJump) {
                    deltaDist = multitouchMaxJump * Mathf.Sign(deltaDist);
                }

                HologramCamera hCam = HologramCamera.Instance;
                
                float prevViewSize = hCam.CameraProperties.Size;
                // Pixels are scaled by the frame time, as pan and rotate do, so a 10 px change at
                // 60 fps and speed 0.1 resizes the view by about 1.7%.
                float zoomFactor = deltaDist * input.deltaTime * multitouchZoomSpeed * prevViewSize;

                float newViewSize = prevViewSize + zoomFactor;
                hCam.CameraProperties.Size = Mathf.Clamp(newViewSize, minCamSize, maxCamSize);

                lastTouchPositions[0] = MultitouchPosition(0);
                lastTouchPositions[1] = MultitouchPosition(1);
            }
        }

        /// <summary>
        /// Ages any pending first click or tap, then records a first press or, on a second press
        /// near the first before its time runs out, starts a refocus.
        /// </summary>
        private void HandleDoubleClick() {
            if (oneClick) {
                doubleClickTimer += input.deltaTime;
                if (doubleClickTimer >= doubleClickTime) {
                    oneClick = false;
                    doubleClickTimer = 0;
                }
            } else if (oneTouch) {
                doubleClickTimer += input.deltaTime;
                if (doubleClickTimer >= doubleClickTimeTouch) {
                    oneTouch = false;
                    doubleClickTimer = 0;
                }
            }

            if (touchInputThisFrame) {
                Touch tempTouch = input.GetTouch(0);
                if (tempTouch.phase == TouchPhase.Began) {
                    if (oneTouch) {
                        // Second tap near the first: refocus on the cursor's hit point if it is
                        // over an object, otherwise on the world origin.
                        if (Vector3.Distance(oneClickPos, MultitouchPosition(0)) < maxDistBetweenClicksTouch) {
                            StartRaycastRefocus(NetworkCursor3D.Instance.GetOverObject());
                        }
                    } else {
                        oneTouch = true;
                        oneClickPos = MultitouchPosition(0);
                        doubleClickTimer = 0;
                    }
                }
            }

			if (input.GetMouseButtonDown(0)) {
				if (oneClick) {
					if (Vector3.Distance(oneClickPos, input.mousePosition) < maxDistBetweenClicksMouse) {
						StartRaycastRefocus(NetworkCursor3D.Instance.GetOverObject());
					}
				} else {
					oneClick = true;
					oneClickPos = input.mousePosition;
					doubleClickTimer = 0;
				}
			}
		}

        /// <summary>
        /// Clears pending clicks and all momentum as well, so the rig doesn't keep drifting while
        /// the camera glides.
        /// </summary>
        private void StartRaycastRefocus(bool overObject) {
            Vector3 focusPoint = Vector3.zero;
            if (overObject) {
                focusPoint = NetworkCursor3D.Instance.GetWorldPos();
            }

            refocusingToPosition = true;
            refocusToPosition = focusPoint;
            refocusToTimer = 0;
            startRefocusPosition = HologramCamera.Instance.transform.position;

            oneClick = false;
            oneTouch = false;
            doubleClickTimer = 0;

            rMomentum = Vector2.zero;
            pMomentum = Vector2.zero;
            zMomentum = 0;
        }

		/// <summary>
		/// Mouse pan uses the right or middle button, touch pan the midpoint of the first two
		/// fingers; momentum is applied along the rig's right and up axes.
		/// </summary>
		private void Pan() {
            if (!touchInputThisFrame) {
                if (input.GetMouseButtonDown(1) || input.GetMouseButtonDown(2)) {
                    pLastPos = input.mousePosition;
                    pMomentum = Vector2.zero;
                } else if (input.GetMouseButton(1) || input.GetMouseButton(2)) {
                    Vector3 deltaPos = input.mousePosition - pLastPos;

                    float panSpeedConst = panSpeed / 100;
                    // Scaling by view size keeps pan proportional to what is visible: 40 px in a
                    // 1/60 s frame at panSpeed 0.7 and size 10 adds about 0.047 units.
                    deltaPos *= input.deltaTime * panSpeedConst * HologramCamera.Instance.CameraProperties.Size;

                    // Subtracted, so the rig moves opposite to the pointer's motion.
                    pMomentum -= new Vector2(deltaPos.x, deltaPos.y);

                    pLastPos = input.mousePosition;
                }
            } else {
                //touchCount almost always is 1 or 2 (unless accessibility functions are on for systems that use > 5 fingers)
                if (input.touchCount > 1) {
                    if (input.GetTouch(1).phase == TouchPhase.Began) {
                        pLastPos = (MultitouchPosition(0) + MultitouchPosition(1)) / 2;
                        pMomentum = Vector2.zero;
                    }
                }

                if (input.touchCount > 1) {
                    Vector3 avgPos = (MultitouchPosition(0) + MultitouchPosition(1)) / 2;
                    Vector3 deltaPos = avgPos - pLastPos;

                    float panSpeedConst = panSpeed / 100;
                    deltaPos *= input.deltaTime * panSpeedConst * HologramCamera.Instance.CameraProperties.Size;

                    pMomentum -= new Vector2(deltaPos.x, deltaPos.y);

                    pLastPos = avgPos;
                }
            }

            // Pan momentum is applied only while Pan is called, that is with interaction allowed
            // and the pointer off UI.
            transform.position += transform.right * pMomentum.x;
            transform.position += transform.up * pMomentum.y;
        }

        /// <summary>
        /// Momentum decays per fixed step rather than per frame: with drag 0.1 about 0.5% remains
        /// after 50 steps.
        /// </summary>
        private void FixedUpdate() {
            rMomentum = rMomentum * (1f - rotateDrag);
            pMomentum = pMomentum * (1f - panDrag);
            zMomentum = zMomentum * (1f - zoomDrag);
        }
    }
}
