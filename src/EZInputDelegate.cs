/// <summary>
/// The delegate used for listening to input events
/// </summary>
/// <param name="ptr">The pointer currently capturing input</param>
public delegate void EZInputDelegate( ref POINTER_INFO ptr );
