using UnityEngine;

/// <summary>
/// Manages effectively lining up the distortiom effect with the lightning effect in the center.  Basically it just makes the distortion smaller.
/// </summary>
public class EnergyBallDistortionEffect : MonoBehaviour {

    [SerializeField]
    private Projectile owner;
    
	
	// Use this for initialization
	void Start () {
        // The particle size is multiplied once at start, e.g. start size 2 with scale 0.5 gives 1.
        particleSystem.startSize *= owner.scale;
	}
}
