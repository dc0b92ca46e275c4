/*
 * Exception raised by the schema registry's lookups when a namespace, element name or complex type
 * is not registered.
 */
using System;

namespace Lornetec.Docx.Schema
{
	public class DocxSchemaException : Exception
	{
		public DocxSchemaException():base()
		{

		}

		public DocxSchemaException(string message)
			: base(message)
		{
			
		}

		public DocxSchemaException(string message, Exception innerException)
			: base(message, innerException)
		{
			
		}
	}
}
