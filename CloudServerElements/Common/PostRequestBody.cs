/*
 * Wraps a string as a UTF-8 byte array with its length, ready to write as a POST body.
 */
using System.Text;

namespace Gallerel.CloudServer.Elements.Common
{
    public class PostRequestBody
    {
        private byte[] _requestBody;
        private int _requestBodyLength;

        public byte[] RequestBody
        {
            get { return _requestBody; }
            set { _requestBody = value; }
        }

        public int RequestBodyLength
        {
            get { return _requestBodyLength; }
            set { _requestBodyLength = value; }
        }

        public PostRequestBody(string xmlRequestBody)
        {
            byte[] temp = Encoding.UTF8.GetBytes(xmlRequestBody);
            RequestBody = temp;
            // The length counts bytes, not characters: "é" encodes to two bytes, so it can exceed
            // the string's Length.
            RequestBodyLength = temp.Length;
        }
    }
}
