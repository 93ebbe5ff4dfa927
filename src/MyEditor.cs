/*
 * Draws an editor pane that shows fixed product, version and details text, plus the shared
 * RandomQuote.licenseInfo text when that is not empty. It edits no settings, so its sync and apply
 * steps change nothing.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;

namespace RandomQuoteWebpart {
	public class MyEditor : System.Web.UI.WebControls.WebParts.EditorPart {
		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.Write("FW Random Quotes Web Part<br>&copy; 2024 <a href='http://www.fabrikam.example/sharepoint' title='Fabrikam Works Sharepoint Homepage'>FABRIKAM WORKS</a>");
			writer.Write("<br><span style='color:gray'>Version 2.0.13</span>");
			writer.Write("&nbsp;<a href='http://www.fabrikam.example/apps/page.asp?Q=5735' target=_blank>(Details..)</a>");
			if (RandomQuote.licenseInfo != "")
			{
				writer.Write("<br/><font color=green>" + RandomQuote.licenseInfo + "</font>");
			}
		}

		/// <summary>
		/// Left empty because the pane has no fields to fill from the web part.
		/// </summary>
		public override void SyncChanges()
		{
		}
		public override bool ApplyChanges()
		{
			// Reports success although no value is written back.
			return true;
		}
	}

}
