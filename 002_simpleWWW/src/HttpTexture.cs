/*
 * Makes the success payload the downloaded Texture2D instead of the body text, or null without
 * one.
 */
using UnityEngine;

namespace simpleWWW
{
	public class HttpTexture : HttpRequest
	{
		protected override object processData( string data, Texture2D tex )
		{
			if( null == tex )
			{
				return null;
			}

			return tex;
		}
	}

}
