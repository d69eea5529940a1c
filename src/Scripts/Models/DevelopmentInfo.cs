/*
 * Describes developments with three classes: a base record (id, name, registration key, lock
 * flag), a root variant and a child variant. The root variant may carry a group of child
 * developments together with shared map and style settings. Each child variant adds its location
 * and its house and apartment price and bedroom details.
 */
using System;
using System.Collections.Generic;

namespace BraviLor.Scripts.Models
{
    public class DevelopmentInfo
    {
        public DevelopmentType Type;
        public string RegistrationKey;
        public int Id;
        
        public string Name { get; set; }
        public bool LockStatus;
    }

    public class RootDevelopmentInfo : DevelopmentInfo
    {
        public DevelopmentGroupInfo DevelopmentGroupInfo; 

        /// <summary>
        /// Declared with 'new', which hides the base field instead of overriding it. Reading
        /// LockStatus through a DevelopmentInfo-typed reference therefore returns the stored flag
        /// without the IgnoreLockState override. Only a RootDevelopmentInfo-typed reference sees
        /// the override.
        /// </summary>
        public new bool LockStatus
        {
            get => AppSettings.IgnoreLockState || base.LockStatus;
            set => base.LockStatus = value;
        }
    }

    public class DevelopmentGroupInfo
    {
        public MultipleDevelopmentMapProperties MultipleDevelopmentMapProperties { get; set; }
        public List<ChildDevelopmentInfo> SubDevelopments { get; set; }
        public MultipleDevelopmentStyle Style { get; set; }
    }

    public class MultipleDevelopmentMapProperties
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double ZoomLevel { get; set; }
        public string MapStyle { get; set; }
    }

    public class ChildDevelopmentInfo : DevelopmentInfo
    {
        public string KeyFeatures { get; set; }
        public string ImageUrl { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DevelopmentPriceBedroomDetail HouseDetails { get; set; }
        public DevelopmentPriceBedroomDetail ApartmentDetails { get; set; }
    }
}
