internal abstract class Resources {
    protected Resources() {
    }
}
