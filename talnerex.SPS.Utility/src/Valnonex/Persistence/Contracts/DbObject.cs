using System;
using System.Data;
using talnerex.SPS.DataLayer;
using Valnonex.ServiceRepository.Contracts.Components;

namespace Valnonex.Persistence.Contracts
{
    /// <summary>
    /// An object of the data layer; its fragments are the rows of its class tables.
    /// </summary>
    internal sealed class DbObject : IDbObject
    {
        private readonly SPSObject _object;

        internal DbObject(SPSObject spsObject)
        {
            _object = spsObject;
        }

        public Guid ID => _object.ID;

        public void Update() => _object.Update();

        public object NativeObject => _object;

        /// <summary>
        /// Null when the class has no fragment at the index.
        /// </summary>
        public IDbFragment this[string attrib, int index = 0] => Wrap(attrib, _object[attrib, index]);

        public IDbFragment this[string attrib, Guid id] => Wrap(attrib, _object[attrib, id]);

        /// <summary>
        /// Fragments deleted since the object was loaded still count until it is saved.
        /// </summary>
        public int GetFragmentCount(string dataDefinition) => _object.GetFragmentCount(dataDefinition);

        /// <summary>
        /// Marks the fragment deleted; Update removes it from the store.
        /// </summary>
        public void DeleteFragment(string dataDefinition, Guid fragmentId) => _object[dataDefinition, fragmentId].Delete();

        /// <summary>
        /// The new fragment belongs to the object once AddToObject is called.
        /// </summary>
        public IDbFragment CreateFragment(string dataDefinition) => Wrap(dataDefinition, _object.CreateFragment(dataDefinition));

        private IDbFragment Wrap(string className, DataRow row) => row == null ? null : new DbFragment(_object, className, row);
    }
}
