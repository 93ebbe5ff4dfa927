// Stand-in for SharePoint's server object model (assembly Microsoft.SharePoint), which can't be had here:
// only the types and members that the web part calls. It reads one site's content per request from the
// running web application's App_Data/SharePoint.xml:
// <site buildVersion=".." timeZone="TimeZoneInfo id"><web url=""><list title=".."><field name=".."/>
// <view name=".." field=".." value=".."/><item Field="value"/></list></web></site>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration {
    public class SPFarm {
        public static SPFarm Local { get { return new SPFarm(); } }
        public Version BuildVersion { get { return new Version((string)SPContext.Current.Site.Xml.Attribute("buildVersion")); } }
    }
}

namespace Microsoft.SharePoint {
    public class SPContext {
        public static SPContext Current {
            get {
                var context = HttpContext.Current.Items["SPContext"] as SPContext;
                if (context == null) HttpContext.Current.Items["SPContext"] = context = new SPContext();
                return context;
            }
        }
        private SPContext() {
            Site = new SPSite(XElement.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "SharePoint.xml")));
        }
        public SPSite Site { get; private set; }
        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public class SPSite {
        internal readonly XElement Xml;
        internal SPSite(XElement xml) { Xml = xml; }
        public SPWeb RootWeb { get { return OpenWeb(""); } }
        /// <summary>
        /// Unlike SharePoint, whose OpenWeb returns a web with Exists false for a missing URL, this
        /// stub throws FileNotFoundException at once; leading and trailing slashes are trimmed
        /// before matching the url attribute.
        /// </summary>
        public SPWeb OpenWeb(string url) {
            var web = Xml.Elements("web").FirstOrDefault(w => (string)w.Attribute("url") == url.Trim('/'));
            if (web == null) throw new FileNotFoundException("There is no Web named \"" + url + "\".");
            return new SPWeb(this, web);
        }
    }

    public class SPWeb {
        private readonly SPSite site;
        private readonly XElement xml;
        internal SPWeb(SPSite site, XElement xml) { this.site = site; this.xml = xml; }
        public SPListCollection Lists { get { return new SPListCollection(xml); } }
        public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(site); } }
    }

    public class SPRegionalSettings {
        private readonly SPSite site;
        internal SPRegionalSettings(SPSite site) { this.site = site; }
        public SPTimeZone TimeZone { get { return new SPTimeZone(TimeZoneInfo.FindSystemTimeZoneById((string)site.Xml.Attribute("timeZone"))); } }
    }

    public class SPTimeZone {
        private readonly TimeZoneInfo zone;
        internal SPTimeZone(TimeZoneInfo zone) { this.zone = zone; }
        public DateTime UTCToLocalTime(DateTime date) {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), zone);
        }
    }

    public class SPListCollection {
        private readonly XElement web;
        internal SPListCollection(XElement web) { this.web = web; }
        public SPList this[string title] {
            get {
                var list = web.Elements("list").FirstOrDefault(l => (string)l.Attribute("title") == title);
                if (list == null) throw new ArgumentException("List '" + title + "' does not exist.");
                return new SPList(list);
            }
        }
    }

    public class SPList {
        private readonly XElement xml;
        internal SPList(XElement xml) { this.xml = xml; }
        public SPFieldCollection Fields { get { return new SPFieldCollection(xml); } }
        public SPListItemCollection Items { get { return GetItems(null); } }
        public SPViewCollection Views { get { return new SPViewCollection(xml); } }
        /// <summary>
        /// A view here keeps only items whose one attribute equals the view's value, unlike
        /// SharePoint, where GetItems runs the view's CAML query; a null view returns every item.
        /// </summary>
        public SPListItemCollection GetItems(SPView view) {
            var items = xml.Elements("item");
            if (view != null) items = items.Where(i => (string)i.Attribute(view.Field) == view.Value);
            return new SPListItemCollection(items.Select(i => new SPListItem(this, i)).ToList());
        }
    }

    public class SPFieldCollection {
        private readonly XElement list;
        internal SPFieldCollection(XElement list) { this.list = list; }
        public bool ContainsField(string name) {
            return list.Elements("field").Any(f => (string)f.Attribute("name") == name);
        }
    }

    public class SPViewCollection {
        private readonly XElement list;
        internal SPViewCollection(XElement list) { this.list = list; }
        public SPView this[string name] {
            get {
                var view = list.Elements("view").FirstOrDefault(v => (string)v.Attribute("name") == name);
                if (view == null) throw new ArgumentException("View '" + name + "' does not exist.");
                return new SPView((string)view.Attribute("field"), (string)view.Attribute("value"));
            }
        }
    }

    public class SPView {
        internal readonly string Field, Value;
        internal SPView(string field, string value) { Field = field; Value = value; }
    }

    public class SPListItemCollection {
        private readonly List<SPListItem> items;
        internal SPListItemCollection(List<SPListItem> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
    }

    public class SPListItem {
        private readonly SPList list;
        private readonly XElement xml;
        internal SPListItem(SPList list, XElement xml) { this.list = list; this.xml = xml; }
        public object this[string fieldName] {
            get {
                if (!list.Fields.ContainsField(fieldName)) throw new ArgumentException("Column '" + fieldName + "' does not exist.");
                var value = (string)xml.Attribute(fieldName);
                return String.IsNullOrEmpty(value) ? null : value;
            }
        }
    }
}
