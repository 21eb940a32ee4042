using System.Xml;

/// <summary>
/// Turns an XML text into the XMLNode tree the level loader walks: each node holds its attributes
/// as "@name", its text as "_text", and each child tag as an XMLNodeList in document order, so
/// Parse(text).GetNode("map>0>layer>2") is the third layer. Keeps no state, so it can run on the
/// loader's worker thread.
/// </summary>
public static class XMLParser
{
	public static XMLNode Parse(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		XMLNode root = new XMLNode();
		AddElement(root, doc.DocumentElement);
		return root;
	}

	static void AddElement(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		foreach (XmlAttribute attr in element.Attributes)
		{
			node["@" + attr.Name] = attr.Value;
		}

		string text = string.Empty;
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement)
				AddElement(node, (XmlElement)child);
			else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
				text += child.Value;
		}
		if (text.Length > 0)
			node["_text"] = text;

		XMLNodeList list = parent[element.Name] as XMLNodeList;
		if (list == null)
		{
			list = new XMLNodeList();
			parent[element.Name] = list;
		}
		list.Push(node);
	}
}
