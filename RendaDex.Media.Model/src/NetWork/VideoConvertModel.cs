namespace RendaDex.Media.Model.NetWork
{
    /// <summary>
    /// Video conversion job holding a source file, output paths for the flv, mp4 and jpg results,
    /// and a flag for deleting the source.
    /// </summary>
    public class VideoConvertModel
    {
        // FIELD: sourceFile
        private string sourceFile;
        // PROPERTY: sourceFile
        public string SourceFile
        {
            get { return this.sourceFile; }
            set { this.sourceFile = value; }
        }

        // FIELD: flv
        private string flv;
        // PROPERTY: flv
        public string Flv
        {
            get { return this.flv; }
            set { this.flv = value; }
        }

        // FIELD: mp4
        private string mp4;
        // PROPERTY: mp4
        public string Mp4
        {
            get { return this.mp4; }
            set { this.mp4 = value; }
        }

        // FIELD: jpg
        private string jpg;
        // PROPERTY: jpg
        public string Jpg
        {
            get { return this.jpg; }
            set { this.jpg = value; }
        }

        // FIELD: deleteSource
        private bool deleteSource;
        // PROPERTY: deleteSource
        public bool DeleteSource
        {
            get { return this.deleteSource; }
            set { this.deleteSource = value; }
        }

        // FIELD: id
        private string id;
        // PROPERTY: id
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>The ward-media resource the converted video belongs to.</summary>
        public string Wm { get; set; }
    }
}
