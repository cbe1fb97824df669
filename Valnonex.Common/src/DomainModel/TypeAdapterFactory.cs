using Valnonex.Common.DomainModel.Adapter;

namespace Valnonex.Common.DomainModel
{
    /// <summary>
    /// Gives the type adapter used by the projections: the AutoMapper adapter, which builds a map
    /// for a pair of types the first time it is asked for it.
    /// </summary>
    public static class TypeAdapterFactory
    {
        public static ITypeAdapter CreateAdapter() => new AutomapperTypeAdapter();
    }
}
