/*
 * Bullet format, which produces no number text for any index.
 */
namespace Lornetec.Docx.Model.Numbering.Ordinals
{
	public class Bullet : Ordinal
	{
		public Bullet() : base(OrdinalFormat.Bullet)
		{
		}

		public override string? At(int index)
			=> null;
	}
}
