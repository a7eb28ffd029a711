/*
 * Describes one stored file by name, byte size, creation time and a URL string for retrieving it.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.PrivateStorage
{
    public class FileInfo
    {
        public string Name { get; set; }
        
        public long SizeInBytes { get; set; }
        
        public DateTime CreationTime { get; set; }
        
        public string GetUrl { get; set; }
    }
}
