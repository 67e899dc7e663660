/*
 * Checks each job of the web part end to end. Each test asks the shared example site for a page
 * whose query sets the web part's properties, then looks for fixed markup, script or slide names
 * in the answer. The pages draw on a Pictures library of five pictures with a Holiday folder of
 * two and a Tall view, a team web with a Photos list, and a Documents list. Identifiers end in
 * Aess plus a number that changes, which is why several checks use regular expressions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SlideshowWebpart.Tests
{
    /// <summary>One test for each job the web part offers, through the example page.</summary>
    [Collection("example")]
    public class JobTests
    {
        private readonly ExampleHost host;

        public JobTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public void SlideshowOfAPictureLibrary()
        {
            // Options packs several settings as name=value pairs joined by |; here it asks for
            // cover rendering and a header and footer around the slides.
            string html = host.Page("ListName=Pictures&Speed=3000&FrameWidth=500&FrameHeight=150&FrameCSS=border:1px solid"
                + "&CenterImage=true&Options=render=cover|header=<h3>Top</h3>|footer=<i>End</i>");
            // The library's slides include the two from its Holiday folder.
            Assert.Equal("red.png,green.png,blue.png,yellow.png,orange.png", ExampleHost.Slides(html));
            Assert.Matches("setInterval\\(nextSlideAess\\d+,3000\\)", html);
            Assert.Matches("#slidesAess\\d+ \\{position:relative;height:150px", html);
            Assert.Contains("width:500px;height:100%", html);
            Assert.Contains("background-size:cover", html);
            Assert.Contains("transition:opacity 2s;border:1px solid}", html);
            Assert.Contains("<div id=\"Slideshow1\"><h3>Top</h3><div style='margin:0 auto;width:50%'><ul", html);
            Assert.Contains("</ul></div><script", html);
            Assert.Contains("<i>End</i>", html);
            Assert.Contains("height:120px", host.Page("ListName=Pictures&ih=120"));
        }

        [Fact]
        public void Captions()
        {
            string html = host.Page("ListName=Pictures/Holiday&ShowCaption=true&SlideNumbers=true&CaptionCSS=color:navy");
            Assert.Matches("<div class=AESScaption id='AESSCaptionAess\\d+' style='width:320px;box-sizing:border-box;color:navy'>"
                + "<span class=AESScaptiontitle>Beach</span><br>Yellow sand<p class=AESSslidenumber>1 of 2</p></div>", html);
            // Only the first caption is in the markup; the others sit in the CapAess script array,
            // read here after Script has undone its escapes.
            Assert.Matches("CapAess\\d+\\[1\\] = '<span class=AESScaptiontitle>Sunset</span><br>An orange sky<p class=AESSslidenumber>2 of 2</p>'", ExampleHost.Script(html));
            Assert.Contains("title='Beach'", html);
            Assert.DoesNotContain("<div class=AESScaption", host.Page("ListName=Pictures/Holiday"));
            // Index 2 is the library's third slide, Blue. Once its script escapes are read, its
            // caption keeps HTML entities for the apostrophe and angle brackets, and the
            // backslashes of its UNC path come through.
            string blue = Regex.Match(host.Page("ListName=Pictures&ShowCaption=true"), "CapAess\\d+\\[2\\] = '([^']*)'").Groups[1].Value;
            Assert.Equal("<span class=AESScaptiontitle>Blue</span><br>A wide blue picture of Tom&rsquo;s &lt;sky&gt; from \\\\server\\photos", ExampleHost.Script(blue));
        }

        [Fact]
        public void ClassicImageSlideshow()
        {
            string html = host.Page("ListName=Pictures&UsePreviews=true&Options=version=1|transition=5|framestyle=border:1px");
            // version=1 gives the classic img slideshow. With UsePreviews the src is the _w
            // preview, named after the picture with its dot turned into an underscore and .jpg
            // added, so red.png gives red_png.jpg.
            Assert.Matches("<div class=AESSframe style='width:320px;border:1px'><img class=AESSimage onmouseover='clearTimeout\\(timerAess\\d+\\);'"
                + "[^>]* src='/Pictures/_w/red_png.jpg' name='slideshowAess\\d+' width=266 height=200 border=0></div>", html);
            Assert.Equal("red_png.jpg,green_png.jpg,blue_png.jpg,yellow_png.jpg,orange_png.jpg", ExampleHost.Slides(html));
            Assert.Contains("blendTrans(duration=5)", html);
            Assert.DoesNotContain("<ul id='slides", html);
        }

        [Fact]
        public void ChoosingThePictures()
        {
            // A folder after the list name narrows the slides to that folder, ViewName picks a
            // view of the list, and SiteName opens the team web below the root.
            Assert.Equal("yellow.png,orange.png", ExampleHost.Slides(host.Page("ListName=Pictures/Holiday")));
            Assert.Equal("green.png", ExampleHost.Slides(host.Page("ListName=Pictures&ViewName=Tall")));
            string photos = host.Page("SiteName=team&ListName=Photos");
            Assert.Equal("purple.png,Kim's office.png", ExampleHost.Slides(photos));
            // The apostrophe in the file name is both script- and HTML-escaped inside the CSS url.
            Assert.Contains("background-image:url(\"/team/Photos/Kim\\&#39;s office.png\")", photos);
        }

        [Fact]
        public void RandomOrder()
        {
            HashSet<string> orders = new HashSet<string>();
            // Tries up to twenty shuffled pages and stops once two orders differ. Each page must
            // hold the same five names, so the test fails if every page gave the same order.
            for (int i = 0; i < 20 && orders.Count < 2; i++)
            {
                string slides = ExampleHost.Slides(host.Page("ListName=Pictures&Shuffle=true"));
                Assert.Equal("blue.png,green.png,orange.png,red.png,yellow.png", string.Join(",", slides.Split(',').OrderBy(name => name)));
                orders.Add(slides);
            }
            Assert.Equal(2, orders.Count);
        }

        [Fact]
        public void Links()
        {
            string html = host.Page("ListName=Pictures&SlideshowLink=true");
            // A slide's link opens AEPreview.aspx in a dialog, passing the target page as a
            // percent-encoded url parameter.
            Assert.Contains("title=' Holiday slideshow' onclick=\"SP.UI.ModalDialog.showModalDialog({url:'/_layouts/15/ZenveLin/AEPreview.aspx"
                + "?url=%2fDefault.aspx%3fListName%3dPictures%2fHoliday%26ShowCaption%3dtrue', title:'Details'})\" style='cursor:pointer;", html);
            Assert.Contains("title='Green' style='display:none;", html);
            // The slideshow link carries the list ID and the default view ID as 36-character
            // GUIDs, which the SPList stub derives from hashes of their URLs.
            Assert.Matches("showModalDialog\\(\\{url:'http://127.0.0.1:\\d+/_layouts/ZenveLin/AESlideshow.aspx\\?IsDlg=1&list=[-0-9a-f]{36}&view=[-0-9a-f]{36}', "
                + "title:'Slideshow'\\}\\)[^>]*>View slide show</a>", html);
            string preview = host.Get("/_layouts/15/ZenveLin/AEPreview.aspx?url=/Default.aspx?ListName=Pictures/Holiday");
            Assert.Equal("yellow.png,orange.png", ExampleHost.Slides(preview));
        }

        [Fact]
        public void ToolPane()
        {
            string html = host.Page("ListName=Pictures&ToolPaneView=2");
            // ToolPaneView=2 adds the editor part after the web part's div; the version line shows
            // only there.
            Assert.Matches("</div><div id=\"Slideshow1_editorPart\">[^<]*Web Part<br/>.*<span style='color:gray'>Version 2.0.6</span>", html);
            Assert.DoesNotContain("Version 2.0.6", host.Page("ListName=Pictures"));
        }

        [Fact]
        public void Licence()
        {
            string html = host.Page("ListName=Pictures");
            Assert.Contains("<br>30 day Evaluation period has expired on ", html);
            Assert.Contains("<font color=#cc0000>Evaluation Version</font>", html);
            Assert.Contains("<br>Invalid License Key<br><b><a", host.Page("ListName=Pictures&LicenseKey=AESS-2-1-30000-0-5"));
        }

        [Fact]
        public void Embedding()
        {
            // wp=1 fills its container, adds a grey box below, and leaves out the evaluation
            // notice.
            string tile = host.Page("ListName=Pictures&wp=1");
            Assert.Contains("width:100%;height:100%", tile);
            Assert.Contains("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'>", tile);
            Assert.DoesNotContain("30 day Evaluation", tile);
            // ifr=pane1 makes the page set the parent's AEIF_pane1 iframe to the web part's scroll
            // height.
            Assert.Contains("window.parent.document.getElementById('AEIF_pane1').height=document.getElementById('Slideshow1').scrollHeight",
                host.Page("ListName=Pictures&ifr=pane1"));
            Assert.Contains("<div id=\"Slideshow1\"></div>", host.Page("ListName=Pictures&AEdisabled=1"));
        }

        [Fact]
        public void Trace()
        {
            string html = host.Page("ListName=Pictures&aetrace=1");
            // The version line takes Major 16 and Build 10337 from a farm build such as the SPFarm
            // stub's fallback 16.0.10337.12109.
            Assert.Matches("<ul style='font:8pt Consolas;[^']*'><li>Option =<li>SP Version=16\\|Build=10337.*<li>Web URL=http://127.0.0.1:\\d+<li>List GUID=.*<li>Item=orange.png</ul>", html);
            Assert.DoesNotContain("Consolas", host.Page("ListName=Pictures"));
            // {filter} in ListName is replaced by the filter parameter, and the trace shows the
            // received value HTML-encoded.
            Assert.Contains("<li>Connection value received=Holiday &lt;2019&gt;", host.Page("ListName=Pictures/{filter}&aetrace=1&filter=Holiday <2019>"));
        }

        [Theory]
        [InlineData("", "No Sharepoint List defined!")]
        [InlineData("ListName=Nope", "Nope: Sharepoint List not found!")]
        [InlineData("ListName=Pictures&ViewName=Nope", "Sharepoint View not found: Nope")]
        [InlineData("SiteName=nope&ListName=Pictures", "<br>Site not found:nope")]
        [InlineData("site=http://localhost:1/team&ListName=Photos", "<br>Site not found:http://localhost:1/team")]
        [InlineData("ListName=Pictures/Nope", "Folder Pictures/Nope:")]
        [InlineData("ListName=Documents", "<br>'Picture Width' column not found!<br><br>'Picture Height' column not found!<br>")]
        public void ErrorMessages(string query, string message)
        {
            Assert.Contains(message, host.Page(query));
        }
    }
}
