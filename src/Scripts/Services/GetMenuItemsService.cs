/*
 * Builds a development's navigation menu as a tree under a synthetic root folder, keeping each
 * tree in memory by development id. On a miss, the JSON comes from
 * "{id}/ServiceCache/menuItems.txt" in cache mode, or from the web API. The API request carries a
 * menu type taken from the customer and tablet flags. The raw response is saved before parsing,
 * unless the development is locked. Parse wraps the converted items as children of the root.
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
    public class GetMenuItemsService : IGetMenuItemsService
    {
        /// <summary>
        /// The key is only the development id, not the menu type, so a mode flag that changes after
        /// the first load does not trigger a refetch.
        /// </summary>
        private readonly Dictionary<int, NavigationItem> _menuItems = new Dictionary<int, NavigationItem>();
        private readonly IFileUtility _fileUtility;
        private const string FileName = "ServiceCache/menuItems.txt";
        public GetMenuItemsService(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }
        
        public async Task<NavigationItem> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            
            if (_menuItems.ContainsKey(developmentId))
                return _menuItems[developmentId];

            var menuItems = AppSettings.IsLoadingFromCache ? await LoadFromLocal(developmentId) : await GetFromWebApi(developmentInfo);
            _menuItems[developmentId] = menuItems;
            return menuItems;
        }

        private async Task<NavigationItem> LoadFromLocal(int developmentId)
        {
            var str = await _fileUtility.LoadTextFromFile(developmentId + $"/{FileName}");
            return Parse(str);
        }

        private async Task<NavigationItem> GetFromWebApi(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            // Customer mode takes priority: customer on gives 4 whatever the tablet flag says,
            // customer off with tablet on gives 2, and both off gives 1.
            var type = AppSettings.IsCustomerMode ? 4 : (AppSettings.IsTabletModeEnabled ? 2 : 1);
            var url = $"{AppSettings.ApiUrl}{Constants.Routes.GetMenuItems}/{developmentId}/{type}/{AppSettings.IgnoreLockState}";
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Registration-Key", developmentInfo.RegistrationKey);

            try
            {
                var data = await client.GetStringAsync(url);

                // The save happens before Parse, so a response that fails to deserialize is still
                // written to the cache file and fails again when read in cache mode.
                if (!developmentInfo.LockStatus)
                    await _fileUtility.SaveTextToLocalFile(data, developmentId + $"/{FileName}");
                
                return Parse(data);
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
                // Only the message is logged. Because of the rethrow, Get stores nothing and later
                // calls retry.
                throw;
            } 
        }

        private static NavigationItem Parse(string returnStr)
        {
            // Every tree has this root, Id 0, named "Root", with type Folder. The API's items
            // become its direct SubNodes in response order.
            var mainMenu = new NavigationItem
            {
                SubNodes = new List<NavigationItem>(),
                Id = 0,
                Name = "Root",
                Type = NavigationItemType.Folder
            };

            var menuItems = JsonConvert.DeserializeObject<List<MenuItemApiResultModel>>(returnStr);

            // A JSON null yields the root with an empty SubNodes list rather than null.
            if (menuItems == null)
                return mainMenu;
            
            foreach (var mi in menuItems)
            {
                mainMenu.SubNodes.Add(mi.FromApi());
            }
            
            return mainMenu;
        }
    }
}
