/*
 * Applies redline run formatting to a complex field by its revision kind, using styles from the
 * redline settings given at construction.
 */
using System;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using RedlineStyleMapping;

namespace ComplexFieldRedline
{
	internal sealed class ComplexFieldRedlineStyler
	{
		private readonly RedlineSettings _settings;

		public ComplexFieldRedlineStyler(RedlineSettings settings)
		{
			_settings = settings;
		}

		public void ApplyComplexFieldRedline(ComplexField field)
		{
			if (field.Revision == null)
				return;

			// Only delete, insert, move-from and move-to revisions map to a style; any other
			// revision kind throws rather than staying unstyled.
			var style = field.Revision switch
			{
				Revision.Delete _ => _settings.TextDeletion,
				Revision.Insert _ => _settings.TextInsertion,
				Revision.MoveFrom _ => _settings.TextMoveFrom,
				Revision.MoveTo _ => _settings.TextMoveTo,
				_ => throw new ArgumentOutOfRangeException(nameof(field))
			};

			// The style's properties are applied onto the field's current run style through
			// WithProperties, and the result replaces the field's run style.
			field.RunStyle = field.RunStyle.WithProperties(RedlineStyleExtensions.StyleProperties(style));
		}
	}
}
