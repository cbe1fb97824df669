namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// This is a common SecurityProxy usage pattern.
    /// </summary>
    /// <code>
    /// using (new Valnonex.DataLayer.Security.SecurityContext(principal))
    /// {
    ///   using (SPSTransactionScope scope = new SPSTransactionScope(SPSTransactionScopeOption.Required))
    ///   {
    ///     SecurityProxy proxy = new SecurityProxy();
    ///     foreach (IFragment frag in repository.GetAll())
    ///     {
    ///       if (proxy.WriteAccess?(frag))
    ///       {
    ///         // do something..
    ///       }
    ///     }
    ///     scope.Complete();
    ///   }
    /// }
    /// </code>
    class NamespaceDoc
    {
    }
}
