using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
namespace GARTEVIO.Exchange.Tests
{
    /// <summary>
    /// Runs EWS against the sample mailbox.xml of the EWS stand-in.
    /// </summary>
    public class EWSTests
    {
        static EWS Connected(string url = "https://mail.example.com")
        {
            EWS ews = new EWS(url, "EXAMPLE", "fax", "secret");
            ews.Connect();
            return ews;
        }

        static string[] Names(List<EWSContact> contacts)
        {
            return contacts.Select(c => c.DisplayName).ToArray();
        }

        [Fact]
        public void GetContactsReturnsFaxContacts()
        {
            EWSContact zhang = Connected().GetContacts(true).Single(c => c.DisplayName == "Zhang Wei");
            Assert.Equal(new[] { "Gartevio", "+86 10 5555 0101", "fax", "zhang.wei@example.com", "AAMk-c1" },
                new[] { zhang.CompanyName, zhang.Address, zhang.AddressType, zhang.NotifyAddress, zhang.AddressID });
        }

        [Fact]
        public void GetPublicContactsReturnsFolderFaxContacts()
        {
            EWSContact office = Connected().GetPublicContacts("Fax", true).First();
            Assert.Equal(new[] { "Head Office", "Gartevio", "+1 555 0100", "fax", "office@example.com" },
                new[] { office.DisplayName, office.CompanyName, office.Address, office.AddressType, office.NotifyAddress });
        }

        [Theory]
        [InlineData("https://mail.example.com")]
        [InlineData("https://mail.example.com/")]
        public void UrlWithOrWithoutTrailingSlashReachesTheService(string url)
        {
            // Both forms pass because Bind compares Uri objects, and a bare host gets the root
            // path "/", so the two URLs are equal.
            Assert.Equal(3, Connected(url).GetContacts(true).Count);
        }

        [Fact]
        public void GetContactsLeavesOutContactsWithoutFaxAndGroupsAndSortsByName()
        {
            List<EWSContact> contacts = Connected().GetContacts(true);
            Assert.Equal(new[] { "Anna Berg", "Maria Lopez", "Zhang Wei" }, Names(contacts));
            // The first contact, Anna Berg, is expected to have an empty NotifyAddress rather than
            // null.
            Assert.Equal(string.Empty, contacts[0].NotifyAddress);
        }

        [Fact]
        public void GetPublicContactsTakesOnlyTheExactFolderNameAndItemClass()
        {
            Assert.Equal(new[] { "Head Office", "Warehouse" }, Names(Connected().GetPublicContacts("Fax", true)));
        }

        [Theory]
        [InlineData("Empty")]
        [InlineData("No such folder")]
        public void EmptyOrUnknownPublicFolderGivesEmptyList(string folderName)
        {
            // An empty folder and a missing folder are both expected to give an empty list rather
            // than an exception.
            Assert.Empty(Connected().GetPublicContacts(folderName, true));
        }

        [Fact]
        public void ConnectByAutodiscoverAcceptsOnlyAnHttpsRedirect()
        {
            EWS ews = new EWS("example.com", "EXAMPLE", "fax", "secret");
            ews.Connect("example.com", "zhang.wei@example.com");
            Assert.Equal(new[] { "Anna Berg", "Maria Lopez", "Zhang Wei" }, Names(ews.GetContacts(true)));
            Assert.Throws<InvalidOperationException>(() => ews.Connect("example.net", "fax@example.net"));
        }
    }
}
