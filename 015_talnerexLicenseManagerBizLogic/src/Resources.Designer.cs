internal abstract class Resources {
}
