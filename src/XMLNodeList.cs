/*
 * An ArrayList subtype that marks lists of repeated XML nodes for XMLNode path lookups.
 */
using UnityEngine;
using System.Collections;

public class XMLNodeList : ArrayList
{
}
