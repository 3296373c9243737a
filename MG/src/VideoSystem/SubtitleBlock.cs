/*
 * Immutable subtitle entry with start and end times, its text, its position in the source array
 * and a precomputed duration.
 */
namespace VideoSystem
{
    public class SubtitleBlock
    {
        public int Index { get; }
        public double Length { get; }

        public double From { get; }
        public double To { get; }

        public string Text { get; }

        /// <summary>
        /// One shared instance, created on first use, stands for a gap with nothing to show.
        /// </summary>
        public static SubtitleBlock Blank => _blank ??= new SubtitleBlock(0, 0, 0, string.Empty);

        private static SubtitleBlock _blank;

        public SubtitleBlock(int index, double from, double to, string text)
        {
            Index = index;
            From = from;
            To = to;

            Length = to - from;

            Text = text;
        }
    }
}
