/*
 * Holds a user's profile fields, impersonation settings and list of access levels. CanAccess is
 * the only logic, and it checks one access level id against that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeTro.MobileClient.Entities {
    public class UserAccessLevel {
        public int AccessLevelId { get; set; }
        public int AccessLevelTypeId { get; set; }
        public string LanguagePackCodeName { get; set; }
        public int? ParentId { get; set; }
    }

    public class ImpersonationSettings {
        public bool CanImpersonate { get; set; }

        public int CallCentreProfileId { get; set; }
        public Guid CallCentreProfileGuid { get; set; }
        public int BelbeTroUserId { get; set; }
        public Guid BelbeTroUserGuid { get; set; }
    }

    public class MobileUser {
        public int UserId { get; set; }
        public Guid? UserGuid { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
        public string UrlCurrent { get; set; }
        public int UserTypeId { get; set; }
        public string DatabaseName { get; set; }
        public int UserLanguageOptionId { get; set; }
        public int DistributorThemeId { get; set; }
        
        public ImpersonationSettings ImpersonationSettings { get; set; }
        public List<UserAccessLevel> AccessLevels { get; set; }

        /// <summary>
        /// Any id of zero or below passes without reading AccessLevels, so CanAccess(0) is true.
        /// Otherwise the result is true only when an entry has an equal AccessLevelId, so 5 passes
        /// only if an entry with id 5 exists. For a positive id, AccessLevels must be non-null,
        /// because LINQ Where throws ArgumentNullException on a null source.
        /// </summary>
        public bool CanAccess(int accessLevelId) {
            if (accessLevelId <= 0) return true;
            return AccessLevels.Where(l => l.AccessLevelId == accessLevelId).Count() > 0;
        }
    }
}
