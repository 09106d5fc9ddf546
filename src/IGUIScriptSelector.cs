/*
 * Draws a script picker, returning a MonoBehaviour and updating the method name by reference.
 */
using UnityEngine;

public interface IGUIScriptSelector
{
	MonoBehaviour DrawScriptSelection( MonoBehaviour script, ref string method );
}
