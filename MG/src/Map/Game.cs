namespace Map
{
    /// <summary>
    /// Build constants the map checks against EditionManager.
    /// </summary>
    public static class Game
    {
        public static class EDITION
        {
            /// <summary>
            /// The edition built without collectibles, so the map shows no collectibles marks.
            /// </summary>
            public const EditionType INT = EditionType.Museum;
        }
    }
}
