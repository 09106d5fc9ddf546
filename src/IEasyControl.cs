/// <summary>
/// Declares three easing directions (In, Out, InOut) and seven curve kinds from Step to Quintic.
/// </summary>
public enum EasingMode{
	In,
	Out,
	InOut
}

public enum EasingType{
	Step,
	Linear,
	Sine,
	Quadratic,
	Cubic,
	Quartic,
	Quintic
}
