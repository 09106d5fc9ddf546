using UnityEngine;
using System.Collections;

/*
 *	This class behaves like a dictionary with extra features for working with XML data.
 *	Lists of repeated nodes are stored as XMLNodeList.
 *
 * 	Paths are relative and separated by '>', e.g. "node1>node2>nodeList".
 * 	If you want to access a specific node of a list by index, use a number in the path, e.g. "root>nodes>0>title"
 */
public class XMLNode : Hashtable 
{
	/// <summary>
	/// These casts throw if the path resolves to another type. GetValue returns null instead.
	/// </summary>
	public XMLNodeList GetNodeList( string path ) { return (XMLNodeList)GetObject( path ); }
	public XMLNode GetNode( string path ) { return (XMLNode)GetObject( path ); }
	public string GetValue( string path ) { return GetObject( path ) as string; }
	object GetObject( string path ) 
	{
		string[] nodes = path.Split( '>' );
		XMLNode node = this;
		XMLNodeList list = null;
		bool nextNodeIsList = false;

		for( int i = 0; i < nodes.Length; i++ )
		{
			object obj;
			if( nextNodeIsList )
			{
				// A list segment must be followed by a numeric index, as in "items>2". int.Parse
				// throws on a non-number, and an index out of range throws too.
				obj = node = (XMLNode)list[int.Parse( nodes[i] )];
				nextNodeIsList = false;
			}
			else
			{
				obj = node[nodes[i]];
				if( obj is ArrayList )
				{
					// The found list must be an XMLNodeList, or this cast throws.
					list = (XMLNodeList)obj;
					nextNodeIsList = true;
				}
				else if( obj is XMLNode && i != nodes.Length - 1 )
				{
					// A single child node: the path goes on inside it.
					node = (XMLNode)obj;
				}
				else
				{
					if( i != nodes.Length - 1 )
					{
						// if not the last element
						string foundPath = string.Empty;
						for( int j = 0; j <= i; j++ )
						{
							foundPath += ">" + nodes[j];
						}
						DebugUtils.Log( "xml path search truncated. Wanted: " + path + " got: " + foundPath );
					}
					return obj;
				}
			}
		}

		// A path ending on a list returns the list itself.
		if( nextNodeIsList )
		      return list;

		return node;
	}
}
