/*
 * Plain data holder whose public lowercase fields carry a QR request's code, URL, file URL, upload
 * page URL and whether the upload page was visited.
 */
namespace ElraVio.Vcp.Services.Network
{
    public class QrRequestData
    {
        public string code;
        public string url;
        public string file_url;
        public string upload_page_url;
        public bool upload_page_visited;
    }
}
