/*
 * Manages a UI window that can be minimized, maximized or windowed, and that snaps to half of the
 * canvas when its header is dragged to the left or right edge. Awake caches the parent canvas,
 * builds a translucent drag indicator, finds the 2D camera and the UIFullscreenController, wires
 * up the buttons and applies the default state. During a drag the indicator covers the half the
 * mouse is near. On release the window fills that half, camera2d's viewport shrinks to the other
 * half and fullscreen is entered. Starting a new drag, minimizing or maximizing undoes the snap,
 * using isSnappedToEdge as the shared flag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace MireVio.ModelViewer.UI
{
    public class UIWindow : MonoBehaviour
    {
		[SerializeField]
		TMP_Text titleText;
		[SerializeField]
		RectTransform headerRect;
		[SerializeField]
		DraggableRectTransform draggableHeader;
		[SerializeField]
		Button minimizeButton;
		[SerializeField]
		Button maximizeButton;
		[SerializeField]
		RectTransform pdfViewer;

		[SerializeField]
		CanvasGroup hideTarget;

		RectTransform rectTransform;
		Canvas canvas;
		RectTransform canvasRect;
		bool isMinimized;
		bool isMaximized;

		[Space(20f)] //Adds space in the inspector
		[SerializeField]
		bool defaultMinimized = true;

		//For Snapping
		float canvasLeftEdge, canvasRightEdge, canvasTopEdge, canvasBottomEdge; //Holds coordinates on where the edges of the canvas are on the x and y axis
		/// <summary>
		/// Stays true from SnapToSide until OnDragBegin, MinimizeWindow or MaximizeWindow restores
		/// the full camera viewport and calls ExitFullscreen.
		/// </summary>
		bool isSnappedToEdge = false;

		/// <summary>
		/// Replaced in Awake when the scene has a camera named "Camera".
		/// </summary>
		[SerializeField] Camera camera2d;
		[SerializeField] UIFullscreenController uifc;

		/// <summary>
		/// Returns null and ignores assignments when no title text is assigned.
		/// </summary>
		public string Title { get => titleText == null ? null : titleText.text;
			set { if (titleText != null) titleText.text = value; }
		}

		public bool IsMinimized => isMinimized;
		public bool IsMaximized => isMaximized;
		public bool IsWindowed => !isMinimized && !isMaximized;

		[SerializeField] bool hideOnMinimized = true;

		[SerializeField] GameObject pdfDragIndicator;
		RectTransform pdfDragIndicatorRect;

		private void Awake()
		{
			rectTransform = (RectTransform)transform;
			canvas = rectTransform.GetComponentInParent<Canvas>();
			canvasRect = canvas == null ? null : (RectTransform)canvas.transform;

			CreateEdgeIndicator();
			pdfDragIndicator.SetActive(false);

			// The loop keeps the last match, and if nothing matches the serialized camera stays.
			Camera[] cameras = FindObjectsOfType<Camera>();
			for (int i = 0; i < cameras.Length; i++)
			{
				if(cameras[i].name == "Camera")
				{
					camera2d = cameras[i];
				}
			}

			uifc = FindObjectOfType<UIFullscreenController>();

			minimizeButton.onClick.AddListener(ToggleMinimize);
			maximizeButton.onClick.AddListener(ToggleMaximize);

			isMinimized = false;
			isMaximized = false;
			// isSnappedToEdge is still false here, so neither call touches camera2d or uifc.
			if (defaultMinimized) MinimizeWindow();
			else MaximizeWindow();

			//This section gets the edges of the canvas and stores there coordinates in variables
			GetCanvasEdges(20f);
		}

		public void ToggleMinimize()
		{
			// From minimized, the toggle goes to windowed and not to maximized.
			if (isMinimized) SetWindowed();
			else MinimizeWindow();
		}

		public void ToggleMaximize()
		{
			if (isMaximized) SetWindowed();
			else MaximizeWindow();
		}

		public void MinimizeWindow()
		{
			// With hideOnMinimized off, a minimized window stays visible, while the other states
			// always show it.
			if (hideOnMinimized) SetTransparentVisibility(false);
			isMinimized = true;
			isMaximized = false;

			// Dragging is only allowed in the windowed state.
			if (draggableHeader != null) draggableHeader.CanDrag = false;

			rectTransform.anchoredPosition = new Vector2(630, -820);
			rectTransform.sizeDelta = new Vector2(660, 700);

			if (isSnappedToEdge)
			{
				isSnappedToEdge = false;
				camera2d.rect = new Rect(0, 0, 1, 1);
				uifc.ExitFullscreen();
			}
		}

		public void MaximizeWindow()
		{
			SetTransparentVisibility(true);
			isMaximized = true;
			isMinimized = false;

			if (draggableHeader != null) draggableHeader.CanDrag = false;

			rectTransform.anchoredPosition = new Vector2(0, 0);
			// Skipped when Awake found no parent canvas.
			if (canvasRect != null) rectTransform.sizeDelta = canvasRect.sizeDelta;

			if (isSnappedToEdge)
			{
				isSnappedToEdge = false;
				camera2d.rect = new Rect(0, 0, 1, 1);
				uifc.ExitFullscreen();
			}
		}

		public void SetWindowed()
		{
			SetTransparentVisibility(true);
			isMinimized = false;
			isMaximized = false;

			if (draggableHeader != null) draggableHeader.CanDrag = true;

			rectTransform.anchoredPosition = new Vector2(0, 0);
			rectTransform.sizeDelta = new Vector2(660, 700);
		}

		private void SetTransparentVisibility(bool showing)
		{
			if (hideTarget == null) return;
			// Zero alpha together with disabled raycasts and interaction hides the window without
			// deactivating it.
			hideTarget.alpha = showing ? 1 : 0;
			hideTarget.blocksRaycasts = showing;
			hideTarget.interactable = showing;
		}

		//For Snapping

		Vector2 GetMousePositionOnCanvas()
		{
			Vector2 screenPos = Input.mousePosition;
			Vector2 localPos = Vector2.zero;

			RectTransformUtility.
				ScreenPointToLocalPointInRectangle(
					this.canvasRect,
					screenPos,
					canvas.worldCamera,
					out localPos);

			// Moves the origin from the canvas pivot to its bottom-left corner. Example: on a
			// canvas 1920 wide with pivot 0.5, local x -950 becomes 10, which is left of the
			// 20-unit edge.
			localPos.x += canvasRect.rect.width * canvasRect.pivot.x;
			localPos.y += canvasRect.rect.height * canvasRect.pivot.y;

			return localPos;
		}

		void GetCanvasEdges(float edgeTolerance = 20f)
		{
			Vector2 canvasSize = canvas.GetComponent<RectTransform>().rect.size;

			// With width 1920 and a tolerance of 20, left is 20 and right is 1900. Top and bottom
			// are stored, but GetMouseEdge compares only x.
			canvasLeftEdge = 0 + edgeTolerance;
			canvasRightEdge = canvasSize.x - edgeTolerance;
			canvasTopEdge = canvasSize.y - edgeTolerance;
			canvasBottomEdge = 0 + edgeTolerance;
		}

		string GetMouseEdge()
		{
			Vector2 mousePositionOnCanvas = GetMousePositionOnCanvas();

			// Right is tested first, and an empty string means the mouse is near neither edge.
			if (mousePositionOnCanvas.x > canvasRightEdge)
			{
				Debug.Log("Mouse is on right edge");
				return "RIGHT";
			}
			else if (mousePositionOnCanvas.x < canvasLeftEdge)
			{
				Debug.Log("Mouse is on left edge");
				return "LEFT";
			}

			return "";
		}

		void SnapToSide()
		{
			string mouseEdge = GetMouseEdge();


			if (mouseEdge == "RIGHT")
			{
				// Half the canvas width, shifted by a quarter: for 1920 the window is 960 wide at
				// x 480, which is the right half when anchor and pivot are centered.
				rectTransform.sizeDelta = new Vector2(canvasRect.sizeDelta.x / 2, canvasRect.sizeDelta.y);
				rectTransform.anchoredPosition = new Vector2(canvasRect.sizeDelta.x / 4, 0);

				// The exit button is hidden, and the snap is undone by OnDragBegin, MinimizeWindow
				// or MaximizeWindow.
				uifc.ShowExitButton = false;
				uifc.EnterFullscreen();

				// The camera draws on the left half, beside the snapped window.
				camera2d.rect = new Rect(0, 0, 0.5f, 1);

				isSnappedToEdge = true;
			}
			else if (mouseEdge == "LEFT")
			{
				rectTransform.sizeDelta = new Vector2(canvasRect.sizeDelta.x / 2, canvasRect.sizeDelta.y);
				rectTransform.anchoredPosition = new Vector2(-canvasRect.sizeDelta.x / 4, 0);

				uifc.ShowExitButton = false;
				uifc.EnterFullscreen();

				// A left snap gives the camera the right half of the screen.
				camera2d.rect = new Rect(0.5f, 0, 0.5f, 1);

				isSnappedToEdge = true;
			}
		}

		private void OnEnable()
		{
			if (draggableHeader != null) 
			{ 
				// Removing before adding keeps a repeated OnEnable from registering a handler
				// twice.
				draggableHeader.OnDragEndEvent.RemoveListener(OnDragEnd);
				draggableHeader.OnDragEndEvent.AddListener(OnDragEnd);

				draggableHeader.OnDragUpdateEvent.RemoveListener(OnDragUpdate);
				draggableHeader.OnDragUpdateEvent.AddListener(OnDragUpdate);

				draggableHeader.OnDragBeginEvent.RemoveListener(OnDragBegin);
				draggableHeader.OnDragBeginEvent.AddListener(OnDragBegin);
			}
		}
		private void OnDisable() 
		{
			if (draggableHeader != null) 
			{ 
				draggableHeader.OnDragEndEvent.RemoveListener(OnDragEnd); 
				draggableHeader.OnDragUpdateEvent.RemoveListener(OnDragUpdate); 
				draggableHeader.OnDragBeginEvent.RemoveListener(OnDragBegin); 
			}

			// Hides the indicator if the window is disabled in the middle of a drag.
			pdfDragIndicator.SetActive(false);
		}
		
		void OnDragUpdate()
		{
			CheckForEdgeIndicators();
		}

		void OnDragEnd()
		{
			Debug.Log("Drag ended, checking for snap");
			SnapToSide();
			pdfDragIndicator.SetActive(false);
		}

		void CheckForEdgeIndicators()
        {
			if (draggableHeader == null) return;

			if (draggableHeader.IsDragging)
			{
				string mouseEdge = GetMouseEdge();

				if (mouseEdge == "RIGHT")
				{
					// The indicator is placed only when it is first shown. Any path between the
					// edges passes the middle, which hides it, so the other side is placed fresh.
					if (!pdfDragIndicator.activeSelf)
					{
						RectTransform triggerZoneRect = pdfDragIndicator.GetComponent<RectTransform>();

						triggerZoneRect.sizeDelta = new Vector2(canvasRect.sizeDelta.x / 2, canvasRect.sizeDelta.y);
						triggerZoneRect.anchoredPosition = new Vector2(canvasRect.sizeDelta.x / 4, 0);

						pdfDragIndicator.SetActive(true);
					}
				}
				else if (mouseEdge == "LEFT")
				{
					if (!pdfDragIndicator.activeSelf)
					{
						RectTransform triggerZoneRect = pdfDragIndicator.GetComponent<RectTransform>();

						triggerZoneRect.sizeDelta = new Vector2(canvasRect.sizeDelta.x / 2, canvasRect.sizeDelta.y);
						triggerZoneRect.anchoredPosition = new Vector2(-canvasRect.sizeDelta.x / 4, 0);

						pdfDragIndicator.SetActive(true);
					}
				}
				else
				{
					pdfDragIndicator.SetActive(false);
				}
			}
		}

		void CreateEdgeIndicator()
        {
			// A new object is created on every Awake and replaces the serialized reference.
			pdfDragIndicator = new GameObject("PDF Drag Indicator");

			pdfDragIndicator.transform.parent = canvas.transform;

			// A new GameObject has a plain Transform, so this branch runs and sets
			// pdfDragIndicatorRect.
			if (pdfDragIndicator.GetComponent<RectTransform>() == false)
			{
				pdfDragIndicator.AddComponent<RectTransform>();
				pdfDragIndicatorRect = pdfDragIndicator.GetComponent<RectTransform>();
			}

			if (pdfDragIndicator.GetComponent<CanvasRenderer>() == false)
			{
				pdfDragIndicator.AddComponent<CanvasRenderer>();
			}

			pdfDragIndicatorRect.localScale = new Vector3(1, 1, 1);

			Image image = pdfDragIndicator.AddComponent<Image>();
			// An alpha of 16 out of 255 gives a faint tint over the target half.
			image.color = new Color32(179, 215, 255, 16);
		}

		void OnDragBegin()
        {
			// Only the size is reset, so the window keeps following the drag while camera2d and
			// fullscreen are restored.
			if (isSnappedToEdge)
			{
				rectTransform.sizeDelta = new Vector2(660, 700);
				isSnappedToEdge = false;
				uifc.ExitFullscreen();
				camera2d.rect = new Rect(0, 0, 1, 1);
			}
		}

		private void Start()
		{
			// Edges are computed again here from the canvas rect size at this point.
			canvasRect = canvas.GetComponent<RectTransform>();
			GetCanvasEdges(20f);
		}
	}
}
