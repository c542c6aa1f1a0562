// Stand-in for Plugin.ContactService (not served by any registry): the device's contacts are read from the JSON file named by env ALTAVEL_CONTACTS (array of { "Name", "Emails": [...] }); none when unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.ContactService.Shared;

namespace Plugin.ContactService
{
    public interface IContactService
    {
        Task<IList<Contact>> GetContactListAsync();
    }

    public static class CrossContactService
    {
        static readonly IContactService _current = new ContactServiceImplementation();

        public static IContactService Current => _current;

        class ContactServiceImplementation : IContactService
        {
            public const string ContactsVariable = "ALTAVEL_CONTACTS";

            // Read on every call, so edits to the file show up like changes to the phone book.
            public Task<IList<Contact>> GetContactListAsync()
            {
                return Task.Run(() =>
                {
                    var path = Environment.GetEnvironmentVariable(ContactsVariable);
                    if (string.IsNullOrEmpty(path))
                        return (IList<Contact>)new List<Contact>();

                    var contacts = JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(path)) ?? new List<Contact>();
                    foreach (var contact in contacts)
                        contact.Emails = contact.Emails?.Where(e => !string.IsNullOrWhiteSpace(e)).ToList() ?? new List<string>();
                    return (IList<Contact>)contacts.Where(c => c != null).ToList();
                });
            }
        }
    }
}

namespace Plugin.ContactService.Shared
{
    public class Contact
    {
        public string Name { get; set; }

        public List<string> Emails { get; set; } = new List<string>();

        // The first address, as the plugin reports it.
        [JsonIgnore]
        public string Email => Emails?.FirstOrDefault();
    }
}

namespace Plugin.ContactService.Shared.Models
{
    // The app imports this namespace but uses nothing from it.
    public static class ContactModels
    {
    }
}
