/*
 * Adds UnescapeXML, which turns the five predefined XML entities back into characters; null or
 * empty input is returned unchanged.
 */
using UnityEngine;
using System;
using System.Text;

public static class StringExtensions
{
	public static string UnescapeXML( this string s )
	{
		if( string.IsNullOrEmpty( s ) )
			return s;
		
		StringBuilder builder = new StringBuilder( s );
		builder.Replace( "&apos;", "'" );
		builder.Replace( "&quot;", "\"" );
		builder.Replace( "&gt;", ">" );
		builder.Replace( "&lt;", "<" );
		// Replaced last so "&amp;lt;" becomes "&lt;" rather than "<".
		builder.Replace( "&amp;", "&" );
		return builder.ToString();
	}
}
