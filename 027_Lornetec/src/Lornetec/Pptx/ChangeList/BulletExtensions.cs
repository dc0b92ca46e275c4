/*
 * Reads a paragraph's effective bullet as text: its symbol character, its displayed number, or
 * null for any other bullet type.
 */
using Aspose.Slides;

namespace Lornetec.Pptx.ChangeList
{
	public static class BulletExtensions
	{
		public static string? GetBulletValue(this IParagraph paragraph)
		{
			// The effective format includes bullet settings inherited from the paragraph's layout
			// or master.
			var bullet = paragraph.ParagraphFormat.GetEffective().Bullet;
			return bullet.Type switch
			{
				BulletType.Symbol => bullet.Char.ToString(),
				BulletType.Numbered => bullet.ActualBulletValue,
				_ => null,
			};
		}
	}
}
