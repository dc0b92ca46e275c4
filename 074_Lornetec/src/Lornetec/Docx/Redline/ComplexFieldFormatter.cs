/*
 * Restyles a complex field so its text shows its tracked revision. The revision kind picks one of
 * four redline text styles from the settings, and that style's run properties are applied to the
 * field's run style. Fields without a revision are left as they are.
 */
using System;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Redline
{
    internal sealed class ComplexFieldFormatter
    {
        private readonly RedlineSettings _redlineSettings;

        public ComplexFieldFormatter(RedlineSettings redlineSettings)
        {
            _redlineSettings = redlineSettings;
        }

        /// <summary>
        /// Mutates the field in place; any revision kind other than delete, insert, move-from or
        /// move-to throws.
        /// </summary>
        public void Format(ComplexField field)
        {
            if (field.Revision == null)
            {
                return;
            }

            RedlineTextStyle redlineTextStyle;
            switch (field.Revision)
            {
                case Revision.Delete _:
                    redlineTextStyle = _redlineSettings.TextDeletion;
                    break;
                case Revision.Insert _:
                    redlineTextStyle = _redlineSettings.TextInsertion;
                    break;
                case Revision.MoveFrom _:
                    redlineTextStyle = _redlineSettings.TextMoveFrom;
                    break;
                case Revision.MoveTo _:
                    redlineTextStyle = _redlineSettings.TextMoveTo;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(field));
            }

            // The field's existing run style is the base onto which the redline run properties are
            // applied.
            field.RunStyle = field.RunStyle.WithProperties(redlineTextStyle.ToRunProperties());
        }
    }
}
