/*
 * Contract for async camera and gallery permission checks, photo capture and picking as streams,
 * and synchronous image resizing.
 */
using System.IO;
using System.Threading.Tasks;

namespace SelriVio.Client.IHelpers
{       
    public interface IMediaHelper
    {
        Task<bool> CheckCameraPermissions();
        Task<bool> CheckGalleryPermissions();
        Task<MemoryStream> TakePhoto();
        Task<MemoryStream> PickImage();
        byte[] ResizeImage(byte[] filename, float maxWidth, float maxHeight);
    }
}
