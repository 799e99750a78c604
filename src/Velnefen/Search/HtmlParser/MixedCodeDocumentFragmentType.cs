/*
 * Marks each mixed-code document fragment as either code or text.
 */
using System;

namespace Velnefen.Search.HtmlParser
{
	//	===================================================================
	//	Type of MixedCodeDocumentFragment

	public enum MixedCodeDocumentFragmentType
	{
		Code,
		Text
	}    
}
