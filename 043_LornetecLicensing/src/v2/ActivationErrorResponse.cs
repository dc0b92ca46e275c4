/*
 * Error payload of an activation call: an Id code and a message.
 */
namespace Lornetec.Licensing.v2
{
    public class ActivationErrorResponse
    {
        public string Id { set; get; }
        public string Message { set; get; }
    }
}
