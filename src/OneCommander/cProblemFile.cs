/*
 * Pairs a file path with a text description of its problem. Both are set by the constructor and
 * can be changed later through the setters.
 */
namespace OneCommander
{
    public class cProblemFile
    {
        string _file;
        string _problem;

        public string FilePath
        {
            get { return _file; }
            set { _file = value; }
        }

        public string problem
        {
            get { return _problem; }
            set { _problem = value; }
        }

        public cProblemFile(string f, string p)
        {
            FilePath = f;
            problem = p;
        }
    }
}
