/*
 * Turns an HTML element tree into markup text by appending to one shared StringBuilder. Serialize
 * starts from a document body or from any element, and serializeElement dispatches on each
 * element's runtime type. Containers recurse through their children, text becomes escaped span
 * elements, and block-container markers become placeholder tags. Nothing here clears the builder,
 * so repeated Serialize calls on one instance return all earlier output as well.
 */
using System;
using System.Text;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.Html.Model
{
	public class HtmlSerializer
	{
		/// <summary>
		/// Sole output buffer; every helper appends to it in document order.
		/// </summary>
		private readonly StringBuilder _stringBuilder;


		/// <summary>
		/// Capacity only presizes the builder; 0 leaves sizing to StringBuilder's default.
		/// </summary>
		public HtmlSerializer(int capacity = 0)
		{
			_stringBuilder = new StringBuilder(capacity);
		}
		

		/// <summary>
		/// Only the body is written, inside a bare html element with no head.
		/// </summary>
		public string Serialize(HtmlDocument document)
		{
			_stringBuilder.Append("<html>");
			serializeContainer(document.Body);
			_stringBuilder.Append("</html>");

			return _stringBuilder.ToString();
		}


		public string Serialize(HtmlElement element)
		{
			serializeElement(element);
			return _stringBuilder.ToString();
		}
		

		private void serializeElement(HtmlElement element)
		{
			// Cases are tried top to bottom and the first match wins; a NullElement writes
			// nothing, and a type matching no case throws.
			switch (element)
			{
				case NullElement _:
					break;
                
				case HtmlContainer container:
					serializeContainer(container);
					break;

				case HtmlTextElement textElement:
					serializeTextElement(textElement);
					break;
                    
					case IBlockContainerMarker blockContainerMarker:
						serializeBlockContainerMarker(blockContainerMarker);
						break;

				default:
					throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(element);
			}
		}	
		
		
		private void serializeBlockContainerMarker(IBlockContainerMarker blockContainerMarker)
		{
			// Markers are written as self-closing placeholder tags, and only the start marker
			// carries its tag name.
			var serialization = blockContainerMarker switch
			{
				HtmlBlockContainerStart blockContainerStart => $"<blockContainerStart name={blockContainerStart.TagName.Enquote()}/>",
				HtmlBlockContainerEnd _            => "<blockContainerEnd/>",
				_                                  => throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(blockContainerMarker)
			};
			
			_stringBuilder.Append(serialization);
		}


		private void serializeTextElement(HtmlTextElement text)
		{
			// hack
			var value = text.Value;
			
			// Edge spaces become non-breaking spaces so they survive display, e.g. " a " ends as
			// "&nbsp;a&nbsp;".
			if      (value.Length != 0 && value[0]              == ' ') value = '\u00A0' + value.Substring( 1               );
			// Requiring a length above 1 stops a lone space from being changed twice, so " "
			// becomes just "&nbsp;".
			if      (value.Length >  1 && value[value.Length-1] == ' ') value = value.Substring( 0, value.Length - 1 ) + '\u00A0';

			// Ampersands are escaped first so the entities added later are not escaped again;
			// non-breaking spaces become "&nbsp;" last for the same reason. Only "\r" becomes a
			// line break, so "\r\n" leaves a "\n" behind.
			value = 
				value
					.Replace        ( "&",   "&amp;"   )
					.Replace        ( "<",   "&lt;"    )
					.Replace        ( ">",   "&gt;"    )
					.Replace        ( "\r",  "<br/>"   )
					.Replace        ( "\u00A0", "&nbsp;" )
				;
			// end hack


			_stringBuilder.Append( "<span" );
			// The space is added only when there are attributes, so a plain span is written as
			// "<span>".
			if (text.Attributes.Count != 0)
			{
				_stringBuilder.Append( ' ' );
				serializeAttributes( text.Attributes );
			}
			_stringBuilder.Append( '>' );
			
			_stringBuilder.Append(value);
			_stringBuilder.Append("</span>");
		}


		private void serializeContainer(HtmlContainer container)
		{
			var tagName = container.TagName;
			
			_stringBuilder.Append('<');
			_stringBuilder.Append(tagName);

			if (container.Attributes.Count != 0)
			{
				_stringBuilder.Append( ' ' );
				serializeAttributes( container.Attributes );
			}
			
			_stringBuilder.Append( '>' );
			// Children go back through serializeElement, so the output nests exactly as the tree
			// does.
			container.Elements().ForEach(serializeElement);
			
			_stringBuilder.Append("</");
			_stringBuilder.Append(tagName);
			_stringBuilder.Append('>');
		}
		

		private void serializeAttributes (Attributes attributes)
		{
			// Each pair is written as name="value" followed by a space, so two attributes give
			// a="1" b="2" and a space before the closing bracket; names are not escaped, and
			// values escape only ampersands and double quotes.
			foreach (var (name, value) in attributes)
			{
				_stringBuilder.Append(name);
				_stringBuilder.Append("=\"");
				_stringBuilder.Append(
					value
						.Replace("&", "&amp;")
						.Replace("\"", "&quot;")
				);
				_stringBuilder.Append("\" ");
			}
		}
	}
}
