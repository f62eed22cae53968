// Stand-in for IIS's management API (Microsoft.Web.Administration), with only the types and members
// that CertStore calls. Sites and their bindings live in one XML file, named by the setting
// IIS_SITES_FILE (default /etc/iis-stub/sites.xml):
//   <sites>
//     <site name="Default Web Site" state="Started">
//       <binding protocol="http" bindingInformation="*:80:" />
//     </site>
//   </sites>
// A binding may also carry sslFlags, certificateHash (hex) and certificateStoreName.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        private readonly string file;
        private readonly XDocument document;

        private ServerManager(string file)
        {
            this.file = file;
            document = XDocument.Load(file);
            Sites = new SiteCollection(document.Root.Elements("site").Select(e => new Site(this, e)).ToList());
        }

        public static string SitesFile
        {
            get { return Environment.GetEnvironmentVariable("IIS_SITES_FILE") ?? "/etc/iis-stub/sites.xml"; }
        }

        /// <summary>The machine name is not used: the sites file stands for every machine.</summary>
        public static ServerManager OpenRemote(string serverName)
        {
            return new ServerManager(SitesFile);
        }

        public SiteCollection Sites { get; private set; }

        public void CommitChanges()
        {
            foreach (Site site in Sites)
            {
                site.Element.Elements("binding").Remove();
                site.Element.Add(site.Bindings.Select(b => b.Element));
            }
            document.Save(file);
        }

        internal void SaveState(Site site)
        {
            XDocument saved = XDocument.Load(file);
            XElement element = saved.Root.Elements("site").FirstOrDefault(e => (string)e.Attribute("name") == site.Name);
            if (element == null) throw new InvalidOperationException("Site " + site.Name + " is not in " + file);
            element.SetAttributeValue("state", site.State);
            saved.Save(file);
        }
    }

    /// <summary>
    /// The real SiteCollection can also add and remove sites; this one can only count them, find
    /// one by name and enumerate them.
    /// </summary>
    public class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> sites;

        internal SiteCollection(List<Site> sites)
        {
            this.sites = sites;
        }

        public int Count { get { return sites.Count; } }

        /// <summary>Null for an unknown name.</summary>
        public Site this[string name]
        {
            get { return sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<Site> GetEnumerator() { return sites.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Site
    {
        private readonly ServerManager manager;
        internal readonly XElement Element;

        internal Site(ServerManager manager, XElement element)
        {
            this.manager = manager;
            Element = element;
            Bindings = new BindingCollection(element.Elements("binding").Select(e => new Binding(new XElement(e))));
        }

        public string Name { get { return (string)Element.Attribute("name"); } }

        /// <summary>
        /// In the real API, Site.State is a public ObjectState value read from the running server.
        /// Here it is internal text taken from the file's state attribute, and a site with no such
        /// attribute counts as "Started".
        /// </summary>
        internal string State { get { return (string)Element.Attribute("state") ?? "Started"; } }

        public BindingCollection Bindings { get; private set; }

        /// <summary>Stop and Start take effect at once, as IIS does, without CommitChanges.</summary>
        public void Stop()
        {
            Element.SetAttributeValue("state", "Stopped");
            manager.SaveState(this);
        }

        public void Start()
        {
            Element.SetAttributeValue("state", "Started");
            manager.SaveState(this);
        }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> bindings;

        internal BindingCollection(IEnumerable<Binding> bindings)
        {
            this.bindings = bindings.ToList();
        }

        public Binding this[int index] { get { return bindings[index]; } }

        public Binding CreateElement() { return new Binding(new XElement("binding")); }

        public void Add(Binding binding) { bindings.Add(binding); }

        public void RemoveAt(int index) { bindings.RemoveAt(index); }

        public int IndexOf(Binding binding) { return bindings.IndexOf(binding); }

        public IEnumerator<Binding> GetEnumerator() { return bindings.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Binding
    {
        internal readonly XElement Element;

        internal Binding(XElement element)
        {
            Element = element;
        }

        public string Protocol
        {
            get { return (string)Element.Attribute("protocol"); }
            set { Element.SetAttributeValue("protocol", value); }
        }

        public string BindingInformation
        {
            get { return (string)Element.Attribute("bindingInformation"); }
            set { Element.SetAttributeValue("bindingInformation", value); }
        }

        /// <summary>Null when the binding has no certificate.</summary>
        public byte[] CertificateHash
        {
            get
            {
                string hex = (string)Element.Attribute("certificateHash");
                if (string.IsNullOrEmpty(hex)) return null;
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            }
            set { Element.SetAttributeValue("certificateHash", value == null ? null : BitConverter.ToString(value).Replace("-", "")); }
        }

        public string CertificateStoreName
        {
            get { return (string)Element.Attribute("certificateStoreName"); }
            set { Element.SetAttributeValue("certificateStoreName", value); }
        }

        /// <summary>sslFlags is a number; any other attribute is its text, or null.</summary>
        public object GetAttributeValue(string attributeName)
        {
            string value = (string)Element.Attribute(attributeName);
            if (attributeName == "sslFlags") return value == null ? 0 : int.Parse(value);
            return value;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value);
        }

        public override string ToString()
        {
            return Protocol + " " + BindingInformation;
        }
    }
}
