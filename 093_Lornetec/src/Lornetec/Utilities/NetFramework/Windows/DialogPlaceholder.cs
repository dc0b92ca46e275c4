namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// Dialog texts carry a contact token that is filled in just before the text is shown, so the
    /// support contact can be configured per installation.
    /// </summary>
    public static class DialogPlaceholder
    {
        /// <summary>
        /// The token as it stands in the message texts, spelling included.
        /// </summary>
        public const string ContactPlaceholder = "{{CONTACT_PLACEHORDER}}";

        /// <summary>
        /// Replaces every contact token in <paramref name="content"/> with <paramref name="contactInfo"/>;
        /// a text without the token comes back unchanged.
        /// </summary>
        public static string BuildContentWithPlaceholders(string content, string contactInfo)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            return content.Replace(ContactPlaceholder, contactInfo ?? string.Empty);
        }
    }
}
