/*
 * Plain data holder that carries a source file name, an output path, a row number and a ClientForm
 * reference together as one object; its properties only get and set their backing fields, with no
 * checks.
 */
namespace TeachClient
{
    public class TranscodeInfo
    {
        private string sourcefileName;

        public string SourcefileName
        {
            get { return sourcefileName; }
            set { sourcefileName = value; }
        }
        private string outputPath;

        public string OutPutPath
        {
            get { return outputPath; }
            set { outputPath = value; }
        }
        private int row;

        public int Row
        {
            get { return row; }
            set { row = value; }
        }
        private ClientForm clientForm;

        public ClientForm ClientForm
        {
            get { return clientForm; }
            set { clientForm = value; }
        }
    }
}
