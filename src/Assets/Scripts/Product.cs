namespace Assets.Scripts
{
    public class Product
    {
        public string DisplayName { get; set; }
        public string ServerPath { get; set; }
        public string Version { get; set; }
        public string TempPath { get; set; }
        public string ManifestName { get; set; }
        public string ExeName { get; set; }
        public string LocalPath { get; set; }
        public ProgramState State { get; set; }
        public Download Download { get; set; }

        /// <summary>
        /// Binds a new Download to this product and sets State to Download. ServerPath, Version and
        /// ManifestName are read later, when the download runs.
        /// </summary>
        public void Init(string sName)
        {
            DisplayName = sName;
            Download = new Download(this);
            State = ProgramState.Download;
        }
    }
}
