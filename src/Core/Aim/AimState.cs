namespace LethalControls.Core.Aim
{
    /// <summary>The per-device state of the pad look: the acceleration hold time and boost, and the last shaped frame.</summary>
    public struct AimState
    {
        /// <summary>
        /// AccelHeld is the number of seconds the stick has been at or above the threshold. It is
        /// reset whenever the stick drops below it.
        /// </summary>
        public float AccelHeld;
        public float Boost;
        public bool HasFrame;
        /// <summary>
        /// LastFrame is meaningful only while HasFrame is true. A default state has frame 0 and
        /// would otherwise match a real frame 0.
        /// </summary>
        public long LastFrame;
        public Vector2f LastOutput;

        /// <summary>Start the acceleration over.</summary>
        public void ResetAccel()
        {
            AccelHeld = 0f;
            Boost = 0f;
        }

        /// <summary>Forget everything, including the last frame.</summary>
        public void Reset() => this = default;
    }
}
