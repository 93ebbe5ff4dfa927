<%@ Page Language="C#" Inherits="WebPartHost.WebPartPage, WebPartHost" %>
<%@ Register TagPrefix="rq" Namespace="RandomQuoteWebpart" Assembly="RandomQuoteWebpart" %>
<rq:RandomQuote runat="server" ID="RandomQuote" ListName="Quotes" SiteName="nowhere" />
