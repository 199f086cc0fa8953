// Plain stand-in for the mshtml COM interop types (the browser's HTML document), which no registry
// serves: only the members WebBrowserWindow uses. Every build uses it; its interfaces are not the
// browser's COM interfaces, so the document casts give null and no script-error handler is injected.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDOMNode
    {
    }

    public interface IHTMLElement
    {
    }

    public interface IHTMLScriptElement
    {
        string type { get; set; }
        string text { get; set; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface HTMLDocument
    {
        IHTMLElement createElement(string eTag);
    }

    public interface HTMLDocumentClass
    {
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface HTMLHeadElementClass : IHTMLElement, IHTMLDOMNode
    {
        IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
    }
}
