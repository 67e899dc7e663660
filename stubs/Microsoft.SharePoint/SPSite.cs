// Stand-in for SharePoint Server's sites and webs (Microsoft.SharePoint.dll can't be had here).
// The content lives in one XML site file, named by the web application's appSettings "SPSiteFile":
// the root <web> holds <list> elements and sub <web url="..."> elements.
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current
        {
            get { return new SPContext(); }
        }

        public SPSite Site
        {
            get { return new SPSite(SPSite.HostUrl); }
        }

        public SPWeb Web
        {
            get { return Site.OpenWeb(); }
        }
    }

    public class SPSite : IDisposable
    {
        private readonly string path;

        internal static string HostUrl
        {
            get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority); }
        }

        public SPSite(string requestUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out uri)
                || !String.Equals(uri.GetLeftPart(UriPartial.Authority), HostUrl, StringComparison.OrdinalIgnoreCase))
            {
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            }
            path = Uri.UnescapeDataString(uri.AbsolutePath);
        }

        public SPWeb OpenWeb()
        {
            // Every path segment of the constructor's URL must name a sub web here, so a URL
            // reaching into a list or file throws, where SharePoint opens the web that contains
            // it.
            return OpenWeb(path);
        }

        public SPWeb OpenWeb(string strUrl)
        {
            XmlDocument content = new XmlDocument();
            content.Load(HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["SPSiteFile"]));
            XmlElement web = content.DocumentElement;
            string webPath = "";
            foreach (string name in strUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                XmlElement subWeb = null;
                foreach (XmlElement candidate in web.SelectNodes("web"))
                {
                    if (String.Equals(candidate.GetAttribute("url"), name, StringComparison.OrdinalIgnoreCase)) subWeb = candidate;
                }
                if (subWeb == null)
                {
                    throw new FileNotFoundException("There is no Web named \"" + strUrl + "\".");
                }
                web = subWeb;
                webPath += "/" + subWeb.GetAttribute("url");
            }
            return new SPWeb(web, webPath);
        }

        /// <summary>
        /// Disposing does nothing in this stub; the real SPSite releases its unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(XmlElement web, string webPath)
        {
            Url = SPSite.HostUrl + webPath;
            Lists = new SPListCollection(web, webPath);
        }

        public string Url { get; private set; }

        public SPListCollection Lists { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SPListCollection
    {
        private readonly XmlElement web;
        private readonly string webPath;

        internal SPListCollection(XmlElement web, string webPath)
        {
            this.web = web;
            this.webPath = webPath;
        }

        public SPList this[string strListName]
        {
            get
            {
                foreach (XmlElement list in web.SelectNodes("list"))
                {
                    if (String.Equals(list.GetAttribute("title"), strListName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new SPList(list, webPath + "/" + list.GetAttribute("title"));
                    }
                }
                throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + SPSite.HostUrl + webPath + "'.");
            }
        }
    }
}
