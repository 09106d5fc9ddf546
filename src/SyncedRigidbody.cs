/*
 * Mirrors a rigidbody's position, rotation, velocity and angular velocity through a view's
 * serialize callback. The owner copies the body's values into fields and writes them, while a
 * receiver reads the fields and applies them to the body.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SyncedRigidbody : MonoBehaviour
{
	private void Awake() {
		_lastSyncedPosition = transform.position;
		_lastSyncedRotation = transform.rotation.eulerAngles;
		_lastSyncedAngularVelocity = rigidbody.angularVelocity;
		_lastSyncedVelocity = rigidbody.velocity;
	}

	/// <summary>
	/// Both sides run the same Serialize calls in the same order, so the field order below is the
	/// wire format.
	/// </summary>
	private void OnSerializeMultiplayerView(MultiplayerBuffer stream) {
		if (stream.isWriting) {
			_lastSyncedPosition = rigidbody.position;
			// Rotation travels as Euler angles in a Vector3 and is rebuilt with Quaternion.Euler
			// on read.
			_lastSyncedRotation = rigidbody.rotation.eulerAngles;
			_lastSyncedAngularVelocity = rigidbody.angularVelocity;
			_lastSyncedVelocity = rigidbody.velocity;
		}

		stream.Serialize(ref _lastSyncedPosition);
		stream.Serialize(ref _lastSyncedRotation);
		stream.Serialize(ref _lastSyncedVelocity);
		stream.Serialize(ref _lastSyncedAngularVelocity);

		if (stream.isReading) {
			rigidbody.position = _lastSyncedPosition;
			rigidbody.velocity = _lastSyncedVelocity;
			rigidbody.rotation = Quaternion.Euler(_lastSyncedRotation);
			rigidbody.angularVelocity = _lastSyncedAngularVelocity;
		}
	}

	private Vector3 _lastSyncedPosition;
	private Vector3 _lastSyncedVelocity;
	private Vector3 _lastSyncedAngularVelocity;
	private Vector3 _lastSyncedRotation;
}
