/*
 * Maps objects between types through the shared mapper held by AutomapperTypeAdapterRegistry.
 * Every Adapt overload first ensures a map exists for the source and target pair, then maps with
 * the registry's current mapper. When a map is missing and AllowDynamicMapping is true, a
 * DynamicMapProfile is registered on first use. DynamicMapProfile sends DataRow sources and
 * targets to the DataRow converters.
 */
using System;
using AutoMapper;

namespace Valnonex.Common.DomainModel.Adapter
{
    public class AutomapperTypeAdapter : ITypeAdapter
    {
        public bool AllowDynamicMapping { get; set; } = true;

        public TTarget Adapt<TTarget>(object source) where TTarget : class
        {
            // Invokes the private generic EnsureMapExists with the runtime source type, so the map
            // is keyed to the real type rather than object. Source must not be null, because its
            // GetType is read.
            GetType()
                .GetMethod("EnsureMapExists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.MakeGenericMethod(new[] { source.GetType(), typeof(TTarget) })
                .Invoke(this, new object[] { });

            return AutomapperTypeAdapterRegistry.Mapper.Map<TTarget>(source);
        }

        public TTarget Adapt<TSource, TTarget>(TSource source)
            where TTarget : class
            where TSource : class
        {
            EnsureMapExists<TSource, TTarget>();
            return AutomapperTypeAdapterRegistry.Mapper.Map<TSource, TTarget>(source);
        }

        public TTarget Adapt<TTarget>(object source, TTarget target)
            where TTarget : class
        {
            dynamic dynamicSource = source;
            // The dynamic argument makes overload resolution happen at runtime with the source's
            // actual type, so the call normally lands in Adapt<TSource, TTarget> with TSource set
            // to that type.
            return Adapt(dynamicSource, target);
        }

        public TTarget Adapt<TSource, TTarget>(TSource source, TTarget target)
            where TTarget : class
            where TSource : class
        {
            EnsureMapExists<TSource, TTarget>();

            return AutomapperTypeAdapterRegistry.Mapper.Map(source, target);
        }

        private void EnsureMapExists<TSource, TTarget>()
            where TTarget : class
            where TSource : class
        {
            var exists = AutomapperTypeAdapterRegistry.TypeExists<TSource, TTarget>();
            if (!exists)
            {
                if (!AllowDynamicMapping)
                {
                    throw new InvalidOperationException($"Map for '{typeof(TSource)} to {typeof(TTarget)}' doesn't exist.");
                }

                // The registry skips a profile whose type name is already registered, and the
                // closed generic name differs for each type pair, so each pair is added once.
                AutomapperTypeAdapterRegistry.RegisterProfile(new DynamicMapProfile<TSource, TTarget>());
            }
        }

    }

    public class DynamicMapProfile<TSource, TTarget> : Profile
        where TTarget : class
        where TSource : class
    {
        public DynamicMapProfile()
        {
            if (typeof(TSource) == typeof(System.Data.DataRow))
            {
                CreateMap<System.Data.DataRow, TTarget>()
                .ConvertUsing<FromDataRowTypeConverter<TTarget>>();
            }
            else if (typeof(TTarget) == typeof(System.Data.DataRow))
            {
                CreateMap<TSource, System.Data.DataRow>()
                    .ConvertUsing<ToDataRowTypeConverter<TSource>>();
            }
            else
            {
                CreateMap<TSource, TTarget>();
            }
        }
    }
}
