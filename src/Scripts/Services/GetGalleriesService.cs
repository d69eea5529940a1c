/*
 * Fetches the list of galleries for a development and keeps each list in memory by development id.
 * Get returns a stored list when there is one. Otherwise AppSettings.IsLoadingFromCache decides
 * whether the JSON comes from the file "{id}/ServiceCache/galleries.txt" or from the web API,
 * which is called with the development's registration key. A successful web response is parsed and
 * then, unless the development is locked, saved as raw text to that file for later cached runs.
 * Parse turns each API model into a Gallery and turns a JSON null into an empty list.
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
    public class GetGalleriesService : IGetGalleriesService
    {
        /// <summary>
        /// Entries are never removed, so a list stays stored for the life of the service, and
        /// callers get the same list instance each time.
        /// </summary>
        private readonly Dictionary<int, List<Gallery>> _galleries = new Dictionary<int, List<Gallery>>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/galleries.txt";

        public GetGalleriesService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }
        

        public async Task<List<Gallery>> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_galleries.ContainsKey(developmentId))
                return _galleries[developmentId];

            var galleries = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            _galleries[developmentId] = galleries;
            return galleries;
        }
        
        private async Task<List<Gallery>> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // URL shape is "{ApiUrl}{route}/{id}/{IgnoreLockState}".
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetGalleries}/{developmentId}/{AppSettings.IgnoreLockState}";

            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);
            
            List<Gallery> galleries;
            try
            {
                var str = await client.GetStringAsync(url);
                // Parsing runs before the save, so an unparsable response throws and leaves the
                // cache file as it was.
                galleries = Parse(str);

                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(str, developmentId + $"/{FileName}");
            }
            catch (System.Exception ex)
            {
                // Only the message is logged. The rethrow skips the dictionary store in Get, so
                // the next call tries again.
                Debug.Log(ex.Message);
                throw;
            } 
            
            return galleries;
        }

        private async Task<List<Gallery>> GetFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }
        
        private List<Gallery> Parse(string source)
        {
            var res = new List<Gallery>();
            var galleries = JsonConvert.DeserializeObject<List<GalleryApiResultModel>>(source);

            // A body of JSON null deserializes to null, and this gives an empty list instead, so
            // callers never receive a null list from this path.
            if (galleries == null)
                return res;
            
            // Galleries keep the order in which the response lists them.
            foreach (var apiResultModel in galleries)
            {
                res.Add(apiResultModel.FromApi());
            }
            
            return res;
        }
    }
}
