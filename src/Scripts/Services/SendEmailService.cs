/*
 * Sends a plot or site-plan email request for a development as a JSON POST and reports success as
 * a bool. The call builds a payload from the recipient, name and ids, serializes it with Json.NET,
 * and adds the development's registration key as a header.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraviLor.Scripts.Services
{
    public class SendEmailService : ISendEmailService
    {
        /// <summary>
        /// Json.NET honours DataContract and DataMember names, so the fields go out under lower
        /// camel-case keys. Because the class opts in with DataContract, only members marked
        /// DataMember are serialized. CC and Bcc are never assigned, so they are sent as null.
        /// </summary>
        [DataContract]
        private class SendEmailPayload
        {
            [DataMember(Name = "developmentId")] public int DevelopmentId;

            [DataMember(Name = "plotIds")] public int[] PlotIds;

            [DataMember(Name = "sitePlanIds")] public int[] SiteplanIds;

            [DataMember(Name = "mailType")] public int MailType;

            [DataMember(Name = "to")] public string[] To;

            [DataMember(Name = "cc")] public string[] CC;

            [DataMember(Name = "bcc")] public string[] Bcc;

            [DataMember(Name = "name")] public string Name;

            [DataMember(Name = "surname")] public string Surname;
        }

        public async Task<bool> SendEmail(DevelopmentInfo developmentInfo, string recipient, string name, string surname, int[] ids, bool isSitePlan)
        {
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.SendEMail}";
            var payload = new SendEmailPayload
            {
                Name = name,
                Surname = surname,
                PlotIds = !isSitePlan ? ids : new int[] { },
                SiteplanIds = isSitePlan ? ids : new int[] { },
                MailType = 1,
                To = new[] { recipient },
                DevelopmentId = developmentInfo.Id
            };

            using var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);

            try
            {
                using var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                using var response = await client.PostAsync(url, content);

                // Only status 200 counts as success, so other 2xx codes such as 204 return false.
                return response.StatusCode == System.Net.HttpStatusCode.OK;

            }
            catch (Exception)
            {
                // Network and serialization exceptions are swallowed and turned into false, so
                // callers cannot tell them apart from a non-200 reply.
                return false;
            }
        }
    }
}
