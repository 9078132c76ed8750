/*
 * Describes one tunable aim value by its key, kind, default, numeric range or enum type and
 * description, and pairs it with a getter and setter over an AimProfile. The three factories wrap
 * strongly typed accessors in delegates that box and unbox values, so callers can read and write
 * any setting through the same object-typed Get and Set. Format turns such a value back into text.
 */
using System;
using System.Globalization;

namespace LethalControls.Core.Aim
{
    public sealed class AimSetting
    {
        private readonly Func<AimProfile, object> _get;
        private readonly Action<AimProfile, object> _set;

        /// <summary>
        /// The constructor is private, so the Bool, Float and Enum factories are the only way to
        /// make a setting and each kind gets consistent Min, Max and EnumType values.
        /// </summary>
        private AimSetting(string key, AimValueKind kind, object defaultValue, float min, float max, Type enumType,
            string description, Func<AimProfile, object> get, Action<AimProfile, object> set)
        {
            Key = key;
            Kind = kind;
            Default = defaultValue;
            Min = min;
            Max = max;
            EnumType = enumType;
            Description = description;
            _get = get;
            _set = set;
        }

        public string Key { get; }
        public AimValueKind Kind { get; }
        public object Default { get; }
        public float Min { get; }
        public float Max { get; }
        public Type EnumType { get; }
        public string Description { get; }

        public object Get(AimProfile p) => _get(p);
        public void Set(AimProfile p, object value) => _set(p, value);

        /// <summary>
        /// Floats go through AimProfile.FormatFloat and bools become lowercase "true"/"false"
        /// instead of bool.ToString's "True"/"False"; anything else, such as an enum, uses its own
        /// ToString.
        /// </summary>
        public string Format(object value) => value is float f ? AimProfile.FormatFloat(f) : (value is bool b ? (b ? "true" : "false") : value.ToString() ?? "");

        /// <summary>
        /// The range is fixed at 0..1, and the setter casts the boxed value straight to bool, so
        /// passing any other type throws InvalidCastException.
        /// </summary>
        internal static AimSetting Bool(string key, bool def, string description, Func<AimProfile, bool> get, Action<AimProfile, bool> set) =>
            new AimSetting(key, AimValueKind.Bool, def, 0, 1, null, description, p => get(p), (p, v) => set(p, (bool)v));

        /// <summary>
        /// Convert.ToSingle with the invariant culture accepts a boxed double, int or a string such
        /// as "0.5" and always reads '.' as the decimal point.
        /// </summary>
        internal static AimSetting Float(string key, float def, float min, float max, string description, Func<AimProfile, float> get, Action<AimProfile, float> set) =>
            new AimSetting(key, AimValueKind.Float, def, min, max, null, description, p => get(p), (p, v) => set(p, Convert.ToSingle(v, CultureInfo.InvariantCulture)));

        /// <summary>
        /// Min and Max stay 0 and EnumType records typeof(T); the setter unboxes to T, so the value
        /// must already be a boxed T.
        /// </summary>
        internal static AimSetting Enum<T>(string key, T def, string description, Func<AimProfile, T> get, Action<AimProfile, T> set) where T : struct, System.Enum =>
            new AimSetting(key, AimValueKind.Enum, def, 0, 0, typeof(T), description, p => get(p), (p, v) => set(p, (T)v));
    }
}
