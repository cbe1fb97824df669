using System;
using System.Collections.Generic;
using Valnonex.Hosting.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.StorageService.Contracts;

namespace talnerex.SPS.DatabaseFileStorage
{
    /// <summary>
    /// Attachment files of SPS objects. Files of an object sit in the folder "OBJ:&lt;object id&gt;,&lt;type id&gt;";
    /// the files themselves are kept by the platform's <see cref="IStorageService"/>.
    /// </summary>
    public partial class StorageService
    {
        private readonly Lazy<IStorageService> _store;

        public StorageService()
        {
            _store = new Lazy<IStorageService>(() => ServiceLocator.Current.GetInstance<IDependencyResolver>().Get<IStorageService>());
        }

        public StorageService(IStorageService store)
        {
            if (store == null)
                throw new ArgumentNullException(nameof(store));
            _store = new Lazy<IStorageService>(() => store);
        }

        public static string GetFolderName(Guid typeId, Guid objectId)
        {
            return string.Format("OBJ:{0},{1}", objectId, typeId);
        }

        public Tuple<Guid, Guid>[] CopyFiles(IEnumerable<Guid> fileIds, string targetFolder)
        {
            return _store.Value.CopyFiles(fileIds, targetFolder);
        }
    }
}
