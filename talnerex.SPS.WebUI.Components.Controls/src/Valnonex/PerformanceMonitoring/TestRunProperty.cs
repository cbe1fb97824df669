namespace Valnonex.PerformanceMonitoring.Contracts
{
    /// <summary>
    /// A name/value that describes a logged performance measuring point (e.g. the object shown).
    /// </summary>
    public class TestRunProperty
    {
        public TestRunProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
