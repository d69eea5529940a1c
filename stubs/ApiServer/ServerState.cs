// Stands in for the API server's store of what clients create: AssetsApi sessions, customers with
// their favourite plots, and sent e-mails, in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public sealed class Customer
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public List<int> FavouritePlotIds { get; } = new List<int>();
    }

    public sealed class ServerState
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, HashSet<int>> _sessions = new Dictionary<string, HashSet<int>>();
        private readonly Dictionary<string, Customer> _customers = new Dictionary<string, Customer>();
        private readonly List<JsonObject> _sentEmails = new List<JsonObject>();

        // A session token for the development ids it may read the assets of.
        public string OpenSession(IEnumerable<int> developmentIds)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _sessions[token] = developmentIds.ToHashSet();
            }

            return token;
        }

        public HashSet<int> Session(string token)
        {
            lock (_lock)
            {
                return token != null && _sessions.TryGetValue(token, out var ids) ? ids : null;
            }
        }

        // Customers are a development's; an e-mail address names one whatever its case. Null when taken.
        public Customer AddCustomer(int developmentId, string email, string name, string surname)
        {
            lock (_lock)
            {
                var customer = new Customer { Id = _customers.Count + 1, Email = email, Name = name, Surname = surname };
                return _customers.TryAdd(developmentId + "|" + email.ToLowerInvariant(), customer) ? customer : null;
            }
        }

        // Runs the action on the customer under the lock; false when there is no such customer.
        public bool WithCustomer(int developmentId, string email, Action<Customer> action)
        {
            lock (_lock)
            {
                if (email == null || !_customers.TryGetValue(developmentId + "|" + email.Trim().ToLowerInvariant(), out var customer))
                {
                    return false;
                }

                action(customer);
                return true;
            }
        }

        public int RecordEmail(JsonObject email)
        {
            lock (_lock)
            {
                email["id"] = _sentEmails.Count + 1;
                email["sentAt"] = DateTime.UtcNow.ToString("o");
                _sentEmails.Add(email);
                return _sentEmails.Count;
            }
        }

        public JsonArray SentEmails()
        {
            lock (_lock)
            {
                return new JsonArray(_sentEmails.Select(e => e.DeepClone()).ToArray());
            }
        }
    }
}
