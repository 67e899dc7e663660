/*
 * Renders the items of a SharePoint list or picture library as an animated slideshow inside a web
 * part. Settings come from personalizable properties. Query-string parameters, pipe-delimited
 * entries in Options and app settings can override them. OnPreRender stamps a first-use install
 * date. RenderContents then resolves a license state, opens the target web and list (through a
 * view, a folder or a connection-supplied filter), and gathers each item's picture URL, size,
 * link, alt text and caption into parallel lists. It can shuffle those lists together, then emits
 * either a CSS opacity-fading slideshow or a script-driven image swapper. Markup accumulates in
 * the lit field and is written once at the end, followed by license text, styles and, when
 * tracing, the dmp debug list.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Xml.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace SlideshowWebpart
{
	/// <summary>
	/// Web part whose protected fields back the personalizable properties below, so each field's
	/// initializer is the default a new instance shows until a user saves personalization.
	/// </summary>
	public class Slideshow : System.Web.UI.WebControls.WebParts.WebPart
	{
		/// <summary>
		/// Empty means the current context web. A value starting with "http" opens a separate site
		/// collection by URL, and anything else is opened as a web under the current site
		/// collection.
		/// </summary>
		protected string _SiteName = "";
		/// <summary>
		/// Accepts "List", "List/Folder", "{param}" (taken from that query-string parameter), a
		/// "{filter}" placeholder filled from the web part connection, and "Name|Other", where the
		/// part after the pipe is used only in the slideshow link URL.
		/// </summary>
		protected string _ListName = "";
        protected string _ViewName = "";
		/// <summary>
		/// Milliseconds, passed straight to setInterval/setTimeout in the generated script. Zero or
		/// below skips the script block, so only the static first-slide markup of the non-fading
		/// layout is emitted.
		/// </summary>
		protected int _Speed = 4000;
		/// <summary>
		/// Caps image width when sizing legacy-mode images, and sets the width of fading slides and
		/// captions. Zero in fading mode means full width.
		/// </summary>
		protected int _FrameWidth = 320;
        /// <summary>
        /// Height cap for legacy image scaling and the height of the fading slide container. The
        /// "ih" query parameter replaces it for a single request.
        /// </summary>
        protected int _FrameHeight = 200;
		protected bool _Shuffle = false;
		protected bool _ShowCaption = false;
		public enum captionlayouts
		{
			bottom,
			right,
			top
		};
		/// <summary>
		/// Chooses where the caption div goes: below the image, in a table cell to its right, or
		/// above it.
		/// </summary>
		protected captionlayouts _CaptionLayout = captionlayouts.bottom;
        /// <summary>
        /// When set, each picture URL is rewritten to the "_w" preview-image path built during
        /// rendering instead of the full file.
        /// </summary>
        protected bool _UsePreviews = false;
        /// <summary>
        /// In fading mode a set value opens the slide link in a modal preview dialog. In legacy
        /// mode it opens a dialog or new window, and when clear the page navigates in place.
        /// </summary>
        protected bool _LinkTarget = true;
		protected bool _CenterImage = false;
		protected bool _SlideNumbers = false;
		protected bool _SlideshowLink = false;
        /// <summary>
        /// Appended after the computed width rule inside the caption div's style attribute, so its
        /// declarations follow the width and can override it.
        /// </summary>
        protected string _CaptionCSS = "background:#eee;padding:6px 15px 10px 15px;min-height:50px";
		protected string _FrameCSS = "";
        /// <summary>
        /// Pipe-separated name=value pairs such as "transition=3|responsive=1", parsed at the start
        /// of each render.
        /// </summary>
        protected string _Options = "";
        /// <summary>
        /// First license source consulted. The app settings, a license file and, in tile mode, the
        /// "lk" query parameter are tried only while it is empty.
        /// </summary>
        protected string _LicenseKey = "";
		/// <summary>
		/// DateTime.MinValue marks "not yet stamped". OnPreRender sets it once and the evaluation
		/// countdown is measured from it.
		/// </summary>
		protected DateTime _InstallDate = DateTime.MinValue;
		/// <summary>
		/// Static, so it is shared by every instance and request in the application domain and
		/// keeps increasing. Only its value modulo 100 is used, for the element and script suffix.
		/// </summary>
		static int SlideshowInstanceCounter = 0;
		/// <summary>
		/// Accumulates the HTML for this render. OnPreRender may already have put an error message
		/// in it before RenderContents appends the slideshow.
		/// </summary>
		private string lit = "";
		/// <summary>
		/// Static, so the evaluation text written by one render is what every other instance sees
		/// afterwards.
		/// </summary>
		public static string licenseInfo = "";
        /// <summary>
        /// Collects debug list items during a render. It is written to the page only when tracing
        /// is on, although option entries are appended every time.
        /// </summary>
        private string dmp = "";

		[WebDisplayName("Site Name"),
        WebDescription("Enter the name of the site"),
		WebBrowsable(true),
		Personalizable()]
		public string SiteName
		{
			get { return _SiteName; }
			set { _SiteName = value; }
		}

		[WebDisplayName("List Name"),
		WebDescription("Enter the name of the list"),
		WebBrowsable(true),
		Personalizable()]
		public string ListName
		{
			get { return _ListName; }
			set { _ListName = value; }
		}

        [WebDisplayName("View Name"),
	    WebDescription("Enter the name of the List View (optional)"),
	    WebBrowsable(true),
	    Personalizable()]
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }

		[WebDisplayName("Slideshow speed (ms)"),
        WebDescription("Slideshow frame transition in seconds"),
		WebBrowsable(true),
		Personalizable()]
		public int Speed
		{
			// The value is used as milliseconds by the generated script, despite the wording of
			// the description.
			get { return _Speed; }
			set { _Speed = value; }
		}
        
        [WebDisplayName("Slideshow width (px)"),
		WebDescription("Enter the maximum picture width in pixels"),
		WebBrowsable(true),
		Personalizable()]
		public int FrameWidth
		{
			get { return _FrameWidth; }
			set { _FrameWidth = value; }
		}

        [WebDisplayName("Slideshow height (px)"),
	    WebDescription("Enter the maximum picture height in pixels"),
	    WebBrowsable(true),
	    Personalizable()]
        public int FrameHeight
        {
            get { return _FrameHeight; }
            set { _FrameHeight = value; }
        }

        [WebDisplayName("Random Sequence"),
	    WebDescription("Show slides in random sequence"), 
	    WebBrowsable(true),
	    Personalizable()]
		public bool Shuffle
		{
			get { return _Shuffle; }
			set { _Shuffle = value; }
		}

        [WebDisplayName("Show Image Caption"),
	    WebDescription("Show/hide Image Title and Description field as caption"), 
	    WebBrowsable(true),
	    Personalizable()]
		public bool ShowCaption
		{
			get { return _ShowCaption; }
			set { _ShowCaption = value; }
		}

        [WebDisplayName("Caption Position"),
	    WebDescription("choose the layout of the image caption area with respect to the image"), 
	    WebBrowsable(true),
	    Personalizable()]
		public captionlayouts CaptionLayout
		{
			get { return _CaptionLayout; }
			set { _CaptionLayout = value; }
		}

        [WebDisplayName("Use Preview Images"),
	    WebDescription("Use Preview images to reduce memory usage"), 
	    WebBrowsable(true),
	    Personalizable()]
		public bool UsePreviews
		{
			get { return _UsePreviews; }
			set { _UsePreviews = value; }
		}

        [WebDisplayName("Open Links in new window"),
	    WebDescription("Open underlying image links in new window"), 
	    WebBrowsable(true),
	    Personalizable()]
		public bool LinkTarget
		{
			get { return _LinkTarget; }
			set { _LinkTarget = value; }
		}

		[WebDisplayName("Center Images"),
		WebDescription("Horizontally center the images in the available space"), 
		WebBrowsable(true),
		Personalizable()]
		public bool CenterImage
		{
			get { return _CenterImage; }
			set { _CenterImage = value; }
		}
		
		[WebDisplayName("Show Slide Numbers"),
		WebDescription("Display or hide the current slide number"), 
		WebBrowsable(true),
		Personalizable()]
		public bool SlideNumbers
		{
			get { return _SlideNumbers; }
			set { _SlideNumbers = value; }
		}

		[WebDisplayName("Show 'View Slideshow' Link"),
		WebDescription("Open standard Sharepoint Slideshow View in a new window"), 
		WebBrowsable(true),
		Personalizable()]
		public bool SlideshowLink
		{
			get { return _SlideshowLink; }
			set { _SlideshowLink = value; }
		}

		[WebDisplayName("Image Caption CSS"),
        WebDescription("Enter the optional CSS style of the image caption"),
		WebBrowsable(true),
		Personalizable()]
		public string CaptionCSS
		{
			get { return _CaptionCSS; }
			set { _CaptionCSS = value; }
		}

        [WebDisplayName("Image Frame CSS"),
	    WebDescription("Enter the optional CSS style to frame the image"),
	    WebBrowsable(true),
	    Personalizable()]
        public string FrameCSS
        {
            get { return _FrameCSS; }
            set { _FrameCSS = value; }
        }

		[WebDisplayName("Options"),
        WebDescription("Enter additional web part options as needed"),
		WebBrowsable(true),
		Personalizable()]
		public string Options
		{
			get { return _Options; }
			set { _Options = value; }
		}

        [WebDisplayName("License Key"),
	    WebDescription("Enter your Product License Key"),
	    WebBrowsable(true),
	    Personalizable()]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        /// <summary>
        /// Hidden from the editor pane but personalizable, so the stamp written in OnPreRender is
        /// saved and survives later requests.
        /// </summary>
        [WebDisplayName("Install Date"),
			WebBrowsable(false),
			Personalizable()]
        public DateTime InstallDate
        {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }



		/// <summary>
		/// Supplies a single custom editor part. Its ID is derived from this web part's ID so
		/// several slideshows on one page get distinct editor IDs.
		/// </summary>
		public override EditorPartCollection CreateEditorParts()
		{
			//Create a new user control.
			ArrayList editorarray = new ArrayList();
			// The editor part type is defined elsewhere; only its creation and ID assignment
			// happen here.
			MyEditor editorpart = new MyEditor();
			editorpart.ID = this.ID + "_editorPart";
			//  Add it to the ArrayList and return it.
			editorarray.Add(editorpart);
            return new EditorPartCollection(editorarray);
		}

		// Define the method to receive
		// data through a connection.
		private string myConnField = "";
		/// <summary>
		/// Callback handed to the field provider. It stores the provided value for RenderContents
		/// to substitute into a "{filter}" placeholder in the list name.
		/// </summary>
		private void ReceiveField(Object objField)
		{
			// A null value leaves the previous value, initially empty, in place, which makes
			// RenderContents drop the "/{filter}" segment instead.
			if (objField != null)
			{
				// A direct cast, so a provider that sends a non-string value makes this throw.
				myConnField = (string)objField;
			}
		}

		// Define the method of the consumer
		// of filter values.
		// ConnectionConsumer is a method attribute.
		// The name parameter is an alias
		// for the connection.
		[ConnectionConsumer("Field")]
		public void SetConnectionInterface(IWebPartField provider)
		{
			// Save a reference to the field provider.
			myProvider = provider;
			// Call the field provider to
			// exchange the property values.
			provider.GetFieldValue(
			  new FieldCallback(ReceiveField));
		}
		// Define the client-side objects.
		// The objects used must expose the same
		// interface as the object used by the
		// provider.
		private IWebPartField myProvider;

		/// <summary>
		/// Runs before rendering and stamps the install date that starts the 30-day evaluation
		/// countdown. The stamp happens only when it is still MinValue and no "AESS" app setting
		/// holds a key.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			string aess = System.Configuration.ConfigurationSettings.AppSettings["AESS"];
			if (!isTile && InstallDate == DateTime.MinValue && String.IsNullOrEmpty(aess))
			{
				try
				{
					bool designer = false;
					// Persistence needs a WebPartManager. Without one the date is set in memory
					// for this request only and nothing is marked dirty.
					WebPartManager m = WebPartManager.GetCurrentWebPartManager(this.Page);
					designer = m != null;
					InstallDate = DateTime.Now;
					// Marks personalization dirty so the framework saves the new InstallDate.
					if (designer) SetPersonalizationDirty();
				}
				catch (Exception ex)
				{
					// The message goes into lit, so it appears at the start of the rendered output
					// unless a later failure path replaces lit entirely.
					lit = lit + "Web Part Manager:" + ex.Message;
				}
			}
			// Gives the web part's outer element the "AESS" CSS class.
			this.CssClass = "AESS";
		}

		/// <summary>
		/// Set from the "wp" query parameter at render time. It suppresses the install stamp and
		/// evaluation countdown, centers captions and switches fading slides to full width.
		/// </summary>
		private bool isTile = false;
	    /// <summary>
	    /// Set when the "ifr" query parameter is present. Links then open in a new window and a
	    /// script resizes the parent frame to this part's height.
	    /// </summary>
	    private bool isSPFx = false;
        /// <summary>
        /// Builds the whole slideshow in one pass: options, license state, site and list
        /// resolution, per-item collection, optional shuffle, then either fading or legacy output.
        /// Everything is written at the end in a fixed order: header, lit, footer, license message,
        /// styles, iframe script, tile notice and debug list.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
		{
			// Either switch suppresses all output for this request, including license text.
			if(this.Page.Request.QueryString["AEdisabled"]=="1") return;
			if(this.Title.EndsWith("/disabled")) return;
			
			// Example: the 105th render in the application domain gets suffix "Aess5". The suffix
			// keeps the IDs, image names and script variables of several slideshows on one page
			// apart.
			SlideshowInstanceCounter++;
			string suffix = "Aess" + SlideshowInstanceCounter % 100;
			bool trace = false;
			bool debugConn = false;
			// The "aetrace" switch is honored only for requests from the local machine. The
			// "trace" option below can still turn tracing on or off.
			if(System.Web.HttpContext.Current.Request.QueryString["aetrace"]=="1" && System.Web.HttpContext.Current.Request.IsLocal)
			{
				debugConn = true;
			}
			isTile = System.Web.HttpContext.Current.Request.QueryString["wp"] != null;
			isSPFx = !String.IsNullOrEmpty(this.Page.Request.QueryString["ifr"]);
			//-- for optional additional content --------------------------------------------------------------
			string extraStyles = "";
			bool Responsive = false;
			string startLink = "View slide show";
			string altField = "Alt";
			// Used only as the blendTrans duration in the legacy script. It defaults to "2" when
			// the app setting is missing, and the "transition" option overrides it.
			string transition = System.Configuration.ConfigurationSettings.AppSettings["AESS_Transition"];
			if(String.IsNullOrEmpty(transition)) transition = "2";
			string pageHeader = "";
			string pageFooter = "";
			bool fadingSlideshow = true;
			// Dialogs stay enabled unless the app setting is exactly "0". The "dialogpopup"
			// option, if given, replaces this and only "1" enables them.
			bool useDialogs = System.Configuration.ConfigurationSettings.AppSettings["AESS_DialogPopup"]!="0";
			string descField = System.Configuration.ConfigurationSettings.AppSettings["AESS_Description"];
			if(String.IsNullOrEmpty(descField)) descField = "Description";
			string frameStyle = System.Configuration.ConfigurationSettings.AppSettings["AESS_FrameStyle"];
			string imagesStyle = "contain";
			bool linkTarget = true;
			//--------------------------------------------------------------------------------------------------

			char[] delimiterPipe = { '|' };
			// Example: "transition=3|responsive=1" sets transition to "3" and Responsive to true.
			// A segment without "=" (or starting with "=") keeps an empty value, names match
			// case-insensitively, and unknown names are ignored but still logged.
			foreach (string optionstr in _Options.Split(delimiterPipe))
			{
				string optionname = optionstr;
				string optionvalue = "";
				int pos = optionname.IndexOf("=");
				if (pos > 0)
				{
					optionvalue = optionname.Substring(pos + 1);
					optionname = optionname.Substring(0, pos);
				}
				switch (optionname.ToLower())
				{
					case "transition": transition = optionvalue; break;
					case "dialogpopup": useDialogs = optionvalue == "1"; break;
					case "description": descField = optionvalue; break;
					case "responsive": Responsive = optionvalue == "1"; break;
					case "framestyle": frameStyle = optionvalue; break;
					case "slideshowlink": startLink = optionvalue; break;
					case "alt": altField = optionvalue; break;
					case "header": pageHeader = optionvalue; break;
					case "footer": pageFooter = optionvalue; break;
					// "version=1" selects the legacy image-swapping script instead of the CSS
					// fading slideshow. Any other value keeps fading.
					case "version": fadingSlideshow = optionvalue != "1"; break;
					case "render": imagesStyle = optionvalue; break;
					// Controls the link behavior of fading slides only when the LinkTarget
					// property is off, because that property is checked first.
					case "newtab": linkTarget = optionvalue == "1"; break;
					// "trace=1" turns on the debug list, and "trace=2" also adds alert calls to
					// the legacy script. Any other value, such as "trace=0", turns the debug list
					// off even if "aetrace" turned it on.
					case "trace": debugConn = optionvalue == "1"; trace = optionvalue == "2"; if (trace) debugConn = true; break;
				}
				// Every parsed option is recorded, but dmp is printed only when debugConn is true
				// at the end.
				dmp += "<li>Option " + optionname + "=" + optionvalue;
			}
			// Defaults to the FrameHeight property. A non-numeric "ih" value falls back to the
			// property instead of failing.
			int thisImageHeight = _FrameHeight;
			if (System.Web.HttpContext.Current.Request.QueryString["ih"] != null && System.Web.HttpContext.Current.Request.QueryString["ih"] != ""){
				if (!int.TryParse(System.Web.HttpContext.Current.Request.QueryString["ih"], out thisImageHeight)) thisImageHeight = _FrameHeight;
			}

			// The farm's major version decides the layouts hive folder, the slideshow link form,
			// dialog script loading and whether the fading mode is allowed.
			int MajorVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
			int Sp2010BuildMin = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Build;

			if (debugConn)
			{
				dmp += "<li>SP Version=" + MajorVersion + "|Build=" + Sp2010BuildMin;
				dmp = dmp + "<li>Connection value received=" + HttpUtility.HtmlEncode(myConnField);
			}

			// A missing User-Agent header becomes an empty string so the Contains check below
			// cannot fail on null.
			string UA = (System.Web.HttpContext.Current.Request.UserAgent ?? "").ToLower();
			if (debugConn) dmp = dmp + "<li>UserAgent=" + HttpUtility.HtmlEncode(UA);
			// Below major version 15, any browser whose agent string lacks "chrome/" is forced
			// into the legacy script mode.
			if (MajorVersion<15 && !UA.Contains("chrome/")){ // 2010 (Service Pack 1:14.0.6029.1000)
				fadingSlideshow = false;
			}

			string licenseMessage = "";
			// 0 means no valid license or evaluation, 4 means licensed or still inside the
			// evaluation window. Only 0 adds the evaluation notices.
			int LicenseState = 0;
			// Key lookup order: the LicenseKey property, the "AESS" and "AEWB" app settings, a
			// License.txt file under the Features folder, and finally the "lk" query parameter in
			// tile mode. Each later source is tried only while the key is still empty.
			string aess = _LicenseKey;
            if (String.IsNullOrEmpty(aess))
            {
                aess = System.Configuration.ConfigurationSettings.AppSettings["AESS"];
            }
            if (String.IsNullOrEmpty(aess))
            {
                aess = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];
            }
			string layoutsPath = System.Web.HttpContext.Current.Server.MapPath("~\\_layouts");
			// The mapped path contains the "\14" hive folder, which is rewritten to "\15" or "\16"
			// to match the running major version.
			if (MajorVersion==15) layoutsPath = layoutsPath.Replace("\\14","\\15");
			else if (MajorVersion == 16) layoutsPath = layoutsPath.Replace("\\14", "\\16");
            if (String.IsNullOrEmpty(aess))
            {
                try
                {
                    // Drops the last path segment and looks for the license file under Features
                    // beside it. Any failure, such as a missing file, is swallowed and the key
                    // stays empty.
                    int lastSlashPos = layoutsPath.LastIndexOf("\\");
                    string path = layoutsPath.Substring(0, lastSlashPos) + "\\Features\\ZenveLin\\License.txt";
                    if (debugConn) dmp += "<li>Feature Path=" + path;
                    StreamReader objReader = new StreamReader(path);
                    aess = objReader.ReadToEnd();
                    objReader.Close();
                }
                catch { }
            }

			if (String.IsNullOrEmpty(aess) && isTile)
			{
			    aess = System.Web.HttpContext.Current.Request.QueryString["lk"];
			}
			if(String.IsNullOrEmpty(aess)){
				if(!isTile){
					// The day count is measured from the stamped install date. An unstamped
					// MinValue yields a huge count, so that case shows the expired message.
					TimeSpan installDate = DateTime.Now - _InstallDate;
					if (installDate.Days > 30) {
						licenseMessage = "30 day Evaluation period has expired on "+_InstallDate+"!";
					}
					else{
						// Example: stamped 10 days ago gives "20 days left" and a licensed state
						// for this render.
						LicenseState = 4;
						licenseInfo = "30 day Evaluation period: " + (30-installDate.Days) + " days left";
					}
                }
			}
			else{
				try{
					// The message starts as "Invalid License Key" and is cleared only when every
					// check below passes. Any format mismatch leaves that message and state 0.
					licenseInfo = "";
					licenseMessage = "Invalid License Key";
					// Hyphen-separated fields are checked by prefix, and the later numeric fields
					// are parsed. A short key or a non-numeric field throws and is reported as
					// "License Key Error".
					string[] o = aess.Split('-');
                    if ((o[0] == "AESS" && o[1] == "2") || (o[0] == "AEWB")) {
						{
							int rundate1 = int.Parse(o[2]);
							int rundate2 = int.Parse(o[3]);
							int rundate3 = int.Parse(o[4]);
							if (MajorVersion == 16 && Sp2010BuildMin > 10000 && rundate2 < 28130 && rundate3 != 11) // sp2019/2016
							{
								licenseMessage = "No valid SP 2019 License Key";
							}
							else if (MajorVersion == 16 && rundate2 < 27254 && rundate3 != 11) // sp2019/2016
							{
								licenseMessage = "No valid SP 2016 License Key";
							}
							else
							{
								// A checksum derived from two numeric fields must equal a further
								// field. Then the days elapsed since a fixed base date must not
								// exceed one field, or the key counts as expired.
								int licenseValue = (rundate1 + rundate2) % 99;
								if (licenseValue == int.Parse(o[5]))
								{
									DateTime basedate = new DateTime(1951, 10, 17);
									TimeSpan rundatediff = DateTime.Now - basedate;
									int rundate = rundatediff.Days;
									if (rundate <= rundate2)
									{
										licenseMessage = "";
										LicenseState = 4;
										if (rundate3 == 11) licenseMessage = "Evaluation copy:" + (rundate2-rundate) + " days left";
									}
									else{
										licenseMessage = "Trial License has expired!";
									}
								}
							}
						}
					}
				}
				catch{
					licenseMessage = "<br>License Key Error";
				}
			}
			// Unlicensed, non-tile renders get an evaluation notice appended after any earlier
			// license message.
			if(LicenseState==0 && !isTile){
				licenseMessage = licenseMessage + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5785'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2025 <a href='http://www.vendor.example'>SAMPLE VENDOR INC</a>)";
			}
			SPSite oSite = null;
			SPWeb site = null;
			bool customSite = false;
			string sSite = _SiteName;
			// The "site" query parameter overrides the SiteName property.
			if (System.Web.HttpContext.Current.Request.QueryString["site"] != null) sSite = System.Web.HttpContext.Current.Request.QueryString["site"];

			try
			{
				if (!String.IsNullOrEmpty(sSite))
				{
					if (sSite.StartsWith("http")) {
						// Only a web opened from a new SPSite by URL needs the SPSite itself
						// disposed at the end, which this flag records.
						customSite = true;
						//! SPSite will cache. In any case we clean up in the end.
						oSite = new SPSite(sSite);
						site = oSite.OpenWeb();
					} else {
						oSite = SPContext.Current.Site;
						site = oSite.OpenWeb(sSite);
					}
				}
				else
				{
					// The context web is owned by SharePoint. It is left undisposed, because the
					// disposal at the end runs only when a site name was given.
					site = SPContext.Current.Web;
				}
				if (debugConn)dmp = dmp + "<li>Web URL=" + site.Url;
				string lName = _ListName;
				// The "list" query parameter overrides the ListName property.
				if (System.Web.HttpContext.Current.Request.QueryString["list"] != null) lName = System.Web.HttpContext.Current.Request.QueryString["list"];
                if (!String.IsNullOrEmpty(lName))
                {
                    SPList sList = null;
                    SPListItemCollection items = null;
                    int entry = 0;
                    int iSpeed = _Speed;
                    // A non-numeric "speed" value throws outside the inner try, so the outer catch
                    // reports "Site not found".
                    if (System.Web.HttpContext.Current.Request.QueryString["speed"] != null) iSpeed = int.Parse(System.Web.HttpContext.Current.Request.QueryString["speed"]);
                    bool Caption = _ShowCaption;
                    // The "caption" and "showpager" parameters can only switch these features on,
                    // never off.
                    if (System.Web.HttpContext.Current.Request.QueryString["caption"] == "1") Caption = true;
                    bool Pager = _SlideNumbers;
                    if (System.Web.HttpContext.Current.Request.QueryString["showpager"] == "1") Pager = true;
                    string sPics = "";
                    string sWidths = "";
                    string sHeights = "";
                    string sUrls = "";
                    string sCaptions = "";
                    string sAlts = "";
                    string sRun = "";

                    // Parallel lists indexed by slide position. Every collected item adds one
                    // entry to each, except CapArr, which fills only when captions are on, so the
                    // shuffle must swap them with the same indices.
                    ArrayList PicArr = new ArrayList();
                    ArrayList XArr = new ArrayList();
                    ArrayList YArr = new ArrayList();
                    ArrayList UrlArr = new ArrayList();
                    ArrayList CapArr = new ArrayList();
                    ArrayList AltArr = new ArrayList();

                    try
                    {
                        string sFolder = "";
                        // With a connection value, "Pics/{filter}" becomes "Pics/<value>". Without
                        // one the "/{filter}" segment is removed, giving "Pics".
                        if (!String.IsNullOrEmpty(myConnField)) {
							// override filter option in Listname
							lName = lName.Replace("{filter}", myConnField);  
						} else {
							// remove filter option in Listname
							lName = lName.Replace("/{filter}", ""); 
						}
						//----------------------------------
						if(lName.StartsWith("{")){
							// Example: "{album}" is replaced by the value of the "album" query
							// parameter when that parameter is present; otherwise the literal text
							// stays and the list lookup fails.
							string attr = lName.Substring(1).Replace("}","");
							if (System.Web.HttpContext.Current.Request.QueryString[attr] != null) {
								lName = System.Web.HttpContext.Current.Request.QueryString[attr];
							}
						}
						string sQListName = lName;
						// Example: "Pictures|PicLib" reads from the list "Pictures", while
						// "PicLib" is used only as the path segment of the legacy slideshow link.
						if (lName.Contains("|")) { // override ListName
							int pos = lName.IndexOf("|");
							sQListName = lName.Substring(pos + 1);
							lName = lName.Substring(0, pos);
						    if (debugConn) dmp += "<li>ListName=" + HttpUtility.HtmlEncode(lName) + ";" + HttpUtility.HtmlEncode(sQListName);
						}
						bool explicitView = false;
						// The first path segment is always the list title; a second one, if any,
						// names a folder.
						string[] sNames = lName.Split('/');
						if (sQListName == lName){
							sQListName = sNames[0];
                        }
						// Looks the list up by title. A missing list throws into the catch that
						// reports "Sharepoint List not found!".
						sList = site.Lists[sNames[0]];
						// The default view GUID is used by the slideshow link unless an explicit
						// view replaces it below.
						Guid id = sList.DefaultView.ID;
						String strDefaultView = id.ToString();
						if (debugConn)dmp = dmp + "<li>List GUID=" + sList.ID;
						if (debugConn)dmp = dmp + "<li>Default View GUID=" + strDefaultView;
						string bCaption = "";
						string viewName = _ViewName;
						if (System.Web.HttpContext.Current.Request.QueryString["view"] != null) viewName = System.Web.HttpContext.Current.Request.QueryString["view"];
						// A view by name is applied only when no folder segment is present. The
						// folder branch applies the view itself.
						if (!String.IsNullOrEmpty(viewName) && !lName.Contains("/"))
						{
							try{
								// "{param}" syntax works here as for list names, reading the view
								// name from the query string.
								if (viewName.StartsWith("{")){
									string attr = viewName.Substring(1).Replace("}","");
									if (System.Web.HttpContext.Current.Request.QueryString[attr] != null) {
										viewName = System.Web.HttpContext.Current.Request.QueryString[attr];
									}
								}
								explicitView = true;
								SPView v = sList.Views[viewName];
								id = v.ID;
								strDefaultView = id.ToString();
								if (debugConn)dmp = dmp + "<li>View=" + HttpUtility.HtmlEncode(viewName) + "|View GUID=" + strDefaultView;
								items = sList.GetItems(v);
							}
							catch{
								// An unknown view stops this render early, after disposing what
								// was opened. lit, header, footer and license text are not written
								// in that case.
								writer.Write("Sharepoint View not found: " + HttpUtility.HtmlEncode(viewName));
								if (!String.IsNullOrEmpty(sSite))
								{
									if (customSite) oSite.Dispose();
									site.Dispose();
								}
								return;
							}
						}
						else if(lName.Contains("/")) {
							try
							{
								if (debugConn) dmp = dmp + "<li>Folder=" + HttpUtility.HtmlEncode(lName);
								SPFolder f = null;
                                // Only the second segment is used, so deeper nested folder paths
                                // are not followed.
                                string subfolder = sNames[1];
                                int folderIndex = 0;
                                bool isFolder = false;
                                // Folder names are matched case-insensitively. The position in the
                                // folder collection is then used to fetch the same folder as an
                                // SPFolder.
                                foreach(SPListItem item in sList.Folders){
									if (debugConn) dmp = dmp + "<br>searching Folder:" + item.Name;
                                    if (item.Name.ToLower() == subfolder.ToLower())
									{
										isFolder = true;
										break;
									}
									folderIndex++;
								}
								if (isFolder)
								{
									f = sList.Folders[folderIndex].Folder;
								}

								// When a view name is also set, the query keeps that view's filter
								// and fields but is scoped to the folder.
								SPQuery q = null;
								if(!String.IsNullOrEmpty(viewName)){
									SPView v = sList.Views[viewName];
									q = new SPQuery(v);
									explicitView = true;
								} else {
									q = new SPQuery();
								}
								q.Folder = f;
								if (debugConn) dmp = dmp + "<li>List=" + sNames[0];
								items = sList.GetItems(q);
								// When no folder matched, f is null and the query above ran
								// unscoped. This line then throws, so the error text is written
								// and rendering continues with the items already fetched.
								sFolder = f.ServerRelativeUrl;
								if (debugConn) dmp = dmp + "<li>Folder URL=" + sFolder;
							}
							catch (Exception ex)
							{
								writer.Write("Folder " + HttpUtility.HtmlEncode(lName) + ":" + ex.Message + "<br>");
								if (debugConn) dmp = dmp + "<li>" + ex.StackTrace;
							}
						}
						else
						{
							// Neither view nor folder: all list items are used.
							items = sList.Items;
						}
						
                        // Picture libraries may expose the size columns under either internal
                        // name. The "0"-suffixed pair is preferred when both exist.
                        bool bWidthValue = sList.Fields.ContainsField("ImageWidth");
						bool bWidthValue0 = sList.Fields.ContainsField("ImageWidth0");
						if (!bWidthValue && !bWidthValue0) writer.Write("<br>'Picture Width' column not found!<br>");
                        bool bHeightValue = sList.Fields.ContainsField("ImageHeight");
						bool bHeightValue0 = sList.Fields.ContainsField("ImageHeight0");
						if (!bHeightValue && !bHeightValue0) writer.Write("<br>'Picture Height' column not found!<br>");
						bool bTitleField = sList.Fields.ContainsField("Title");
						bool bDescField = sList.Fields.ContainsField(descField);
						bool bAltField = sList.Fields.ContainsField(altField);
						foreach (SPListItem item in items)
						{
							try
							{
								// Skips .db and .swf files and folder items, so entry can end up
								// smaller than items.Count.
								if (!item.Name.EndsWith(".db") && !item.Name.EndsWith(".swf") && item.Folder == null) //filter document view thumbnails and additional stuff
								{
									if (debugConn) dmp = dmp + "<li>Item=" + item.Name;

									// 100x100 stays the size when no size columns can be read. The
									// fading mode never reads sizes, since it shows pictures as
									// CSS backgrounds.
									int thisWidth = 100;
									int thisHeight = 100;

									if (!fadingSlideshow)
									{
										try
										{
											if (bWidthValue0 && bHeightValue0)
											{
												// The field is found by internal name and then read
												// through its display title. An empty value makes
												// int.Parse throw into the catch below.
												foreach (SPField f in sList.Fields)
												{
													if (f.InternalName == "ImageWidth0")
													{
														if (debugConn) dmp = dmp + "<li>ImageWidth0=";
														string v = "";
													    if (item[f.Title] != null) v = item[f.Title].ToString();
														if (debugConn) writer.Write(HttpUtility.HtmlEncode(v));
														thisWidth = int.Parse(v);
													}
													if (f.InternalName == "ImageHeight0")
													{
														if (debugConn) dmp = dmp + "<li>ImageHeight0=";
														string v = "";
													    if (item[f.Title] != null) v = item[f.Title].ToString();
														if (debugConn) writer.Write(HttpUtility.HtmlEncode(v));
														thisHeight = int.Parse(v);
													}
												}
											}
											else if (bWidthValue)
											{
												if (bHeightValue)
												{
													if (debugConn) dmp = dmp + "<br>using ImageWidth and ImageHeight";
													// A direct cast, so a null or non-integer value
													// throws into the same catch.
													thisWidth = (int)item["ImageWidth"];
													thisHeight = (int)item["ImageHeight"];
												}
											}
										}
										catch
										{
											writer.Write("<li>" + item.Name + ":'Picture Height' and/or 'Picture Width' empty!");
											if (explicitView) writer.Write("<br>Please add the 'Picture Height' and/or 'Picture Width' columns to your list view.<br>");
										}

									    // Keeps the aspect ratio with integer math. Example:
									    // 640x480 with width cap 320 and height cap 200 becomes
									    // 320x240, then 266x200.
									    if (thisWidth > _FrameWidth)
									    {
									        thisHeight = thisHeight*_FrameWidth/thisWidth;
									        thisWidth = _FrameWidth;
									    }
									    if (thisHeight > thisImageHeight)
									    {
									        thisWidth = thisWidth*thisImageHeight/thisHeight;
									        thisHeight = thisImageHeight;
									    }
								    }

									string sUrl = "";
									try
									{
                                        // FileRef holds the server-relative file URL used as the
                                        // picture source.
                                        sUrl = item["FileRef"].ToString();
									}
									catch (Exception ex)
									{
										writer.Write("FileRef Field not found: " + ex.Message + "<br>");
									}

									if (_UsePreviews)
									{
										// Example: "/lib/a/photo.png" becomes
										// "/lib/a/_w/photo_png.jpg". A URL without "/" or "."
										// throws and the item is reported as an invalid picture
										// file.
										int p = sUrl.LastIndexOf("/");
										string s1 = sUrl.Substring(0, p);
										string s2 = sUrl.Substring(p);
										p = s2.LastIndexOf(".");
										sUrl = s1 + "/_w" + s2.Substring(0, p) + "_" + s2.Substring(p + 1) + ".jpg";
									}

									// Only the first collected item builds the static frame, image
									// tag and caption shell. Later items only feed the arrays.
									if (entry == 0)
									{
										if (!fadingSlideshow && _CenterImage){
											lit += "<div style='width:100%; text-align:center'><center>";
										}
										bool capRight = (Caption && _CaptionLayout == captionlayouts.right);
										bool capTop = (_CaptionLayout == captionlayouts.top);
										if (String.IsNullOrEmpty(frameStyle))frameStyle = "margin-top:2px; text-align:left";
										// The framing div is skipped when frameStyle is "none" or
										// the Responsive option is on.
										if (!fadingSlideshow && frameStyle != "none" && !Responsive)
										{
											lit += "<div class=AESSframe style='width:" + _FrameWidth + "px;" + frameStyle + "'>";
									    }
										if (!fadingSlideshow){
											if (capRight)
											{
												lit += "<table style='width:" + _FrameWidth + "px' border=0><tr><td valign=top>";
											}
										}

										string animate = "";
										if (iSpeed > 0)
										{
											// "??" is a placeholder that the legacy branch later
											// replaces with the suffix. Hovering pauses the timer
											// and leaving restarts it.
											animate = " onmouseover='clearTimeout(timer??);' onmouseout='timer??=setTimeout(\"runSlideShow??()\", " + iSpeed + ")'";
										}
										string style = "";
										if (Responsive) { 
											style = "max-width:100%;height:auto;";
										}
										if (!String.IsNullOrEmpty(_FrameCSS)){
											style += _FrameCSS;
										}
										if (!String.IsNullOrEmpty(style)){
											style = " style='" + style + "'";
										}
										// The image is named "slideshow"+suffix so the legacy
										// script can reach it through document.images.
										string img = "<img class=AESSimage" + animate + style + " src='" + sUrl + "' name='slideshow" + suffix + "' width=" + thisWidth + " height=" + thisHeight + " border=0>";
										if (!capTop && !fadingSlideshow)
										{
											lit += img;
										}

										string captionCSS = "";
										if (!String.IsNullOrEmpty(_CaptionCSS))captionCSS = _CaptionCSS;
										// Tile mode centers captions and makes their background
										// transparent, after the configured CSS.
										if (isTile) captionCSS = captionCSS + ";text-align:center;background-color:transparent";

										if (!fadingSlideshow)
										{
											if (capRight)
											{
												lit += "</td><td valign=top>";
											}
										}
										if (Caption)
										{
											// Example: fading mode, bottom layout, width 320 gives
											// "width:320px;box-sizing:border-box;". A right-side
											// caption in fading mode gets "height:100%;" instead.
											string width = _FrameWidth + "px";
											if (capRight || isTile) width = "100%;";

											if (Responsive) width = thisWidth + "px;max-width:100%;";

											width = "width:" + width;
											if (capRight)
											{
												if (fadingSlideshow)
												{
													width = "height:100%;";
												}
											}
											if (fadingSlideshow && !capRight)
											{
												if (_FrameWidth == 0 || isTile)
												{
													width = "width:100%;box-sizing:border-box;";
												}
												else
												{
													width = width + ";box-sizing:border-box;";
												}
											}
											// The caption div is left open here. Legacy mode
											// closes it right away, and fading mode closes it when
											// bCaption is placed.
											bCaption = "<div class=AESScaption id='AESSCaption" + suffix + "' style='" + width + captionCSS + "'>";
											if (!fadingSlideshow)
											{
												lit += bCaption;
												// The "[caption]" placeholder is filled with the
												// first caption below only when speed is 0, because
												// no script will update it then.
												if (iSpeed == 0)lit += "[caption]";
												lit += "</div>";
											}
										}
										if (!fadingSlideshow && capRight)
										{
											lit += "</td></tr></table>";
										}
										else if (capTop && !fadingSlideshow)
										{
											lit += img;
										}

										if (!fadingSlideshow && frameStyle != "none" && !Responsive)
										{
											lit += "</div>";
										}
										if (!fadingSlideshow && _CenterImage)
										{
											lit += "</center></div>";
										}
									}
									// Single quotes are escaped because legacy mode embeds this
									// URL in single-quoted JavaScript literals.
									PicArr.Add(sUrl.Replace("'", "\\'"));
									XArr.Add(thisWidth.ToString());
									YArr.Add(thisHeight.ToString());

									string sLink = "";
									String sAlt = "";
									try
									{
									    if (sList.Fields.ContainsField("URL"))
									    {
									        if (item["URL"] != null)
									        {
									            try
									            {
									                if (item["URL"] != null)
									                {
									                    sLink = item["URL"].ToString();
									                    int x = sLink.IndexOf(",");
									                    if (x >= 0)
									                    {
									                        sAlt = sLink.Substring(x + 1).Replace("'", "");
									                        sLink = sLink.Substring(0, x);
									                    }
									                    sLink = sLink.Replace("'", "%27");
									                    // Control characters and spaces are stripped before
									                    // checking. Any scheme other than http, https, ftp,
									                    // file, mailto or news, such as "javascript:",
									                    // blanks the link, while relative links pass.
									                    if (Regex.IsMatch(Regex.Replace(sLink, "[\\x00-\\x20]", ""), "^(?!(https?|ftp|file|mailto|news):)[a-z][a-z0-9+.-]*:", RegexOptions.IgnoreCase)) sLink = ""; // no script links
									                }
									            }
									            catch (Exception ex)
									            {
									                if (debugConn) dmp = dmp + "<li>URL column error" + ex.Message;
									            }
									        }
									    }
									}
									catch (Exception ex)
									{
										lit += "URL column is missing<br>";
										if (debugConn) lit = lit + ex.Message + "<br>";
									}
									// Every slide gets a link entry, empty when none, so UrlArr
									// stays aligned with PicArr.
									UrlArr.Add(sLink);

									String sCaption = "";
									try
									{
										// The title becomes the caption heading and also the alt
										// text unless the URL column already supplied one.
										if (bTitleField && item.Title != null)
										{
											if (String.IsNullOrEmpty(sAlt)) sAlt = item.Title;
											sCaption = "<span class=AESScaptiontitle>" + HttpUtility.HtmlEncode(item.Title) + "</span><br>";
											sAlt = sAlt.Replace("'", "");
										}
									}
									catch
									{
										if (debugConn) dmp = dmp + "<li>'Title' Field not found!";
									}
									try
									{
										// A value in the alt column replaces both earlier alt
										// sources.
										if (bAltField && item[altField] != null)
										{
											sAlt = item[altField].ToString();
											sAlt = sAlt.Replace("'", "");
										}
									}
									catch
									{
										if (debugConn) dmp = dmp + "<li>'" + altField + "' Field not found!";
									}
									AltArr.Add(sAlt);

									if (Caption)
									{
										if (bDescField)
										{
											try
											{
												if (item[descField] != null)
												{
													sCaption = sCaption + HttpUtility.HtmlEncode(item[descField].ToString());
												}
											}
											catch
                                            {
                                                lit += "<br>Description column missing";
                                            }
                                        }
                                        // Line breaks become <br>. The &#39; produced by
                                        // HtmlEncode for apostrophes becomes &rsquo;, so single
                                        // quotes do not appear in the caption text.
                                        sCaption = sCaption.Replace("\r\n", "<br>");
                                        sCaption = sCaption.Replace("\r", "<br>");
                                        sCaption = sCaption.Replace("\n", "<br>");
                                        sCaption = sCaption.Replace("&#39;", "&rsquo;");
										if (Pager)
										{
											// The "[slide]" and "[count]" placeholders are filled
											// once the final slide count is known.
											sCaption = sCaption + "<p class=AESSslidenumber>[slide] of [count]</p>";
										}
										CapArr.Add(sCaption);
										if (entry == 0 && iSpeed == 0)
										{
											lit = lit.Replace("[caption]", sCaption);
										}
										if (entry == 0)
										{
											if (fadingSlideshow)
											{
												// In fading mode the first caption is placed
												// directly inside the caption div, so it shows
												// before the script first changes it.
												bCaption = bCaption + sCaption;
											}
										}
									}
									
									// Counts only slides actually collected; it sizes the pager
									// text, the shuffle and the script loops.
									entry = entry + 1;
								}
							}
							catch (Exception ex)
							{
								// A failing item adds a message and is not counted, and rendering
								// moves on to the next item.
								lit = lit + HttpUtility.HtmlEncode(lName) + " contains invalid picture file: " + ex.Message + "<br>";
							}
						}
						if (Caption)
						{
							if (Pager)
							{
                                extraStyles = " .AESSslidenumber {text-align:center;margin-bottom:0 !important} " + extraStyles;
								// Example: with 5 slides the first caption shows "1 of 5", and
								// CapArr[2] becomes "3 of 5".
								bCaption = bCaption.Replace("[slide]", "1").Replace("[count]", entry.ToString());
								for (int i = 0; i < entry; i++)
								{
									CapArr[i] = CapArr[i].ToString().Replace("[slide]", (i + 1).ToString()).Replace("[count]", entry.ToString());
								}
							}
						}
						if (_Shuffle && items.Count > 1)
						{
							if (debugConn) dmp = dmp + "<li>Shuffling=" + entry;
							Random random = new Random(System.DateTime.Now.Millisecond);
							string temp = "";
							// Position ri is swapped with a random index from ri to entry-1, only
							// for the first half of positions. Example: with 5 slides, positions
							// 0, 1 and 2 are swapped. Every parallel list uses the same index
							// pair.
							for (int ri = 0; ri <= entry / 2; ri++)
							{
								int m = random.Next(entry - ri); // 0 .. (entry-ri) -1
                                m = m + ri;

								if (debugConn) dmp = dmp + "<li>" + ri + ":" + PicArr[ri];

								temp = (string)PicArr[ri];
								PicArr[ri] = PicArr[m];
								PicArr[m] = temp;

								temp = (string)XArr[ri];
								XArr[ri] = XArr[m];
								XArr[m] = temp;

								temp = (string)YArr[ri];
								YArr[ri] = YArr[m];
								YArr[m] = temp;

								temp = (string)UrlArr[ri];
								UrlArr[ri] = UrlArr[m];
								UrlArr[m] = temp;

								if (Caption)
								{
									temp = (string)CapArr[ri];
									CapArr[ri] = CapArr[m];
									CapArr[m] = temp;
								}

								temp = (string)AltArr[ri];
								AltArr[ri] = AltArr[m];
								AltArr[m] = temp;
							}
						}
						// Nothing is emitted for an empty list or a speed of 0 or below.
						if (items.Count > 0 && iSpeed > 0){
							if (fadingSlideshow){
								if (_CenterImage)
								{
									lit += "<div style='margin:0 auto;width:50%'>";
								}
								bool capRight = (Caption && _CaptionLayout == captionlayouts.right);
								if (Caption && _CaptionLayout == captionlayouts.top)
								{
									// For a top caption, bCaption and its closing tag come before
									// the slide list.
									lit = lit + bCaption + "</div>";
								}
								else if (capRight)
								{
									lit = lit + "<table border=0 cellspacing=0 cellpadding=0><tr><td valign=top style='width:" + _FrameWidth + "px'>";
								}
								lit = lit + "<ul id='slides" + suffix + "'>";
								// Hovering a slide stops the interval and leaving it restarts the
								// interval with the same speed.
								string hover = " onmouseover='clearInterval(timer" + suffix + ");' onmouseout='timer" + suffix + "=setInterval(nextSlide" + suffix + "," + iSpeed + ")'";
								for (int si = 0; si < entry; si++)
								{
									string onclick = "";
									string cursor = "";
									string slideUrl = (string)UrlArr[si];
									// Click handling priority: in a frame (SPFx) a new window;
									// otherwise the LinkTarget property opens the preview dialog;
									// otherwise the "newtab" option opens a new window; otherwise
									// the page navigates in place.
									if (!String.IsNullOrEmpty(slideUrl))
									{
										cursor = "cursor:pointer;";
										if (isSPFx)
										{
											onclick = " onclick=\"window.open('" + SPHttpUtility.EcmaScriptStringLiteralEncode(slideUrl) + "','_blank')\"";
										}
										else if (_LinkTarget)
										{
											onclick = " onclick=\"SP.UI.ModalDialog.showModalDialog({url:'/_layouts/15/ZenveLin/AEPreview.aspx?url=" + HttpUtility.UrlEncode(slideUrl) + "', title:'Details'})\"";
										}
										else if (linkTarget)
										{
											onclick = " onclick=\"window.open('" + SPHttpUtility.EcmaScriptStringLiteralEncode(slideUrl) + "','_blank')\"";
										}
										else
										{
											onclick = " onclick=\"window.location.href='" + SPHttpUtility.EcmaScriptStringLiteralEncode(slideUrl) + "'\"";
										}
									}
									// The inline display:none is overridden by the class rule's
									// display:block !important. Each slide is shown or hidden by
									// its opacity, which the "showing" class sets.
									lit = lit + "<li class='slide" + suffix + "'" + hover + " title='" + AltArr[si] + "'" + onclick + " style='" + cursor + "display:none;background-image:url(\"" + HttpUtility.HtmlAttributeEncode((string)PicArr[si]) + "\")'></li>";
									if (Caption)
									{
										// "Cap??" becomes the suffixed array name when the
										// script's placeholders are replaced.
										sCaptions = sCaptions + "Cap??[" + si.ToString() + "] = '" + SPHttpUtility.EcmaScriptStringLiteralEncode((string)CapArr[si]) + "'\n";
									}
								}
								lit += "</ul>";
								if (Caption && _CaptionLayout == captionlayouts.bottom)
								{
									lit = lit + bCaption + "</div>";
								}
								else if (capRight)
								{
									// The right-hand caption cell takes the slide container height
									// so caption and image line up.
									lit = lit + "</td><td valign=top style='height:" + thisImageHeight + "px'>" + bCaption + "</div></td></tr></table>";
								}
								if (_CenterImage)
								{
									lit += "</div>";
								}
								string slideWidth = _FrameWidth + "px";
								// Zero width or tile mode makes slides fill the available width.
								if (_FrameWidth == 0 || isTile) slideWidth = "100%";
								// Slides are stacked absolutely inside a container of the chosen
								// height, and the showing slide fades in over two seconds.
								// FrameCSS is appended last so it can override these rules.
								sRun = "#slides" + suffix + " {position:relative;height:" + thisImageHeight + "px;padding:0px;margin:0px;list-style-type:none}";
								sRun = sRun + " .slide" + suffix + " {background-size:" + imagesStyle + " !important;background-position:center !important;background-repeat:no-repeat !important;background:#ccc;position:absolute;left:0px;top:0px;width:" + slideWidth + ";height:100%;display:block !important;"
																   +"opacity:0;z-index:1;text-align:center;-webkit-transition:opacity 2s;-moz-transition:opacity 2s;-o-transition:opacity 2s;transition:opacity 2s;"+_FrameCSS+"}";
								sRun = sRun + " .showing {opacity:1;z-index:2}";
								sRun += " .AESScaptiontitle {font-size:14px}";
								sRun += " .AESScaption {font-size:12px}";
								// Prepended to any pager styles. The combined style block is
								// written after the content at the very end.
								extraStyles = sRun + extraStyles;
								sRun = "<script type=\"text/javascript\">\n";
                                sRun = sRun + "var Cap?? = new Array();\n";
                                sRun = sRun + sCaptions;
								// The first slide is shown at once and every interval moves on
								// modulo the slide count, so a single slide stays showing.
								sRun = sRun + @"var slides?? = document.querySelectorAll('#slides?? .slide??');
                                        var currentSlide?? = 0;
                                        slides??[0].className = 'slide?? showing';
                                        var timer?? = setInterval(nextSlide??,[speed]);
                                        function nextSlide??(){
                                            slides??[currentSlide??].className = 'slide??';
                                            currentSlide?? = (currentSlide?? + 1)%slides??.length;
                                            slides??[currentSlide??].className = 'slide?? showing';";
								if (Caption)
								{
									// An empty caption clears the caption div so the previous
									// slide's text does not remain.
									sRun +="  if (Cap??[currentSlide??]!='') {\n";
									sRun +="    document.getElementById('AESSCaption??').innerHTML = Cap??[currentSlide??];\n";
									sRun +="  }\n";
									sRun +="  else {\n";
									sRun +="    document.getElementById('AESSCaption??').innerHTML = '';\n";
									sRun +="  }\n";
								}
								sRun += " }";
								sRun += "</script>";
								// Replaces every placeholder in the script with the suffix, then
								// inserts the speed in milliseconds.
								sRun = sRun.Replace("??",suffix);
								lit = lit + sRun.Replace("[speed]", iSpeed.ToString());
							}
							else{
								if (debugConn) dmp += "<li>loading arrays";
								for (int ri = 0; ri < entry; ri++)
								{
									// Each array element becomes one JavaScript assignment line,
									// indexed from 0 in the shuffled order.
									sPics = sPics + "Pic"+suffix+"[" + ri.ToString() + "] = '" + PicArr[ri] + "'\n";
									sWidths = sWidths + "x"+suffix+"[" + ri.ToString() + "] = " + XArr[ri] + "\n";
									sHeights = sHeights + "y"+suffix+"[" + ri.ToString() + "] = " + YArr[ri] + "\n";
									sUrls = sUrls + "Url"+suffix+"[" + ri.ToString() + "] = '" + SPHttpUtility.EcmaScriptStringLiteralEncode((string)UrlArr[ri]) + "'\n";
									if (Caption)
									{
										sCaptions = sCaptions + "Cap"+suffix+"[" + ri.ToString() + "] = '" + SPHttpUtility.EcmaScriptStringLiteralEncode((string)CapArr[ri]) + "'\n";
									}
									sAlts = sAlts + "Alt"+suffix+"[" + ri.ToString() + "] = '" + SPHttpUtility.EcmaScriptStringLiteralEncode((string)AltArr[ri]) + "'\n";
								}
								lit = lit + "<script type=\"text/javascript\">\n";
								// aeNetscape being true skips the blendTrans filter calls. IE10
								// (detected through conditional compilation) and IE11 are forced
								// onto that path as well.
								lit = lit + "  var aeNetscape = (navigator.appName==\"Netscape\");\n";
								lit = lit + "  //if (navigator.userAgent.toLowerCase().indexOf('chrome') > -1) aeNetscape = false;\n";
								lit = lit + "  var userAgent = navigator.userAgent.toLowerCase();\n";
								lit = lit + "  var aeIE9 = userAgent.indexOf('msie 9.') > -1;\n";
								lit = lit + "  var aeIE11 = (userAgent.indexOf('trident/7') > -1) || (userAgent.indexOf('trident/8') > -1);\n";
								lit = lit + "  var aeIE10 = (Function('/*@cc_on return /^10/.test(@_jscript_version) @*/')());\n";
								if (trace) lit = lit + "alert(aeIE10);\n";
								if (trace) lit = lit + "alert(aeIE11);\n";
								lit = lit + "  if (aeIE10 || aeIE11) aeNetscape = true;\n";
								// The "AEnetscape=1" query parameter forces the path without
								// filter calls.
								if (System.Web.HttpContext.Current.Request.QueryString["AEnetscape"] == "1")
								{
									lit = lit + "  aeNetscape = true;\n";
								}
								lit = lit + "  var slideShowSpeed?? = " + iSpeed + ";\n";
								lit = lit + "  var Pic"+suffix+" = new Array();\n";
								lit = lit + "  " + sPics;
								lit = lit + "  var x"+suffix+" = new Array();\n";
								lit = lit + "  " + sWidths;
								lit = lit + "  var y"+suffix+" = new Array();\n";
								lit = lit + "  " + sHeights;
								lit = lit + "  var Url"+suffix+" = new Array();\n";
								lit = lit + "  " + sUrls;
								lit = lit + "  var Cap"+suffix+" = new Array();\n";
								lit = lit + "  " + sCaptions;
								lit = lit + "  var Alt"+suffix+" = new Array();\n";
								lit = lit + "  " + sAlts;
								lit = lit + "  var timer"+suffix+";\n";
								lit = lit + "  var picUrl"+suffix+";\n";
								lit = lit + "  var j"+suffix+" = 0;\n";
								lit = lit + "  var p"+suffix+" = Pic"+suffix+".length;\n";
								lit = lit + "  var preLoad"+suffix+" = new Array();\n";
								// Preloads every picture so later swaps take their source from
								// cached images.
								lit = lit + "  for (i = 0; i < p"+suffix+"; i++) {\n";
								lit = lit + "    preLoad"+suffix+"[i] = new Image();\n";
								lit = lit + "    preLoad"+suffix+"[i].src = Pic"+suffix+"[i];\n";
								lit = lit + "  }\n";
								lit = lit + "  function setPicURL"+suffix+"() {\n";
								if (_LinkTarget)
								{
                                    // With dialogs allowed on version 14 or later, PDF links open
                                    // in a maximized dialog and other links in a details dialog.
                                    // Otherwise the link opens in a new window.
                                    if (MajorVersion >= 14 && useDialogs)
                                    {
                                        lit = lit + "    if (picUrl"+suffix+".toLowerCase().indexOf('.pdf')>0) {\n";
                                        lit = lit + "      SP.UI.ModalDialog.showModalDialog({url:picUrl"+suffix+",title:'PDF',showMaximized:true,width:100,height:100});\n";
                                        lit = lit + "    }\n";
                                        lit = lit + "    else {\n";
                                        lit = lit + "      function openDialog(){SP.UI.ModalDialog.showModalDialog({url:picUrl"+suffix+", title:'Details'})}openDialog();";
                                        lit = lit + "    }\n";
                                    }
                                    else
                                    {
                                        lit = lit + "    window.open(picUrl"+suffix+")\n";
                                    }
                                }
								else
								{
									lit = lit + "    window.location.href = picUrl"+suffix+"\n";
								}
								lit = lit + "  }\n";
								// Each call shows slide j (source, size, link, title, alt,
								// caption), then advances j and wraps it to 0 after the last
								// slide.
								lit = lit + "  function runSlideShow"+suffix+"() {\n";
								lit = lit + "  if (!aeNetscape) {\n";
								lit = lit + "    document.images.slideshow"+suffix+".style.filter='blendTrans(duration="+transition+")';\n";
								lit = lit + "    document.images.slideshow"+suffix+".filters.blendTrans.Apply();\n";
								lit = lit + "  }\n";
								lit = lit + "  document.images.slideshow"+suffix+".src = preLoad"+suffix+"[j"+suffix+"].src;\n";
								lit = lit + "  document.images.slideshow"+suffix+".width = x"+suffix+"[j"+suffix+"];\n";
								lit = lit + "  document.images.slideshow"+suffix+".height = y"+suffix+"[j"+suffix+"];\n";
								lit = lit + "  if (Url"+suffix+"[j"+suffix+"]!=\"\") {\n";
								lit = lit + "    picUrl"+suffix+" = Url"+suffix+"[j"+suffix+"];\n";
								lit = lit + "    document.images.slideshow"+suffix+".onclick = setPicURL"+suffix+";\n";
								lit = lit + "    document.images.slideshow"+suffix+".style.cursor = 'pointer';\n";
								lit = lit + "  }\n";
								lit = lit + "  else {\n";
								lit = lit + "    document.images.slideshow"+suffix+".onclick = \"\";\n";
								lit = lit + "  }\n";
								lit = lit + "  document.images.slideshow"+suffix+".title = Alt"+suffix+"[j"+suffix+"];\n";
								lit = lit + "  document.images.slideshow"+suffix+".alt = Alt"+suffix+"[j"+suffix+"];\n";
								if (Caption)
								{
									lit = lit + "  if (Cap"+suffix+"[j"+suffix+"]!=\"\") {\n";
									lit = lit + "    document.getElementById('AESSCaption" + suffix + "').innerHTML = Cap" + suffix + "[j" + suffix + "];\n";
									lit = lit + "  }\n";
									lit = lit + "  else {\n";
									lit = lit + "    document.getElementById('AESSCaption"+suffix+"').innerHTML = '';\n";
									lit = lit + "  }\n";
								}
								lit = lit + "  if (!aeNetscape) {\n";
								lit = lit + "    document.images.slideshow"+suffix+".filters.blendTrans.Play();\n";
								lit = lit + "  }\n";
								lit = lit + "  j"+suffix+" = j"+suffix+" + 1;\n";
								lit = lit + "  if (j"+suffix+" > (p"+suffix+" - 1)) j"+suffix+" = 0;\n";
								// Only more than one slide reschedules the function. A single
								// slide is shown once and stays.
								if (entry > 1)
								{
									lit = lit + "  timer?? = setTimeout('runSlideShow??()', slideShowSpeed??);\n";
								}
								lit = lit + "  }\n";
								// Started immediately, so the first slide appears without waiting
								// for the timer.
								lit = lit + "  runSlideShow??();\n";
								lit = lit + "</script>\n";
								lit = lit.Replace("??", suffix);
							}
							if (_SlideshowLink)
							{
								string stmpl = "";
								// Below version 15 the link targets the list's slideshow page,
								// limited to the folder when one was used. Otherwise it targets a
								// layouts page with the list ID and the chosen or default view ID.
								if (MajorVersion < 15)
								{
									stmpl = site.Url + "/" + sQListName + "/Forms/SlidShow.aspx?ViewStyle=slideshow";
									if (sFolder != "")
									{
										stmpl = stmpl + "&RootFolder=" + sFolder;
									}
								}
								else
								{
									stmpl = site.Url + "/_layouts/ZenveLin/AESlideshow.aspx?IsDlg=1&list=" + sList.ID + "&view=";
									if (explicitView)
										stmpl = stmpl + strDefaultView;
                                    else
										stmpl = stmpl + sList.DefaultView.ID;
								}
								string sStyle = "";
								if (_CenterImage)
								{
									sStyle = ";text-align:center";
								}
								lit = lit + "<table width=100% cellpadding=0 cellspacing=0 border=0>";
                                lit = lit + "<tr><td class='ms-addnew' style='padding-bottom:3px;padding-top:3px" + sStyle + "'>";
                                lit = lit + "<img src='/_layouts/images/rect.gif' alt=''>&nbsp;";
								if (MajorVersion < 15)
								{
									lit = lit + "<a class='ms-SPLink' href='javascript:' onClick=\"javascript:window.open('" + SPHttpUtility.EcmaScriptStringLiteralEncode(stmpl) + "','slideshow','toolbar=0,location=0,directories=0,status=0,menubar=0,scrollbars=0,resizable=0,width=890,height=669,top=20,left=20')\">";
								}
								else
								{
									// Version 15 or later opens the slideshow page in a modal
									// dialog instead of a fixed-size popup window.
									lit = lit + "<a class='ms-SPLink' onclick=\"javascript:function openDialog(){SP.UI.ModalDialog.showModalDialog({url:'" + stmpl + "', title:'Slideshow'})}openDialog();\" href='#'>";
								}
								lit = lit + startLink + "</a></td></tr></table>";
							}
						}
                    }
                    catch{
						// Any error while processing the list, including a missing list, ends up
						// here and adds the message after whatever lit already holds.
						lit = lit + HttpUtility.HtmlEncode(lName) + ": Sharepoint List not found!";
					}
                }
				else{
					// Replaces lit rather than appending, which drops any message OnPreRender left
					// in it.
					lit = "No Sharepoint List defined!";
				}
				// Disposes only what this method opened. With a URL site both the SPSite and its
				// web are disposed; with a relative name only the web is.
				if (!String.IsNullOrEmpty(sSite))
				{
					if(customSite)
					{
						oSite.Dispose();
					}
					site.Dispose();
				}
			}
			catch{
					// A failure resolving the site replaces all collected output with this
					// message.
					lit = "<br>Site not found:"+ HttpUtility.HtmlEncode(sSite);
			}
			if (MajorVersion>=15){
				lit += "<script type=\"text/javascript\">\n";
				// Asks SharePoint's on-demand loader for the dialog script so the showModalDialog
				// calls in click handlers are available.
				lit += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
				lit += "</script>\n";
			}
			// Header and footer option values are written as raw HTML around the slideshow.
			writer.Write(pageHeader+lit+pageFooter);
			if (licenseMessage != "")
			{
				writer.Write("<br>" + licenseMessage);
			}
			if(extraStyles != "")
			{
				writer.Write("<style>" + extraStyles + "</style>");
			}
			if (isSPFx) {
			    string ParentWin = System.Web.HttpContext.Current.Request.QueryString["ifr"];
			    string js = "<script type=\"text/javascript\">\n";
			    // When hosted in a frame, the parent element "AEIF_"+ifr gets this part's scroll
			    // height once the page has loaded.
			    js = js+"window.onload=function() {window.parent.document.getElementById('AEIF_"+SPHttpUtility.EcmaScriptStringLiteralEncode(ParentWin)+"').height=document.getElementById('"+this.ClientID+"').scrollHeight};\n";
			    js = js+"</script>\n";
				writer.Write(js);
	        }
	        // Tile views without a license get a boxed evaluation notice after the slideshow.
	        if (isTile && LicenseState == 0)
	        {
                writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5739' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2025 <a href='http://www.vendor.example' target=_blank>SAMPLE VENDOR INC</a></div>");
	        }
			// The debug list is written last so it includes every entry gathered during the
			// render.
			if (debugConn) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp + "</ul>");
		}
	}
}
