/*
 * An immutable pair of floats that the aim code uses for stick and look arithmetic: component-wise
 * addition and subtraction, scaling by one float, length, a finiteness check, equality and
 * invariant text.
 */
using System;
using System.Globalization;

namespace LethalControls.Core.Aim
{
    /// <summary>
    /// A two-component float vector with no engine dependency.
    /// </summary>
    public readonly struct Vector2f : IEquatable<Vector2f>
    {
        public static readonly Vector2f Zero = new Vector2f(0f, 0f);

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        /// <summary>
        /// Euclidean length, for example (3, 4) gives 5.
        /// </summary>
        public float Magnitude => (float)Math.Sqrt(X * X + Y * Y);

        /// <summary>True when both components are finite (not NaN or infinite).</summary>
        public bool IsFinite => !float.IsNaN(X) && !float.IsInfinity(X) && !float.IsNaN(Y) && !float.IsInfinity(Y);

        public static Vector2f operator +(Vector2f a, Vector2f b) => new Vector2f(a.X + b.X, a.Y + b.Y);
        public static Vector2f operator -(Vector2f a, Vector2f b) => new Vector2f(a.X - b.X, a.Y - b.Y);
        public static Vector2f operator *(Vector2f a, float k) => new Vector2f(a.X * k, a.Y * k);
        /// <summary>
        /// Dividing by zero follows float rules and gives infinities or NaN, which IsFinite
        /// detects.
        /// </summary>
        public static Vector2f operator /(Vector2f a, float k) => new Vector2f(a.X / k, a.Y / k);

        /// <summary>
        /// float.Equals treats NaN as equal to NaN, so a vector holding NaN still equals itself.
        /// </summary>
        public bool Equals(Vector2f other) => X.Equals(other.X) && Y.Equals(other.Y);
        public override bool Equals(object obj) => obj is Vector2f v && Equals(v);
        public override int GetHashCode() => (X.GetHashCode() * 397) ^ Y.GetHashCode();
        /// <summary>
        /// Shows up to five decimals with trailing zeros dropped and '.' in every locale, for
        /// example (0.5, 2).
        /// </summary>
        public override string ToString() => $"({X.ToString("0.#####", CultureInfo.InvariantCulture)}, {Y.ToString("0.#####", CultureInfo.InvariantCulture)})";
    }
}
