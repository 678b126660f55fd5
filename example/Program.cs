using System;
using System.Collections.Generic;
namespace GARTEVIO.Exchange.Example
{
    /// <summary>
    /// Prints the fax contacts of a mailbox and of one of its public folders.
    /// Arguments: URL DOMAIN USER PASSWORD FOLDER [EMAIL]; with EMAIL, it connects by Autodiscover
    /// and URL is the redirect domain.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            EWS ews = new EWS(args[0], args[1], args[2], args[3]);
            if (args.Length > 5)
            {
                ews.Connect(args[0], args[5]);
            }
            else
            {
                ews.Connect();
            }
            Print("Contacts", ews.GetContacts(true));
            Print("Public folder " + args[4], ews.GetPublicContacts(args[4], true));
        }

        static void Print(string title, List<EWSContact> contacts)
        {
            Console.WriteLine(title + ":");
            foreach (EWSContact contact in contacts)
            {
                Console.WriteLine("  DisplayName={0}; CompanyName={1}; Address={2}; AddressType={3}; NotifyAddress={4}; AddressID={5}",
                    contact.DisplayName, contact.CompanyName, contact.Address, contact.AddressType, contact.NotifyAddress, contact.AddressID);
            }
        }
    }
}
