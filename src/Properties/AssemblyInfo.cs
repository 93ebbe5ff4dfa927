using System.Web.UI;

[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-TL.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-T.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-TR.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.nul-s.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-BL.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-B.gif", "image/gif")]
[assembly: WebResource("RandomQuoteWebpart.Gif.iphone-BR.gif", "image/gif")]
