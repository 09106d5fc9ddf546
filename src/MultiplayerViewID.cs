/*
 * Serializable holder for one view ID, starting at the unallocated value -1.
 */
using UnityEngine;
using System;

[Serializable]
public class MultiplayerViewID
{
	public const int unallocated = -1;
	public int id = unallocated;
}
