namespace BelsaLor.Env
{
    using System;
    using System.IO;

    using AppFramework.Env;

    /// <summary>
    /// The folders shared by every account: the root %APPDATA%\BelsaLor and its Common folder,
    /// where the session key and the app setting are kept.
    /// </summary>
    public class EnvConfigCommon : EnvConfig
    {
        public const string FolderCommon = "Common";

        private static EnvConfigCommon _envConfig;

        public static EnvConfigCommon Instance => _envConfig ?? (_envConfig = new EnvConfigCommon());

        public bool IsEnableLog { get; set; } = true;

        public string CommonEnvFolder => GetFolder(FolderCommon).ToString();

        protected override string OnCreateBasePath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelsaLor");

        protected override void OnInitEnvFolders()
        {
            AddFolder(FolderCommon);
        }
    }
}
