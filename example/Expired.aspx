<%@ Page Language="C#" Inherits="WebPartHost.WebPartPage, WebPartHost" %>
<%@ Register TagPrefix="rq" Namespace="RandomQuoteWebpart" Assembly="RandomQuoteWebpart" %>
<%-- Mono's page compiler can't set a DateTime attribute, so the page sets InstallDate in code. --%>
<script runat="server">
void Page_Load(object sender, EventArgs e) { RandomQuote.InstallDate = DateTime.Now.AddDays(-40); }
</script>
<rq:RandomQuote runat="server" ID="RandomQuote" ListName="Quotes" Title="Random Quote of the Day" />
