/*
 * Maps a source object onto a target type, either from the source alone or together with a
 * supplied target instance. The source is typed either generically or as a plain object.
 */
namespace Valnonex.Common.DomainModel
{
    public interface ITypeAdapter
    {
        TTarget Adapt<TSource, TTarget>(TSource source) where TSource : class where TTarget : class;
        TTarget Adapt<TSource, TTarget>(TSource source, TTarget target) where TSource : class where TTarget : class;
        TTarget Adapt<TTarget>(object source, TTarget target) where TTarget : class;
        TTarget Adapt<TTarget>(object source) where TTarget : class;
    }
}
