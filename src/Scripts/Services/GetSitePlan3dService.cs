/*
 * Loads the 3D site plans for a development and remembers them per development id. On the first
 * request for an id, it reads either a saved JSON file or the web API, depending on
 * AppSettings.IsLoadingFromCache. The web path saves the raw response to a per-development file
 * when the development is not locked, so a later cache-mode run reads the same JSON back. Both
 * paths go through Parse, which maps the API models to Siteplan3D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.Property;
using System.Net.Http;
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public class GetSitePlan3dService : IGetSitePlan3dService
    {
        private readonly IFileUtility _fileUtility;

        private const string FileName = "ServiceCache/siteplan3D.txt";

        /// <summary>
        /// An in-memory cache that lives as long as this service instance and is never evicted.
        /// Repeat requests return the same list object, and a null result is cached too.
        /// </summary>
        private readonly Dictionary<int, List<Siteplan3D>> _sitePlans3D = new Dictionary<int, List<Siteplan3D>>();

        public GetSitePlan3dService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<List<Siteplan3D>> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_sitePlans3D.ContainsKey(developmentId))
            {
                return _sitePlans3D[developmentId];
            }

            List<Siteplan3D> sitePlans = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentInfo.Id) : await GetFromWebApi(developmentInfo);

            _sitePlans3D[developmentId] = sitePlans;
            return sitePlans;
        }

        private async Task<List<Siteplan3D>> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // With id 12 and IgnoreLockState false, the URL becomes
            // {ApiUrl}api/v1/GetThreeDSitePlan/12/False, because bool formats as "True" or
            // "False".
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.Get3DSitePlan}/{developmentId}/{AppSettings.IgnoreLockState}";

            using var client = new System.Net.Http.HttpClient();

            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);

            try
            {
                var returnStr = await client.GetStringAsync(url);
                var parsedData = Parse(returnStr);

                // Locked developments are still fetched and returned, but their response is not
                // written to the local file.
                if (!developmentInfo.LockStatus)
                {
                    await _fileUtility.SaveTextToLocalFile(returnStr, developmentId + "/" + FileName);
                }

                return parsedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<List<Siteplan3D>> GetFromLocal(int developmentId)
        {
            // The path is relative to the file utility's root, for example
            // "12/ServiceCache/siteplan3D.txt".
            var returnStr = await _fileUtility.LoadTextFromFile(developmentId + "/" + FileName);
            return Parse(returnStr);
        }

        private List<Siteplan3D> Parse(string returnStr)
        {
            var apiSiteplans = JsonConvert.DeserializeObject<List<ThreeDSitePlanApiResultModel>>(returnStr);
            // Deserializing the JSON literal null yields null here. Get then caches and returns
            // that null.
            if (apiSiteplans == null)
            {
                return null;
            }

            return apiSiteplans.Select(model => model.FromApi()).ToList();
        }
    }
}
