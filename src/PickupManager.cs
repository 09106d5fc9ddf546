/*
 * Declares a singleton behaviour with no members of its own.
 */
using UnityEngine;

public class PickupManager : SingletonBehaviour<PickupManager> 
{
}
