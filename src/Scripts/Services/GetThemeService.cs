/*
 * Fetches the visual theme for a development and caches it per development id for the life of the
 * service. It reads a saved JSON file when AppSettings.IsLoadingFromCache is set, and otherwise
 * calls the GetStyle endpoint with the development's registration key as a header. A fetched
 * response is written to disk only for unlocked developments. Parse then turns the API model into
 * a Theme.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using UnityEngine;

namespace BraviLor.Scripts.Services
{
    public class GetThemeService : IGetThemeService
    {
        private readonly IFileUtility _fileUtility;

        private const string FileName = "ServiceCache/theme.txt";

        /// <summary>
        /// Entries are never removed, so a theme loaded once is reused for every later request with
        /// the same id.
        /// </summary>
        private readonly Dictionary<int, Theme> _themes = new Dictionary<int, Theme>();

        public GetThemeService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public async Task<Theme> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_themes.ContainsKey(developmentId))
            {
                return _themes[developmentId];
            }

            Theme theme = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentId) : await GetFromWebApi(developmentInfo);

            _themes[developmentId] = theme;
            return theme;
        }

        private async Task<Theme> GetFromLocal(int developmentId)
        {
            var returnStr = await _fileUtility.LoadTextFromFile(developmentId + "/" + FileName);
            return Parse(returnStr);
        }

        private async Task<Theme> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // With id 7 and IgnoreLockState true, the URL becomes {ApiUrl}api/v1/GetStyle/7/True.
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetStyle}/{developmentId}/{AppSettings.IgnoreLockState}";

            using var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);

            try
            {
                var returnStr = await client.GetStringAsync(url);
                var theme = Parse(returnStr);
                // LockStatus is read through the base DevelopmentInfo type, so the stored flag
                // decides here, not the root class's IgnoreLockState override.
                if (!developmentInfo.LockStatus)
                {
                    await _fileUtility.SaveTextToLocalFile(returnStr, developmentId + "/" + FileName);
                }

                return theme;
            }
            catch (Exception e)
            {
                // The message is logged and the exception rethrown, so Get fails and nothing is
                // cached for that id.
                Debug.Log(e.Message);
                throw;
            }
        }

        private static Theme Parse(string data)
        {
            // The mapping to Theme is done by ThemeFromAPI on the deserialized API model.
            var themeApiModel = JsonConvert.DeserializeObject<ThemeApiResultModel>(data);
            return themeApiModel.ThemeFromAPI();
        }
    }
}
