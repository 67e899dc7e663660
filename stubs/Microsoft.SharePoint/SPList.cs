// Stand-in for SharePoint Server's lists (Microsoft.SharePoint.dll can't be had here), read from the site file:
// <list title> holds <field name title type>, <view name field value> (the first is the default view),
// <item name FIELD="value"...> and <folder name> elements with items of their own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        private readonly XmlElement list;
        private readonly string rootUrl;

        internal SPList(XmlElement list, string rootUrl)
        {
            this.list = list;
            this.rootUrl = rootUrl;
            Fields = new SPFieldCollection(list);
            Views = new SPViewCollection(list, rootUrl);
        }

        // The same list keeps the same ID from request to request.
        internal static Guid StableId(string key)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key.ToLowerInvariant())));
            }
        }

        public Guid ID
        {
            // Here the ID is an MD5 hash of the lowercased list URL, so renaming the list or its
            // web changes it; in SharePoint a list's ID is stored and stays fixed.
            get { return StableId(rootUrl); }
        }

        public SPFieldCollection Fields { get; private set; }

        public SPViewCollection Views { get; private set; }

        public SPView DefaultView
        {
            get { return Views.First; }
        }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(Walk(list, rootUrl, true).Where(item => item.Folder == null)); }
        }

        public SPListItemCollection Folders
        {
            get { return new SPListItemCollection(Walk(list, rootUrl, true).Where(item => item.Folder != null)); }
        }

        public SPListItemCollection GetItems(SPView view)
        {
            return GetItems(new SPQuery(view));
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<SPListItem> items = query.Folder == null
                ? Walk(list, rootUrl, false)
                : Walk(query.Folder.Element, query.Folder.ServerRelativeUrl, false);
            return new SPListItemCollection(query.View == null ? items : items.Where(query.View.Shows));
        }

        private IEnumerable<SPListItem> Walk(XmlElement folder, string folderUrl, bool deep)
        {
            foreach (XmlElement child in folder.SelectNodes("item|folder"))
            {
                SPListItem item = new SPListItem(child, folderUrl + "/" + child.GetAttribute("name"), Fields);
                yield return item;
                if (deep && item.Folder != null)
                {
                    foreach (SPListItem inner in Walk(child, item.Folder.ServerRelativeUrl, true)) yield return inner;
                }
            }
        }
    }

    public class SPField
    {
        internal SPField(XmlElement field)
        {
            InternalName = field.GetAttribute("name");
            Title = field.GetAttribute("title");
            IsInteger = field.GetAttribute("type") == "Integer";
        }

        public string InternalName { get; private set; }

        public string Title { get; private set; }

        internal bool IsInteger { get; private set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();

        internal SPFieldCollection(XmlElement list)
        {
            foreach (XmlElement field in list.SelectNodes("field")) fields.Add(new SPField(field));
        }

        // Finds a field by its internal or its display name.
        internal SPField Find(string name)
        {
            return fields.FirstOrDefault(f => f.InternalName == name) ?? fields.FirstOrDefault(f => f.Title == name);
        }

        public bool ContainsField(string fieldName)
        {
            return Find(fieldName) != null;
        }

        public IEnumerator GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }

    public class SPView
    {
        private readonly XmlElement view;

        internal SPView(XmlElement view, string listUrl)
        {
            this.view = view;
            // View IDs are hashed from the list URL and view name the same way, where SharePoint
            // stores each view's ID.
            ID = SPList.StableId(listUrl + "/" + view.GetAttribute("name"));
        }

        public Guid ID { get; private set; }

        internal string Name
        {
            get { return view.GetAttribute("name"); }
        }

        // A view shows every item, or those whose field holds the view's value.
        internal bool Shows(SPListItem item)
        {
            // The stub filters on one field attribute, comparing the item's value as text with the
            // view's value; SharePoint views filter through their CAML query.
            if (!view.HasAttribute("field")) return true;
            object value = item[view.GetAttribute("field")];
            return value != null && value.ToString() == view.GetAttribute("value");
        }
    }

    public class SPViewCollection
    {
        private readonly List<SPView> views = new List<SPView>();

        internal SPViewCollection(XmlElement list, string listUrl)
        {
            foreach (XmlElement view in list.SelectNodes("view")) views.Add(new SPView(view, listUrl));
        }

        internal SPView First
        {
            get { return views[0]; }
        }

        public SPView this[string strViewName]
        {
            get
            {
                SPView found = views.FirstOrDefault(view => String.Equals(view.Name, strViewName, StringComparison.OrdinalIgnoreCase));
                if (found == null) throw new ArgumentException("Value does not fall within the expected range.");
                return found;
            }
        }
    }

    public class SPQuery
    {
        public SPQuery()
        {
        }

        public SPQuery(SPView view)
        {
            View = view;
        }

        internal SPView View { get; private set; }

        public SPFolder Folder { get; set; }
    }

    public class SPFolder
    {
        internal SPFolder(XmlElement element, string serverRelativeUrl)
        {
            Element = element;
            ServerRelativeUrl = serverRelativeUrl;
        }

        internal XmlElement Element { get; private set; }

        public string ServerRelativeUrl { get; private set; }
    }

    public class SPListItem
    {
        private readonly XmlElement data;
        private readonly string fileRef;
        private readonly SPFieldCollection fields;

        internal SPListItem(XmlElement data, string fileRef, SPFieldCollection fields)
        {
            this.data = data;
            this.fileRef = fileRef;
            this.fields = fields;
            if (data.Name == "folder") Folder = new SPFolder(data, fileRef);
        }

        public string Name
        {
            get { return data.GetAttribute("name"); }
        }

        public string Title
        {
            get { return (string)this["Title"]; }
        }

        public SPFolder Folder { get; private set; }

        // Integer fields come back as int, the others as strings; FileRef is the server-relative URL.
        public object this[string fieldName]
        {
            get
            {
                if (fieldName == "FileRef") return fileRef;
                SPField field = fields.Find(fieldName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                if (!data.HasAttribute(field.InternalName)) return null;
                string value = data.GetAttribute(field.InternalName);
                return field.IsInteger ? (object)int.Parse(value) : value;
            }
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(IEnumerable<SPListItem> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return items[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
