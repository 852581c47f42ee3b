using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LotusNotesAgent
{
    /// <summary>
    /// A contact, and also one of its postal addresses: an address record uses only TypeAddress
    /// ("work" or "home") and the address fields.
    /// </summary>
    [Serializable]
    public class SydedexMailContact
    {
        public string ContactID { get; set; }

        /// <summary>
        /// Note id of the source document, the key of already migrated contacts.
        /// </summary>
        public string SourceRefId { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Company { get; set; }
        public string JobTitle { get; set; }
        public string WWWPage { get; set; }
        public string MobilePhone { get; set; }
        public string BusinessPhone { get; set; }
        public string Fax { get; set; }
        public string HomePhone { get; set; }
        public Collection<string> EmailAddresses { get; set; }
        public List<SydedexMailContact> ListPhysicalAddress { get; set; }

        public string TypeAddress { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }
}
