/*
 * Holds three process-wide solver switches as static fields, each starting as true. Any caller can
 * read or change them, and every later reader of these properties sees the change.
 */
namespace BelneLia.Ethylene.Downstream
{
    public static class SolverPreferences
    {
        private static bool _connectInternalStreams = true;
        private static bool _reuseEquations = true;
        private static bool _labelStreams = true;

        public static bool ConnectInternalStreams
        {
            get { return _connectInternalStreams; }
            set { _connectInternalStreams = value; }
        }

        public static bool LabelStreams
        {
            get { return _labelStreams; }
            set { _labelStreams = value; }
        }

        public static bool ReuseEquations
        {
            get { return _reuseEquations; }
            set { _reuseEquations = value; }
        }
    }
}
