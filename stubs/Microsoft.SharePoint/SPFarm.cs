// Stand-in for SharePoint Server's farm object (Microsoft.SharePoint.dll can't be had here):
// the farm's build comes from the web application's appSettings "SPFarmBuildVersion".
using System;
using System.Configuration;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        public Version BuildVersion
        {
            get
            {
                string build = ConfigurationManager.AppSettings["SPFarmBuildVersion"];
                return new Version(String.IsNullOrEmpty(build) ? "16.0.10337.12109" : build);
            }
        }
    }
}
