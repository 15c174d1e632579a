/*
 * Watches whether a marker collider is inside the main camera's view and calls
 * TriggerIncrementSubState on the assigned FtueScene on every frame that it is. ChangeMarker
 * changes which collider is watched.
 */
using UnityEngine;
public class SwipingChecker : MonoBehaviour {
    public bool OnScreen;
    public Camera m_camera;
    public FtueScene currentFtueSceneManager;
    public Collider anObjCollider;
    private Plane[] planes;

    private void Start() {
        m_camera = Camera.main;
        planes = GeometryUtility.CalculateFrustumPlanes(m_camera);
    }

    private void Update() {
        if (m_camera == null) {
            m_camera = Camera.main;
        }
        if (IsOnScreen()) {
            currentFtueSceneManager.TriggerIncrementSubState();
        }
    }

    public bool IsOnScreen() {
        if (anObjCollider == null) {
            return false;
        }
        // The planes are recomputed on every check so camera movement is followed. A null collider
        // reports off screen before the camera is used.
        planes = GeometryUtility.CalculateFrustumPlanes(m_camera);
        OnScreen = GeometryUtility.TestPlanesAABB(planes, anObjCollider.bounds);
        return OnScreen;
    }

    public void ChangeMarker(Collider inputCollider) {
        anObjCollider = inputCollider;
    }
}
