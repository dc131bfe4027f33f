/*
 * Holds the request id shown by an error view.
 */
namespace CncElectron.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        /// <summary>
        /// True only when RequestId is neither null nor empty.
        /// </summary>
        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
