/*
 * One log entry with an identifier, a creation timestamp and the log text.
 */
using System;

namespace BelbeTro.MobileClient.Entities.TrackMe {
    public class LocalLogEntity {
        public string Identifier { get; set; }
        
        public DateTime CreatedDateUtc { get; set; }

        public string Log { get; set; }
    }
}
