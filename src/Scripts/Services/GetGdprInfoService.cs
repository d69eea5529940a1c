/*
 * Supplies the GDPR texts for a development, keeping each result in memory by development id. On a
 * miss, cached mode reads a GdprInfo object straight from "{id}/ServiceCache/gdprInfo.txt" through
 * LoadObjectFromLocal. Online mode requests the API with the registration key, parses the JSON,
 * and, unless the development is locked, saves the parsed object rather than the raw response. The
 * file therefore holds the GdprInfo serialization, not the API's shape, and both paths agree on
 * that format.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraviLor.Scripts.Models;
using UnityEngine;

namespace BraviLor.Scripts.Services
{
    public class GetGdprInfoService : IGdprInfoService
    {
        private readonly Dictionary<int, GdprInfo> _gdprInfos = new Dictionary<int, GdprInfo>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/gdprInfo.txt";
        public GetGdprInfoService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }
        
        public async Task<GdprInfo> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_gdprInfos.ContainsKey(developmentId))
                return _gdprInfos[developmentId];

            // Unlike the other paths, the cached branch skips Parse, because the file was written
            // by SerializeAndSaveToLocalFile from a GdprInfo.
            var gdprInfo = AppSettings.IsLoadingFromCache ? await _fileUtility.LoadObjectFromLocal<GdprInfo>(developmentId + $"/{FileName}") : await GetFromWebApi(developmentInfo);
            _gdprInfos[developmentId] = gdprInfo;
           
            return gdprInfo;
        }
        
        private async Task<GdprInfo> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // This URL has no IgnoreLockState segment, only the route and the id.
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetGdprInformation}/{developmentId}";
            
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            GdprInfo gdprInfo;
            try
            {
                var str = await client.GetStringAsync(url);
                gdprInfo = Parse(str);

                if (!developmentInfo.LockStatus)
                    await _fileUtility.SerializeAndSaveToLocalFile(gdprInfo, developmentId + $"/{FileName}");
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                throw;
            } 
            
            return gdprInfo;
        }
        
        private GdprInfo Parse(string data)
        {
            // JSON null gives an empty GdprInfo. A missing key makes Value<string> return null for
            // that one field.
            var json = JsonConvert.DeserializeObject<JObject>(data);
            if (json == null)
                return new GdprInfo();
            
            return new GdprInfo
            {
                GdprWarningText = json.Value<string>("gdprDescriptionText"),
                GdprConsentText = json.Value<string>("gdprConsentText")
            };
        }
    }
}
