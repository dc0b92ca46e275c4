using System;

namespace Lornetec.Utilities.Core
{
    /// <summary>
    /// Marks a culture key constant with where its text is used and on which screen; the optional
    /// note says where the text appears. Only the key's value is used to look up the text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CultureKeyAttribute : Attribute
    {
        public CultureKeyAttribute(UsedIn usedIn, Screen screen, string note = null)
        {
            UsedIn = usedIn;
            Screen = screen;
            Note = note;
        }

        public UsedIn UsedIn { get; }

        public Screen Screen { get; }

        public string Note { get; }
    }

    /// <summary>
    /// The part of the product a culture key is used in.
    /// </summary>
    public enum UsedIn
    {
        Settings
    }

    /// <summary>
    /// The screen a culture key's text is shown on.
    /// </summary>
    public enum Screen
    {
        Settings
    }
}
