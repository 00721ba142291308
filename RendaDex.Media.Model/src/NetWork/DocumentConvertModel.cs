/*
 * Holds a source file, an output directory and an id for one conversion job. No field has an
 * initializer, so all three are null until set.
 */
namespace RendaDex.Media.Model.NetWork
{
    public class DocumentConvertModel
    {
        // FIELD: sourceFile
        private string sourceFile;
        // PROPERTY: sourceFile
        public string SourceFile
        {
            get { return this.sourceFile; }
            set { this.sourceFile = value; }
        }

        // FIELD: outputDirectory
        private string outputDirectory;
        // PROPERTY: outputDirectory
        public string OutputDirectory
        {
            get { return this.outputDirectory; }
            set { this.outputDirectory = value; }
        }

        // FIELD: id
        private string id;
        // PROPERTY: id
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
    }
}
