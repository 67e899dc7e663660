/*
 * Editor part that edits nothing: it only renders fixed about text for the slideshow, plus a
 * license line taken from the shared static Slideshow.licenseInfo. Its sync and apply hooks change
 * no state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SlideshowWebpart
{
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("AE Picture Slideshow Web Part<br/>&copy; 2025 <a href='http://www.torvatec.com/sharepoint' title='Torvatec Engineering Sharepoint Homepage'>TORVATEC ENGINEERING AG</a>");
            writer.Write("<br><span style='color:gray'>Version 2.0.6</span>");
            writer.Write("&nbsp;<a href='http://www.torvatec.com/apps/page.asp?Q=5742' target=_blank>(Details..)</a>");
            // An empty licenseInfo leaves out the whole green license line.
            if (Slideshow.licenseInfo != "")
            {
                writer.Write("<br/><font color=green>" + Slideshow.licenseInfo + "</font>");
            }
        }

        public override void SyncChanges()
        {
        }

        /// <summary>
        /// Always reports success, since no settings are read from this part.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
    }
}
