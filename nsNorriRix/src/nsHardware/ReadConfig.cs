using System.Collections;
using System.Configuration;
using System.IO;
using System.Xml;

namespace nsNorriRix.nsHardware
{
    /// <summary>
    /// The config path is relative to the current working directory. Any failure leaves no
    /// settings, and if there are several LORBERIO_Hardware sections the last one wins.
    /// </summary>
    public class ReadConfig
    {
      private IDictionary settings;

      public ReadConfig()
      {
        settings = null;
        try {
          string config = "AL.NET.config";
          if (File.Exists(config)) {
            XmlDocument doc = new XmlDocument();
            XmlTextReader reader = new XmlTextReader(config);
            // With no resolver, external DTDs and entities are not fetched.
            reader.XmlResolver = null;
            doc.Load(reader);
            XmlNodeList xmlnodelist0 = doc.GetElementsByTagName("LORBERIO_Hardware");
            foreach (XmlNode xmlnode in xmlnodelist0) {
              if (xmlnode.LocalName == "LORBERIO_Hardware") {
                DictionarySectionHandler dh = new DictionarySectionHandler();
                settings = (IDictionary) dh.Create(null, null, xmlnode);
              }
            }
          }
        }
        catch { }
      }

      public string this[string key]
      {
        get
        {
          // Missing keys and non-string values both give an empty string, never null.
          string ret = null;
          if (settings != null)
            ret = settings[key] as string;
          if (ret != null)
            return ret;
          return "";
        }
      }
    }
}
