/*
 * Holds per-feature gates, failure counters and a type cache under one lock, and wraps reflection
 * lookups and calls so that failures become log lines and gate changes rather than exceptions. The
 * lookups (FindType, Field, Method, Property) disable the named feature on a miss and return null.
 * The Try* and Run helpers first check IsEnabled, then count each exception through CountFailure,
 * which disables the key once the count reaches MaxFailuresBeforeDisable. Reset clears gates,
 * counters and cached types together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lc.Common
{
    /// <summary>
    /// Gates that let a feature shut itself off when a game seam disappears.
    /// Reflection failures here are a reported part of normal operation: when a seam moves,
    /// the feature is disabled and the log says why. It never retries and never throws into
    /// the host.
    /// </summary>
    internal static class ReflectionGuard
    {
        internal const BindingFlags AllMembers =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        // DeclaredOnly: lookups walk the type hierarchy explicitly, one declaring type at a time.
        private const BindingFlags Declared =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
            | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Guards all three dictionaries; it is held only for dictionary work, never while scanning
        /// assemblies, logging or raising FeatureDisabled.
        /// </summary>
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, string> DisabledReasons = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly Dictionary<string, int> FailureCounts = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Keyed by assembly name or "*", then "|" and the full type name; only hits are stored, so
        /// a repeated miss scans again and Disable returns early.
        /// </summary>
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>Failures per key before the feature is disabled for the session.</summary>
        internal static int MaxFailuresBeforeDisable { get; set; } = 25;

        /// <summary>
        /// Fired once when a feature is disabled. Not persisted — a disable lasts the session.
        /// </summary>
        internal static event Action<string, string> FeatureDisabled;

        // ------------------------------------------------------------------
        // feature gates
        // ------------------------------------------------------------------

        internal static bool IsEnabled(string feature)
        {
            lock (Gate)
                return !DisabledReasons.ContainsKey(feature);
        }

        /// <summary>Disables a feature for the rest of the session. Idempotent.</summary>
        internal static void Disable(string feature, string reason)
        {
            // Check and insert share one lock, so when two threads disable the same feature only
            // one logs and raises the event, and the first reason is kept.
            lock (Gate)
            {
                if (DisabledReasons.ContainsKey(feature))
                    return;
                DisabledReasons[feature] = reason;
            }

            // These run after the lock is released, so other threads can still query gates while
            // listeners run.
            Log.Warn("[" + feature + "] disabled: " + reason);
            try { FeatureDisabled?.Invoke(feature, reason); } catch { /* listeners must not break the gate */ }
        }

        internal static IReadOnlyDictionary<string, string> DisabledFeatures
        {
            get { lock (Gate) return new Dictionary<string, string>(DisabledReasons, StringComparer.Ordinal); }
        }

        /// <summary>
        /// Clears gates, counters and types, but not FeatureDisabled subscribers or Log's
        /// once-keys, so type-mismatch warnings already shown stay silent.
        /// </summary>
        internal static void Reset()
        {
            lock (Gate)
            {
                DisabledReasons.Clear();
                FailureCounts.Clear();
                TypeCache.Clear();
            }
        }

        // ------------------------------------------------------------------
        // resolution — a miss disables the feature and returns null
        // ------------------------------------------------------------------

        internal static Type FindType(string fullName, string feature, string assemblyName = null)
        {
            // FindType("A.B", "f") caches under "*|A.B" and FindType("A.B", "f", "Asm") under
            // "Asm|A.B", so the two are stored separately.
            var cacheKey = (assemblyName ?? "*") + "|" + fullName;
            // The lock is released before the scan, so two threads may scan for the same type at
            // once; the later store overwrites.
            lock (Gate)
                if (TypeCache.TryGetValue(cacheKey, out var cached) && cached != null)
                    return cached;

            Type found = null;
            try
            {
                // The first assembly in AppDomain order that defines the name wins; without
                // assemblyName that may be any loaded assembly.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assemblyName != null && !string.Equals(asm.GetName().Name, assemblyName, StringComparison.Ordinal))
                        continue;

                    // The false argument returns null for a missing type instead of throwing.
                    found = asm.GetType(fullName, false);
                    if (found != null)
                        break;
                }
            }
            catch (Exception ex)
            {
                Disable(feature, "type lookup " + fullName + " threw " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }

            if (found != null)
                lock (Gate) TypeCache[cacheKey] = found;
            else
                Disable(feature, "type " + fullName + (assemblyName != null ? " (in " + assemblyName + ")" : "") + " not found");

            return found;
        }

        /// <summary>Instance or static field, searching the type hierarchy.</summary>
        internal static FieldInfo Field(Type type, string name, string feature)
        {
            if (type == null) { Disable(feature, "field " + name + ": owner type is null"); return null; }

            // Searching each level with DeclaredOnly reaches private fields declared on base
            // classes, which one flattened lookup would miss; the nearest declaring type wins when
            // a name is shadowed.
            for (var t = type; t != null; t = t.BaseType)
            {
                var found = t.GetField(name, Declared);
                if (found != null)
                    return found;
            }

            Disable(feature, "field " + type.FullName + "." + name + " not found");
            return null;
        }

        /// <summary>
        /// Method by name, searching the type hierarchy. Pass parameterTypes to disambiguate
        /// overloads; without it an ambiguous miss is reported.
        /// </summary>
        internal static MethodInfo Method(Type type, string name, Type[] parameterTypes, string feature)
        {
            if (type == null) { Disable(feature, "method " + name + ": owner type is null"); return null; }

            for (var t = type; t != null; t = t.BaseType)
            {
                var matches = t.GetMethods(Declared).Where(m => m.Name == name).ToList();
                if (matches.Count == 0)
                    continue;

                // With no parameter types, the first level that declares the name decides: one
                // overload is returned, two or more disable the feature even if a base type has
                // only one.
                if (parameterTypes == null)
                {
                    if (matches.Count == 1)
                        return matches[0];

                    Disable(feature, "method " + t.FullName + "." + name + " is ambiguous (" + matches.Count + " overloads); pass parameter types");
                    return null;
                }

                // If no overload on this level matches, the search goes on to the base type.
                foreach (var m in matches)
                    if (ParametersMatch(m.GetParameters(), parameterTypes))
                        return m;
            }

            Disable(feature, "method " + type.FullName + "." + name + Signature(parameterTypes) + " not found");
            return null;
        }

        internal static PropertyInfo Property(Type type, string name, string feature)
        {
            if (type == null) { Disable(feature, "property " + name + ": owner type is null"); return null; }

            for (var t = type; t != null; t = t.BaseType)
            {
                var found = t.GetProperty(name, Declared);
                if (found != null)
                    return found;
            }

            Disable(feature, "property " + type.FullName + "." + name + " not found");
            return null;
        }

        // ------------------------------------------------------------------
        // invocation — a throw disables the feature and returns a miss
        // ------------------------------------------------------------------

        internal static bool TryGet<T>(FieldInfo field, object instance, out T value, string feature)
        {
            value = default;
            if (field == null || !IsEnabled(feature)) return false;
            try
            {
                var raw = field.GetValue(field.IsStatic ? null : instance);
                if (raw is T t) { value = t; return true; }
                // A null value succeeds only when T can hold null; for a value type T it falls
                // through to the mismatch warning.
                if (raw == null && default(T) == null) return true;
                // A wrong type is warned once per feature and field and is not counted, so it
                // never disables the feature alone.
                Log.WarnOnce(feature + "|type|" + field.Name,
                    "[" + feature + "] field " + field.Name + " is " + (raw?.GetType().FullName ?? "null") + ", expected " + typeof(T).FullName);
                return false;
            }
            catch (Exception ex) { CountFailure(feature, "get " + field.Name, ex); return false; }
        }

        internal static bool TryGet<T>(PropertyInfo property, object instance, out T value, string feature)
        {
            value = default;
            // Passing true also returns a non-public getter; a property without a getter yields a
            // miss.
            var getter = property?.GetGetMethod(true);
            if (property == null || getter == null || !IsEnabled(feature)) return false;
            try
            {
                var raw = property.GetValue(getter.IsStatic ? null : instance, null);
                if (raw is T t) { value = t; return true; }
                if (raw == null && default(T) == null) return true;
                Log.WarnOnce(feature + "|type|" + property.Name,
                    "[" + feature + "] property " + property.Name + " is " + (raw?.GetType().FullName ?? "null") + ", expected " + typeof(T).FullName);
                return false;
            }
            catch (Exception ex) { CountFailure(feature, "get " + property.Name, ex); return false; }
        }

        internal static bool TrySet(FieldInfo field, object instance, object value, string feature)
        {
            if (field == null || !IsEnabled(feature)) return false;
            try
            {
                // A value of the wrong type makes SetValue throw, which is counted like any other
                // failure.
                field.SetValue(field.IsStatic ? null : instance, value);
                return true;
            }
            catch (Exception ex) { CountFailure(feature, "set " + field.Name, ex); return false; }
        }

        internal static bool TryInvoke(MethodInfo method, object instance, object[] args, out object result, string feature)
        {
            result = null;
            if (method == null || !IsEnabled(feature)) return false;
            try
            {
                // Invoke wraps whatever the target throws in TargetInvocationException; the first
                // catch unwraps it so the log shows the target's own exception.
                result = method.Invoke(method.IsStatic ? null : instance, args);
                return true;
            }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            {
                CountFailure(feature, "invoke " + method.Name, tie.InnerException);
                return false;
            }
            catch (Exception ex) { CountFailure(feature, "invoke " + method.Name, ex); return false; }
        }

        // ------------------------------------------------------------------
        // patch-safe execution — exceptions become a log + counter, never a host crash
        // ------------------------------------------------------------------

        /// <summary>
        /// Runs <paramref name="body"/>. The first exception per key is logged (full stack)
        /// and every one is counted; the feature disables for the session after too many.
        /// </summary>
        internal static void Run(string key, Action body)
        {
            // The key doubles as the gate: once CountFailure disables it, body is skipped for the
            // rest of the session.
            if (!IsEnabled(key)) return;
            try { body(); }
            catch (Exception ex) { CountFailure(key, "threw", ex); }
        }

        internal static T Run<T>(string key, Func<T> body, T fallback)
        {
            if (!IsEnabled(key)) return fallback;
            try { return body(); }
            catch (Exception ex) { CountFailure(key, "threw", ex); return fallback; }
        }

        /// <summary>
        /// Prefix wrapper: returns the result of <paramref name="body"/>. If it throws or the
        /// feature is disabled, returns true so normal game flow continues.
        /// </summary>
        internal static bool Prefix(string key, Func<bool> body)
        {
            return Run(key, body, true);
        }

        internal static int FailureCount(string key)
        {
            lock (Gate) return FailureCounts.TryGetValue(key, out var n) ? n : 0;
        }

        private static void CountFailure(string key, string what, Exception e)
        {
            int count;
            lock (Gate)
            {
                FailureCounts.TryGetValue(key, out count);
                count++;
                FailureCounts[key] = count;
            }

            // Only the first failure is logged, as the exception's full ToString with its stack;
            // the count is taken under the lock, so exactly one caller sees 1.
            if (count == 1)
                Log.Error("[" + key + "] " + what + ": " + e);

            // With the default of 25, the 25th exception disables the key; since Disable is
            // idempotent, any later count reaching here does nothing.
            if (count >= MaxFailuresBeforeDisable)
                Disable(key, count + " exceptions (first logged above)");
        }

        private static bool ParametersMatch(ParameterInfo[] actual, Type[] expected)
        {
            // Types must be equal exactly: a parameter of type object does not match an expected
            // string, and optional parameters must all be listed.
            if (actual.Length != expected.Length)
                return false;
            for (int i = 0; i < actual.Length; i++)
                if (actual[i].ParameterType != expected[i])
                    return false;
            return true;
        }

        private static string Signature(Type[] parameterTypes)
        {
            // { typeof(int), typeof(string) } gives "(Int32, String)"; null gives an empty string.
            return parameterTypes == null ? "" : "(" + string.Join(", ", parameterTypes.Select(t => t.Name)) + ")";
        }
    }
}
