/*
 * Forwards each network serialization of the player to health, controls, movement and weapon in a
 * fixed order, which sender and receivers must share since each component uses the same buffer.
 */
using UnityEngine;

public class PlayerSync : MonoBehaviour 
{
	private ActorHealth _actorHealth;
	private PlayerControls _playerControls;
	private PlayerMovement _playerMovement;
	private PlayerWeapon _playerWeapon;
	private Player _player;

	private void Awake()
	{
		_actorHealth = GetComponent<ActorHealth>();
		_playerControls = GetComponent<PlayerControls>();
		_playerMovement = GetComponent<PlayerMovement>();
		_playerWeapon = GetComponent<PlayerWeapon>();
		_player = GetComponent<Player>();
	}
	
	private void OnSerializeMultiplayerView (MultiplayerBuffer stream)
	{
		_actorHealth.SerializeMultiplayerView(stream);
		_playerControls.SerializeMultiplayerView(stream);
		_playerMovement.SerializeMultiplayerView(stream);
		_playerWeapon.SerializeMultiplayerView(stream);
	}
}
