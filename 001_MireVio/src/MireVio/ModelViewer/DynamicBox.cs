/*
 * The box is built from nine subdivided quads parented to this transform: four flat border strips
 * at z = 0 and five inner faces reaching back to backWallDistance. Creation waits for display
 * calibration and runs only on the WELRONOR process. That process sends its camera size and screen
 * aspect over IPC so the other process can build the same geometry from the received numbers.
 * After creation, every Update re-pins the side walls, floor and ceiling to the back wall's
 * world-space edges, so moving the back wall's transform keeps the box closed. Enabling schedules
 * a rebuild and disabling destroys the box.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using MireVio.DualMonitorApplication;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Builds nine quads (four border strips, back wall, side walls, floor, ceiling) that form a
    /// depth box; the WELRONOR process sends its camera size and aspect so the other process builds the
    /// same box.
    /// </summary>
    public class DynamicBox : MonoBehaviour
    {
        [SerializeField]
        private HologramCamera hologramCamera;

        [SerializeField]
        private float borderThickness;

        [SerializeField]
        private float backWallDistance;

        [SerializeField]
        private MV_Environment environment;

        [SerializeField]
        private Material boxBGMaterial;

        // Add subdivision parameters
        [SerializeField]
        private int meshSubdivisionsX = 2; // Number of subdivisions along X-axis

        [SerializeField]
        private int meshSubdivisionsY = 2; // Number of subdivisions along Y-axis

        /// <summary>
        /// True from the start of CreateBox until DestroyBox runs. Update only re-pins the meshes
        /// while it is set.
        /// </summary>
        public bool IsBoxCreated => isBoxCreated;
        public float BorderThickness { get => borderThickness; set => borderThickness = value; }

        private bool isBoxCreated = false;
        private bool needsRecreation = false;

        /// <summary>
        /// Kept as fields so that DestroyBox can destroy each object with its mesh, and so that
        /// UpdateBoxMesh can reach the walls without searching the hierarchy.
        /// </summary>
        private GameObject leftBorder, rightBorder, topBorder, bottomBorder;
        private GameObject backWall, leftWall, rightWall, floor, ceiling;
        /// <summary>
        /// Looked up once in Awake; when no DMA is found, no box is ever created, because every
        /// creation path checks that it is non-null.
        /// </summary>
        private MireVio.DualMonitorApplication.DualMonitorApplicationBaseIPC dma;

        private void Awake()
        {
            // The handler is subscribed in Awake and removed in OnDestroy, not tied to enable and
            // disable. Messages therefore still arrive while the component is disabled, which is
            // why HandleIPCMessage has a branch that creates the box immediately.
            isBoxCreated = false;
            
            // Get the DMA instance first
            dma = DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene);

            // Register for IPC messages
            if (dma != null && dma.ipc != null)
            {
                dma.ipc.OnMessageReceived += HandleIPCMessage;
            }
        }

        private void OnEnable()
        {
            // Mark for recreation when enabled
            needsRecreation = true;
        }

        private void OnDisable()
        {
            // Clean up when disabled
            DestroyBox();
        }

        private void OnDestroy()
        {
            if (dma != null && dma.ipc != null) dma.ipc.OnMessageReceived -= HandleIPCMessage;
        }

        private void Update()
        {
            // Handle recreation in Update to avoid issues in Awake/OnEnable
            if (needsRecreation)
            {
                // The flag is cleared after the call, not before, but RecreateBox does not read
                // it, so the order makes no difference to the result.
                RecreateBox();
                needsRecreation = false;
            }

            // Right after a recreation this does nothing, because isBoxCreated stays false until
            // the awaited calibration finishes and CreateBox runs.
            if (isBoxCreated) UpdateBoxMesh();
        }

        [ContextMenu("Recreate Box")]
        public void RecreateBox()
        {
            if (isBoxCreated)
            {
                DestroyBox();
            }
            // Not awaited: the box exists only after calibrations finish, and only on the WELRONOR
            // process.
            CreateBoxAfterCalibrationAsync();
        }

        /// <summary>
        /// async void means exceptions after the await are not returned to any caller, and
        /// RecreateBox returns before the box exists.
        /// </summary>
        private async void CreateBoxAfterCalibrationAsync()
        {
            await WELRONORDisplaySystem.WaitForCalibrations();

            // Only create the box if we're still active and enabled
            if (this == null || !isActiveAndEnabled)
                return;

            if (dma != null && dma.IsWELRONOR)
                CreateBox();
        }

        public void CreateBox()
        {
            // Reads the live camera size and calibrated aspect; the overload below only takes its
            // width from the aspect.
            if (dma != null && dma.IsWELRONOR) CreateBox(hologramCamera.CameraProperties.Size, hologramCamera.Calibration.ScreenAspect);
        }

        public void CreateBox(float cameraSize, float screenAspect)
        {
            // The guard makes a second call a no-op until DestroyBox clears the flag, so the nine
            // objects are never created twice.
            if (isBoxCreated)
                return;

            isBoxCreated = true;
            Transform parentTransform = transform;

            // Send camera size and screen aspect from WELRONOR display to non-WELRONOR display
            if (dma != null && dma.ipc != null && dma.IsWELRONOR)
            {
                Debug.Log($"[WELRONOR] Sending DynamicBox data: cameraSize={cameraSize}, screenAspect={screenAspect}");
                // Invariant culture keeps the decimal point a '.', so the ',' between the two
                // numbers stays the only separator and HandleIPCMessage can split on it. For
                // example, size 5 and aspect 1.5 are sent as "DynamicBox:5,1.5".
                dma.ipc.SendData($"DynamicBox:{cameraSize.ToString(CultureInfo.InvariantCulture)},{screenAspect.ToString(CultureInfo.InvariantCulture)}");
            }

            // Create the wall objects
            leftBorder = CreateWall("LeftBorder", boxBGMaterial, parentTransform);
            rightBorder = CreateWall("RightBorder", boxBGMaterial, parentTransform);
            topBorder = CreateWall("TopBorder", boxBGMaterial, parentTransform);
            bottomBorder = CreateWall("BottomBorder", boxBGMaterial, parentTransform);
            backWall = CreateWall("BackWall", boxBGMaterial, parentTransform);
            leftWall = CreateWall("LeftWall", boxBGMaterial, parentTransform);
            rightWall = CreateWall("RightWall", boxBGMaterial, parentTransform);
            floor = CreateWall("Floor", boxBGMaterial, parentTransform);
            ceiling = CreateWall("Ceiling", boxBGMaterial, parentTransform);

            // Use fixed values regardless of what was passed in
            // This ensures consistency between the two displays
            float halfWidth = 10f * screenAspect; // 10 * aspect
            float halfHeight = 10f;  // Always use 10 for height

            // Log the fixed values for debugging
            Debug.Log($"[{(dma?.IsWELRONOR == true ? "WELRONOR" : "Non-WELRONOR")}] Camera Size received: {cameraSize}, but using fixed size: {halfHeight}");
            Debug.Log($"[{(dma?.IsWELRONOR == true ? "WELRONOR" : "Non-WELRONOR")}] Creating box with halfWidth: {halfWidth}, halfHeight: {halfHeight}");

            // Create left border with subdivisions
            Mesh leftBorderMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth, -halfHeight + borderThickness, 0),
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(-halfWidth, halfHeight - borderThickness, 0),
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            // Assigning to mesh replaces the primitive's built-in quad with this grid; the
            // primitive's collider is not changed.
            leftBorder.GetComponent<MeshFilter>().mesh = leftBorderMesh;
            
            // Debug log to verify vertices after setting the mesh
            Vector3[] verts = leftBorderMesh.vertices;
            // Index 0 is the bottomLeft corner and the last index is the topRight corner of the
            // grid, so this logs the two opposite corners.
            Debug.Log($"[{(dma?.IsWELRONOR == true ? "WELRONOR" : "Non-WELRONOR")}] Left border vertices (sample): " + 
                $"({verts[0].x:F2}, {verts[0].y:F2}) to " + 
                $"({verts[verts.Length-1].x:F2}, {verts[verts.Length-1].y:F2})");

            // Create right border with subdivisions
            Mesh rightBorderMesh = CreateSubdividedQuad(
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(halfWidth, -halfHeight + borderThickness, 0),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, 0),
                new Vector3(halfWidth, halfHeight - borderThickness, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            rightBorder.GetComponent<MeshFilter>().mesh = rightBorderMesh;
            
            // Create top border with subdivisions
            Mesh topBorderMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth, halfHeight - borderThickness, 0),
                new Vector3(halfWidth, halfHeight - borderThickness, 0),
                new Vector3(-halfWidth, halfHeight, 0),
                new Vector3(halfWidth, halfHeight, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            topBorder.GetComponent<MeshFilter>().mesh = topBorderMesh;
            
            // Create bottom border with subdivisions
            Mesh bottomBorderMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth, -halfHeight, 0),
                new Vector3(halfWidth, -halfHeight, 0),
                new Vector3(-halfWidth, -halfHeight + borderThickness, 0),
                new Vector3(halfWidth, -halfHeight + borderThickness, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            bottomBorder.GetComponent<MeshFilter>().mesh = bottomBorderMesh;
            
            // Create back wall with subdivisions
            Mesh backWallMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, backWallDistance),
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, backWallDistance),
                meshSubdivisionsX, meshSubdivisionsY
            );
            // The back wall is inset by borderThickness and placed at z = backWallDistance. Its
            // first grid column is its left edge and its last column its right edge, which is what
            // UpdateBoxMesh relies on.
            backWall.GetComponent<MeshFilter>().mesh = backWallMesh;
            
            // Create left wall with subdivisions
            Mesh leftWallMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, backWallDistance),
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, 0),
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, backWallDistance),
                meshSubdivisionsX, meshSubdivisionsY
            );
            // The second and fourth corners lie at backWallDistance, so this wall's last column is
            // its back edge. UpdateBoxMesh overwrites exactly that column.
            leftWall.GetComponent<MeshFilter>().mesh = leftWallMesh;
            
            // Create right wall with subdivisions
            Mesh rightWallMesh = CreateSubdividedQuad(
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            rightWall.GetComponent<MeshFilter>().mesh = rightWallMesh;
            
            // Create floor with subdivisions
            Mesh floorMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, 0),
                new Vector3(-halfWidth + borderThickness, -halfHeight + borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, -halfHeight + borderThickness, backWallDistance),
                meshSubdivisionsX, meshSubdivisionsY
            );
            // Corners three and four lie at backWallDistance, so the floor's top grid row is its
            // far edge.
            floor.GetComponent<MeshFilter>().mesh = floorMesh;
            
            // Create ceiling with subdivisions
            Mesh ceilingMesh = CreateSubdividedQuad(
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, backWallDistance),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, backWallDistance),
                new Vector3(-halfWidth + borderThickness, halfHeight - borderThickness, 0),
                new Vector3(halfWidth - borderThickness, halfHeight - borderThickness, 0),
                meshSubdivisionsX, meshSubdivisionsY
            );
            ceiling.GetComponent<MeshFilter>().mesh = ceilingMesh;
        }

        private void HandleIPCMessage(string message)
        {
            Debug.Log($"[Non-WELRONOR] Received IPC message: {message}");
            
            // Messages with any other prefix are ignored here, because the same IPC channel also
            // carries other components' messages.
            if (message.StartsWith("DynamicBox:"))
            {
                string dataPart = message.Substring("DynamicBox:".Length);
                string[] values = dataPart.Split(',');

                // Anything other than exactly two invariant-culture floats is dropped without a
                // rebuild and without a log entry.
                if (values.Length == 2 &&
                    float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float size) &&
                    float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float aspect))
                {
                    Debug.Log($"[Non-WELRONOR] Parsed DynamicBox data: size={size}, aspect={aspect}");
                    
                    // Mark for recreation during next Update
                    needsRecreation = true;
                    
                    // Create action to destroy and recreate after a brief delay to let everything initialize
                    System.Action recreateAction = () =>
                    {
                        if (isBoxCreated)
                        {
                            DestroyBox();
                        }
                        
                        // Create with the data received from WELRONOR display
                        CreateBox(size, aspect);
                    };
                    
                    // Schedule recreation for next frame
                    if (Application.isPlaying && isActiveAndEnabled)
                    {
                        StartCoroutine(RecreateNextFrame(recreateAction));
                    }
                    else
                    {
                        recreateAction();
                    }
                }
            }
        }

        private IEnumerator RecreateNextFrame(System.Action action)
        {
            // Waits one frame before running the action; the action reads isBoxCreated when it
            // runs, not when it was scheduled.
            yield return null;
            action?.Invoke();
        }

        private void DestroyBox()
        {
            if (!isBoxCreated)
                return;

            // The flag is cleared first, so Update stops calling UpdateBoxMesh in the same call.
            isBoxCreated = false;

            // Properly destroy game objects
            GameObject[] objectsToDestroy = { 
                leftBorder, rightBorder, topBorder, bottomBorder,
                backWall, leftWall, rightWall, floor, ceiling 
            };

            foreach (var obj in objectsToDestroy)
            {
                if (obj != null)
                {
                    // Destroy is deferred to the end of the frame, so the objects still exist
                    // briefly after the references are cleared. The mesh built for the wall goes
                    // with it.
                    Destroy(obj.GetComponent<MeshFilter>().sharedMesh);
                    // The mesh is destroyed by hand because destroying the GameObject does not
                    // free a Mesh that was created in code.
                    Destroy(obj);
                }
            }

            // The fields are nulled so that UpdateBoxMesh's null checks and later DestroyBox calls
            // never touch objects that are already pending destruction.
            leftBorder = rightBorder = topBorder = bottomBorder = null;
            backWall = leftWall = rightWall = floor = ceiling = null;
        }

        private GameObject CreateWall(string name, Material material, Transform parent)
        {
            // The primitive gives a ready MeshFilter and MeshRenderer; its mesh is replaced in
            // CreateBox.
            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Quad);
            wall.name = name;
            // With worldPositionStays false, each wall keeps the primitive's identity local
            // transform. Its vertices are therefore given directly in the parent's space, and
            // ChangeBackWallZ can treat localPosition as an offset from backWallDistance.
            wall.transform.SetParent(parent, false);            
            wall.GetComponent<MeshRenderer>().material = material;

            // TwoSided shadows let a face cast shadows from either side, since each quad is
            // single-sided for rendering.
            wall.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
            // Unity's built-in "Ignore Raycast" layer keeps the primitive's collider out of
            // default raycasts.
            wall.layer = LayerMask.NameToLayer("Ignore Raycast");

            return wall;
        }

        // Create a quad mesh subdivided into a grid
        private Mesh CreateSubdividedQuad(Vector3 bottomLeft, Vector3 bottomRight, Vector3 topLeft, Vector3 topRight, int subdivisionsX, int subdivisionsY)
        {
            Mesh mesh = new Mesh();
            
            // Calculate vertex count
            int vertsPerRow = subdivisionsX + 1;
            int vertsPerColumn = subdivisionsY + 1;
            
            Vector3[] vertices = new Vector3[vertsPerRow * vertsPerColumn];
            Vector2[] uv = new Vector2[vertices.Length];
            int[] triangles = new int[subdivisionsX * subdivisionsY * 6];
            
            // Create vertices with bilinear interpolation
            for (int y = 0; y < vertsPerColumn; y++)
            {
                // yTime runs from 0 at the bottom row to 1 at the top row; each row lies between
                // points interpolated along the left and right edges. This handles non-rectangular
                // corners, such as the side walls that are slanted in z.
                float yTime = (float)y / subdivisionsY;
                Vector3 leftEdge = Vector3.Lerp(bottomLeft, topLeft, yTime);
                Vector3 rightEdge = Vector3.Lerp(bottomRight, topRight, yTime);
                
                for (int x = 0; x < vertsPerRow; x++)
                {
                    float xTime = (float)x / subdivisionsX;
                    vertices[y * vertsPerRow + x] = Vector3.Lerp(leftEdge, rightEdge, xTime);
                    // UVs run from 0 to 1 across the quad whatever its world size, so the material
                    // is stretched over each face.
                    uv[y * vertsPerRow + x] = new Vector2(xTime, yTime);
                }
            }

            // Create triangles
            int index = 0;
            for (int y = 0; y < subdivisionsY; y++)
            {
                for (int x = 0; x < subdivisionsX; x++)
                {
                    // Index of the cell's bottom-left vertex; the cell's other corners are +1 to
                    // the right, +vertsPerRow above, and +vertsPerRow+1 diagonally.
                    int vertIndex = y * vertsPerRow + x;
                    
                    // First triangle of the quad
                    triangles[index++] = vertIndex;
                    triangles[index++] = vertIndex + vertsPerRow;
                    triangles[index++] = vertIndex + 1;
                    
                    // Second triangle of the quad
                    triangles[index++] = vertIndex + 1;
                    triangles[index++] = vertIndex + vertsPerRow;
                    triangles[index++] = vertIndex + vertsPerRow + 1;
                }
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            // Normals come from the triangle winding; the same recalculation runs after every
            // re-pin in UpdateBoxMesh.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            
            return mesh;
        }

        public void ChangeBackWallZ(float value)
        {
            // x and y are reset to 0, and z is added on top of the backWallDistance already built
            // into the mesh. For example, with backWallDistance 5 and value 3, the back face sits
            // at z = 8 in the parent's space.
            backWall.transform.localPosition = new Vector3(0f, 0f, value);
            // Re-pinning right away stretches the side walls, floor and ceiling to the moved wall
            // in the same frame, without waiting for the next Update.
            UpdateBoxMesh();
        }

        public void UpdateBoxMesh()
        {
            if (!isBoxCreated || backWall == null || leftWall == null || rightWall == null || floor == null || ceiling == null)
                return;

            Mesh leftWallMesh = leftWall.GetComponent<MeshFilter>().mesh;
            Mesh rightWallMesh = rightWall.GetComponent<MeshFilter>().mesh;
            Mesh floorMesh = floor.GetComponent<MeshFilter>().mesh;
            Mesh ceilingMesh = ceiling.GetComponent<MeshFilter>().mesh;

            // The work is done in world space because the back wall moves by its transform while
            // its vertices stay fixed; each wall's vertices are then converted back into that
            // wall's own local space.
            Vector3[] backWallWorldVerts = ConvertLocalToWorldVerts(backWall);

            Vector3[] leftWallWorldVerts = ConvertLocalToWorldVerts(leftWall);
            // Every quad is a grid of rows of vertsPerRow vertices, bottom row first. The back
            // wall's first column is its left edge and its last column its right edge; the left
            // wall's last column lies at backWallDistance.
            int vertsPerRow = meshSubdivisionsX + 1;
            int topRow = meshSubdivisionsY * vertsPerRow;
            // Walks the first index of each row. With 2×2 subdivisions, vertsPerRow is 3 and
            // topRow is 6, so left-wall indices 2, 5 and 8 take back-wall indices 0, 3 and 6.
            for (int y = 0; y <= topRow; y += vertsPerRow)
                leftWallWorldVerts[y + meshSubdivisionsX] = backWallWorldVerts[y];
            leftWallMesh.vertices = ConvertWorldToLocalVerts(leftWall, leftWallWorldVerts);
            leftWallMesh.RecalculateBounds();
            leftWallMesh.RecalculateNormals();

            Vector3[] rightWallWorldVerts = ConvertLocalToWorldVerts(rightWall);
            for (int y = 0; y <= topRow; y += vertsPerRow)
                rightWallWorldVerts[y] = backWallWorldVerts[y + meshSubdivisionsX];
            rightWallMesh.vertices = ConvertWorldToLocalVerts(rightWall, rightWallWorldVerts);
            rightWallMesh.RecalculateBounds();
            rightWallMesh.RecalculateNormals();

            Vector3[] floorWorldVerts = ConvertLocalToWorldVerts(floor);
            // The floor's top row is its far edge at backWallDistance and is pinned to the back
            // wall's bottom row.
            for (int x = 0; x < vertsPerRow; x++)
                floorWorldVerts[topRow + x] = backWallWorldVerts[x];
            floorMesh.vertices = ConvertWorldToLocalVerts(floor, floorWorldVerts);
            floorMesh.RecalculateBounds();
            floorMesh.RecalculateNormals();

            Vector3[] ceilingWorldVerts = ConvertLocalToWorldVerts(ceiling);
            // Ceiling row 0 lies at backWallDistance, so it is pinned to the back wall's top row.
            for (int x = 0; x < vertsPerRow; x++)
                ceilingWorldVerts[x] = backWallWorldVerts[topRow + x];
            ceilingMesh.vertices = ConvertWorldToLocalVerts(ceiling, ceilingWorldVerts);
            ceilingMesh.RecalculateBounds();
            ceilingMesh.RecalculateNormals();
        }

        public Vector3[] ConvertLocalToWorldVerts(GameObject obj)
        {
            // Reading the mesh property gives the mesh assigned in CreateBox, whose vertices
            // already include earlier re-pins. Only the pinned edge changes between calls; the
            // front edges stay at z = 0.
            Vector3[] vertices = obj.GetComponent<MeshFilter>().mesh.vertices;
            Vector3[] worldVerts = new Vector3[vertices.Length];

            for (int i = 0; i < vertices.Length; i++)
                worldVerts[i] = obj.transform.TransformPoint(vertices[i]);

            return worldVerts;
        }

        public Vector3[] ConvertWorldToLocalVerts(GameObject obj, Vector3[] worldVerts)
        {
            Vector3[] localVerts = new Vector3[worldVerts.Length];

            for (int i = 0; i < worldVerts.Length; i++)
                localVerts[i] = obj.transform.InverseTransformPoint(worldVerts[i]);

            return localVerts;
        }
    }
}
