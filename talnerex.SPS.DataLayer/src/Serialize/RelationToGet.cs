/*
 * Immutable record of a class, one of its relation attributes and whether that relation is
 * returned as a fragment or as an object; it can only be created inside this assembly.
 */
namespace talnerex.SPS.DataLayer.Serialize
{
    public class RelationToGet
    {
        private readonly string relName;
        private readonly string className;
        private readonly RelationGetMode mode;

        public string RelName => relName;

        public string ClassName => className;

        public RelationGetMode Mode => mode;

        internal RelationToGet(string className, string relName, RelationGetMode mode)
        {
            this.className = className;
            this.relName = relName;
            this.mode = mode;
        }
    }
}
