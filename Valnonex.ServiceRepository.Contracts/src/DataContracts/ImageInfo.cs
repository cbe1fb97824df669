/*
 * Holds two URLs for an image: a relative URL and a URL for downloading it.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ImageInfo
    {
        [DataMember]
        public String RelativeUrl { get; set; }

        [DataMember]
        public String DownloadUrl { get; set; }
    }
}
