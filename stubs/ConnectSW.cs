// Stand-in for the maker's connection library (MD_SW_ConnectSW), which can't be had here: it hands
// the tool the CAD application to work with, here the CAD stand-in's one SldWorks, made on first use.
using SolidWorks.Interop.sldworks;

namespace MD_SW_ConnectSW
{
    public static class ConnectSW
    {
        private static SldWorks app;

        public static SldWorks iSwApp
        {
            get { return app ?? (app = new SldWorks()); }
        }
    }
}
