/*
 * Keeps a skybox mesh centred on each rendering camera, scaled to just inside its far clip plane,
 * and spins it slowly about its own vertical axis.
 */
using UnityEngine;

public class CustomSkybox : MonoBehaviour
{
    [SerializeField]
    private float _rotationSpeed = 0.1f;

    private Transform _transform;

    private void Awake()
    {
        _transform = transform;
    }

    private void Start()
    {
        MeshFilter f = GetComponent<MeshFilter>();
        Mesh mesh = f.mesh;

        // Huge bounds keep the mesh from being frustum-culled before OnWillRenderObject moves it
        // to the camera.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 10000);

        f.mesh = mesh;
    }

    private void OnWillRenderObject()
    {
        _transform.position = Camera.current.transform.position;
        // A far plane of 1000 gives a scale of 999.9.
        _transform.localScale = (Camera.current.farClipPlane - 0.1f) * Vector3.one;
    }

    private void Update()
    {
        _transform.Rotate(0, _rotationSpeed * Time.deltaTime, 0, Space.Self);
    }
}
