/*
 * Reports how a workflow call ended: a ReturnCode flag and a Message, both plain stored values
 * that start as false and null.
 */
namespace Obvabex.Services.SmartK2Helper.HelperClasses
{
    public class ResponseDto
    {
        private bool _returnCode;
        private string _message;
        public ResponseDto()
        {

        }

        public ResponseDto(bool DevelopmentGetLocalK2Server)
        {
        }

        public bool ReturnCode
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        
    }
}
