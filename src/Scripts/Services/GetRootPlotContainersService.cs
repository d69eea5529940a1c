/*
 * Supplies the top-level plot containers of a development, keeping each list in memory by
 * development id. On a miss, the JSON is read from "{id}/ServiceCache/rootPlotContainer.txt" in
 * cache mode, or fetched from the web API with the registration key. The web path writes the raw
 * response to that file before parsing it, unless the development is locked. Either way, Parse
 * converts each API model with FromApi into a fresh list.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Services
{
    public class GetRootPlotContainersService : IGetRootPlotContainersService
    {
        /// <summary>
        /// Entries are never removed, so each id is loaded once per service instance unless a load
        /// throws, and callers share the stored list.
        /// </summary>
        private readonly Dictionary<int, List<PlotContainer>> _rootPlotContainers = new Dictionary<int, List<PlotContainer>>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/rootPlotContainer.txt";

        public GetRootPlotContainersService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<List<PlotContainer>> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_rootPlotContainers.ContainsKey(developmentId))
                return _rootPlotContainers[developmentId];

            // If loading throws, the store below is skipped and the id stays uncached, so the next
            // call tries again.
            var rootPlotContainers = AppSettings.IsLoadingFromCache ? await LoadFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            _rootPlotContainers[developmentId] = rootPlotContainers;

            return rootPlotContainers;
        }

        private async Task<List<PlotContainer>> LoadFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }

        private async Task<List<PlotContainer>> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // The URL path segments are the route, the development id and
            // AppSettings.IgnoreLockState.
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetPlotsContainer}/{developmentId}/{AppSettings.IgnoreLockState}";
            
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            try
            {
                var returnStr = await client.GetStringAsync(url);
                
                // Saving happens before Parse, so an unparsable response is still written to the
                // file and will throw again when read back in cache mode.
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(returnStr, developmentId + $"/{FileName}");
                
                return Parse(returnStr);
            }
            catch (System.Exception)
            {
                // The exception is rethrown without logging.
                throw;
            }
        }

        private List<PlotContainer> Parse(string text)
        {
            var plotContainers = new List<PlotContainer>();
            var data = JsonConvert.DeserializeObject<List<PlotContainerApiResultModel>>(text);
            
            // A JSON null body gives an empty list, never null.
            if (data == null)
                return plotContainers;
            
            foreach (var container in data)
            {
                plotContainers.Add(container.FromApi());
            }

            return plotContainers;
        }
    }
}
