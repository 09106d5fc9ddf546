using UnityEngine;

/// <summary>
/// A simple structure that contains data describing the TouchScreenKeyboard
/// </summary>
public struct KEYBOARD_INFO {
	/// <summary>
	/// The keyboard(key layout) to use
	/// </summary>
	public TouchScreenKeyboardType type;
	/// <summary>
	/// Is autocorrect allowed to change input?
	/// </summary>
	public bool autoCorrect;
	/// <summary>
	/// Is multiline input allowed?
	/// </summary>
	public bool multiline;
	/// <summary>
	/// Should the text be masked?
	/// </summary>
	public bool secure;
	/// <summary>
	/// Is the keyboard shown in alert mode?
	/// </summary>
	public bool alert;
	/// <summary>
	/// Should the keyboard be visible?
	/// </summary>
	public bool hideInput;
	/// <summary>
	/// where to insert the actual entry?
	/// </summary>
	public int insert;
};
