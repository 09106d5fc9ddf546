/*
 * Parses a JSON string into nested Hashtables and ArrayLists in one character-by-character pass,
 * storing every leaf value as a string whether or not it was quoted. The first and last characters
 * are taken to be the outer braces and are skipped. hashStructure serves as a stack of parent
 * containers to return to when an object or array closes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Handles parsing of JSON strings
/// </summary>
public class JSON : MonoBehaviour
{
    #region Static Methods
    public static Hashtable ParseJSON(string json)
    {
        const char _START_OBJECT = '{';
		const char _END_OBJECT   = '}';
		const char _START_ARRAY  = '[';
		const char _END_ARRAY    = ']';
		const char _QUOTE        = '"';
		const char _COMMA        = ',';
		const char _COLON        = ':';
    	
		bool inArray 			 = false;
		bool inQuote 			 = false;
		bool expectValue 		 = false;
		
		string currentString 	 = string.Empty;
		string currentKey 		 = string.Empty;
		
		Hashtable rootHashtable  	= new Hashtable();
		ArrayList hashStructure   	= new ArrayList();
		ArrayList arrayStructure   	= new ArrayList();
		
		// The loop starts at 1 and stops before the last index, so for {"a":"1"} only "a":"1" is
		// scanned.
		for ( int i = 1; i < json.Length - 1; i++ )
		{
			char c = json[i];
			if ( c == _QUOTE )  {
				if ( inQuote ) {
					inQuote 		= false;
					// expectValue marks a finished quoted string, so even an empty "" is stored at
					// the next comma or closing bracket.
					expectValue		= true;
				}
				else { 
					inQuote 		= true;
					currentString	= string.Empty;
					}
			}
			else if (inQuote) {
				currentString += c;
			}
			else if ( c == _START_OBJECT ) {
				if (inArray)
				{
					// An object inside an array becomes the current Hashtable and is appended to
					// the array. The array is pushed so the closing brace returns to it.
					rootHashtable = new Hashtable();
					arrayStructure.Add(rootHashtable);
					
					hashStructure.Add(arrayStructure);
					inArray = false;
				}
				else
				{
					// An object value is stored under the last key. The parent is pushed, and
					// parsing continues inside the child.
					rootHashtable[currentKey] = new Hashtable();
					hashStructure.Add(rootHashtable);
					
					rootHashtable 	= (Hashtable)rootHashtable[currentKey];
				
					currentKey 	= string.Empty;
				}
			}
			else if ( c == _START_ARRAY ) {
				if (inArray)
				{
					arrayStructure.Add(new ArrayList());
					hashStructure.Add(arrayStructure);
					arrayStructure 	= (ArrayList)arrayStructure[arrayStructure.Count - 1];
				}
				else
				{
					arrayStructure 	= new ArrayList();
					hashStructure.Add(rootHashtable);
					rootHashtable[currentKey] = arrayStructure;
					currentKey 	= string.Empty;
				}
				inArray = true;
			}
			else if (c == _END_OBJECT || c == _END_ARRAY) {
				// A pending value is stored before the parser pops back to the parent container.
				if( expectValue || currentString.Trim() != string.Empty ) {
					// Insert the value that is there: quoted, or unquoted text.
					if( inArray ) 
						arrayStructure.Add( currentString );
					else {
						rootHashtable[currentKey] 	= currentString;
						currentKey = string.Empty;
					}
					
					expectValue = false;					
					currentString = string.Empty;
				}
				
				object hash = hashStructure[hashStructure.Count - 1];
				hashStructure.RemoveAt(hashStructure.Count - 1);
				
				// The popped container's type decides whether parsing resumes in object mode or
				// array mode.
				if ( hash is Hashtable ) {
					rootHashtable 	= (Hashtable)hash;
					inArray 		= false;
				} else { // ArrayList.
					arrayStructure 	= (ArrayList)hash;
					inArray 		= true;
				}
			}
			else if (c == _COLON) {
				currentKey 		= currentString;
				// A quoted key also set expectValue; clearing it here keeps the key from being
				// stored again as a value.
				expectValue		= false;
				currentString 	= string.Empty;
			}
		
			
			else if (c == _COMMA)
			{
				if (expectValue || currentString.Trim() != string.Empty )
				{
					// Insert the value that is there: quoted, or unquoted text.
					if( inArray )
						arrayStructure.Add( currentString );
					else {
						rootHashtable[currentKey] = currentString;
						currentKey = string.Empty;
					}
					
					expectValue = false;
					currentString = string.Empty;
				}
			}
			else {
				currentString += c;
			}
		}
		
		// Stores a value left pending by the outer object's last field, which no closing brace was
		// scanned for.
		if (expectValue || currentString.Trim() != string.Empty)
		{
			// Insert the value that is there: quoted, or unquoted text.
			if( inArray )
				arrayStructure.Add( currentString );
			else {
				rootHashtable[currentKey] = currentString;
				currentKey = string.Empty;
			}
		
			expectValue = false;
		}

        return rootHashtable;
    }
    #endregion Static Methods
}
