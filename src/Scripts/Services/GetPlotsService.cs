/*
 * Loads all plots for a development and keeps each list in memory by development id, so later
 * calls for that id return the stored list. On a miss, AppSettings.IsLoadingFromCache chooses
 * between reading "{id}/ServiceCache/plots.txt" and calling the web API with the development's
 * registration key. The web path parses first and saves the raw response only after parsing
 * succeeds, and skips the save for locked developments. Both paths share a static Parse that maps
 * each API model through FromApi.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.Property;
using UnityEngine;

namespace BraviLor.Scripts.Services
{
    public class GetPlotsService : IGetPlotsService
    {
        /// <summary>
        /// No entry is ever removed, so the same List instance is handed to every caller, and a
        /// change one caller makes to it is seen by the others.
        /// </summary>
        private readonly Dictionary<int, List<Plot>> _plots = new Dictionary<int, List<Plot>>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/plots.txt";

        public GetPlotsService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<List<Plot>> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            
            if (_plots.ContainsKey(developmentId))
                return _plots[developmentId];

            // An exception from either source leaves the dictionary untouched for this id.
            var plots = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            
            _plots[developmentId] = plots;
            return plots;
        }
        
        private async Task<List<Plot>> GetFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }
        
        private async Task<List<Plot>> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // URL form is "{ApiUrl}{route}/{id}/{IgnoreLockState}".
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetPlots}/{developmentId}/{AppSettings.IgnoreLockState}";
            
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            try
            {
                var data = await client.GetStringAsync(url);
                // Parsing before saving keeps unparsable responses out of the cache file.
                var plotList = Parse(data);
                
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(data, developmentId + $"/{FileName}");
                
                return plotList;
            }
            catch (System.Exception ex)
            {
                // The message is logged and the original exception is rethrown to the caller.
                Debug.Log(ex.Message);
                throw;
            }
        }

        private static List<Plot> Parse(string returnStr)
        {
            var plotsList = new List<Plot>();
            
            var apiResultPlotModels = JsonConvert.DeserializeObject<List<PlotApiResultModel>>(returnStr);

            // A JSON null body gives an empty list rather than null.
            if (apiResultPlotModels == null)
                return plotsList;
            
            // Plots are added in the order the response lists them, one Plot per API model.
            foreach (var plot in apiResultPlotModels)
            {
                plotsList.Add(plot.FromApi());
            }

            return plotsList;
        }
    }
}
