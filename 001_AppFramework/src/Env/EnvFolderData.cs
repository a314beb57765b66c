/*
 * One node of the folder tree: a name, a full path and its child nodes keyed by name. ToString
 * returns the path.
 */
namespace AppFramework.Env
{
    using System.Collections.Generic;

    public class EnvFolderData
    {
        public string FolderName { get; set; }

        public string FolderPath { get; set; }

        public Dictionary<string, EnvFolderData> SubFolders { get; private set; }

        public EnvFolderData()
        {
            SubFolders = new Dictionary<string, EnvFolderData>();
        }

        public override string ToString()
        {
            return FolderPath;
        }
    }
}
