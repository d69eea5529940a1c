/*
 * Produces the plot-listing settings for a development, sorted by their Order value and kept in
 * memory by development id. Unlike its sibling services, Get receives a raw string from either the
 * cache file "{id}/ServiceCache/plotListingSettings.txt" or the web call, and parses it in one
 * place. The web call saves the response text before any parsing happens, unless the development
 * is locked. That text is then parsed in Get.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.App;
using UnityEngine;

namespace BraviLor.Scripts.Services
{
    public class GetPlotListingSettingsService : IGetPlotListingSettingsService
    {
        private readonly Dictionary<int, List<PlotListingSettings>> _plotListingSettings = new Dictionary<int, List<PlotListingSettings>>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/plotListingSettings.txt";

        public GetPlotListingSettingsService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }
        
        public async Task<List<PlotListingSettings>> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;

            if (_plotListingSettings.ContainsKey(developmentId))
                return _plotListingSettings[developmentId];

            // Both sources give a string, and parsing follows in the next step, so a parse failure
            // from either source throws out of Get before the dictionary store.
            var str = AppSettings.IsLoadingFromCache ? await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}") : await GetFromWebApi(developmentInfo);
            var plotListingSettings = Parse(str);
             // A null result from Parse is stored too, and ContainsKey then reports a hit, so
             // later calls for that id return null without refetching.
             _plotListingSettings[developmentId] = plotListingSettings;

            return plotListingSettings;
        }
        
        private async Task<string> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // This URL has no IgnoreLockState segment.
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetPlotListingSettings}/{developmentId}";
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            string returnStr;
            try
            {
                returnStr = await client.GetStringAsync(url);
                // The text is written before Get parses it, so an unparsable response still ends
                // up in the cache file.
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(returnStr, developmentId + $"/{FileName}");
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                throw;
            }
            
            return returnStr;
        }
        
        private List<PlotListingSettings> Parse(string data)
        {
            var apiResultModel = JsonConvert.DeserializeObject<List<PlotListingSettingsResultModel>>(data);

            // A JSON null makes apiResultModel null, and the null-conditional makes the list null,
            // which is returned as null rather than as an empty list.
            var list = apiResultModel?.ConvertAll(obj => obj.FromApi());

            if (list == null)
                return null;

            // OrderBy is stable, so entries with equal Order keep the response order, e.g. Orders
            // 2, 1, 2 become 1, 2, 2 with the two 2s in their original sequence.
            return list.OrderBy(s => s.Order).ToList();
        }
    }
}
