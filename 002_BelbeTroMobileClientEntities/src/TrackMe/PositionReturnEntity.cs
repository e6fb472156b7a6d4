/*
 * PositionReturnObject wraps a success flag, a message, tracker state and a list of
 * PositionReturnEntity, where each entry pairs an identifier string with a status id.
 */
using System.Collections.Generic;

namespace BelbeTro.MobileClient.Entities.TrackMe {
    public class PositionReturnEntity {
        public string PositionIdentifier { get; set; }
        public int StatusId { get; set; }
    }

    public class PositionReturnObject {
        public bool Success { get; set; }
        public string Message { get; set; }

        public List<PositionReturnEntity> Positions { get; set; }

        public bool TrackerActive { get; set; }
        public int TrackerStatusId { get; set; }
    }
}
