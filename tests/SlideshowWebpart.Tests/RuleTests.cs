/*
 * Checks the single rules behind the jobs, each as a query added to a page of the Pictures library
 * or its Holiday folder. The rules cover where captions go, how classic slides are scaled, which
 * values choose site, list, folder and view, how links open, which licence message a key gives,
 * and the trace and disabled switches.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SlideshowWebpart.Tests
{
    /// <summary>The rules and branches that the jobs rest on.</summary>
    [Collection("example")]
    public class RuleTests
    {
        private readonly ExampleHost host;

        public RuleTests(ExampleHost host)
        {
            this.host = host;
        }

        [Theory]
        [InlineData("ShowCaption=true", "</ul><div class=AESScaption id='AESSCaptionAess\\d+' style='width:320px;box-sizing:border-box;")]
        [InlineData("ShowCaption=true&CaptionLayout=top", "<div class=AESScaption [^>]*><span class=AESScaptiontitle>Beach</span><br>Yellow sand</div><ul id=")]
        [InlineData("ShowCaption=true&CaptionLayout=right", "<table border=0 cellspacing=0 cellpadding=0><tr><td valign=top style='width:320px'><ul id=.*</ul>"
            + "</td><td valign=top style='height:200px'><div class=AESScaption id='AESSCaptionAess\\d+' style='height:100%;")]
        [InlineData("caption=1&showpager=1", "<br>Yellow sand<p class=AESSslidenumber>1 of 2</p></div>")]
        [InlineData("ShowCaption=true&wp=1", "style='width:100%;box-sizing:border-box;background:#eee;[^']*;text-align:center;background-color:transparent'>")]
        [InlineData("ShowCaption=true&Options=alt=Description|description=Title", "title='Yellow sand'.*<span class=AESScaptiontitle>Beach</span><br>Beach</div>")]
        [InlineData("ShowCaption=true&CaptionLayout=right&Options=version=1", "<table style='width:320px' border=0><tr><td valign=top><img [^>]*></td>"
            + "<td valign=top><div class=AESScaption id='AESSCaptionAess\\d+' style='width:100%;[^']*'></div></td></tr></table>")]
        [InlineData("ShowCaption=true&CaptionLayout=top&Options=version=1", "<div class=AESScaption [^>]*></div><img class=AESSimage")]
        public void CaptionLayouts(string query, string pattern)
        {
            Assert.Matches(pattern, host.Page("ListName=Pictures/Holiday&" + query));
        }

        [Fact]
        public void ClassicSlidesAreScaledIntoTheFrame()
        {
            string html = host.Page("ListName=Pictures&Options=version=1");
            // Values reads each slide's width and height from the classic script arrays. Every
            // pair fits within 320 by 200, so the first slide fills the height at 266 wide and the
            // third fills the width at 100 high.
            Assert.Equal("266,100,320,300,200", Values(html, "x"));
            Assert.Equal("200,200,100,200,200", Values(html, "y"));
        }

        private static string Values(string html, string array)
        {
            return string.Join(",", Regex.Matches(html, array + "Aess\\d+\\[\\d\\] = (\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Theory]
        [InlineData("ListName=Pictures&view=Tall", "green.png")]
        [InlineData("ListName=Pictures&ViewName={v}&v=Tall", "green.png")]
        [InlineData("ListName=Pictures/Holiday&ViewName=Tall", "")]
        [InlineData("ListName=Pictures/{filter}&filter=Holiday", "yellow.png,orange.png")]
        [InlineData("ListName=Pictures/{filter}", "red.png,green.png,blue.png,yellow.png,orange.png")]
        [InlineData("ListName={lib}&lib=Pictures/Holiday", "yellow.png,orange.png")]
        [InlineData("ListName=Pictures/Holiday|Holiday pictures", "yellow.png,orange.png")]
        [InlineData("ListName=Documents&list=Pictures/Holiday", "yellow.png,orange.png")]
        [InlineData("site=http://HOST/team&ListName=Photos", "purple.png,Kim's office.png")]
        public void PickingThePictures(string query, string slides)
        {
            Assert.Equal(slides, ExampleHost.Slides(host.Page(query)));
        }

        [Theory]
        [InlineData("LinkTarget=false", "onclick=\"window.open\\('/Default.aspx\\?ListName=Pictures/Holiday&ShowCaption=true','_blank'\\)\"")]
        [InlineData("LinkTarget=false&Options=newtab=0", "onclick=\"window.location.href='/Default.aspx\\?ListName=Pictures/Holiday&ShowCaption=true'\"")]
        [InlineData("ifr=pane1", "onclick=\"window.open\\('/Default.aspx\\?ListName=Pictures/Holiday&ShowCaption=true','_blank'\\)\"")]
        [InlineData("Options=version=1", "function openDialog\\(\\)\\{SP.UI.ModalDialog.showModalDialog\\(\\{url:picUrlAess\\d+, title:'Details'\\}\\)\\}")]
        [InlineData("Options=version=1|dialogpopup=0", "window.open\\(picUrlAess\\d+\\)")]
        [InlineData("Options=version=1&LinkTarget=false", "window.location.href = picUrlAess\\d+")]
        public void LinkModes(string query, string pattern)
        {
            Assert.Matches(pattern, ExampleHost.Script(host.Page("ListName=Pictures&" + query)));
        }

        [Fact]
        public void SlideshowLinkNamesTheChosenView()
        {
            // The link's view ID must change with the chosen view, and the slideshowlink option
            // renames its text.
            string view = "&view=([-0-9a-f]{36})'";
            string all = host.Page("ListName=Pictures&SlideshowLink=true");
            string tall = host.Page("ListName=Pictures&ViewName=Tall&SlideshowLink=true&Options=slideshowlink=Tall ones");
            Assert.NotEqual(Regex.Match(all, view).Groups[1].Value, Regex.Match(tall, view).Groups[1].Value);
            Assert.Contains(">Tall ones</a>", tall);
        }

        [Theory]
        [InlineData("LicenseKey=AESS-2-1-100-0-0", "<br>No valid SP 2019 License Key<br><b>")]
        [InlineData("LicenseKey=AESS-2-1-100-11-5", "<br>Invalid License Key<br><b>")]
        [InlineData("LicenseKey=AESS-3-1-30000-0-5", "<br>Invalid License Key<br><b>")]
        [InlineData("LicenseKey=AEWB-1-1-30000", "<br><br>License Key Error<br><b>")]
        [InlineData("wp=1&lk=AESS-2-1-100-0-0", "<br>No valid SP 2019 License Key<style>")]
        public void LicenceMessages(string query, string message)
        {
            string html = host.Page("ListName=Pictures&" + query);
            Assert.Contains(message, html);
            Assert.Contains("Evaluation Version", html);
        }

        [Fact]
        public void TitleEndingInDisabledShowsNothing()
        {
            // A Title ending in /disabled renders an empty div.
            Assert.Contains("<div id=\"Slideshow1\"></div>", host.Page("ListName=Pictures&Title=Slides/disabled"));
        }

        [Theory]
        [InlineData("Options=trace=1", "<li>SP Version=16|Build=10337")]
        [InlineData("Options=version=1|trace=2", "alert(aeIE10);")]
        public void TraceOptions(string query, string text)
        {
            Assert.Contains(text, host.Page("ListName=Pictures&" + query));
        }
    }
}
