using UnityEngine;

/// <summary>
/// Interface definition for chainable items that get animated.  The current implimentation of
/// the sprite studio library requires a doubly linked list.
/// </summary>
public interface ISpriteAnimatable
{
	/// <summary>
	/// Both links must be set together when inserting or removing to keep the chain doubly linked.
	/// </summary>
	ISpriteAnimatable prev { get; set; }
	ISpriteAnimatable next { get; set; }

	/// <summary>
	/// Advances the animation one frame, returns false if the end has been reached and
	/// it's time to go to the next thing.  If it returns true and catches on the next update keep in mind
	/// there will be a jitter.
	/// </summary>
	bool StepAnim( float time );
}
