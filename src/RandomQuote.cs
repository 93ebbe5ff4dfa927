/*
 * Renders one quote as a SharePoint web part, taken from either the first item of an RSS feed or
 * one item of a SharePoint list, with an optional calendar tile, image, quote marks and author
 * line. OnPreRender runs first and sets the disabled flag and a first-run install date, which
 * RenderContents reads later. RenderContents reads the personalized properties and lets many
 * query-string keys override them. It then checks for a license key, which can come from the
 * property, Web.config, a License.txt file in the feature folder or the query string, and
 * otherwise falls back to a 30-day evaluation. After that it builds the HTML into the lit field
 * and writes it, with trace lines from the dmp field shown when tracing is on.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.SharePoint.Administration;

namespace RandomQuoteWebpart {
    /// <summary>
    /// A web part whose public properties are browsable and personalizable, so the values set in
    /// the tool pane persist per web part. All rendering happens in RenderContents, which expects
    /// OnPreRender to have run earlier in the same request.
    /// </summary>
    public class RandomQuote : System.Web.UI.WebControls.WebParts.WebPart {
        /// <summary>
        /// Server-relative URL of another web to read the list from, passed to SPSite.OpenWeb; when
        /// it is empty, the current web is used.
        /// </summary>
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        /// <summary>
        /// Name of the list field that holds the quote text. For RSS feeds it instead names the
        /// item child element whose text becomes the author.
        /// </summary>
        protected string _ListColumn = "Title";
        /// <summary>
        /// When this is not empty, the RSS branch is used and the list settings are ignored.
        /// </summary>
        protected string _FeedURL = "";

        protected string _BGColor = "";
        protected string _CSSstyle = "";
        /// <summary>
        /// This is more than a URL. A leading '&gt;' changes cell order, a value starting with
        /// '&lt;' is raw HTML with {month}/{day} placeholders, and a value starting with "metro"
        /// builds a date tile. A value with no '.' is read as a list column that holds the image.
        /// </summary>
        protected string _ImageURL = "";

        protected bool _HideDate = true;
        /// <summary>
        /// The numeric values 0 to 3 also matter, because the "show" query-string key may give the
        /// period as a number that is cast straight to this enum.
        /// </summary>
        public enum Periods { always, every_Day, every_Week, top_Entry };
        protected Periods _Period = Periods.always;
        /// <summary>
        /// When true, no quote marks are rendered at all, whether as text glyphs or as images.
        /// </summary>
        protected bool _Hide6699 = false;
        protected bool _Center = false;
        /// <summary>
        /// A '|'-separated list of name=value settings that RenderContents parses. The "options"
        /// query-string key replaces it as a whole.
        /// </summary>
        protected string _Options = "";
        protected string _LicenseKey = "";
        /// <summary>
        /// MinValue marks "not stamped yet". OnPreRender replaces it with the current time on first
        /// render, and the 30-day evaluation counts from that moment.
        /// </summary>
        protected DateTime _InstallDate = DateTime.MinValue;


        /// <summary>
        /// Collects the quote HTML during RenderContents and is written out once near the end.
        /// Error paths replace it with a plain message.
        /// </summary>
        private string lit = "";
        /// <summary>
        /// Debug log built as HTML list items. Entries are added even when tracing is off, but the
        /// log is written out only when showTrace is true.
        /// </summary>
        private string dmp = "";
        /// <summary>
        /// Set in OnPreRender and read in RenderContents, so rendering relies on OnPreRender having
        /// run first in the same request.
        /// </summary>
        private bool isDisabled;
        /// <summary>
        /// Set to true for SharePoint major versions above 14. The "tls" option can override it,
        /// and it only takes effect for feed URLs ending in "|ssl".
        /// </summary>
        private bool useTls;

        [WebBrowsable(true), Personalizable, WebDescription("Enter the name of the site"), WebDisplayName("Site Name")]
        public string SiteName { get { return _SiteName; } set { _SiteName = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the name of the list"), WebDisplayName("Random Quote List")]
        public string ListName { get { return _ListName; } set { _ListName = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the name of the List View (optional)"), WebDisplayName("View Name")]
        public string ViewName { get { return _ViewName; } set { _ViewName = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the name of the list column"), WebDisplayName("Random Quote List Column")]
        public string ListColumn { get { return _ListColumn; } set { _ListColumn = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the URL of the desired RSS Feed"), WebDisplayName("RSS Feed URL")]
        public string FeedURL { get { return _FeedURL; } set { _FeedURL = value; } }


        [WebBrowsable(true), Personalizable, WebDescription("Web Part background color"), WebDisplayName("Background Color")]
        public string BGColor { get { return _BGColor; } set { _BGColor = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the CSS style to apply to the quote text"), WebDisplayName("Quote CSS style")]
        public string CSSstyle { get { return _CSSstyle; } set { _CSSstyle = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter the name of the Image URL"), WebDisplayName("Image URL")]
        public string ImageURL { get { return _ImageURL; } set { _ImageURL = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Suppresses the calendar and only shows the random quote"), WebDisplayName("Hide Calendar")]
        public bool HideDate { get { return _HideDate; } set { _HideDate = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("select the update frequency (always = on every page refresh"), WebDisplayName("Show new Quote")]
        public Periods Period { get { return _Period; } set { _Period = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("hide/display the double quotes enclosing the Quote text"), WebDisplayName("Hide Double Quotes")]
        public bool Hide6699 { get { return _Hide6699; } set { _Hide6699 = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Horizontally center the web part in the available space"), WebDisplayName("Center Web Part")]
        public bool Center { get { return _Center; } set { _Center = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter additional web part options as needed"), WebDisplayName("Options")]
        public string Options { get { return _Options; } set { _Options = value; } }

        [WebBrowsable(true), Personalizable, WebDescription("Enter your Product License Key"), WebDisplayName("License Key")]
        public string LicenseKey { get { return _LicenseKey; } set { _LicenseKey = value; } }

        [WebBrowsable(false), Personalizable, WebDisplayName("Install Date")]
        public DateTime InstallDate { get { return _InstallDate; } set { _InstallDate = value; } }

        /// <summary>
        /// Static, so it is shared by every instance of the web part in the application domain, and
        /// each license check overwrites it.
        /// </summary>
        public static string licenseInfo = "";

        /// <summary>
        /// Supplies a single custom editor part. Its ID is derived from the web part ID so that
        /// several web parts on one page do not collide.
        /// </summary>
        public override EditorPartCollection CreateEditorParts() {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            MyEditor ep = new MyEditor(); ep.ID = this.ID + "_editorPart";
            list.Add(ep);
            return new EditorPartCollection(list);
        } //CreateEditorParts

        /// <summary>
        /// Setting AEdisabled=1 in the query string, or ending the title with "/disabled", turns
        /// off both this step and all rendering.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || Title.EndsWith("/disabled"));
            if (isDisabled) return;
            this.CssClass = "AERQ";
            bool editMode = false;
            try {
                // The manager lookup is wrapped in a lambda so that any exception is caught and
                // logged rather than stopping the page. editMode becomes true whenever a manager
                // object is returned.
                var spwpm = ((Func<object>)(() => System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(this.Page)))();
                if (spwpm != null) editMode = true;
            }
            catch (Exception ex) {
                dmp += "<li>Web Part Manager:" + ex.Message;
            }

            //special check to update title
            if (this.Title == "AE Random Quote of the Day") {
                this.Title = "Random Quote of the Day";
                // Marks personalization as changed so that the new title is saved rather than lost
                // after this request.
                if (editMode) SetPersonalizationDirty();
            }

            //install date
            if (InstallDate == DateTime.MinValue) {
                // Stamps the first render time. Without the dirty flag, the value would not
                // persist, and the evaluation period would restart on each request.
                InstallDate = DateTime.Now;
                if (editMode) SetPersonalizationDirty();
            }
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer) {
            if (isDisabled) return;
            // The major build version decides the TLS default, the layouts path (14, 15 or 16),
            // the calendar style and the image folder used for quote glyphs.
            int ver = SPFarm.Local.BuildVersion.Major;
            int build = SPFarm.Local.BuildVersion.Build;
            //attempt to use transport layer security (TLS) for transferring feeds
            if (ver > 14) useTls = true;

            //--------------------------------------------------
            //query string overrides for default settings
            //--------------------------------------------------
            bool showTrace = (HttpContext.Current.Request.QueryString["AETrace"] == "1");
            //date format options bit0=dow above the date
            bool showDow = false;
            //custom style block rendered after the web part
            string customCss = "";
            //show link in quote, specify the link name here (additional query string option 'link' will override)
            string linkName = "";
            // Used as the target attribute of the optional "more" link in the RSS branch. The
            // "target" option can override it.
            string linkTarget = "_blank";


            // The query-string "style" key replaces the configured CSS. In the list branch, this
            // string can also carry "quote:" and "quotesize:" settings that are taken out of it
            // again.
            string authorStyle = _CSSstyle;
            if (HttpContext.Current.Request.QueryString["style"] != null) authorStyle = HttpContext.Current.Request.QueryString["style"];


            //if quotes are hidden apply author style to the following div
            string followingStyle = authorStyle;
            //quotes are displayed by default
            bool displayQuotes = true;
            //new date ----------------------
            if (ver > 14) useTls = true;
            //bgsize switch 0=cover(default) 1=contain 2=stretch
            string bgsize = "cover";
            // When true, a non-breaking space follows the quote text in the list branch.
            bool tailSpace = true;

            string boxHeight = "";
            // Box height in pixels from the "ih" key. It sets the table height and the height of
            // the parent iframe in iframe mode.
            if (HttpContext.Current.Request.QueryString["ih"] != null) boxHeight = HttpContext.Current.Request.QueryString["ih"];


            Periods period = _Period;

            //override settings with query string (for debugging)
            string sp = ""; int pn = 0;
            // "show" accepts either a number, such as show=1 for every_Day, or an enum name. A
            // name not in Periods makes Enum.Parse throw. A number outside 0 to 3 matches no case
            // in the selection switch, so the first item is used.
            if (HttpContext.Current.Request.QueryString["show"] != null) {
                sp = HttpContext.Current.Request.QueryString["show"];
                //try number option first
                if (int.TryParse(sp, out pn)) period = (Periods)pn;
                else period = (Periods)Enum.Parse(typeof(Periods), sp);
            }
            if (showTrace) dmp += "<li>Period=" + period;

            //newer options may be added to the Options property separated by '|'
            //define option value separated by '='
            //some options may be toggled on/off by adding only the option with no value '|opt|'
            string options = _Options;
            if (HttpContext.Current.Request.QueryString["options"] != null) options = HttpContext.Current.Request.QueryString["options"];
            // Example: "more=Read on|quotes=0|trace=1" sets linkName to "Read on", turns off text
            // quotes and turns on the trace. An entry with no '=' gets an empty value, so flags
            // tested against "1" become false. Names are matched without regard to case, but
            // values are compared exactly. An empty Options string gives one empty entry, which
            // matches no case.
            foreach (string option in options.Split('|')) {
                string opt = option; string val = "";
                int eq = opt.IndexOf("=");
                if (eq > 0) { val = opt.Substring(eq + 1); opt = opt.Substring(0, eq); }
                switch (opt.ToLower()) {
                    case "datetile": showDow = (val == "1"); break; //metro style with day of week
                    case "more": linkName = val;  break; //'more' link - name for details page
                    case "target": linkTarget = val; break; //details link target - default '_blank'
                    case "authorstyle": followingStyle = val; break; //custom style for the author
                    case "quotes":
                        displayQuotes = (val == "1");
                        break; //quote style: text quotes or image quotes
                    case "tls": useTls = (val == "1"); break; //forced TLS connection
                    case "space": tailSpace = (val == "1"); break; //hide/show space after each quote
                    case "bgsize": bgsize = val; break; //background image properties
                    case "css": customCss = val; break; //custom style block
                    case "trace": showTrace = (val == "1"); break; //display debug info
                }
                // Runs for every entry, including names that are not known, so the trace shows
                // what was actually parsed.
                dmp += "<li>Option " + opt + "=" + val;
            }

            if (showTrace) dmp += "<li>SP Version=" + ver + "|Build=" + build;

            // Only the presence of the "wp" key counts; its value is ignored. This mode allows a
            // license key from the query string and moves the evaluation notice below the content
            // instead of stopping rendering.
            bool wpmode = (HttpContext.Current.Request.QueryString["wp"] != null);
            //running in iframe mode
            bool iframe = !String.IsNullOrEmpty(Page.Request.QueryString["ifr"]);

            //--------------------------------------------------
            //Adding license check
            //--------------------------------------------------
            string pth = HttpContext.Current.Server.MapPath("~\\_layouts");
            //Sharepoint 2013/2010 ~_layouts points to \\14\\template\\layouts
            if (ver == 15) pth = pth.Replace("\\14", "\\15");
            else if (ver == 16) pth = pth.Replace("\\14", "\\16");
            int pos = pth.LastIndexOf("\\");
            //repackage path to point to '_layouts\Features\AERandomQuoteWebpart'
            pth = pth.Substring(0, pos) + "\\Features\\AERandomQuoteWebpart\\";
            if (showTrace) dmp += "<li>Feature Folder=" + pth;

            //determine license key
            //1) use local Web.config
            //2) try Feature folder 'license.txt'
            //3) try Wp mode Key via querystring
            //4) start 30day evaluation

            string licmsg = ""; int licflag = 0;
            // The key is looked up in order: the LicenseKey property, the AEQD and AEWB app
            // settings, the License.txt file, and then the "lk" query-string key in wp mode. The
            // first value that is not empty wins.
            string lk = _LicenseKey;
            if (String.IsNullOrEmpty(lk)) lk = System.Configuration.ConfigurationSettings.AppSettings["AEQD"];
            if (String.IsNullOrEmpty(lk)) lk = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];

            if (String.IsNullOrEmpty(lk)) {
                //no key in Feature folder 'license.txt'
                try {
                    string fn = pth + "License.txt";
                    if (showTrace) dmp += "<li>LicFile=" + fn;
                    // The whole file content becomes the key. A missing or unreadable file is only
                    // logged, and the lookup moves on to the next source.
                    System.IO.StreamReader reader = new System.IO.StreamReader(fn);
                    lk = reader.ReadToEnd();
                    if (showTrace) dmp += "<br>LicKey=[" + (String.IsNullOrEmpty(lk) ? "" : "****") + "]";
                    reader.Close();
                }
                catch (Exception ex) {
                    if (showTrace) dmp += "<br>License File Read Error:" + ex.Message;
                }
            }
            //WebConfig and File failed, try querystring when in Wp mode
            if (String.IsNullOrEmpty(lk)) {
                if (wpmode) lk = HttpContext.Current.Request.QueryString["lk"];
            }
            //Ok, still nothing, time to give in
            if (String.IsNullOrEmpty(lk)) {
                // In wp mode with no key, no evaluation is started, so licflag stays 0 and the
                // evaluation notice appears below the content.
                if (!wpmode) {

                        // Example: 10 days after the install stamp, licflag becomes 4 and
                        // licenseInfo reads "20 days left". After more than 30 days, licflag stays
                        // 0 and only the expired message and notice are rendered.
                        TimeSpan dd = DateTime.Now - _InstallDate;
                        if (dd.Days > 30) licmsg = "30 day Evaluation period has expired!";
                        else {
                            licflag = 4;
                            licenseInfo = "30 day Evaluation period: " + (30 - dd.Days) + " days left";
                        }

                }
            }
            else {
                //validate key
                try {
                    // The message starts as "Invalid License Key" and is cleared only when every
                    // check passes. A key with fewer than six '-'-separated parts, or with parts
                    // that are not numbers, throws and ends up as "License Key Error".
                    licenseInfo = ""; licmsg = "Invalid License Key";
                    string[] parm = lk.Split('-');
                    // The key must start with "AEQD-2" or "AEWB". The third to fifth parts are
                    // integers, where b is a day limit and t is a type code in which 11 marks an
                    // evaluation key.
                    if ((parm[0] == "AEQD" && parm[1] == "2") || parm[0] == "AEWB") {
                        int s = int.Parse(parm[2]);
                        int b = int.Parse(parm[3]);
                        int t = int.Parse(parm[4]);
                        // On version 16, keys with b below a set threshold are rejected unless t
                        // is 11. The threshold is higher when the farm build is above 10000.
                        if (ver == 16 && build > 10000 && b < 28130 && t != 11) { licmsg = "No valid SP 2019 License Key"; }
                        else if (ver == 16 && b < 27254 && t != 11) { licmsg = "No valid SP 2016 License Key"; }
                        else {
                            // The sixth part must equal (s + b) mod 99. If it does not, the
                            // message stays "Invalid License Key".
                            var chkxy=(s + b) % 99;
                            if (chkxy == int.Parse(parm[5])) {
                                DateTime d00 = new DateTime(1951, 10, 17);
                                TimeSpan dxx = DateTime.Now - d00;
                                int daycnt = dxx.Days;
                                // The key is accepted while the number of days since the fixed
                                // reference date is at most b. For an evaluation key (t == 11),
                                // the remaining days are shown.
                                if (daycnt <= b) {
                                    //licflag 0=no license 1=license ok 4=trial
                                    licmsg = "";
                                    licflag = 4;
                                    if (t == 11) licmsg = "Evaluation copy:" + (b - daycnt) + " days left";
                                }
                                else { licmsg = "Trial License has expired!"; }
                            }
                        }
                    }
                }
                catch { licmsg = "License Key Error"; }
            }

            //failed license check!
            if (licflag == 0 && !wpmode) {
                writer.Write(licmsg + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5735'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2024 <a href='http://www.vendor.example'>EXAMPLE SOFTWARE LTD</a>)");
                return;
            }


            //--------------------------------------------------
            //new date shape
            //--------------------------------------------------
            string datestr = "";
            // UTC is used as is when HideDate is true. Otherwise it is converted to the time zone
            // of the site collection's root web, and that time feeds the calendar and the metro
            // tile.
            DateTime dt1 = DateTime.Now.ToUniversalTime();
            DateTime st = dt1; //default site time if hidedate is true
            if (showTrace) dmp += "<li>Server Time UTC=" + dt1;
            if (!HideDate) {

                    Microsoft.SharePoint.SPTimeZone dts = SPContext.Current.Site.RootWeb.RegionalSettings.TimeZone;
                    st = dts.UTCToLocalTime(dt1);
                    if (showTrace) dmp += "<li>Site Time=" + st;

            }

            if (!HideDate) {
                // The flat blue calendar is used on version 15 and later, or when the "datetile"
                // option is 1. Older versions get a framed calendar whose images come from
                // embedded web resources.
                if (ver >= 15 || showDow) {
                    //FLAT style metro
                    //calendar day date only
                    datestr += "<table class=AERQdate cellpadding=2 cellspacing=0 width=100% border=0 style='background:#0072C6;margin:3px;min-width:55px'><tr height=18>";
                    datestr += "<td class=AERQmonth style='text-align:center;font-family:Segoe UI;font-size:11px;color:white'>&nbsp;" + st.ToString("MMMM") + "&nbsp;</td><td>&nbsp;</td>";
                }
                else {
                    //2010 style calendar
                    datestr += "<table cellpadding=0 cellspacing=0 width=100% border=0 style='min-width:55px'><tr height=18>";
                    datestr += "<td style='width:2px' background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-TL.gif") + "></td>";
                    datestr += "<td background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-T.gif") + " style='font-size:10px; color:white;text-align:center'>&nbsp;" + st.ToString("MMMM") + "&nbsp;</td>";
                    datestr += "<td style='width:2px' background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-TR.gif") + "><img src='" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.nul-s.gif") + "'></td>";
                }
                datestr += "</tr><tr height=37>";
                if (ver >= 15 || showDow) {
                    datestr += "<td class=AERQday align=center style='vertical-align:middle;font-size:24pt;font-family:Segoe UI;color:white'>" + st.Day.ToString() + "</td><td>&nbsp;</td></tr></table>";
                }
                else {
                    datestr += "<td style='width:2px' background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-BL.gif") + "></td>";
                    datestr += "<td background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-B.gif") + " align=center style='vertical-align:middle; font-size:23pt; font-family:arial; font-weight:bold; color:black'>" + st.Day.ToString() + "</td>";
                    datestr += "<td style='width:2px' background=" + Page.ClientScript.GetWebResourceUrl(this.GetType(), "RandomQuoteWebpart.Gif.iphone-BR.gif") + "></td></tr></table>";
                }

            }

            //config images
            string ih = _ImageURL;
            string imgstr = "";
            bool isMetro = false;
            bool isUrl = false;
            string metroStyle = "";
            bool leftImage = false;
            // Example: ">metrobackground-color:red" sets leftImage, builds the tile and appends
            // "background-color:red" to its CSS.
            if (!String.IsNullOrEmpty(ih)) {
                //use '>' to position image left[default]
                //ex: '>file1.gif|>file2.gif|metro!'
                leftImage = ih.StartsWith(">");
                if (leftImage) ih = ih.Substring(1);

                imgstr = ih;
                //list injected html if starts with '<' or generate metro datestr
                if (imgstr.StartsWith("<") || imgstr.ToLower().StartsWith("metro")) {
                    if (imgstr.ToLower().StartsWith("metro")) {
                        isMetro = true;
                        metroStyle = imgstr.Remove(0, 5);
                        imgstr = "<div class=AERQmetro style='font-family:Segoe UI;text-align:center;color:white;width:70px;height:70px;background-color:#18A3DF;" + metroStyle + "'>";
                        imgstr += "<p class=AERQmetromonth style='font-size:10pt;color:white;line-height:25px'>{month}</p><p class=AERQmetroday style='font-size:24pt;color:white;margin-top:-13px'>{day}</p></div>";
                        datestr = "";
                    }
                    imgstr = imgstr.Replace("{month}", st.ToString("MMMM"));
                    imgstr = imgstr.Replace("{day}", st.Day.ToString());
                }
                else {
                    // A value without '.' is not an image path. The list branch reads it as the
                    // name of an item column that holds the image. A value with '.' is wrapped in
                    // an img tag.
                    isUrl = (!imgstr.Contains("."));
                    if (!isUrl) imgstr = "<img src='" + imgstr + "' style='margin-top:0px' border=0>";
                }
            }
            string bgColor = _BGColor;
            if (HttpContext.Current.Request.QueryString["bgc"] != null) bgColor = HttpContext.Current.Request.QueryString["bgc"];
            string stylestr = "";
            string hstr = "";
            if (!String.IsNullOrEmpty(boxHeight)) { hstr = "height:" + boxHeight + "px;"; }
            // A value containing '.' is treated as an image URL, using the "bgsize" option
            // (default cover). Example: "/img/bg.jpg" gives a background image, while "#ffcc00"
            // gives a background color.
            if (!String.IsNullOrEmpty(bgColor)) {
                if (bgColor.Contains(".")) stylestr = " style='width:100%;" + hstr + "background-size:" + bgsize + ";background-image:url(" + bgColor + ")'";
                else stylestr = " style='width:100%;" + hstr + "background-color:" + bgColor + "'";
            }
            // Any feed URL, from the property or the "url" query-string key, selects the RSS
            // branch. Otherwise the list branch runs.
            string urlstr = _FeedURL;
            if (HttpContext.Current.Request.QueryString["url"] != null) urlstr = HttpContext.Current.Request.QueryString["url"];
            //Column "Title" is the default list column for the quote
            string lstcol = _ListColumn;
            if (HttpContext.Current.Request.QueryString["listcolumn"] != null) lstcol = HttpContext.Current.Request.QueryString["listcolumn"];

            //--------------------------------------------------
            //Active RSS Feed
            //--------------------------------------------------
            if (!String.IsNullOrEmpty(urlstr)) {
                if (showTrace) dmp += "<li>loading feed:" + urlstr;
                //handle SSL feeds
                if (urlstr.EndsWith("|ssl")) {
                    urlstr = urlstr.Remove(urlstr.Length - 4);
                    if (showTrace) dmp += "<li>Certificate callback:" + urlstr;

                    //add required provisions for TLS
                    if (useTls) ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The callback accepts a certificate only when no policy errors were reported.
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                }

                System.Xml.XmlDataDocument XmlDoc = new System.Xml.XmlDataDocument();
                try {
                    System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings();
                    // DTDs are ignored and no resolver is set, so the feed cannot pull in external
                    // entities or other resources.
                    xmlSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                    xmlSettings.XmlResolver = null;
                    XmlDoc.XmlResolver = null;
                    using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(urlstr, xmlSettings)) XmlDoc.Load(xmlReader);
                    if (showTrace) dmp += " ..feed loaded";
                    //http://support.microsoft.com/default.aspx/kb/324904/en-us
                    System.Xml.XmlNodeList list = XmlDoc.GetElementsByTagName("item");
                    if (showTrace) dmp += "<br> feed items fetched";
                    string quoteHtml = "";
                    string description = "";
                    foreach (System.Xml.XmlNode node in list) {
                        string quoteAuthor = "";
                        if (node["description"] != null) {
                            description = node["description"].InnerText;
                            // Straight double quotes around the description are trimmed, because
                            // quote marks are added by the markup.
                            string quote = description.Trim().TrimStart('\u0022').TrimEnd('\u0022');
                            // For feed URLs containing this host name, the description holds
                            // "quote - author". Example: "Be yourself - Oscar Wilde" gives the
                            // quote "Be yourself" and the author "Oscar Wilde".
                            if (urlstr.ToLower().Contains("quotesdaddy") && quote.Contains(" - ")) {
                                int qa = quote.IndexOf(" - ");
                                quoteAuthor = quote.Substring(qa + 3);
                                quote = quote.Substring(0, qa);
                            }
                            quoteHtml += quote;
                            if (!String.IsNullOrEmpty(linkName) && node["link"] != null) {
                                // The HTML ellipsis marker is removed so that the "more" link
                                // takes its place.
                                if (quoteHtml.EndsWith("[&#8230;]")) quoteHtml = quoteHtml.Replace("[&#8230;]", "");
                                quoteHtml += " <a class=AERQlink href='" + node["link"].InnerText + "' title='show post..' target=" + linkTarget + ">" + linkName + "</a>";
                            }
                        }


                        //handle Atom feeds where description is actually the headline so we leave PubDate in place
                        string srcName = lstcol;
                        // The element named by ListColumn, or "title" when it is empty, becomes
                        // the author, unless its text is the same as the description.
                        if (String.IsNullOrEmpty(srcName)) srcName = "title";
                        if (showTrace) dmp += "<li>" + srcName + "=" + node[srcName];

                        if (node[srcName] != null) {
                            string checkQuoteAuthor = node[srcName].InnerText;
                            if (checkQuoteAuthor != description) quoteAuthor = checkQuoteAuthor;
                        }



                        // Markup appended to lit for the single feed entry. The outer table holds
                        // the image cell and the quote table, which holds the calendar, the
                        // opening mark, the text and the author row.
                        lit += "<table class=AEQDtable border=0 cellpadding=0 cellspacing=0" + stylestr + "><tr>";
                        //optional image
                        string w = "";
                        if (isMetro) w = " style='" + metroStyle + "'";
                        if (!String.IsNullOrEmpty(ih)) lit += "<td" + w + ">" + imgstr;
                        else lit += "<td>";

                        lit += "</td><td valign=top>";

                        lit += "<table class=AEQDquote border=0" + stylestr + "><tr><td valign=top>";
                        if (!HideDate) lit += datestr;
                        lit += "</td>";
                        // The opening text glyph is drawn whenever quote marks are not hidden. The
                        // closing glyph below is added only when displayQuotes is false.
                        if (!_Hide6699) { lit += "<td width=1 valign=top><div style='height:30pt'><span class=AEQDdoublequote style='color:#777;font:48pt georgia,times new roman'>&ldquo;</span></div></td>"; }
                        string padding = "";
                        if (_Hide6699) padding = "padding-left:5px;padding-right:5px;";
                        lit += "<td valign=top style='font-size:14px;padding-top:10px;padding-right:0px;" + padding + authorStyle + "'>" + quoteHtml + "</td>";
                        if (!_Hide6699 && !displayQuotes) { lit += "<td width=1 valign=bottom rowspan=2><span style='color:#777;font:48pt/1pt georgia,times new roman;vertical-align:bottom;position:relative'>&rdquo;</span></td>"; }
                        lit += "</tr>";

                        // The author cell spans 3 columns when the opening-mark cell exists, and 2
                        // columns when it does not.
                        int nbr = 3; if (_Hide6699) nbr = 2;
                        lit += "<tr><td class=AEQDauthor colspan=" + nbr + " align=right style='padding-bottom:4px;" + followingStyle + "'>";
                        if (!String.IsNullOrEmpty(quoteAuthor)) lit += quoteAuthor + "&nbsp;&nbsp;";
                        lit += "</td></tr></table>";


                        //--------------------------------------------------
                        lit += "</td></tr></table>";



                        //stop loop after the 1st entry
                        break;
                    }
                }
                catch (Exception ex) {
                    // Any failure while loading or parsing the feed replaces the whole quote
                    // markup with the error message.
                    lit = "Unable to load RSS feed: " + ex.Message;
                }
            }
            #region SP List
            //--------------------------------------------------
            //Sharepoint List Option
            //--------------------------------------------------
            else {
                //find the list to use
                string lstnam = _ListName;
                // The "list" query-string key overrides the configured list name.
                if (HttpContext.Current.Request.QueryString["list"] != null) lstnam = HttpContext.Current.Request.QueryString["list"];
                if (String.IsNullOrEmpty(lstnam)) {
                    writer.Write("No List configured! Please specify a Sharepoint List.");
                    return;
                }
                if (String.IsNullOrEmpty(lstcol)) {
                    writer.Write("No List column specified! Please specify the Sharepoint List column containing the quote.");
                    return;
                }

                //do we need to get a foreign web?
                SPSite site = SPContext.Current.Site;
                SPWeb web = null;
                try {
                    if (!String.IsNullOrEmpty(_SiteName)) {
                        // Opens the named web within the current site collection. Failures are
                        // caught by the outer catch and reported as a site that could not be
                        // found.
                        web = site.OpenWeb(_SiteName);
                    }
                    else {
                        web = SPContext.Current.Web;
                    }
                    if (!String.IsNullOrEmpty(lstnam)) {
                        if (showTrace) dmp += "<li>List=" + lstnam;
                        SPList lst = null;
                        try {
                            // The indexer throws when the title does not exist. The message is
                            // written directly and rendering stops.
                            lst = web.Lists[lstnam];
                        }
                        catch {
                            writer.Write("The specified Sharepoint List could not be found: " + lstnam);
                            return;
                        }
                        // This is the whole list by default. A named view replaces it with that
                        // view's items, including the view's filter and sort order.
                        SPListItemCollection items = lst.Items;
                        if (!String.IsNullOrEmpty(_ViewName)) {
                            try {
                                if (showTrace) dmp += "<li>View=" + _ViewName;
                                SPView vue = lst.Views[_ViewName];
                                items = lst.GetItems(vue);
                            }
                            catch {
                                writer.Write("Sharepoint View not found: " + _ViewName);
                                return;
                            }
                        }
                        int nbrItems = items.Count;
                        if (showTrace) dmp += "<li>Nbr. Items=" + nbrItems;
                        if (nbrItems == 0) {
                            writer.Write("The specified Sharepoint List is empty: " + lstnam);
                            return;
                        }
                        // Seeding with the current millisecond gives a different pick on each
                        // render for the "always" period.
                        Random rnd = new Random(DateTime.Now.Millisecond);
                        int idx = 0;
                        // Example: with 7 items, every_Day takes the days since the fixed 1800
                        // date mod 7, so 82000 days gives index 2. every_Week divides days by 7
                        // first, so 700 days gives week 100 and index 2. Both stay the same for
                        // all requests within the same server-local day or week.
                        switch (period) {
                            case Periods.top_Entry: idx = nbrItems - 1; break;
                            case Periods.always: idx = rnd.Next(items.Count); break;
                            case Periods.every_Day:
                                DateTime d00 = new DateTime(1800, 1, 1);
                                TimeSpan ts = DateTime.Today.Subtract(d00);
                                idx = (int)ts.TotalDays % nbrItems;
                                break;
                            case Periods.every_Week:
                                DateTime d01 = new DateTime(1800, 1, 5);
                                TimeSpan ws = DateTime.Today.Subtract(d01);
                                int nw = (int)ws.TotalDays / 7;
                                idx = nw % nbrItems;
                                break;
                        }
                        if (showTrace) dmp += "<li>Item selected=" + idx;

                        // The index is always within 0 to nbrItems - 1, because it is taken mod
                        // the count, from Random.Next, or is the last index.
                        SPListItem itm = items[idx];
                        string w = "";
                        if (isMetro) w = " style='" + metroStyle + "'";
                        // The image and calendar cell. With a metro tile, the tile's CSS is also
                        // applied to the cell.
                        string datestr1 = "<td valign=top" + w + ">";
                        if (!String.IsNullOrEmpty(ih)) {
                            //get image from item column
                            if (isUrl) {
                                //only define image w. metro if default setting
                                if (isUrl && itm[ih] != null) {
                                    string qimage = itm[ih].ToString();
                                    if (showTrace) dmp += "<li>List Image=" + qimage;
                                    int s = qimage.IndexOf("src=");
                                    if (s > 0) {
                                        qimage = qimage.Substring(s + 5);
                                        s = qimage.IndexOf("\"");
                                        if (s > 0) qimage = qimage.Remove(s);
                                    }
                                    else {
                                        //unconfirmed hack for "url,alt" input
                                        s = qimage.IndexOf(",");
                                        if (s >= 0) qimage = qimage.Substring(0, s);
                                    }
                                    if (qimage.EndsWith(".gif") || qimage.EndsWith(".jpg") || qimage.EndsWith(".png")) datestr1 += "<img src='" + qimage + "' style='margin-top:0px' border=0 height=100>";
                                }
                            }
                            else {
                                datestr1 += imgstr;
                            }
                        }
                        // The calendar sits in the same cell, below any image.
                        if (!HideDate) datestr1 += datestr;
                        datestr1 += "</td>";


                        string datestr2 = "";
                        // An opening text glyph is added only when quote marks are shown as text.
                        if (!_Hide6699) {
                            if (displayQuotes) {
                                datestr2 = "<td width=1 valign=top><div style='height:30pt;margin-left:6px'><span class=AEQDdoublequote style='color:#777;font:48pt georgia,times new roman'>&ldquo;</span></div></td>";
                            }
                        }
                        datestr2 += "<td valign=top style='padding:6px'>";

                        try {
                            if (itm[lstcol] != null) {
                                string quote = itm[lstcol].ToString();
                                quote = quote.Trim();
                                // Strips the "string;#" type prefix that some field values carry,
                                // leaving only the text.
                                if (quote.StartsWith("string;#")) quote = quote.Substring(8);

                                //handle styling and extract quote size specification
                                //*** Quote Rendering codes ***
                                string w06 = authorStyle;
                                string w07 = "s";
                                string imgpre = "/_layouts/images/AERandomQuoteWebpart/";
                                if (ver >= 15) imgpre = "/_layouts/15/images/AERandomQuoteWebpart/";
                                // Example: a style of "color:navy;quote:l" keeps "color:navy;" as
                                // the span style and selects quote66l.gif and quote99l.gif. The
                                // default variant is "s".
                                if (w06.Contains("quote:")) {
                                    int q06 = w06.IndexOf("quote:");
                                    w07 = w06.Substring(q06 + 6);
                                    w06 = w06.Substring(0, q06);
                                }
                                // Everything from "quotesize:" onward is removed from the span
                                // style when the rest parses as an integer, such as
                                // "quotesize:18;". If it does not parse, an error is written and
                                // the style is left unchanged.
                                if (w06.Contains("quotesize:")) {
                                    try {
                                        //new variant with font size in quote
                                        int q23 = w06.IndexOf("quotesize:");
                                        string w23 = w06.Substring(q23 + 10);
                                        w23 = w23.Trim(';');
                                        int w24 = int.Parse(w23); //font size
                                        w06 = w06.Substring(0, q23);
                                    }
                                    catch (Exception ex) {
                                        writer.Write("Quotesize Error: " + ex.Message);
                                    }
                                }
                                if (!_Hide6699) {
                                    // When image quote marks are used, literal straight quotes at
                                    // the ends of the text are removed so that the marks are not
                                    // doubled.
                                    if (!displayQuotes) {
                                        if (quote.StartsWith("\"")) quote = quote.TrimStart('\u0022');
                                        if (quote.EndsWith("\"")) quote = quote.TrimEnd('\u0022');
                                        datestr2 += "<img src='" + imgpre + "quote66" + w07 + ".gif' style='vertical-align:base'>";
                                    }
                                }
                                datestr2 += "<span";
                                if (!String.IsNullOrEmpty(w06)) datestr2 += " style='" + w06 + "'";
                                datestr2 += ">" + quote + "</span>";
                                if (tailSpace) datestr2 += "&nbsp;";
                                if (!_Hide6699) {
                                    if (!displayQuotes) {
                                        datestr2 += "<img src='" + imgpre + "quote99" + w07 + ".gif' style='vertical-align:base'>";
                                    }
                                }
                            }
                            string strQAut = "";
                            // Optional QuoteAuthor field. A lookup value such as "3;#Mark Twain"
                            // is reduced to "Mark Twain".
                            if (lst.Fields.ContainsField("QuoteAuthor") && itm["QuoteAuthor"] != null) {
                                strQAut = itm["QuoteAuthor"].ToString();
                                if (strQAut.Contains(";#")) { int p = strQAut.IndexOf(";#"); strQAut = strQAut.Substring(p + 2); }
                            }
                            if (lst.Fields.ContainsField("QuoteYear") && itm["QuoteYear"] != null) {
                                string strQYear = itm["QuoteYear"].ToString();
                                // The year is cut at ';#', then at '.' or ','. Examples:
                                // "1905.00000" becomes "1905" and "1905,0" becomes "1905". With a
                                // year but no author, the line reads ", 1905".
                                if (strQYear.Contains(";#")) { int p = strQYear.IndexOf(";#"); strQYear = strQYear.Substring(p + 2); }
                                if (strQYear.Contains(".")) { int p = strQYear.IndexOf("."); strQYear = strQYear.Substring(0, p); }
                                else if (strQYear.Contains(",")) { int p = strQYear.IndexOf(","); strQYear = strQYear.Substring(0, p); }
                                strQAut = strQAut + ", " + strQYear;
                            }
                            if (strQAut != "") {
                                datestr2 += "<p class=AEQDauthor align=right style='margin-top:4px'>" + strQAut + "</p>";
                            }

                            datestr2 += "</td>";
                        }
                        catch {
                            writer.Write("The specified Sharepoint List column not be found: " + lstcol);
                            return;
                        }
                        lit = "<table class=AEQDquote width=100% cellpadding=0" + stylestr + "><tr>";
                        // With a leading '>' in ImageURL, the quote cell comes before the image
                        // cell. Otherwise the image cell comes first.
                        if (leftImage) lit += datestr2 + datestr1;
                        else lit += datestr1 + datestr2;
                        lit += "</tr></table>";
                    }
                    else {
                        lit = "The specified '" + lstnam + "' Sharepoint list does either not exist or is empty!";
                    }
                }
                catch {
                    // Exceptions not handled by the inner catches, such as a failure in OpenWeb,
                    // end up here and replace the quote markup.
                    lit = "The specified Sharepoint site could not be found: " + _SiteName;
                }

            }
            #endregion
            // Wraps whichever markup lit holds, including error messages.
            if (_Center) lit = "<div style='width:100%; text-align:center'><center>" + lit + "</center></div>";

            writer.Write(lit);
            // Shows evaluation or license messages below the quote when the license check allowed
            // rendering.
            if (licmsg != "") writer.Write("<br>" + licmsg);
            if (!String.IsNullOrEmpty(customCss)) writer.Write("<style>" + customCss + "</style>");
            // In iframe mode, a script resizes the parent iframe after load, using the "ih" height
            // when it is given and this control's scrollHeight otherwise.
            if (iframe) {
                string ifr = HttpContext.Current.Request.QueryString["ifr"];
                string scr = "<script type=\"text/javascript\">\n";
                if (!String.IsNullOrEmpty(boxHeight)) {
                    scr += "window.onload=function() {window.parent.document.getElementById('AEIF_" + ifr + "').height='" + boxHeight + "'};\n";
                }
                else {
                    scr += "window.onload=function() {window.parent.document.getElementById('AEIF_" + ifr + "').height=document.getElementById('" + this.ClientID + "').scrollHeight};\n";
                }
                scr += "</script>\n";
                writer.Write(scr);
            }

            // In wp mode without a license, the content is still shown, followed by the evaluation
            // notice.
            if (wpmode && licflag == 0) {
                writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5735' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2024 <a href='http://www.vendor.example' target=_blank>EXAMPLE SOFTWARE LTD</a></div>");
            }

            //--------------------------------------------------
            //end of code deployment
            if (showTrace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em;clear:both'>" + dmp + "</ul>");
        }//Render
    }//class
}//namespace
