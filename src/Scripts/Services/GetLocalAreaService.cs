/*
 * Provides a development's local-area data, keeping each result in memory by development id. On a
 * miss, the JSON comes either from "{id}/ServiceCache/localArea.txt" or, when not in cache mode,
 * from the web API called with the registration key. Both paths parse through the same method,
 * which deserializes a LocalAreaApiResultModel and converts it with FromApi.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.LocalArea;

namespace BraviLor.Scripts.Services
{
    public class GetLocalAreaService : IGetLocalAreaService
    {
        /// <summary>
        /// Entries are only added, never removed, so a stored LocalArea is returned as the same
        /// instance for every later call with that id.
        /// </summary>
        private readonly Dictionary<int, LocalArea> _localAreas = new Dictionary<int, LocalArea>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/localArea.txt";
        public GetLocalAreaService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<LocalArea> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_localAreas.ContainsKey(developmentId))
                return _localAreas[developmentId];
            
            // A failure from either path propagates out before the store, so nothing is stored for
            // that id and the next call retries.
            var localArea = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            _localAreas[developmentId] = localArea;
            return localArea;
        }
        
        private async Task<LocalArea> GetFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }
        
        private async Task<LocalArea> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // The URL ends with "/{id}/{IgnoreLockState}".
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetLocalArea}/{developmentId}/{AppSettings.IgnoreLockState}";
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            try
            {
                var str = await client.GetStringAsync(url);
                // Parsing comes before the save, so a response that fails to deserialize is never
                // written to the cache file.
                var localArea = Parse(str);

                // Locked developments skip the disk write, so a cached run relies on whatever file
                // already exists.
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(str, developmentId + $"/{FileName}");

                return localArea;
            }
            catch (System.Exception)
            {
                // The exception is rethrown unchanged, with no logging, unlike the sibling
                // services.
                throw;
            } 
        }
        
        private LocalArea Parse(string data)
        {
            var apiModel = JsonConvert.DeserializeObject<LocalAreaApiResultModel>(data);
            return apiModel.FromApi();
        }
    }
}
