/// <summary>
/// Enumerates thirteen node kinds, with explicit integer values from 0 to 12.
/// </summary>
public enum AT_NodeType
{
	kRoot = 0,
	kOutput = 1,
	kBlend = 2,
	kAnimation = 3,
	kAnimationState = 4,
	kBlendGraph = 5,
	kCustom = 6,
	kStateMachine = 7,
	kTransition = 8,
	kBlendContainer = 9,
	kAdditiveBlend = 10,
	kBlendStateMachine = 11,
	kPose = 12,
}
