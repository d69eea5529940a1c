/*
 * Builds the root development description, either a single development or a group of
 * sub-developments, from the startup JSON. The result is cached per requested id. The JSON comes
 * from a local file or from the API client, depending on AppSettings.IsLoadingFromCache. Fetched
 * responses are written to the per-development file so a cache-mode run can parse the same text
 * later. Parse reads the raw JObject by hand: it chooses the type from "type", then fills either
 * the group data (map, style and children) or the single development's lock flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Utilities;
using System.Net.Http;
using System.Threading.Tasks;

namespace BraviLor.Scripts.Services
{
    public class GetStartupInformationService : IGetRootDevelopmentInfoService
    {
        private readonly IFileUtility _fileUtility;
        private readonly IApiClient _apiClient;

        private const string FileName = "ServiceCache/startup.txt";

        /// <summary>
        /// Keyed by the id of the requested development. Entries stay for the lifetime of the
        /// instance.
        /// </summary>
        private readonly Dictionary<int, RootDevelopmentInfo> _rootDevelopmentInfos = new Dictionary<int, RootDevelopmentInfo>();

        public GetStartupInformationService(IFileUtility fileUtility, IApiClient apiClient)
        {
            _fileUtility = fileUtility;
            _apiClient = apiClient;
        }

        public async Task<RootDevelopmentInfo> Get(DevelopmentInfo developmentInfo)
        {
            var developmentId = developmentInfo.Id;
            if (_rootDevelopmentInfos.ContainsKey(developmentId))
            {
                return _rootDevelopmentInfos[developmentId];
            }

            var rootDevInfo = AppSettings.IsLoadingFromCache ? await GetFromLocal(developmentInfo.Id) : await GetFromWebApi(developmentInfo);

            // Parse does not read an id for the root object, so the requested id is copied onto
            // the result before it is cached.
            rootDevInfo.Id = developmentInfo.Id;
            _rootDevelopmentInfos[developmentId] = rootDevInfo;
            return rootDevInfo;
        }

        private async Task<RootDevelopmentInfo> GetFromLocal(int developmentId)
        {
            var returnStr = await _fileUtility.LoadTextFromFile(developmentId + "/" + FileName);
            return Parse(returnStr);
        }

        private async Task<RootDevelopmentInfo> GetFromWebApi(DevelopmentInfo rootDevelopmentInfo)
        {
            try
            {
                var returnStr = await _apiClient.GetStartupInformation(rootDevelopmentInfo);

                var startupInfo = Parse(returnStr);
                // Unlike the theme and site-plan services, this saves the response whatever the
                // lock status. Parse runs first, so JSON that fails to parse throws before
                // anything is written.
                await _fileUtility.SaveTextToLocalFile(returnStr, rootDevelopmentInfo.Id + "/" + FileName);

                return startupInfo;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private RootDevelopmentInfo Parse(string returnStr)
        {
            var jObject = JsonConvert.DeserializeObject<JObject>(returnStr);
            if (jObject == null)
            {
                return null;
            }

            var rootDevelopmentInfo = new RootDevelopmentInfo()
            {
                Type = jObject.Value<string>("type") == "DevelopmentGroup" ? DevelopmentType.DevelopmentGroup : DevelopmentType.Development,
                Name = jObject.Value<string>("name"),
                RegistrationKey = jObject.Value<string>("registrationKey")
            };

            // For groups the stored lock flag is left false. The RootDevelopmentInfo getter still
            // reports locked when IgnoreLockState is set.
            if (rootDevelopmentInfo.Type == DevelopmentType.DevelopmentGroup)
            {
                rootDevelopmentInfo.DevelopmentGroupInfo = new DevelopmentGroupInfo()
                {
                    MultipleDevelopmentMapProperties = ParseMapData(jObject.Value<JObject>("developmentGroupMap")),
                    Style = ParseStyleData(jObject.Value<JObject>("style")),
                    SubDevelopments = ParseDevelopments(jObject.Value<JArray>("developments"))
                };
            }
            else
            {
                // lockStatus is an integer flag, and only 1 counts as locked. For example, 0 and 2
                // both read as unlocked.
                rootDevelopmentInfo.LockStatus = jObject.Value<int>("lockStatus") == 1;
            }

            return rootDevelopmentInfo;
        }

        private List<ChildDevelopmentInfo> ParseDevelopments(JArray rawData)
        {
            var result = new List<ChildDevelopmentInfo>();

            // Children<JObject>() yields only object elements of the array. Any other kind of
            // element is passed over.
            foreach (var data in rawData.Children<JObject>())
            {
                var developmentInfo = new ChildDevelopmentInfo() { Id = data.Value<int>("id") };
                developmentInfo.Id = data.Value<int>("id");
                // Each child keeps its own registration key and lock flag, separate from the
                // root's.
                developmentInfo.RegistrationKey = data.Value<string>("registrationKey");
                developmentInfo.Name = data.Value<string>("name");
                developmentInfo.KeyFeatures = data.Value<string>("keyFeatures");
                developmentInfo.ImageUrl = data.Value<string>("imageUrl");
                developmentInfo.Latitude = data.Value<double>("latitude");
                developmentInfo.Longitude = data.Value<double>("longitude");
                developmentInfo.HouseDetails = ParseDevelopmentDetail(data.Value<JObject>("houseDetails"));
                developmentInfo.ApartmentDetails = ParseDevelopmentDetail(data.Value<JObject>("apartmentDetails"));
                developmentInfo.LockStatus = data.Value<int>("lockStatus") == 1;

                result.Add(developmentInfo);
            }

            return result;
        }

        private DevelopmentPriceBedroomDetail ParseDevelopmentDetail(JObject rawData)
        {
            var result = new DevelopmentPriceBedroomDetail();
            // An empty object {} has no values, so the detail keeps its defaults: zero bedrooms
            // and prices, and DoesExist false.
            if (rawData.HasValues)
            {
                result.MinBedroomNumber = rawData.Value<int>("minBedroomNumber");
                result.MaxBedroomNumber = rawData.Value<int>("maxBedroomNumber");
                result.MinPrice = rawData.Value<int>("minPrice");
                result.MaxPrice = rawData.Value<int>("maxPrice");
                result.DoesExist = rawData.Value<bool>("doesExists");
            }

            return result;
        }

        private MultipleDevelopmentStyle ParseStyleData(JObject rawData)
        {
            // The colour strings are converted by the ConvertFromHexCode extension. The logo and
            // video values are kept as raw strings.
            return new MultipleDevelopmentStyle()
            {
                MainColour = rawData.Value<string>("mainColour").ConvertFromHexCode(),
                SecondaryColour = rawData.Value<string>("secondaryColour").ConvertFromHexCode(),
                SliderColour = rawData.Value<string>("sliderColour").ConvertFromHexCode(),
                SecondaryTextColour = rawData.Value<string>("secondaryTextColour").ConvertFromHexCode(),
                TextColour = rawData.Value<string>("textColour").ConvertFromHexCode(),
                MarkerColour = rawData.Value<string>("markerColour").ConvertFromHexCode(),
                LogoUrl = rawData.Value<string>("logo"),
                Video = rawData.Value<string>("video")
            };
        }

        private MultipleDevelopmentMapProperties ParseMapData(JObject rawData)
        {
            // zoomLevel is read as an integer and widened into the double property. MapStyle comes
            // from the "bingMapStyle" key.
            return new MultipleDevelopmentMapProperties()
            {
                Latitude = rawData.Value<double>("latitude"),
                Longitude = rawData.Value<double>("longitude"),
                ZoomLevel = rawData.Value<int>("zoomLevel"),
                MapStyle = rawData.Value<string>("bingMapStyle")
            };
        }
    }
}
