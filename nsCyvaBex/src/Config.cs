using System;
using System.Collections;
using System.Configuration; // used for processing XML with .Net
using System.Xml;

namespace nsCyvaBex
{
	/// <summary>
	/// Wrapper for a key/value settings section read from XML text or a configuration file.
	/// Values are returned as strings.
	/// </summary>

public class Config
{
	// data members
	private IDictionary settings;
	private string cfgFile;
	private string nodeName;
	
	public Config(string XMLText)
	{
		
		this.cfgFile	= null;
		settings		= null;	// settings dictionary


		try
		{
			// load XmlDocument
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(XMLText);

			// Get Root Element
			XmlNode root			= document.SelectSingleNode("/*");
			// The root element's own name becomes the section name that is searched for.
			this.nodeName			= root.LocalName;

			// When several elements share the name, the last one read supplies the settings.
			XmlNodeList nodes		= document.GetElementsByTagName(nodeName);
			foreach(XmlNode nodeSection in nodes)
			{
				// is this one of our own?
				if(nodeSection.LocalName == this.nodeName)
				{
					DictionarySectionHandler handler = new DictionarySectionHandler();
					// The handler reads add elements with key and value attributes into a
					// dictionary.
					settings = (IDictionary)handler.Create(null, null, nodeSection);
				}
			}
		}
		catch (Exception e)
		{
			throw e;
		}

	}
	public Config(string filename, string nodeName)
	{
		
		this.cfgFile	= filename;
		this.nodeName	= nodeName;
		settings		= null;	// settings dictionary

		try
		{
			// load XmlDocument
			XmlDocument document	= new XmlDocument();
			XmlTextReader reader	= new XmlTextReader(cfgFile);
			reader.XmlResolver		= null;
			document.Load(reader);
			reader.Close();

			// get nodes we are searching for
			XmlNodeList nodes		= document.GetElementsByTagName(nodeName); 
			foreach(XmlNode nodeSection in nodes)
			{
				// is this one of our own?
				if(nodeSection.LocalName == this.nodeName)
				{
					DictionarySectionHandler handler = new DictionarySectionHandler();
					settings = (IDictionary)handler.Create(null, null, nodeSection);
				}
			}
		}
		catch (Exception e)
		{
			throw e;
		}
	}

	public void Save (string filename)
	{
		
		XmlDocument doc = new XmlDocument();
		
		// reuse this section of an existing file, or add it
		XmlElement root = null;
		if (filename != null && System.IO.File.Exists(filename))
		{
			XmlTextReader reader	= new XmlTextReader(filename);
			reader.XmlResolver		= null;
			try
			{
				doc.Load(reader);
			}
			catch (XmlException)
			{
				// a file that is not XML is overwritten, as before
				doc = new XmlDocument();
			}
			finally
			{
				reader.Close();
			}
			XmlNodeList nodes		= doc.GetElementsByTagName(nodeName);
			if (nodes.Count > 0)
			{
				root = (XmlElement)nodes[nodes.Count - 1];
			}
		}
		if (root == null)
		{
			root = doc.CreateElement(nodeName);
			if (doc.DocumentElement == null)
			{
				doc.AppendChild(root);
			}
			else
			{
				doc.DocumentElement.AppendChild(root);
			}
		}
		else
		{
			while (root.HasChildNodes)
			{
				root.RemoveChild(root.FirstChild);
			}
		}

		// add key and value elements
		foreach(DictionaryEntry de in settings ?? new Hashtable())
		{
			XmlElement element		= doc.CreateElement("add");
			element.SetAttribute("key", (string)de.Key);
			element.SetAttribute("value", (string)de.Value);
			root.AppendChild(element);
		}

		// save the file
		if (filename != null)
		{
			doc.Save(filename);
		}
	
	}
	public void Save ()
	{
	
		// An instance built from XML text has a null cfgFile, so this call writes nothing.
		this.Save(cfgFile);
	}
	public string ToXML ()
	{

		XmlDocument doc = new XmlDocument();
		// add root element
		XmlElement root = doc.CreateElement(nodeName); 
		doc.AppendChild(root);


		// add key and value elements
		foreach(DictionaryEntry de in settings ?? new Hashtable())
		{
			XmlElement element		= doc.CreateElement("add");
			element.SetAttribute("key", (string)de.Key);
			element.SetAttribute("value", (string)de.Value);
			root.AppendChild(element);
		}

		return doc.InnerXml;
	}
	// inherited style accessor (sort of)...
	public string this[string key]
	{
		get{
				string str = null;
				if(settings != null)
				{
					str = settings[key] as string;
				}
				if(str!=null)
				{
					return str;
				}
				// A missing key or a value that is not a string reads as an empty string, never
				// null.
				return "";
		}
		set{
				// Assignments are silently dropped when no section was loaded.
				if(settings != null)
				{
					settings[key] = value; 
				}
		}

	}
	public string GetKey(string key, string defaultvalue)
	{
		try
		{
			// The indexer reads a missing key as an empty string, so a missing key gives
			// defaultvalue.
			if(settings != null && settings.Contains(key))
				return this[key] ;
		}
		catch
		{
		}
		return defaultvalue;
	}
}
}
