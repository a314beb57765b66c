/*
 * Builds a tree of working folders under a base path and creates each one on disk. The constructor
 * asks OnCreateBasePath for the root, which is the start folder unless overridden, records it as
 * RootFolder, creates it and then calls the subclass's OnInitEnvFolders, where folders can be
 * registered with AddFolder. AddFolder records a child under a parent and creates it, and
 * GetFolder looks a child up by name and passes its path to FolderUtil.CreateFolderIfNotExist
 * again before returning it.
 */
namespace AppFramework.Env
{
    using System.IO;
    using Utils;

    public abstract class EnvConfig
    {
        public EnvFolderData RootFolder { get; set; }

        /// <summary>
        /// OnInit calls virtual members from here, before a subclass constructor body runs.
        /// </summary>
        protected EnvConfig()
        {
            OnInit();
        }

        private void OnInit()
        {
            //생성할 베이스 environment path 생성하기
            string basePath = OnCreateBasePath();
            // Example: "C:\App\Env" gives "Env"; a path ending in a separator gives an empty name.
            string baseFolder = Path.GetFileName(basePath);

            RootFolder = new EnvFolderData
            {
                FolderName = baseFolder,
                FolderPath = basePath
            };

            //create startup folder if not exist
            FolderUtil.CreateFolderIfNotExist(RootFolder.FolderPath);

            //folder 초기화
            OnInitEnvFolders();
        }

        virtual protected string OnCreateBasePath()
        {
            return FolderUtil.GetStartFolderPath();
        }

        protected void AddFolder(string envName)
        {
            AddFolder(RootFolder, envName);
        }

        protected void AddFolder(EnvFolderData parentFolder, string envName)
        {
            // Names are unique per parent and compared case-sensitively; a duplicate throws before
            // anything is recorded or created.
            if (parentFolder.SubFolders.ContainsKey(envName))
            {
                throw new IOException($"{envName} is already created");
            }

            var subFolderData = new EnvFolderData
            {
                FolderName = envName,
                FolderPath = Path.Combine(parentFolder.FolderPath, envName)
            };

            parentFolder.SubFolders.Add(envName, subFolderData);

            //create folder if not exist
            FolderUtil.CreateFolderIfNotExist(subFolderData.FolderPath);
        }

        public EnvFolderData GetFolder(string envName)
        {
            return GetFolder(RootFolder, envName);
        }

        public EnvFolderData GetFolder(EnvFolderData parentFolder, string envName)
        {
            // Only direct children of parentFolder are searched; an unregistered name throws
            // KeyNotFoundException.
            var resultFolder = parentFolder.SubFolders[envName];
            FolderUtil.CreateFolderIfNotExist(resultFolder.FolderPath);
            return resultFolder;
        }

        protected abstract void OnInitEnvFolders();
    }
}
