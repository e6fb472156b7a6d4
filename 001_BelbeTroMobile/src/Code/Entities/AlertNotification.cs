/*
 * Holds an alert id and a queue id, and IsNotification holds only when both exceed zero.
 */
namespace BelbeTro.Mobile.Code.Entities
{
    public class AlertNotification
    {
        public int AlertId { get; set; }
        public int AlertQueueId { get; set; }

        public bool IsNotification
        {
            get { return AlertId > 0 && AlertQueueId > 0; }
        }
    }
}
