// Stand-in for the EWS Managed API, holding only what src/EWS.cs calls. The Exchange server it
// talks to is one XML file: mailbox.xml beside this assembly, or the file that EWS_MAILBOX names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public enum WellKnownFolderName { Contacts, PublicFoldersRoot }

    public enum SortDirection { Ascending }

    public enum PhoneNumberKey { BusinessFax }

    public enum EmailAddressKey { EmailAddress1 }

    public class ExchangeService
    {
        public NetworkCredential Credentials { get; set; }

        public Uri Url { get; set; }

        /// <summary>
        /// Sets Url to the mailbox's EWS URL once the callback accepts the redirect that the
        /// Autodiscover entry of the address's domain gives.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            XElement mailbox = Mailbox();
            string domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
            XElement entry = mailbox.Elements("Autodiscover").FirstOrDefault(e => (string)e.Attribute("Domain") == domain);
            if (entry == null || !validateRedirectionUrlCallback((string)entry.Attribute("RedirectUrl")))
            {
                // Here a domain without a matching entry, or a rejected redirect, throws
                // InvalidOperationException after one read of the mailbox file. The EWS Managed
                // API instead probes Autodiscover endpoints over the network and throws
                // AutodiscoverLocalException when it finds no service.
                throw new InvalidOperationException("EWS stand-in: the Autodiscover service for " + domain + " could not be located.");
            }
            Url = new Uri((string)mailbox.Attribute("EwsUrl"));
        }

        internal static XElement Mailbox()
        {
            return XDocument.Load(Environment.GetEnvironmentVariable("EWS_MAILBOX")
                ?? Path.Combine(AppContext.BaseDirectory, "mailbox.xml")).Root;
        }
    }

    // A property is named by the mailbox.xml attribute that holds it.
    public static class FolderSchema
    {
        public const string DisplayName = "DisplayName";
    }

    public static class ItemSchema
    {
        public const string ItemClass = "ItemClass";
    }

    public static class ContactSchema
    {
        public const string DisplayName = "DisplayName";
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(XElement element);

        public class IsEqualTo : SearchFilter
        {
            private readonly string _propertyDefinition;
            private readonly string _value;

            public IsEqualTo(string propertyDefinition, string value)
            {
                _propertyDefinition = propertyDefinition;
                _value = value;
            }

            internal override bool Matches(XElement element)
            {
                return (string)element.Attribute(_propertyDefinition) == _value;
            }
        }
    }

    public abstract class PagedView
    {
        internal readonly int PageSize;

        protected PagedView(int pageSize)
        {
            if (pageSize < 1)
            {
                throw new ArgumentException("The page size must be at least 1.", "pageSize");
            }
            PageSize = pageSize;
        }
    }

    public class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize) { }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize) { }

        public OrderByCollection OrderBy { get; } = new OrderByCollection();
    }

    public class OrderByCollection : List<string>
    {
        /// <summary>
        /// The sort direction is dropped, so every key sorts ascending by the attribute's string
        /// value. In the EWS Managed API the direction is sent to the server, which does the
        /// sorting.
        /// </summary>
        public void Add(string propertyDefinition, SortDirection sortDirection)
        {
            Add(propertyDefinition);
        }
    }

    public class FindFoldersResults
    {
        internal FindFoldersResults(IEnumerable<Folder> folders)
        {
            Folders = folders.ToList();
        }

        public List<Folder> Folders { get; private set; }
    }

    public class FindItemsResults<TItem> : List<TItem>
    {
        internal FindItemsResults(IEnumerable<TItem> items) : base(items) { }
    }

    public class Folder
    {
        private readonly XElement _element;

        private Folder(XElement element)
        {
            _element = element;
        }

        public int ChildFolderCount
        {
            get { return _element.Elements("Folder").Count(); }
        }

        public int TotalCount
        {
            get { return Items().Count(); }
        }

        /// <summary>
        /// Each bind is a request to the server, which serves its one account at its own URL only.
        /// </summary>
        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            XElement mailbox = ExchangeService.Mailbox();
            NetworkCredential credentials = service.Credentials;
            if (service.Url != new Uri((string)mailbox.Attribute("EwsUrl")))
            {
                throw new WebException("EWS stand-in: no Exchange service at " + service.Url);
            }
            if (credentials.UserName != (string)mailbox.Attribute("User")
                || credentials.Password != (string)mailbox.Attribute("Password")
                || credentials.Domain != (string)mailbox.Attribute("Domain"))
            {
                throw new WebException("EWS stand-in: (401) Unauthorized for " + credentials.Domain + "\\" + credentials.UserName);
            }
            return new Folder(mailbox.Element(name.ToString()));
        }

        public FindFoldersResults FindFolders(SearchFilter searchFilter, FolderView view)
        {
            return new FindFoldersResults(_element.Elements("Folder").Where(searchFilter.Matches)
                .Take(view.PageSize).Select(e => new Folder(e)));
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return FindItems(null, view);
        }

        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            IEnumerable<XElement> items = Items().Where(e => searchFilter == null || searchFilter.Matches(e));
            // LINQ sorts stably, so sorting by the last key first leaves the first key leading.
            foreach (string property in Enumerable.Reverse(view.OrderBy))
            {
                items = items.OrderBy(e => (string)e.Attribute(property));
            }
            return new FindItemsResults<Item>(items.Take(view.PageSize)
                .Select(e => e.Name == "ContactGroup" ? new ContactGroup(e) : (Item)new Contact(e)));
        }

        private IEnumerable<XElement> Items()
        {
            return _element.Elements().Where(e => e.Name != "Folder");
        }
    }

    public class ItemId
    {
        internal ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }
    }

    public class Item
    {
        protected readonly XElement Element;

        internal Item(XElement element)
        {
            Element = element;
        }

        public ItemId Id
        {
            get { return new ItemId((string)Element.Attribute("UniqueId")); }
        }
    }

    public class ContactGroup : Item
    {
        internal ContactGroup(XElement element) : base(element) { }
    }

    public class Contact : Item
    {
        internal Contact(XElement element) : base(element)
        {
            string fax = (string)element.Attribute("BusinessFax");
            string email = (string)element.Attribute("EmailAddress1");
            if (fax != null)
            {
                PhoneNumbers.Add(PhoneNumberKey.BusinessFax, fax);
            }
            if (email != null)
            {
                EmailAddresses.Add(EmailAddressKey.EmailAddress1, new EmailAddress { Address = email });
            }
        }

        public string DisplayName
        {
            get { return (string)Element.Attribute("DisplayName"); }
        }

        public string CompanyName
        {
            get { return (string)Element.Attribute("CompanyName"); }
        }

        public PhoneNumberDictionary PhoneNumbers { get; } = new PhoneNumberDictionary();

        public EmailAddressDictionary EmailAddresses { get; } = new EmailAddressDictionary();
    }

    public class PhoneNumberDictionary : Dictionary<PhoneNumberKey, string>
    {
        public bool Contains(PhoneNumberKey key)
        {
            return ContainsKey(key);
        }
    }

    public class EmailAddressDictionary : Dictionary<EmailAddressKey, EmailAddress> { }

    public class EmailAddress
    {
        public string Address { get; set; }
    }
}
