/*
 * Pairs a class name with its Guid identifier in a small value type filled through the
 * constructor.
 */
using System;

namespace talnerex.SPS.DataLayer.Serialize
{
    struct ClassInfo
    {
        public string Name;
        public Guid ID;

        public ClassInfo(string name, System.Guid id)
        {
            this.Name = name;
            this.ID = id;
        }
    }


}
