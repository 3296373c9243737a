/*
 * Serialized choices: per field, the chosen variant index or -1.
 */
namespace Interactive.TextVariants
{
	public class InteractiveTextVariantsState
	{
		private int[] _variants;

		public int[] Variants
		{
			set { _variants = value; }
			get { return _variants; }
		}
	}
}
