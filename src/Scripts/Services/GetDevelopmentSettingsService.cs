/*
 * Loads the settings for one development and keeps them in memory, keyed by development id, so
 * later calls for an id already stored return the same object without reloading. On a miss, Get
 * uses AppSettings.IsLoadingFromCache to choose the source: either a text file in the
 * development's folder, or a web API request that sends the development's registration key as a
 * header. The web path writes the raw response to that same file unless the development is locked,
 * so a later cached run reads back the JSON it parsed. Both paths deserialize through Parse and
 * then convert with FromAPI.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using UnityEngine;

namespace BraviLor.Scripts.Services
{
    
    public class GetDevelopmentSettingsService : IGetDevelopmentSettingsService
    {
        /// <summary>
        /// Entries are only ever added or overwritten and never removed, so each one lasts as long
        /// as this service instance.
        /// </summary>
        private readonly Dictionary<int, DevelopmentSettings> _developmentSettings = new Dictionary<int, DevelopmentSettings>();
        private readonly IFileUtility _fileUtility;
        /// <summary>
        /// The path is relative to the development id, e.g. id 12 gives
        /// "12/ServiceCache/developmentSettingsService.txt".
        /// </summary>
        private const string FileName = "ServiceCache/developmentSettingsService.txt";
        public GetDevelopmentSettingsService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<DevelopmentSettings> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            
            if (_developmentSettings.ContainsKey(developmentId))
                return _developmentSettings[developmentId];

            // The cache flag is read only on a miss, so changing it later affects only ids that
            // are not yet stored.
            var developmentSettings = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            _developmentSettings[developmentId] = developmentSettings;
            
            return developmentSettings;
        }

        private async Task<DevelopmentSettings> GetFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }

        private async Task<DevelopmentSettings> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetDevelopmentSettings}/{developmentId}/{AppSettings.IgnoreLockState}";
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            DevelopmentSettings settings;
            try
            {
                var str = await client.GetStringAsync(url);
                // Parsing runs before the save, so a body that is not valid JSON throws here and
                // is never written to the cache file.
                settings = Parse(str);

                // Locked developments are fetched but never written to disk.
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(str, developmentId + $"/{FileName}");
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                // Rethrowing keeps the original stack trace, and Get never reaches its dictionary
                // store, so a failed id is retried on the next call.
                throw;
            }
            
            return settings;
        }

        private DevelopmentSettings Parse(string str)
        {
            var apiResultModel = JsonConvert.DeserializeObject<DevelopmentSettingsResultModel>(str);
            return apiResultModel.FromAPI();
        }
    }
}
