/*
 * Name and object id pair describing one dependency.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class DependencyInfo
    {
        public string Name { get; set; }
        public Guid ObjectID { get; set; }
    }
}
