/*
 * Sets up the per-account folder layout on top of EnvConfig. OnCreateBasePath joins the common
 * root folder and the signed-in account's email. Config, Dummy and Temp are registered as
 * subfolders under that path. Downloads go to a folder with a localized name under the user's
 * Personal folder.
 */
namespace BelsaLor.Env
{
    using System;

    using AppFramework.Env;
    using AppFramework.Utils;

    using BelsaLor.Localization;

    public class EnvConfigUser : EnvConfig
    {
        public const string FolderConfig = "Config";

        public const string FolderDummy = "Dummy";

        public const string FolderTemp = "Temp";

        private string _downloadFolder;

        private static EnvConfigUser _envConfig;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static EnvConfigUser Instance => _envConfig ?? (_envConfig = new EnvConfigUser());

        public string AppEnvFolder => RootFolder.ToString();

        public string DummyFolder => GetFolder(FolderDummy)
            .ToString();

        public string ConfigFolder => GetFolder(FolderConfig)
            .ToString();

        public string DownloadFolder
        {
            get
            {
                // The folder is created on each read, so a path given through the setter, or a
                // folder removed since, exists before it is returned.
                FolderUtil.CreateFolderIfNotExist(_downloadFolder);
                return _downloadFolder;
            }
            set => _downloadFolder = value;
        }

        public string TempFolder => GetFolder(FolderTemp)
            .ToString();

        protected override void OnInitEnvFolders()
        {
            base.AddFolder(FolderConfig);
            base.AddFolder(FolderDummy);
            base.AddFolder(FolderTemp);
            _downloadFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}\\{Localize.s99_env_foldername_download}";
            FolderUtil.CreateFolderIfNotExist(_downloadFolder);
        }

        /// <summary>
        /// SharedData.Instance.AccountInfoData must already hold the email when this runs; each
        /// account gets its own folder under the common root.
        /// </summary>
        protected override string OnCreateBasePath() => $"{EnvConfigCommon.Instance.RootFolder}\\{SharedData.Instance.AccountInfoData.Email}";
    }
}
