using System.Xml.Linq;

namespace Brimeto.Ag.FarmModel.Extensions
{
    internal class XMLWrapper : IXMLWrapper
    {
        /// <summary>
        /// The value of the element reached by the child names in path; null when a step is
        /// missing.
        /// </summary>
        public string GetValue(XElement element, params string[] path)
        {
            foreach (var name in path)
                element = element?.Element(name);
            return element?.Value;
        }
    }
}
