/*
 * Class-level attribute that stores an HTML tag name and exposes it through TagName.
 */
using System;


namespace Lornetec.Html.Model
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlTagAttribute : Attribute
	{
        private readonly string _tagName;
        public string TagName => _tagName;

        public HtmlTagAttribute (string tagName)
        {
            _tagName = tagName;
        }
	}
}
