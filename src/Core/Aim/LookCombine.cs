namespace LethalControls.Core.Aim
{
    /// <summary>Replaces vanilla's share of a look value with the shaped one.</summary>
    public static class LookCombine
    {
        /// <summary>
        /// Only the difference between shaped and vanilla is added, so whatever else is in v (the
        /// mouse, for example) passes through unchanged.
        /// </summary>
        public static Vector2f Combine(Vector2f v, Vector2f shaped, Vector2f vanilla) => v + (shaped - vanilla);
    }
}
