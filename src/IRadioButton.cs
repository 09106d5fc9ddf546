/// <summary>
/// Exposes a radio button's boolean value and a settable name.
/// </summary>
public interface IRadioButton {
	bool	Value	{ get; set; }
	string	name	{ get; set; }
}
