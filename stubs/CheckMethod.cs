// Stand-in for the maker's environment check (CheckEnvironment), which can't be had here. What this
// tool needs before it goes on is a connected CAD application, so that is what it checks. It grants
// and checks no licence, and no setting or argument changes its answer.
using MD_SW_ConnectSW;

namespace CheckEnvironment
{
    public class CheckMethod
    {
        public bool CheckData()
        {
            return ConnectSW.iSwApp != null;
        }
    }
}
