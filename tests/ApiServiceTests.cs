/*
 * Runs the customer, favourites and e-mail services against the API through the IoC container,
 * with the app built but not started. Each test first loads the development, so the registration
 * key and plot ids come from the server, and then awaits service tasks by pumping frames through
 * TestApp.Run until they complete. Success paths check the server's state by reading it back.
 * Refusal paths expect false or an error message instead of an exception, except an unknown
 * customer's favourites, whose task faults. Sent mail is read back from the server's sent-emails
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Customer;
using BraviLor.Scripts.Services;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class ApiServiceTests
    {
        [Fact]
        public void CustomerIsCreatedAndFavouritesChangeOnTheServer()
        {
            using var app = new TestApp(start: false);
            // Development must run before Plots, because it sets the active development that Plots
            // reads.
            string key = Development().RegistrationKey;
            var favourites = IoC.Resolve<IFavouritesService>();
            List<int> plots = Plots();
            // The customer has to exist before any favourites call; this result reports success
            // through IsSuccessful rather than as a bool.
            var created = Await(IoC.Resolve<ICustomerService>().CreateCustomer("ann@example.com", "Ann", "Lee", key));
            Assert.True(created.IsSuccessful);
            Assert.True(Await(favourites.AddPlotsToFavourites("ann@example.com", plots, key)));
            // Removing the first plot leaves plots.Skip(1), in the server's order: for example,
            // plots [3, 7, 9] minus [3] must read back as [7, 9].
            Assert.True(Await(favourites.RemovePlotsFromFavourites("ann@example.com", plots.Take(1).ToList(), key)));
            var customer = Await(favourites.GetCustomerFavourites("ann@example.com", key));
            Assert.Equal(("Ann", "Lee"), (customer.Name, customer.Surname));
            Assert.Equal(plots.Skip(1), customer.Favourites);
            // Clearing is checked by reading back a customer with an empty Favourites list, not a
            // missing customer.
            Assert.True(Await(favourites.ClearFavourites("ann@example.com", key)));
            Assert.Empty(Await(favourites.GetCustomerFavourites("ann@example.com", key)).Favourites);
        }

        [Fact]
        public void PlotsAndSitePlansAreMailed()
        {
            using var app = new TestApp(start: false);
            DevelopmentInfo development = Development();
            var mail = IoC.Resolve<ISendEmailService>();
            int[] plots = Plots().ToArray();
            // Site plan ids are the ids of the development's root plot containers, a separate set
            // from the plot ids.
            int[] sitePlans = Await(IoC.Resolve<IGetRootPlotContainersService>().Get(development)).Select(c => c.Id).ToArray();
            // The last argument sends the ids as site plans: the server records them under
            // sitePlanIds and leaves plotIds empty.
            Assert.True(Await(mail.SendEmail(development, "ann@example.com", "Ann", "Lee", plots, false)));
            Assert.True(Await(mail.SendEmail(development, "bob@example.com", "Bob", "Ray", sitePlans, true)));
            // Messages are listed in send order, so index 0 is Ann's plots and index 1 is Bob's
            // site plans.
            JsonArray sent = SentEmails();
            Assert.Equal(2, sent.Count);
            Assert.Equal("ann@example.com", (string)sent[0]["to"][0]);
            Assert.Equal(plots, sent[0]["plotIds"].AsArray().Select(id => (int)id));
            Assert.Equal(sitePlans, sent[1]["sitePlanIds"].AsArray().Select(id => (int)id));
            Assert.Empty(sent[1]["plotIds"].AsArray());
        }

        [Fact]
        public void BadCustomerRequestsReturnTheServersMessage()
        {
            using var app = new TestApp(start: false);
            string key = Development().RegistrationKey;
            var customers = IoC.Resolve<ICustomerService>();
            Assert.True(Await(customers.CreateCustomer("ann@example.com", "Ann", "Lee", key)).IsSuccessful);
            // A duplicate e-mail, a null e-mail and a wrong registration key all come back
            // unsuccessful; the first two also carry the server's text in ErrorMessage.
            var taken = Await(customers.CreateCustomer("ann@example.com", "Ann", "Other", key));
            var noEmail = Await(customers.CreateCustomer(null, "Bob", "Ray", key));
            Assert.False(Await(customers.CreateCustomer("bob@example.com", "Bob", "Ray", "wrong")).IsSuccessful);
            Assert.False(taken.IsSuccessful);
            Assert.Contains("ann@example.com already exists", taken.ErrorMessage);
            Assert.False(noEmail.IsSuccessful);
            Assert.Contains("e-mail address is required", noEmail.ErrorMessage);
        }

        [Fact]
        public void RefusedFavouriteChangesReturnFalse()
        {
            using var app = new TestApp(start: false);
            string key = Development().RegistrationKey;
            var favourites = IoC.Resolve<IFavouritesService>();
            List<int> plots = Plots();
            Await(IoC.Resolve<ICustomerService>().CreateCustomer("ann@example.com", "Ann", "Lee", key));
            Assert.True(Await(favourites.AddPlotsToFavourites("ann@example.com", plots, key)));
            // plots.Max() + 1 is above every known plot id, so it names no plot and the server
            // refuses to add it.
            Assert.False(Await(favourites.AddPlotsToFavourites("ann@example.com", new List<int> { plots.Max() + 1 }, key)));
            // Bob was never created, so removing his favourites is refused.
            Assert.False(Await(favourites.RemovePlotsFromFavourites("bob@example.com", plots, key)));
            Assert.False(Await(favourites.ClearFavourites("ann@example.com", "wrong")));
            // None of the refused calls changed Ann's favourites.
            Assert.Equal(plots, Await(favourites.GetCustomerFavourites("ann@example.com", key)).Favourites);
            // An unknown customer's lookup faults instead of returning a result. The test waits
            // only for completion, because reading Result would throw; the fault wraps an
            // HttpRequestException.
            Task<GetCustomerFavouritesApiResult> unknown = favourites.GetCustomerFavourites("bob@example.com", key);
            Assert.True(TestApp.Run(() => unknown.IsCompleted));
            Assert.IsType<HttpRequestException>(unknown.Exception?.InnerException);
        }

        [Fact]
        public void RefusedEmailsReturnFalse()
        {
            using var app = new TestApp(start: false);
            DevelopmentInfo development = Development();
            var mail = IoC.Resolve<ISendEmailService>();
            int[] plots = Plots().ToArray();
            // A null recipient is refused.
            Assert.False(Await(mail.SendEmail(development, null, "Ann", "Lee", plots, false)));
            Assert.False(Await(mail.SendEmail(development, "ann@example.com", "Ann", "Lee", new[] { plots.Max() + 1 }, false)));
            // Changing the key on the development object makes the next send use the wrong key.
            development.RegistrationKey = "wrong";
            Assert.False(Await(mail.SendEmail(development, "ann@example.com", "Ann", "Lee", plots, false)));
            // None of the refused sends reached the sent list.
            Assert.Empty(SentEmails());
        }

        /// <summary>
        /// Pumps frames until the task completes and asserts that it did; Result then throws an
        /// AggregateException if the task faulted.
        /// </summary>
        private static T Await<T>(Task<T> task)
        {
            Assert.True(TestApp.Run(() => task.IsCompleted));
            return task.Result;
        }

        // The development as the start makes it active (CacheCanvasViewModel.LoadDevelopment).
        private static DevelopmentInfo Development()
        {
            // The root development info service fills in the rest of the info from the server. Its
            // result becomes the active development, which Plots reads.
            var info = new DevelopmentInfo { Id = AppSettings.DevelopmentId, RegistrationKey = AppSettings.DevelopmentRegistrationKey };
            return ServiceLocator.Instance.ApplicationViewModel.ActiveDevelopmentInfo =
                Await(IoC.Resolve<IGetRootDevelopmentInfoService>().Get(info));
        }

        /// <summary>
        /// The ids of the active development's plots, in the order the service returns them.
        /// </summary>
        private static List<int> Plots() =>
            Await(IoC.Resolve<IGetPlotsService>().Get(ServiceLocator.Instance.ApplicationViewModel.ActiveDevelopmentInfo))
                .Select(p => p.Id).ToList();

        /// <summary>
        /// Reads the server's record of sent e-mails with a separate HttpClient, awaited the same
        /// way.
        /// </summary>
        private static JsonArray SentEmails() =>
            JsonNode.Parse(Await(new HttpClient().GetStringAsync(AppSettings.ApiUrl + "_stub/sent-emails"))).AsArray();
    }
}
