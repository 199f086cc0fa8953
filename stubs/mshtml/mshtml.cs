// Plain stand-in for the mshtml COM interop types (the browser's HTML document), which no registry
// serves: only the members WebBrowserWindow uses. A Windows build references the real interop
// assembly in its place; with this stand-in the document casts give null.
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
