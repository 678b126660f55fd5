/*
 * Connects to Exchange Web Services and turns contacts that have a business fax number into flat
 * EWSContact records. The constructor only stores credentials and builds the service endpoint. One
 * of the Connect overloads must run before either reader, because both readers query the service
 * object that Connect creates. Connect either uses the fixed endpoint or lets autodiscovery find
 * one from a mailbox address, following redirects only to absolute HTTPS URLs. GetPublicContacts
 * reads public folders matched by display name, while GetContacts reads the mailbox's own Contacts
 * folder sorted by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
namespace GARTEVIO.Exchange
{
    public class EWS
    {
        /// <summary>
        /// Replaced on every Connect call, so the readers always query the most recent connection.
        /// </summary>
        ExchangeService es;
        private string _url = string.Empty;
        private string _domain = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _errorInfo = string.Empty;
        private string _autoDiscoverUrl = string.Empty;

        public EWS(string url,string domain,string username, string password)
        {
            // Adds a slash only when the base lacks one, so a base ending in host or host/ both
            // gain a single /ews/Exchange.asmx.
            _url = string.Format("{0}{1}ews/Exchange.asmx",url, (url.EndsWith("/") ? "" : "/"));
            _domain = domain;
            _password = password;
            _username = username;
        }
        /// <summary>
        /// 连接
        /// </summary>
        public void Connect()
        {
            es = new ExchangeService();
            // NetworkCredential takes username, password and domain in that order.
            es.Credentials = new NetworkCredential(_username, _password, _domain);
            es.Url = new Uri(_url);
        }
        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="autoDiscoverRedirectURLDomain">重定向域名</param>
        /// <param name="emailAddress">邮箱</param>
        public void Connect(string autoDiscoverRedirectURLDomain,string emailAddress)
        {
            _autoDiscoverUrl = autoDiscoverRedirectURLDomain;
            es = new ExchangeService();
            es.Credentials = new NetworkCredential(_username, _password, _domain);
            // AutodiscoverUrl finds the endpoint for the mailbox and sets the service Url itself.
            // Each redirect goes to the callback and is followed only when the callback returns
            // true.
            es.AutodiscoverUrl(emailAddress, AutoDiscoverRedirectionURLValidation);
        }
        private static bool AutoDiscoverRedirectionURLValidation(string url)
        {
            Uri redirectionUri;
            // Relative or malformed URLs and any scheme other than https give false, so a plain
            // http redirect is refused.
            return Uri.TryCreate(url, UriKind.Absolute, out redirectionUri)
                && redirectionUri.Scheme == Uri.UriSchemeHttps;
        }
        /// <summary>
        /// 获取公共通讯录
        /// </summary>
        public List<EWSContact> GetPublicContacts(string folderName, bool showEmail)
        {
            List<EWSContact> listContacts = new List<EWSContact>();
            Folder folder = Folder.Bind(es, WellKnownFolderName.PublicFoldersRoot);
            SearchFilter findFolder = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName);
            // The page size is the root's child count, raised to 1 because a view needs a positive
            // size. With zero children it asks for one and finds none.
            FolderView view = new FolderView(Math.Max(1, folder.ChildFolderCount));
            // Searches direct children of the root for an exact display-name match, and every
            // matching folder is read below.
            FindFoldersResults results = folder.FindFolders(findFolder, view);
            foreach (Folder childFolder in results.Folders)
            {
                // The page is sized to the folder's reported item count, so a single request can
                // cover every item that count reports.
                ItemView itemView = new ItemView(Math.Max(1, childFolder.TotalCount));
                SearchFilter searchFilter = new SearchFilter.IsEqualTo(ItemSchema.ItemClass, "IPM.Contact");
                FindItemsResults<Item> findResults = childFolder.FindItems(searchFilter,itemView);
                foreach (var item in findResults)
                {
                    EWSContact ewsContact = new EWSContact();
                    Contact contact = item as Contact;
                    // Contacts without a business fax get no record at all.
                    if (contact.PhoneNumbers.Contains(PhoneNumberKey.BusinessFax))
                    {
                        ewsContact.Address = contact.PhoneNumbers[PhoneNumberKey.BusinessFax];
                        // Stores the enum member name fax, not its number.
                        ewsContact.AddressType = AddressType.fax.ToString();
                        ewsContact.CompanyName = contact.CompanyName;
                        ewsContact.DisplayName = contact.DisplayName;
                        EmailAddress email;
                        // The first email slot becomes the notify address; without one the value
                        // stays empty.
                        if (contact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out email))
                        {
                            ewsContact.NotifyAddress = email.Address;
                        }
                        else
                        {
                            ewsContact.NotifyAddress = string.Empty;
                        }
                        // Unlike GetContacts, AddressID is left at its empty default here.
                        listContacts.Add(ewsContact);
                    }
                }
            }
            return listContacts;
        }
        /// <summary>
        /// 获取联系人
        /// </summary>
        public List<EWSContact> GetContacts(bool showEmail)
        {
            List<EWSContact> listContacts = new List<EWSContact>();
            Folder contacts = Folder.Bind(es, WellKnownFolderName.Contacts);
            ItemView itemView = new ItemView(Math.Max(1, contacts.TotalCount));
            // Ascending display-name order carries straight into the returned list.
            itemView.OrderBy.Add(ContactSchema.DisplayName, SortDirection.Ascending);
            FindItemsResults<Item> results = contacts.FindItems(itemView);
            foreach (var item in results)
            {
                // Distribution groups share the Contacts folder, and this exact type check drops
                // them before the cast to Contact.
                if (item.GetType().Equals(typeof(ContactGroup)))
                {
                    continue;
                }
                Contact contact = item as Contact;
                EWSContact ewsContact = new EWSContact();
                if (contact.PhoneNumbers.Contains(PhoneNumberKey.BusinessFax))
                {
                    ewsContact.Address = contact.PhoneNumbers[PhoneNumberKey.BusinessFax];
                    ewsContact.AddressType = AddressType.fax.ToString();
                    ewsContact.CompanyName = contact.CompanyName;
                    ewsContact.DisplayName = contact.DisplayName;
                    // The unique id stays the same when the item is edited, so this value keeps
                    // naming the same contact.
                    ewsContact.AddressID = contact.Id.UniqueId;
                    EmailAddress email;
                    if (contact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1,out email))
                    {
                        ewsContact.NotifyAddress = email.Address;
                    }
                    else
                    {
                        ewsContact.NotifyAddress = string.Empty;
                    }
                    listContacts.Add(ewsContact);
                }
            }
            return listContacts;
        }
    }

    /// <summary>
    /// 联系人
    /// </summary>
    public class EWSContact
    {
        /// <summary>
        /// Every field starts as an empty string, so an unset property reads as empty, not null.
        /// </summary>
        private string _displayName = string.Empty;

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        private string _companyName = string.Empty;

        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        private string _address = string.Empty;

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private string _addressType = string.Empty;

        public string AddressType
        {
            get { return _addressType; }
            set { _addressType = value; }
        }

        private string _notifyAddress = string.Empty;

        public string NotifyAddress
        {
            get { return _notifyAddress; }
            set { _notifyAddress = value; }
        }

        private string _addressID = string.Empty;

        /// <summary>
        /// Only GetContacts fills this, using the Exchange item id.
        /// </summary>
        public string AddressID
        {
            get { return _addressID; }
            set { _addressID = value; }
        }

    }
}
