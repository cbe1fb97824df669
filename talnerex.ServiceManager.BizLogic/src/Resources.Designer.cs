#pragma warning disable 1591

namespace talnerex.ServiceManager.BizLogic {
    internal abstract class Resources {
        protected Resources() { }
    }
}
#pragma warning restore 1591
