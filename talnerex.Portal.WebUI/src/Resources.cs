/// <summary>
/// Internal abstract class with a protected constructor, so it can be instantiated only through
/// subclasses.
/// </summary>
internal abstract class Resources {
    protected Resources() {}
}
