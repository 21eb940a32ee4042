using System;
using System.Collections;
using System.IO;

/// <summary>
/// 该类继承自HashTable，稍外标准的Hashtable加入了智能路径查询功能,以及NodeList的处理 <br/>
/// 比如要获取node
/// <code>
///<data>
///   <time month="2" year="2010">
///		 <day index="1">
///			<weather value="sun"/>
///		 </day>
///		 <day index="2">
///			<weather value="cloudy"/>
///		 </day>
///   </time>
///</data>
///</code>
/// 可以通过
/// <code>
/// XMLNode node = rootNode.GetNode("data>time>day>0>weather")
/// </code>
/// 来获取day里的node,xml中day是一个NodeList（因为重复），不能够用rootNode.GetNode("data>time>day")来获取，要访问NodeList要用0,1等方式
/// 要获取value,可以
/// <code>
/// string value = node.GetValue("value")
/// </code>
/// </summary>
 
public class XMLNode : Hashtable 
{
	// 为了解决XML中相同Tag的List问题,需要一个特殊的NodeList	
	/// <summary>
	/// Gets the node list.
	/// </summary>
	/// <returns>
	/// The node list.
	/// </returns>
	/// <param name='path'>
	/// Path.
	/// </param>
	public XMLNodeList GetNodeList(string path)
	{
		// Returns null rather than throwing when the path leads to another type.
		return (GetObject(path) as XMLNodeList);
	}

	/// <summary>
	/// Gets the node.
	/// </summary>
	/// <returns>
	/// The node.
	/// </returns>
	/// <param name='path'>
	/// Path.
	/// </param>
	public XMLNode GetNode(string path)
	{
		return (GetObject(path) as XMLNode);
	}
	
	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <returns>
	/// The value.
	/// </returns>
	/// <param name='path'>
	/// Path.
	/// </param>
	public String GetValue(string path)
	{
		return (GetObject(path) as String);
	}

	/// <summary>
	/// Gets the object.
	/// </summary>
	/// <returns>
	/// The object.
	/// </returns>
	/// <param name='path'>
	/// Path.
	/// </param>
	/// path is like abc>bcd>cde, 3>ava
	private object GetObject(string path)
	{
		// Path segments are split on '>'. A segment whose value is not an XMLNodeList ends the
		// walk, and that value is returned with the remaining segments ignored; a missing key
		// gives null. The segment after a list must be an integer index, or int.Parse throws; an
		// out-of-range index also throws.
		XMLNode myxmlNode=this;
		string foo;
		XMLNodeList myList=null;
		bool lists=false;
		object bar = null;
		string[] paths = path.Split(new char[]{'>'});
			
		for (int i=0;i<paths.Length;i++)
		{
			if (lists)
			{
				bar=myxmlNode=(myList[int.Parse(paths[i])] as XMLNode);
				lists=false;
			}
			else
			{
				foo=paths[i];
				bar=myxmlNode[foo];
				if (bar is XMLNodeList)
				{
					myList=bar as XMLNodeList;
					lists=true;
				}
				else
					return bar;// end
			}
		}
			
		// A path ending on a list name returns the list itself. One ending on an index returns
		// that node.
		if (lists)
			return myList; // the last return of the NodeList is a string
		else
			return myxmlNode; // the last return of a node is a node
	}
}

/// <summary>
/// 处理xml中相同tag的list的情况，继承自ArrayList / the prpose is to resolve the same node-tag condition
/// </summary>
public class XMLNodeList : ArrayList
{
		/// <summary>
		/// Pop this instance.
		/// </summary>
		public XMLNode Pop()
		{
			// Throws on an empty list. The last item is removed even when it is not an XMLNode,
			// and null is returned then.
			XMLNode lastNode=this[Count-1] as XMLNode;
			RemoveAt(Count-1);
			return lastNode;
		}

		/// <summary>
		/// Push the specified node.
		/// </summary>
		/// <param name='node'>
		/// Node.
		/// </param>
		public void Push(XMLNode node)
		{
			Add(node);
		}
}
