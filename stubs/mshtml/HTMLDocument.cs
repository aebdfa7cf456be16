// Stand-in for MSHTML's HTMLDocument, a Windows COM component that this system does not have:
// a managed document implementing the project's own mshtml interfaces, whose parsing is handed
// on to HtmlAgilityPack.
using System.Collections;
using System.Linq;
using HtmlAgilityPack;

namespace mshtml
{
    public class HTMLDocument : IHTMLDocument2
    {
        private readonly HtmlDocument document = new HtmlDocument();

        public IHTMLElementCollection all
        {
            get { return new HTMLElementCollection(document.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (IHTMLElement)new HTMLElement(n)).ToList()); }
        }

        public void write(params object[] psarray)
        {
            document.LoadHtml(string.Concat(psarray));
        }
    }

    public class HTMLElementCollection : IHTMLElementCollection
    {
        private readonly IList elements;

        public HTMLElementCollection(IList elements)
        {
            this.elements = elements;
        }

        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        public object item(object name, object index)
        {
            return elements[(int)(index ?? name)];
        }
    }

    public class HTMLElement : IHTMLElement
    {
        private readonly HtmlNode noeud;

        public HTMLElement(HtmlNode noeud)
        {
            this.noeud = noeud;
        }

        public string tagName
        {
            get { return noeud.Name.ToUpperInvariant(); }
        }

        public string outerText
        {
            get { return HtmlEntity.DeEntitize(noeud.InnerText); }
            // This setter replaces only the node's content, keeping the element and its tags,
            // whereas MSHTML's outerText setter replaces the whole element with the text.
            set { noeud.InnerHtml = HtmlEntity.Entitize(value); }
        }
    }
}
