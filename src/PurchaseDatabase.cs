/*
 * Loads the product catalogue from an XML TextAsset named Products in Resources, keys it by
 * product id and filters it by platform. The attributes of each Product element fill in type, id,
 * price and description. Each child element becomes that platform's metadata map, and it is
 * dropped when it names a different bundleIdentifier from the build's. Products without a known
 * type or an id are logged and skipped. products stays null until LoadProducts runs, which
 * PurchaseSystem.RegisterSystem triggers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class PurchaseDatabase : SingletonBehaviour<PurchaseDatabase>
{
	public class Product
	{
		public enum Type : int
		{
			Unknown,
			Consumable,
			NonConsumable,
			Subscription,
		}

		public Type type;
		public string id;
		public string price;
		public string description;

		/// <summary>
		/// Maps each child element's name, such as a platform, to that element's attributes.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> _platformMetadata;

		public Product()
		{
			type = Type.Unknown;
			id = string.Empty;
			price = string.Empty;
			description = string.Empty;

			_platformMetadata = new Dictionary<string, Dictionary<string, string>>();
		}

		public static Product Deserialize(XmlNode productNode)
		{
			Product prod = new Product();

			//Deserialize product attributes
			foreach (XmlAttribute attribute in productNode.Attributes)
			{
				switch (attribute.Name)
				{
				case "type":
					// Enum.Parse is case-sensitive and throws on a name outside Type, and that
					// exception propagates out of the whole load.
					prod.type = (Type)System.Enum.Parse(typeof(Type), attribute.Value);
					break;
				case "id":
					prod.id = attribute.Value;
					break;
				case "price":
					prod.price = attribute.Value;
					break;
				case "description":
					prod.description = attribute.Value;
					break;
				default:
					break;
				}
			}

			//Deserialize platform metadata
			foreach (XmlNode platformNode in productNode.ChildNodes)
			{
				Dictionary<string, string> platformData = new Dictionary<string, string>();
				foreach (XmlAttribute attribute in platformNode.Attributes)
				{
					platformData[attribute.Name] = attribute.Value;
				}
				//See if this platform data should be assigned
				if (!(platformData.ContainsKey("bundleIdentifier") &&
					BuildPrefs.GetString("bundleIdentifier",string.Empty) != platformData["bundleIdentifier"]))
				{
					prod._platformMetadata[platformNode.Name] = platformData;
				}
			}
			return prod;
		}

		public Dictionary<string, string> GetPlatformMetadata(string platform)
		{
			if (_platformMetadata.ContainsKey(platform)) return _platformMetadata[platform];
			return null;
		}

		public bool isValid
		{
			get
			{
				return (type != Type.Unknown && id != string.Empty);
			}
		}

		public void DebugPrint()
		{
			string text = string.Empty;
			text = "Id: " + id + " Type: " + type + " Description: '"+description+"' Price: " + price + "\n";
			foreach (string key in _platformMetadata.Keys)
			{
				text = text + "Platform " + key + ": { ";
				foreach (string metadata in _platformMetadata[key].Keys)
				{
					text = text + metadata + " : " + _platformMetadata[key][metadata] + "; ";
				}
				text = text + "}";
			}
			DebugUtils.Log(text);
		}
	}

	Dictionary<string, Product> _products;

	public Dictionary<string, Product> products
	{
		get { return _products; }
	}


	public void LoadProducts()
	{
		DeserializeProducts("Products");
	}

	//Generate a list of products specific to this platform / bundle identifier
	public Dictionary<string,Product> GetProductsForPlatform(string platform)
	{
		Dictionary<string,Product> outList = new Dictionary<string, Product>();

		if (_products == null)
		{
			DebugUtils.LogError("Products not yet loaded");
			return outList;
		}

		foreach (Product product in _products.Values)
		{
			if (product.GetPlatformMetadata(platform) != null)
			{
				outList[product.id] = product;
			}
		}

		return outList;
	}

	void DeserializeProducts(string filename)
	{
		// Reset first, so a missing resource leaves an empty catalogue rather than null or stale
		// entries.
		_products = new Dictionary<string, Product> ();

		TextAsset xml = Resources.Load(filename, typeof(TextAsset)) as TextAsset;
		
		if (xml == null)
		{
			DebugUtils.LogError("Unable to find " + filename + ".xml in the Resources folder");
			return;
		}
		
		XmlDocument xmlDocument = new XmlDocument ();
		// With no resolver, external DTDs and entities are not fetched.
		xmlDocument.XmlResolver = null;
		
		xmlDocument.LoadXml (xml.text);
		
		// Treats the last top-level node as the root; elements other than Product are ignored.
		foreach (XmlNode node in xmlDocument.LastChild.ChildNodes)
		{
			Product product = null;
			
			switch(node.Name)
			{
			case "Product":
				product = Product.Deserialize(node);
				break;
			default:
				break;
			}
			
			if (product != null)
			{
				if (product.isValid)
				{
					// A repeated id replaces the earlier product.
					_products[product.id] = product;
				}
				else
				{
					DebugUtils.LogError("Error parsing product "+product.id);
				}
			}
		}
	}

	void DebugPrint()
	{
		DebugUtils.Log(_products.Count + " Products:");
		foreach (var p in _products.Values)
		{
			p.DebugPrint();
		}
	}
}
