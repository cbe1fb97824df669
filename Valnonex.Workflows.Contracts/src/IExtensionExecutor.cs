using System;
using System.Activities;

namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Const part of code to execute workflow activities and execute restricted methods form activities
    /// </summary>
    public interface IExtensionExecutor
    {
        /// <summary>
        /// Check the input object type and execute corresponding action
        /// </summary>
        /// <typeparam name="T">A base type of <see cref="T:System.Object"></see></typeparam>
        /// <param name="action">An action</param>
        void Execute<T>(Action<T> action) where T : class;

        /// <summary>
        /// Check the input object type and execute corresponding action
        /// </summary>
        /// <typeparam name="T">A base type of <see cref="T:System.Object"></see></typeparam>
        /// <param name="action">An action</param>
        TResult Execute<T, TResult>(Func<T, TResult> action) where T : class;

        /// <summary>
        /// Execute corresponding action in context of UnRestricted user 
        /// </summary>
        /// <typeparam name="T">A base type of <see cref="T:System.Object"></see></typeparam>
        /// <param name="action">An action</param>
        void ExecuteRest<T>(Action<T> action) where T: class;

        /// <summary>
        /// Execute corresponding action in context of UnRestricted user 
        /// </summary>
        /// <typeparam name="T">A base type of <see cref="T:System.Object"></see></typeparam>
        /// <param name="action">An action</param>
        TResult ExecuteRest<T,TResult>(Func<T,TResult> action) where T: class;

        /// <summary>
        /// Same signature as IWorkflowContextScopeCreator.Create. The returned scope is
        /// IDisposable, so wrap it in a using block so that it is disposed even when activity code
        /// throws.
        /// </summary>
        IWorkflowContextScope CreateContextScope(ActivityContext context);

        /// <summary>
        /// Returns an instance typed as T; the class constraint matches the Execute and ExecuteRest
        /// overloads.
        /// </summary>
        T Get<T>() where T : class;
    }
}
