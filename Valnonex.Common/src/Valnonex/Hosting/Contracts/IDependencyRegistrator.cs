namespace Valnonex.Hosting.Contracts
{
    /// <summary>
    /// A module's registrations, run by the host through ContainerFactory.Register.
    /// </summary>
    public interface IDependencyRegistrator
    {
        void Register(IDependencyContainer container, IDependencyResolver resolver);
    }
}
