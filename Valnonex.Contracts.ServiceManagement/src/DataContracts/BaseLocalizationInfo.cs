/*
 * A name for an Owner id in the language given by Lcid.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class BaseLocalizationInfo
    {
        public Guid Owner { set; get; }
        public string Name { set; get; }
        public int Lcid { set; get; }
    }
}
