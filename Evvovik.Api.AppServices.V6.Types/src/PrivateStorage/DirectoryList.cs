/*
 * Forms a recursive tree in which each directory holds its files and nested DirectoryList
 * children.
 */
namespace Evvovik.Api.AppServices.V6.Types.PrivateStorage
{
    public class DirectoryList
    {
        public string Name { set; get; }

        public FileInfo[] Files { set; get; }

        public DirectoryList[] Directories { set; get; }
    }

}
