/*
 * Builds a fixed set of gamepad layouts once and picks one for a player from the joystick name
 * Unity reports. Each Map pairs a display name and a GamepadType with two tables: an axis table
 * from AnalogAxis to an axis number, and a button table from Button to a KeyCode. It also keeps
 * axesUsed, a list of the axis numbers. GetButtonMapping reads Input.GetJoystickNames() and
 * upper-cases the player's entry. It then works out the running platform and returns one of the
 * shared static Map instances, or nullMapping when there is no usable name. Every caller gets the
 * same Map objects, so editing a table changes it for every player using that layout.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every layout lives in a public static field. The static constructor fills them before any field
/// or GetButtonMapping is first touched, so none is null unless a caller overwrites it.
/// </summary>
public static class GamepadMapping
{
	/// <summary>
	/// One controller layout. The fields are public, and the dictionaries are the ones passed to
	/// the constructor rather than copies. Edits made through a Map therefore show up in every
	/// later lookup on it.
	/// </summary>
	public class Map {
		/// <summary>
		/// Display name only. Several layouts share one: three use "Xbox", three "PS3" and two
		/// "MOGA Pro". Comparing names does not tell two tables apart.
		/// </summary>
		public string name;
		/// <summary>
		/// Also shared between layouts. All three Xbox tables use GamepadType.Xbox, and both MOGA
		/// tables use Moga.
		/// </summary>
		public Gamepad.GamepadType type;
		/// <summary>
		/// Analog controls a layout leaves out, such as the triggers in most tables, have no entry
		/// at all. The dictionary indexer throws KeyNotFoundException for them, while TryGetValue
		/// reports them as missing.
		/// </summary>
		public Dictionary<Gamepad.AnalogAxis, int> axis;
		/// <summary>
		/// Every table has an entry for each button. KeyCode.None marks a button the layout does
		/// not provide.
		/// </summary>
		public Dictionary<Gamepad.Button, KeyCode> buttons;
		/// <summary>
		/// Snapshot of the axis numbers taken at construction. Duplicates are kept, so the Windows
		/// Xbox layout lists 3 twice. It does not follow later edits to axis.
		/// </summary>
		public List<int> axesUsed;

		/// <summary>
		/// Stores references to both dictionaries and then derives axesUsed from the axis table.
		/// </summary>
		public Map( string name, Gamepad.GamepadType type, Dictionary<Gamepad.AnalogAxis, int> a, Dictionary<Gamepad.Button, KeyCode> b )
		{
			this.name = name;
			this.axis = a;
			this.buttons = b;
			this.type = type;
			// Reads axis through the field just assigned, so a null axis table throws
			// NullReferenceException here. The list takes the values once.
			this.axesUsed = new List<int>( axis.Values );
		}
	}
	
	/// <summary>
	/// Returned whenever GetButtonMapping cannot decide. Every button is None, but it still carries
	/// stick axes.
	/// </summary>
	public static Map nullMapping;

	// Xperia Play
	public static Map xperiaMapping;

	/// <summary>
	/// Layout for a controller reported exactly as "GS GAMEPAD", on any platform.
	/// </summary>
	public static Map gsGamepadMapping;

	// dat xbox mac
	public static Map xboxMacMapping;

	// dat xbox pc
	public static Map xboxPCMapping;

	// dat xboxOuya
	public static Map xboxOuyaMapping;

	// dat ps3 mac
	public static Map ps3MacMapping;
	
	// dat ps3 pc
	public static Map ps3PCMapping;
	
	// dat ps3Ouya
	public static Map ps3OuyaMapping;
	
	// dat ouya
	public static Map ouyaMapping;

	// dat MOGA Pro on Mac
	public static Map macMogaProMapping;

	// dat MOGA Pro on Android
	public static Map androidMogaProMapping;

	// dat NVIDIA Shield
	public static Map nvidiaShieldMapping;

	// dat Apple gamepad
	public static Map appleGamepadMapping;
	
	// dat PS Vita
	public static Map psVitaMapping;

	// static constructor initializes all mappings
	static GamepadMapping()
	{
		// Each layout is built the same way: a display name, a GamepadType, an axis table and a
		// button table. Every button table lists all seventeen Gamepad.Button values, so a lookup
		// for any button finds a key.
		string nullName = "Null mapping";
		// Even the fallback lists axes 1 to 4 for the two sticks, so stick readers get numbers
		// from it. Only its buttons are all None.
		Dictionary<Gamepad.AnalogAxis, int> nullAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		Dictionary<Gamepad.Button, KeyCode> nullButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None},
			{ Gamepad.Button.DPadRight,   KeyCode.None},
			{ Gamepad.Button.DPadUp,      KeyCode.None},
			{ Gamepad.Button.DPadDown,    KeyCode.None},
			{ Gamepad.Button.Cross,    KeyCode.None},
			{ Gamepad.Button.Square,  KeyCode.None},
			{ Gamepad.Button.Triangle,      KeyCode.None},
			{ Gamepad.Button.Circle,     KeyCode.None},
			{ Gamepad.Button.LeftShoulder, KeyCode.None},
			{ Gamepad.Button.RightShoulder, KeyCode.None},
			{ Gamepad.Button.LeftTrigger, KeyCode.None},
			{ Gamepad.Button.RightTrigger, KeyCode.None},
			{ Gamepad.Button.Start,    KeyCode.None},
			{ Gamepad.Button.Select,      KeyCode.None},
			{ Gamepad.Button.LeftStick,    KeyCode.None},
			{ Gamepad.Button.RightStick,    KeyCode.None},
			{ Gamepad.Button.BackButton,    KeyCode.None}
		};
		// Unknown is used by this layout alone, which lets callers recognise the fallback by type.
		nullMapping = new Map( nullName, Gamepad.GamepadType.Unknown, nullAxis, nullButtons );
		
		string xperiaName = "Xperia Play";
		Dictionary<Gamepad.AnalogAxis, int> xperiaAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		// The D-pad, shoulders, Start, Select and Back are keyboard KeyCodes here, so they arrive
		// as key presses. Only the four face buttons are joystick buttons, 0 to 3.
		Dictionary<Gamepad.Button, KeyCode> xperiaButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.LeftArrow },
			{ Gamepad.Button.DPadRight,   KeyCode.RightArrow },
			{ Gamepad.Button.DPadUp,      KeyCode.UpArrow },
			{ Gamepad.Button.DPadDown,    KeyCode.DownArrow },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton1 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton2 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton3 },
			{ Gamepad.Button.LeftShoulder, KeyCode.LeftShift },
			{ Gamepad.Button.RightShoulder, KeyCode.RightShift },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.Return },
			{ Gamepad.Button.Select,      KeyCode.Pause },
			{ Gamepad.Button.LeftStick,    KeyCode.None },
			{ Gamepad.Button.RightStick,    KeyCode.None },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		xperiaMapping = new Map( xperiaName, Gamepad.GamepadType.XPeriaPlay, xperiaAxis, xperiaButtons );
		
		string gsGamepadName = "GS gamepad";
		Dictionary<Gamepad.AnalogAxis, int> gsGamepadAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		// The D-pad buttons are None and the axis table has no D-pad axes, so this layout yields
		// no D-pad input. The triggers, by contrast, are buttons 8 and 9.
		Dictionary<Gamepad.Button, KeyCode> gsGamepadButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton3 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton4 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton6 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton7 },
			{ Gamepad.Button.LeftTrigger, KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightTrigger, KeyCode.JoystickButton9 },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton11 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton10 },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton13 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton14 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		gsGamepadMapping = new Map( gsGamepadName, Gamepad.GamepadType.GSGamepad, gsGamepadAxis, gsGamepadButtons );
		
		string xboxMacName = "Xbox";
		// The triggers are read as axes 5 and 6, which is why their button entries below are None.
		// There are no D-pad axes because the D-pad arrives as JoystickButton5 to 8.
		Dictionary<Gamepad.AnalogAxis, int> xboxMacAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.LeftTrigger, 5 },
			{ Gamepad.AnalogAxis.RightTrigger, 6 }
		};
		Dictionary<Gamepad.Button, KeyCode> xboxMacButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.DPadRight,   KeyCode.JoystickButton8 },
			{ Gamepad.Button.DPadUp,      KeyCode.JoystickButton5 },
			{ Gamepad.Button.DPadDown,    KeyCode.JoystickButton6 },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton16 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton18 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton19 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton17 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton13 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton14 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton10 },
			{ Gamepad.Button.LeftStick,    KeyCode.None },
			{ Gamepad.Button.RightStick,    KeyCode.None },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Used for the Xbox names on Mac, and for any unrecognised non-empty name on Mac.
		xboxMacMapping = new Map( xboxMacName, Gamepad.GamepadType.Xbox, xboxMacAxis, xboxMacButtons );
		
		string xboxPCName = "Xbox";
		// The right stick is on axes 4 and 5, and both triggers share axis 3. Reading either
		// trigger therefore returns the same axis, and axesUsed holds 3 twice. The D-pad arrives
		// on axes 6 and 7.
		Dictionary<Gamepad.AnalogAxis, int> xboxPCAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 4 },
			{ Gamepad.AnalogAxis.RightAnalogY, 5 },
			{ Gamepad.AnalogAxis.LeftTrigger, 3 },
			{ Gamepad.AnalogAxis.RightTrigger, 3 },
			{ Gamepad.AnalogAxis.DPadX, 6 },
			{ Gamepad.AnalogAxis.DPadY, 7 }
		};
		// BackButton has no key here, unlike the layouts that map it to Escape.
		Dictionary<Gamepad.Button, KeyCode> xboxPCButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },  // Shared with DPadX! Can't get both!
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },  // Shared with DPadY! Can't get both!
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton6 },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.None }
		};
		// Used for the Xbox names on Windows, iOS and any other platform that is not Android or
		// Mac. Also the last fallback for unrecognised names.
		xboxPCMapping = new Map( xboxPCName, Gamepad.GamepadType.Xbox, xboxPCAxis, xboxPCButtons );
		
		string xboxOuyaName = "Xbox";
		// Eight axes: sticks on 1 to 4, D-pad on 5 and 6, triggers on 7 and 8. Returned for the
		// Xbox names on Android.
		Dictionary<Gamepad.AnalogAxis, int> xboxOuyaAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.DPadX, 5 },
			{ Gamepad.AnalogAxis.DPadY, 6 },
			{ Gamepad.AnalogAxis.LeftTrigger, 7 },
			{ Gamepad.AnalogAxis.RightTrigger, 8 }
		};
		// The triggers and D-pad come only from axes. Start is JoystickButton10, and Select and
		// BackButton have no key.
		Dictionary<Gamepad.Button, KeyCode> xboxOuyaButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton10 },
			{ Gamepad.Button.Select,      KeyCode.None },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.None }
		};
		xboxOuyaMapping = new Map( xboxOuyaName, Gamepad.GamepadType.Xbox, xboxOuyaAxis, xboxOuyaButtons );
		
		string ps3OSXName = "PS3"; // PS3 DualShock can be used with MotionInJoy HID driver and/or USB HID
		// Only the sticks are axes here. The D-pad and triggers come in as buttons below.
		Dictionary<Gamepad.AnalogAxis, int> ps3OSXAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		// Same content as ps3PCButtons but a separate dictionary, so editing one PS3 layout leaves
		// the other unchanged.
		Dictionary<Gamepad.Button, KeyCode> ps3OSXButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.DPadRight,   KeyCode.JoystickButton5 },
			{ Gamepad.Button.DPadUp,      KeyCode.JoystickButton4 },
			{ Gamepad.Button.DPadDown,    KeyCode.JoystickButton6 },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton14 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton15 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton12 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton13 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton10 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton11 },
			{ Gamepad.Button.LeftTrigger, KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightTrigger, KeyCode.JoystickButton9 },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton3 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton0 },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton1 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton2 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Returned for the exact PS3 names when running on Mac.
		ps3MacMapping = new Map( ps3OSXName, Gamepad.GamepadType.PS3, ps3OSXAxis, ps3OSXButtons );
		
		string ps3PCName = "PS3";
		// Same axis numbers as the Mac PS3 table.
		Dictionary<Gamepad.AnalogAxis, int> ps3PCAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		// This table and ps3OuyaButtons and psVitaButtons use the default comparer. Lookups give
		// the same results either way, only the per-lookup cost differs.
		Dictionary<Gamepad.Button, KeyCode> ps3PCButtons = new Dictionary<Gamepad.Button, KeyCode>()
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.DPadRight,   KeyCode.JoystickButton5 },
			{ Gamepad.Button.DPadUp,      KeyCode.JoystickButton4 },
			{ Gamepad.Button.DPadDown,    KeyCode.JoystickButton6 },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton14 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton15 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton12 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton13 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton10 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton11 },
			{ Gamepad.Button.LeftTrigger, KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightTrigger, KeyCode.JoystickButton9 },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton3 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton0 },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton1 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton2 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Shares name, type and table contents with ps3MacMapping. It is the one returned on
		// Windows, on iOS, and for any other name containing PLAYSTATION on every platform.
		ps3PCMapping = new Map( ps3PCName, Gamepad.GamepadType.PS3, ps3PCAxis, ps3PCButtons );
		
		string ps3OuyaName = "PS3";
		// D-pad on axes 5 and 6, which matches the None D-pad buttons. The triggers stay buttons 6
		// and 7 rather than axes.
		Dictionary<Gamepad.AnalogAxis, int> ps3OuyaAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.DPadX, 5 },
			{ Gamepad.AnalogAxis.DPadY, 6 }
		};
		// Select reads Escape and BackButton reads Menu. ouyaButtons instead gives both Start and
		// BackButton to Menu.
		Dictionary<Gamepad.Button, KeyCode> ps3OuyaButtons = new Dictionary<Gamepad.Button, KeyCode>()
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.JoystickButton6 },
			{ Gamepad.Button.RightTrigger, KeyCode.JoystickButton7 },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton10 },
			{ Gamepad.Button.Select,      KeyCode.Escape },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.Menu }
		};
		// Returned for the exact PS3 names on Android, and for any unrecognised non-empty name on
		// Android.
		ps3OuyaMapping = new Map( ps3OuyaName, Gamepad.GamepadType.PS3, ps3OuyaAxis, ps3OuyaButtons );
		
		string ouyaName = "OUYA"; // ex: "OUYA Game Controller"
		// Same eight-axis numbering as the Android Xbox and SHIELD tables.
		Dictionary<Gamepad.AnalogAxis, int> ouyaAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.DPadX, 5 },
			{ Gamepad.AnalogAxis.DPadY, 6 },
			{ Gamepad.AnalogAxis.LeftTrigger, 7 },
			{ Gamepad.AnalogAxis.RightTrigger, 8 }
		};
		// Start and BackButton both map to KeyCode.Menu, so one Menu press reads as both buttons.
		Dictionary<Gamepad.Button, KeyCode> ouyaButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.Menu },
			{ Gamepad.Button.Select,      KeyCode.None },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.Menu }
		};
		// Returned for "OUYA GAME CONTROLLER" whatever the platform.
		ouyaMapping = new Map( ouyaName, Gamepad.GamepadType.OUYA, ouyaAxis, ouyaButtons );
		
		string macMogaProName = "MOGA Pro"; // ex: "Unknown MOGA Pro HID"
		// The D-pad arrives on axes 5 and 6. The triggers have neither an axis nor a button.
		Dictionary<Gamepad.AnalogAxis, int> macMogaProAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.DPadX, 5 },
			{ Gamepad.AnalogAxis.DPadY, 6 }
		};
		Dictionary<Gamepad.Button, KeyCode> macMogaProButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },   // Moga Pro mapping overlaps with Axis 5 & 6. Use DPad axis!
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton6 },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Returned for either MOGA name only when running on Mac.
		macMogaProMapping = new Map( macMogaProName, Gamepad.GamepadType.Moga, macMogaProAxis, macMogaProButtons );
		
		string androidMogaProName = "MOGA Pro"; // ex: "Unknown MOGA Pro HID"
		// Sticks only. Unlike the Mac MOGA table, there are no D-pad axes.
		Dictionary<Gamepad.AnalogAxis, int> androidMogaProAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		// Same button numbers as gsGamepadButtons, except that the triggers and Select are None.
		Dictionary<Gamepad.Button, KeyCode> androidMogaProButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton3 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton4 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton6 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton7 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton11 },
			{ Gamepad.Button.Select,      KeyCode.None },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton13 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton14 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Returned for the MOGA names on every platform except Mac, Windows and iOS included.
		androidMogaProMapping = new Map( androidMogaProName, Gamepad.GamepadType.Moga, androidMogaProAxis, androidMogaProButtons );
		
		string nvidiaShieldName = "NVIDIA SHIELD";
		Dictionary<Gamepad.AnalogAxis, int> nvidiaShieldAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 },
			{ Gamepad.AnalogAxis.DPadX, 5 },
			{ Gamepad.AnalogAxis.DPadY, 6 },
			{ Gamepad.AnalogAxis.LeftTrigger, 7 },
			{ Gamepad.AnalogAxis.RightTrigger, 8 }
		};
		// Matches ouyaButtons except that Start is JoystickButton10 and BackButton is Escape.
		Dictionary<Gamepad.Button, KeyCode> nvidiaShieldButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton10 },
			{ Gamepad.Button.Select,      KeyCode.None },
			{ Gamepad.Button.LeftStick,    KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightStick,    KeyCode.JoystickButton9 },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Reached only through the default branch, when the name contains NVIDIA and not VITA.
		nvidiaShieldMapping = new Map( nvidiaShieldName, Gamepad.GamepadType.NVIDIA, nvidiaShieldAxis, nvidiaShieldButtons );
		
		string appleGamepadName = "Apple gamepad";
		// Sticks only. The D-pad and triggers have no axis and, below, no button.
		Dictionary<Gamepad.AnalogAxis, int> appleGamepadAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 3 },
			{ Gamepad.AnalogAxis.RightAnalogY, 4 }
		};
		
		// The face buttons use JoystickButton12 to 15 in the same order as the PS3 tables. The
		// shoulders are 8 and 9, and Start is JoystickButton0.
		Dictionary<Gamepad.Button, KeyCode> appleGamepadButtons = new Dictionary<Gamepad.Button, KeyCode>(ButtonEnumComparer.instance)
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.None },
			{ Gamepad.Button.DPadRight,   KeyCode.None },
			{ Gamepad.Button.DPadUp,      KeyCode.None },
			{ Gamepad.Button.DPadDown,    KeyCode.None },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton14 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton15 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton12 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton13 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton8 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton9 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Select,      KeyCode.None },
			{ Gamepad.Button.LeftStick,    KeyCode.None },
			{ Gamepad.Button.RightStick,    KeyCode.None },
			{ Gamepad.Button.BackButton,    KeyCode.Escape }
		};
		// Returned for names containing APPLE. On iOS it is also returned for any other non-empty
		// name no earlier test matched.
		appleGamepadMapping = new Map( appleGamepadName, Gamepad.GamepadType.Apple, appleGamepadAxis, appleGamepadButtons );
		
		string psVitaName = "PS Vita";
		// Right stick on axes 4 and 5, as in the Windows Xbox table. Axis 3 is not used.
		Dictionary<Gamepad.AnalogAxis, int> psVitaAxis = new Dictionary<Gamepad.AnalogAxis, int>(AxisEnumComparer.instance)
		{
			{ Gamepad.AnalogAxis.LeftAnalogX,  1 },
			{ Gamepad.AnalogAxis.LeftAnalogY,  2 },
			{ Gamepad.AnalogAxis.RightAnalogX, 4 },
			{ Gamepad.AnalogAxis.RightAnalogY, 5 }
		};
		// The D-pad comes in on JoystickButton8 to 11, with no D-pad axes. The triggers, stick
		// clicks and Back have no key.
		Dictionary<Gamepad.Button, KeyCode> psVitaButtons = new Dictionary<Gamepad.Button, KeyCode>()
		{
			{ Gamepad.Button.DPadLeft,    KeyCode.JoystickButton11 },
			{ Gamepad.Button.DPadRight,   KeyCode.JoystickButton9 },
			{ Gamepad.Button.DPadUp,      KeyCode.JoystickButton8 },
			{ Gamepad.Button.DPadDown,    KeyCode.JoystickButton10 },
			{ Gamepad.Button.Cross,    KeyCode.JoystickButton0 },
			{ Gamepad.Button.Square,  KeyCode.JoystickButton2 },
			{ Gamepad.Button.Triangle,      KeyCode.JoystickButton3 },
			{ Gamepad.Button.Circle,     KeyCode.JoystickButton1 },
			{ Gamepad.Button.LeftShoulder, KeyCode.JoystickButton4 },
			{ Gamepad.Button.RightShoulder, KeyCode.JoystickButton5 },
			{ Gamepad.Button.LeftTrigger, KeyCode.None },
			{ Gamepad.Button.RightTrigger, KeyCode.None },
			{ Gamepad.Button.Start,    KeyCode.JoystickButton7 },
			{ Gamepad.Button.Select,      KeyCode.JoystickButton6 },
			{ Gamepad.Button.LeftStick,    KeyCode.None },
			{ Gamepad.Button.RightStick,    KeyCode.None },
			{ Gamepad.Button.BackButton,    KeyCode.None }
		};
		// Chosen for any name containing VITA. That test runs before the PLAYSTATION test, so a
		// name with both words gets this layout.
		psVitaMapping = new Map( psVitaName, Gamepad.GamepadType.PSVita, psVitaAxis, psVitaButtons );
	}
	
	// given the player number, try to return a mapping based on joystick connected
	public static Map GetButtonMapping( int playerNumber ) {
		// Unity's list of joystick names. playerNumber is used directly as an index into it, so
		// player 0 reads the first entry.
		string[] joystickNames = Input.GetJoystickNames();
		
		// check to see if we have enough data to make a decision
		if ( joystickNames.Length > playerNumber ) 
		{
			// Upper-casing lets the exact literals below match regardless of case. A negative
			// playerNumber passes the length check above, and this index then throws
			// IndexOutOfRangeException.
			string joyName = joystickNames[playerNumber].ToUpper();
			// Windows is the default and is kept for every runtime platform not tested below. The
			// three tests read one value, so at most one of them overrides it.
			Platform os = Platform.Windows;
			if (Application.platform == RuntimePlatform.OSXDashboardPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
				os = Platform.Mac;
			}
			if (Application.platform == RuntimePlatform.Android) {
				os = Platform.Android;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				os = Platform.IOS;
			}
			// Exact names are tried first, and anything else falls to default, where substrings
			// and then the platform decide. Trace: "Controller (XBOX 360 For Windows)" upper-cases
			// to "CONTROLLER (XBOX 360 FOR WINDOWS)", matches the Xbox group, and on Mac returns
			// xboxMacMapping.
			switch (joyName) {
			// No platform test here; the OUYA layout is used everywhere.
			case "OUYA GAME CONTROLLER":
				return ouyaMapping;
				
			case "XBOX 360 WIRELESS RECEIVER":
			case "CONTROLLER (AFTERGLOW GAMEPAD FOR XBOX 360)":
			case "CONTROLLER (XBOX 360 WIRELESS RECEIVER FOR WINDOWS)":
			case "MICROSOFT X-BOX 360 PAD":
			case "CONTROLLER (XBOX 360 FOR WINDOWS)":
			case "XBOX 360 FOR WINDOWS (CONTROLLER)":
				// Android gets its own table and Mac its own. iOS and Windows both end on the
				// Windows table.
				if (os == Platform.Android) {
					return xboxOuyaMapping;
				}
				else if (os == Platform.Mac) {
					return xboxMacMapping;
				}
				else {
					return xboxPCMapping;
				}
				
				//Android, mac OS X  and windows versions of PS3 controllers
			case "MOTIONINJOY VIRTUAL GAME CONTROLLER":
			// Same three-way platform split as the Xbox names above.
			case "PLAYSTATION(R)3 CONTROLLER":
			case "SONY PLAYSTATION(R)3 CONTROLLER":
				if (os == Platform.Android) {
					return ps3OuyaMapping;
				}
				else if (os == Platform.Mac) {
					return ps3MacMapping;
				}
				else {
					return ps3PCMapping;
				}
				
				// two different names MOGA Pro uses
			case "UNKNOWN MOGA PRO HID":
			case "MOGA PRO HID":
				// Only Mac has a separate MOGA table. Windows and iOS get the Android one.
				if (os == Platform.Mac) {
					return macMogaProMapping;
				}
				else {
					return androidMogaProMapping;
				}
				
			// No platform test here either.
			case "GS GAMEPAD":
				return gsGamepadMapping;
			// An empty name skips every test and breaks out to nullMapping. For other names, the
			// keyword tests run in a fixed order, VITA, NVIDIA, PLAYSTATION, APPLE, and the first
			// match wins.
			default:
				// any names that are catagorized would have been caught in the first switch
				if (joyName != string.Empty) {
					// psVita
					if (joyName.Contains("VITA")) {
						return psVitaMapping;
					}
					// A name like "NVIDIA CORPORATION NVIDIA CONTROLLER" ends here on any
					// platform.
					if (joyName.Contains("NVIDIA")) {
						return nvidiaShieldMapping;
					}
					// Any other name with PLAYSTATION gets the Windows PS3 table on every
					// platform, unlike the exact PS3 names, which split by platform.
					if (joyName.Contains("PLAYSTATION")) {
						return ps3PCMapping;
					}
					// APPLE is tested after PLAYSTATION, so a name containing both gets the PS3
					// table.
					if (joyName.Contains("APPLE")) {
						return appleGamepadMapping;
					}
					// No keyword matched, so the platform alone decides. An unrecognised name gets
					// ps3OuyaMapping on Android, xboxMacMapping on Mac, appleGamepadMapping on
					// iOS, and xboxPCMapping otherwise.
					if (os == Platform.Android) {
						return ps3OuyaMapping;
					}
					else if (os == Platform.Mac) {
						return xboxMacMapping;
					}
					else if (os == Platform.IOS) {
						return appleGamepadMapping;
					}
					else {
						return xboxPCMapping;
					}
				}
				// Only an empty name reaches this break, since every non-empty path above returns.
				break;
			}
		}
		// Also reached when playerNumber is at or beyond the number of reported names, for example
		// player 1 with only one joystick listed.
		return nullMapping;
	}

	/// <summary>
	/// Private to this class. GetButtonMapping uses it to choose among layouts that share a
	/// controller name, and every unlisted runtime platform counts as Windows.
	/// </summary>
	enum Platform {
		Windows,
		Mac,
		Android,
		IOS
	}
}
