using System.Collections;
using Xunit;

public class DataReaderTests : EngineTest
{
	[Fact]
	public void JsonObjectsAndArraysComeBackAsTablesAndLists()
	{
		Hashtable root = JSON.ParseJSON("{\"name\":\"Arena\",\"size\":{\"w\":\"16\",\"h\":\"9\"},\"spawns\":[\"a\",\"b\"],\"bots\":[{\"a\":\"1\"}, {\"b\":\"2\"}],\"x\":{}}");

		Assert.Equal("Arena", root["name"]);
		Assert.Equal("9", ((Hashtable)root["size"])["h"]);
		Assert.Equal(new ArrayList { "a", "b" }, (ArrayList)root["spawns"]);
		// Only the values that are there are stored: no empty entry after a closing bracket.
		Assert.Equal(5, root.Count);
		Assert.Equal(2, ((Hashtable)root["size"]).Count);
		Assert.Equal(2, ((ArrayList)root["bots"]).Count);
		Assert.Empty((Hashtable)root["x"]);
	}

	[Fact]
	public void XmlNodePathsReachNestedNodesAndListItems()
	{
		var first = new XMLNode { { "title", "Hangar" } };
		var second = new XMLNode { { "title", "Reactor &amp; Core" } };
		// Repeated child elements are held as lists.
		var root = new XMLNode { { "levels", new XMLNodeList { new XMLNode { { "level", new XMLNodeList { first, second } } } } } };
		root.Add("settings", new XMLNode { { "audio", new XMLNode { { "volume", "7" } } } });

		Assert.Equal("Hangar", root.GetValue("levels>0>level>0>title"));
		Assert.Same(second, root.GetNode("levels>0>level>1"));
		Assert.Equal(2, root.GetNodeList("levels>0>level").Count);
		// A single child node is held as it is, and a path goes on through it.
		Assert.Equal("7", root.GetValue("settings>audio>volume"));
		Assert.Equal("Reactor & Core", root.GetValue("levels>0>level>1>title").UnescapeXML());
		Assert.Equal("&lt;", "&amp;lt;".UnescapeXML());
	}
}
