/*
 * Wraps any delegate as a ReactiveUI binding converter.
 */
using System;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>
    /// Представляет универсальный конвертер.
    /// </summary>
    public class UniversalConverter<T, TResult> : IBindingTypeConverter, IEnableLogger
    {
        private readonly Func<T, TResult> _func;

        /// <summary>
        /// <see cref="UniversalConverter{T, TResult}" />
        /// </summary>
        public UniversalConverter(Func<T, TResult> func)
        {
            _func = func;
        }

        /// <inheritdoc />
        public int GetAffinityForObjects(Type fromType, Type toType) => 100;

        /// <inheritdoc />
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            // Affinity is 100 for every type pair, so this converter competes for all bindings.
            // The cast requires the incoming value to be a T, and success is always reported.
            result = _func((T)from);
            return true;
        }
    }
}
