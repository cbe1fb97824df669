/*
 * Hooks around submitting an object: before, after, validation, and creating a class-typed object.
 */
namespace talnerex.Portal.UI.Components.Customizing
{
    public interface ISubmitDataAdapter
    {
        void OnSubmitting(object data);
        void OnSubmitted(object data);
        T CreateCustomDataContractObject<T>() where T : class;
        bool Validate(object data);
    }
}
