using UnityEngine;

/// <summary>
/// Runs in edit mode so anchors can be placed in the editor.
/// </summary>
[ExecuteInEditMode]
public class ScreenAnchor : MonoBehaviour {

	void Start() {
		PositionAnchor();
	}

	public Camera targetCamera;
	public Transform origin;
	public bool adjustForOverscan = false;

	public Vector2 screenAlignment = Vector2.zero;
	public Vector3 offset = Vector3.forward;

	/// <summary>
	/// Without a target camera or a main camera the anchor is left where it is.
	/// </summary>
	public void PositionAnchor() {
		if(targetCamera == null) {
			targetCamera = Camera.main;
		}
		if(targetCamera == null) {
			return;
		}

		// For the aspect ratio of the source camera, get the inverse projection.
		// We use the inverse projection because when the camera moves forward, objects get smaller, not larger.
		// I want an anchor to be the same distance from the corners regardless.
		// @NOTE this will not work if the camera aspect ratio gets weird.
		// IE: animates from portrait to landscape with a 1:1 ratio in the middle. 
		Matrix4x4 projection = targetCamera.projectionMatrix;
		// Each entry is reduced to its sign, and w is set only on the last row, so only axis flips
		// are kept and scale is dropped.
		for(int i = 0; i < 4; i++) {
			Vector4 row = projection.GetRow(i);
			row.w = (i == 3 ? 1 : 0);
			row.x = Mathf.Abs(row.x) > float.Epsilon ? Mathf.Sign(row.x) : 0;
			row.y = Mathf.Abs(row.y) > float.Epsilon ? Mathf.Sign(row.y) : 0;
			row.z = Mathf.Abs(row.z) > float.Epsilon ? Mathf.Sign(row.z) : 0;
			projection.SetRow(i, row);
		}

		// find the screen pos.
		Vector4 cameraRelativeScreenPos = new Vector4(screenAlignment.x, screenAlignment.y, 0, 1);
		// Keeps anchors 10% in from any camera edge that reaches into the outer tenth of the
		// screen.
		if(adjustForOverscan && BuildPrefs.GetString("platform", string.Empty) == "OUYA") {
			// adjust for over-scan.
			if(targetCamera.rect.xMin < 0.1f) {
				// The margin is scaled by the viewport width: with width 0.5, 0.1 of the screen is
				// 0.2 of the viewport, so x is kept at -0.8 or above.
				cameraRelativeScreenPos.x = Mathf.Max(cameraRelativeScreenPos.x, -1 + 0.1f / targetCamera.rect.width);
			}
			if(targetCamera.rect.xMax > 0.9f) {
				cameraRelativeScreenPos.x = Mathf.Min(cameraRelativeScreenPos.x, 1 - 0.1f / targetCamera.rect.width);
			}
			if(targetCamera.rect.yMin < 0.1f) {
				cameraRelativeScreenPos.y = Mathf.Max(cameraRelativeScreenPos.y, -1 + 0.1f / targetCamera.rect.height);
			}
			if(targetCamera.rect.yMax > 0.9f) {
				cameraRelativeScreenPos.y = Mathf.Min(cameraRelativeScreenPos.y, 1 - 0.1f / targetCamera.rect.height);
			}
		}
		cameraRelativeScreenPos = projection * cameraRelativeScreenPos;

		// Maps -1..1 alignment to 0..1 viewport space, so alignment 0 is the centre.
		Vector3 screenRelativeWorldPos = targetCamera.ViewportToScreenPoint(
			new Vector3(cameraRelativeScreenPos.x * 0.5f + 0.5f,
			            cameraRelativeScreenPos.y * 0.5f + 0.5f,
			            0));
		// The offset's z is the distance from the camera, so the default forward offset places the
		// anchor one unit in front of it.
		Vector3 projectedWorldPos = targetCamera.ScreenToWorldPoint(screenRelativeWorldPos + offset);

		// apply the offset.
		if(origin == null) {
			// project directly.
			transform.position = projectedWorldPos;
		} else {
			// from the source camera's perspective, find the transformed point in world space.
			transform.position = origin.TransformPoint(targetCamera.transform.InverseTransformPoint(projectedWorldPos));
		}
	}
}
