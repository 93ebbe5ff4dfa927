// Example host: does the part of SharePoint's web front end for a web part page, as Debian's xsp4 does
// not start under this Mono. Usage: WebPartHost.exe <site folder> <page> [query]; prints the page's HTML.
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace WebPartHost {
    public class Program : MarshalByRefObject {
        static void Main(string[] args) {
            var host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", Path.GetFullPath(args[0]));
            Console.Write(host.Render(args[1], args.Length > 2 ? args[2] : ""));
        }

        public string Render(string page, string query) {
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
            return output.ToString();
        }
    }

    /// <summary>
    /// Base of a web part page. Mono's WebPart can't write its own outer tag (its Direction throws), so
    /// the page writes it, has the part write its contents, then renders the part's editor parts as the
    /// tool pane does.
    /// </summary>
    public class WebPartPage : Page {
        protected override void Render(HtmlTextWriter writer) {
            foreach (Control control in Controls) {
                var part = control as WebPart;
                if (part == null) { control.RenderControl(writer); continue; }
                writer.Write("<div id=\"" + part.ClientID + "\" class=\"" + part.CssClass + "\">");
                typeof(WebPart).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { writer });
                writer.Write("</div>");
                // Mono's WebPart lacks CreateEditorParts, so it is called on the part's own type.
                var editors = (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null);
                foreach (EditorPart editor in editors) editor.RenderControl(writer);
            }
        }
    }
}
