/*
 * Holds one attachment: its raw bytes with file name, extension and MIME type.
 */
namespace BelbeTro.MobileClient.Entities {
    public class AttachmentEntity {
        public byte[] AttachmentBytes { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string MimeType { get; set; }
    }
}
